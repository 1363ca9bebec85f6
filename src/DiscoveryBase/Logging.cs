/*
 * Sends each logged message to every registered sink through one shared LogManager instance. The
 * sinks write to standard error or append to a log file in a given folder. A message logged before
 * a sink is registered never reaches that sink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IBM.StaticAnalyzer.DiscoveryBase.Interfaces;

namespace IBM.StaticAnalyzer.DiscoveryBase.Logging
{
    public class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private readonly List<ILogger> loggers = new List<ILogger>();

        public void registerLogger(ILogger logger)
        {
            loggers.Add(logger);
        }

        public void log(Message message)
        {
            foreach (ILogger logger in loggers)
            {
                logger.log(message);
            }
        }
    }

    public class StderrLogger : ILogger
    {
        public void log(Message message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class DefaultLogger : ILogger
    {
        private readonly string logFile;

        public DefaultLogger(string logDir)
        {
            logFile = Path.Combine(logDir, "DiscoveryManager.log");
        }

        public void log(Message message)
        {
            // Appends one line per message; the file is created on the first write and opened
            // again for each message.
            File.AppendAllText(logFile, message + Environment.NewLine);
        }
    }
}
