/*
 * Loads projects through one shared MSBuild project collection, whose global properties carry the
 * configuration and platform set beforehand. Unless that is switched off, loading first restores
 * and builds the project and then evaluates it. A web SDK project is also published, optionally
 * into a folder of its own. Each of these targets runs as a separate build request and throws when
 * it does not succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;
using IBM.StaticAnalyzer.DiscoveryBase;
using IBM.StaticAnalyzer.DiscoveryBase.Logging;

namespace IBM.StaticAnalyzer.DotNetDiscovery.Managers
{
    public class SABuildManager
    {
        public static SABuildManager Instance { get; } = new SABuildManager();

        private readonly ProjectCollection collection = new ProjectCollection();

        public bool ShouldBuild { get; set; } = true;

        public bool ShouldPrecompile { get; set; } = true;

        public string PrecompileDir { get; set; }

        public void setBuildConfig(string config)
        {
            // A value like "Release|x64" sets both properties, while "Release" sets only
            // Configuration and leaves Platform unset.
            string[] parts = config.Split('|');
            collection.SetGlobalProperty("Configuration", parts[0]);

            if (parts.Length > 1)
            {
                collection.SetGlobalProperty("Platform", parts[1]);
            }
        }

        public Project load(string path)
        {
            if (ShouldBuild)
            {
                LogManager.Instance.log(new Message(MessageType.INFO, "Building " + path));
                // Two requests, so that Build evaluates what Restore wrote.
                runTarget(path, "Restore", collection.GlobalProperties);
                runTarget(path, "Build", collection.GlobalProperties);
            }

            Project project = collection.LoadProject(path);

            if (ShouldPrecompile && project.GetPropertyValue("UsingMicrosoftNETSdkWeb") == "true")
            {
                LogManager.Instance.log(new Message(MessageType.INFO, "Precompiling " + path));
                // This is a copy, so PublishDir goes only to this request and never lands in the
                // shared collection.
                var properties = new Dictionary<string, string>(collection.GlobalProperties);

                if (PrecompileDir != null)
                {
                    // With PrecompileDir "out" and a path ending in Web/Web.csproj, this gives the
                    // full path of out/Web plus a trailing slash; a relative PrecompileDir
                    // resolves against the current directory.
                    properties["PublishDir"] = Path.GetFullPath(Path.Combine(PrecompileDir,
                        Path.GetFileNameWithoutExtension(path))) + "/";
                }

                runTarget(path, "Publish", properties);
            }

            return project;
        }

        private void runTarget(string path, string target, IDictionary<string, string> properties)
        {
            // Build errors go to stderr; stdout carries only what is found.
            var parameters = new BuildParameters(collection)
            {
                Loggers = new[] { new ConsoleLogger(LoggerVerbosity.Quiet, Console.Error.Write, null, null) }
            };
            // ClearCachesAfterBuild drops cached results after each request, so the next request
            // reads again the files an earlier target wrote.
            var request = new BuildRequestData(path, properties, null, new[] { target }, null,
                BuildRequestDataFlags.ClearCachesAfterBuild);

            if (BuildManager.DefaultBuildManager.Build(parameters, request).OverallResult != BuildResultCode.Success)
            {
                throw new StaticAnalyzerException($"{target} of {path} failed");
            }
        }
    }
}
