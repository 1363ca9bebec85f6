/*
 * Contracts for a tool that receives its arguments before it runs, and for a message sink.
 */
namespace IBM.StaticAnalyzer.DiscoveryBase.Interfaces
{
    public interface IRunner
    {
        void setArgs(string[] args);
        int run();
    }

    public interface ILogger
    {
        void log(Message message);
    }
}
