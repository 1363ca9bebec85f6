/*
 * Checks that an argument names an existing file and reads it into evaluated projects. A solution
 * is expanded to the absolute paths of its MSBuild-format projects in solution order, and any
 * other file is treated as a single project. Each path is loaded through the shared build manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using IBM.StaticAnalyzer.DiscoveryBase;
using IBM.StaticAnalyzer.DotNetDiscovery.Managers;

namespace IBM.StaticAnalyzer.DotNetDiscovery.Readers
{
    public class FileReaderFactory
    {
        public FileReader getReader(string path)
        {
            if (!File.Exists(path))
            {
                throw new StaticAnalyzerException("File not found: " + path);
            }

            return new FileReader(Path.GetFullPath(path));
        }
    }

    public class FileReader
    {
        private readonly string path;

        public FileReader(string path)
        {
            this.path = path;
        }

        public IEnumerable<Project> read()
        {
            IEnumerable<string> paths = new[] { path };

            if (path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
            {
                // Solution folders have nothing to build.
                paths = SolutionFile.Parse(path).ProjectsInOrder
                    .Where(p => p.ProjectType == SolutionProjectType.KnownToBeMSBuildFormat)
                    .Select(p => p.AbsolutePath);
            }

            // This is deferred, so loading happens as the caller enumerates, and enumerating twice
            // loads and builds again.
            return paths.Select(p => SABuildManager.Instance.load(p));
        }
    }
}
