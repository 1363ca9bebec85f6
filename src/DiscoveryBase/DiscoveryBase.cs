/*
 * Defines the exception types and the message shared by the discovery tools. A Message fixes its
 * text when it is built, as the type name, a colon and the text, so ToString only returns that
 * string.
 */
using System;

namespace IBM.StaticAnalyzer.DiscoveryBase
{
    public class StaticAnalyzerException : Exception
    {
        public StaticAnalyzerException(string message) : base(message)
        {
        }
    }

    // Not a StaticAnalyzerException: Main catches that one first.
    public class InfoException : Exception
    {
        public InfoException(string message) : base(message)
        {
        }
    }

    public enum MessageType
    {
        ERROR,
        WARNING,
        INFO
    }

    public class Message
    {
        private readonly string text;

        public Message(MessageType type, string text)
        {
            // Concatenating the enum uses its member name, so an ERROR message reads "ERROR:
            // text".
            this.text = type + ": " + text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
