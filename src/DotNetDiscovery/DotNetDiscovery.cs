/*
 * Holds two runners. One prints each Visual Studio or MSBuild instance the locator finds and
 * reports whether there was any. The other turns every remaining argument into a reader and writes
 * each project that reader yields to standard output. Message texts are looked up by key and
 * formatted with the given arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Locator;
using IBM.StaticAnalyzer.DiscoveryBase.Interfaces;
using IBM.StaticAnalyzer.DotNetDiscovery.Readers;
using IBM.StaticAnalyzer.DotNetDiscovery.Writers;

namespace IBM.StaticAnalyzer.DotNetDiscovery
{
    public static class Messages
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "found.msbuild.version", "Found MSBuild {0} at {1}" },
            { "using.msbuild.version", "Using MSBuild {0} at {1}" },
            { "msbuild.locator.failed", "The MSBuild locator failed" }
        };

        public static string GetString(string key, params object[] args)
        {
            // An unknown key throws KeyNotFoundException, and arguments beyond the placeholders in
            // the text are ignored.
            return string.Format(texts[key], args);
        }
    }

    public class VSChecker : IRunner
    {
        public void setArgs(string[] args)
        {
        }

        public int run()
        {
            // Stays -1 when the locator yields no instance, so the exit code is nonzero exactly
            // when nothing was found.
            var found = -1;

            foreach (VisualStudioInstance instance in MSBuildLocator.QueryVisualStudioInstances())
            {
                Console.WriteLine($"{instance.Name} {instance.Version} {instance.MSBuildPath}");
                found = 0;
            }

            return found;
        }
    }

    public class DiscoveryRunner : IRunner
    {
        private readonly ConsoleWriter writer;
        private readonly FileReaderFactory readerFactory;
        private string[] args;

        public DiscoveryRunner(ConsoleWriter writer, FileReaderFactory readerFactory)
        {
            this.writer = writer;
            this.readerFactory = readerFactory;
        }

        public void setArgs(string[] args)
        {
            this.args = args;
        }

        public int run()
        {
            // parseArgs blanks the options it consumed.
            foreach (string path in args.Where(arg => arg.Length > 0))
            {
                // read yields lazily, so each project is loaded, and built, just before it is
                // written, and a failure stops the output partway.
                foreach (Project project in readerFactory.getReader(path).read())
                {
                    writer.write(project);
                }
            }

            return 0;
        }
    }
}
