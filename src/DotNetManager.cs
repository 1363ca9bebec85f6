/*
 * Console entry point that registers a stderr logger, registers an MSBuild instance, turns the
 * command-line flags into an IRunner and returns that runner's exit code. The flags configure the
 * shared SABuildManager and LogManager singletons. A DiscoveryRunner then receives the leftover
 * arguments, unless "-s" selects a VSChecker instead. Every exception raised along this path is
 * logged and turned into an exit code of -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Build.Locator;
using IBM.StaticAnalyzer.DiscoveryBase;
using IBM.StaticAnalyzer.DiscoveryBase.Interfaces;
using IBM.StaticAnalyzer.DiscoveryBase.Logging;
using IBM.StaticAnalyzer.DotNetDiscovery;
using IBM.StaticAnalyzer.DotNetDiscovery.Readers;
using IBM.StaticAnalyzer.DotNetDiscovery.Writers;
using IBM.StaticAnalyzer.DotNetDiscovery.Managers;

namespace DiscoveryManager
{
    class DotNetManager
    {
        static int Main(string[] args)
        {
            var retVal = 0;

            try
            {
                LogManager.Instance.registerLogger(new StderrLogger());

                // Runs before any argument is read, so if MSBuild cannot be located and no Visual
                // Studio is found, the run ends with -1 even for "-s".
                initializeMSBuild();

                IRunner runner = parseArgs(args);

                retVal = runner.run();
            }
            catch (StaticAnalyzerException e)
            {
                LogManager.Instance.log(new Message(MessageType.ERROR, e.Message));
                retVal = -1;
            }
            catch (FileLoadException e)
            {
                LogManager.Instance.log(new Message(MessageType.WARNING, e.Message));
                retVal = -1;
            }
            catch (FileNotFoundException)
            {
                // The message points to the config file beside the executable in the application's
                // base directory.
                var dmConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryManager.exe.config");
                LogManager.Instance.log(new Message(MessageType.ERROR, $"An error occurred reading the Visual Studio solution. If you are using a version " +
                    $"of Visual Studio prior to 2017, please remove the file {dmConfigPath} and try again."));
                retVal = -1;
            }
            catch (InfoException e)
            {
                LogManager.Instance.log(new Message(MessageType.WARNING, e.Message));
                retVal = -1;
            }
            catch (Exception e)
            {
                // Only StaticAnalyzerException and FileNotFoundException log at ERROR level; this
                // catch and the others log at WARNING.
                LogManager.Instance.log(new Message(MessageType.WARNING, e.Message));
                retVal = -1;
            }

            return retVal;
        }

        /// <summary>
        /// Consumed flags and their values are overwritten with string.Empty instead of removed, so
        /// the array keeps its length. For example, ["-c", "Release", "a.sln"] reaches the runner
        /// as ["", "", "a.sln"]. A value-taking flag in last position fails its length check and is
        /// passed through unchanged.
        /// </summary>
        private static IRunner parseArgs(string[] args)
        {
            IRunner runner;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-s"))
                {
                    // Flags handled earlier in the loop have already changed SABuildManager, and
                    // any later arguments are not examined.
                    return new VSChecker();
                }
                else if (args[i].Equals("-c") && (i != args.Length - 1))
                {
                    SABuildManager.Instance.setBuildConfig(args[i + 1]);
                    args[i] = string.Empty;
                    args[i + 1] = string.Empty;
                }
                else if (args[i].Equals("-p") && (i != args.Length - 1))
                {
                    SABuildManager.Instance.PrecompileDir = args[i + 1];
                    args[i] = string.Empty;
                    args[i + 1] = string.Empty;
                }
                else if (args[i].Equals("-l") && (i != args.Length - 1))
                {
                    // A log directory that does not exist is silently skipped, but the flag and
                    // its value are still blanked.
                    if (Directory.Exists(args[i + 1]))
                    {
                        ILogger logger = new DefaultLogger(args[i + 1]);
                        LogManager.Instance.registerLogger(logger);
                    }

                    args[i] = string.Empty;
                    args[i + 1] = string.Empty;
                }
                else if (args[i].Equals("-no_precompile"))
                {
                    SABuildManager.Instance.ShouldPrecompile = false;
                    args[i] = string.Empty;
                }
                else if (args[i].Equals("-no_build"))
                {
                    SABuildManager.Instance.ShouldBuild = false;
                    // "-no_build" implies no precompile, so a separate "-no_precompile" adds
                    // nothing.
                    SABuildManager.Instance.ShouldPrecompile = false;
                    args[i] = string.Empty;
                }
            }

            runner = new DiscoveryRunner(new ConsoleWriter(), new FileReaderFactory());

            runner.setArgs(args);
            
            return runner;
        }

        private static void initializeMSBuild()
        {
            // The MSBuildLocator uses vswhere, which searches the system for installed versions
            // of Visual Studio >= 2017.
            try
            {
                IEnumerable<VisualStudioInstance> vsInstances = MSBuildLocator.QueryVisualStudioInstances();
                // With no instances this is null, and the registration and logging below throw,
                // which sends control to the catch and the VSChecker fallback.
                VisualStudioInstance chosenInstance = vsInstances.FirstOrDefault();

                // Choose the latest version out of the visual studio instances
                foreach (VisualStudioInstance vsInstance in vsInstances)
                {
                    LogManager.Instance.log(new Message(MessageType.INFO, Messages.GetString("found.msbuild.version",
                        vsInstance.Version.ToString(), vsInstance.MSBuildPath)));
                    // Only major versions are compared, so among instances sharing a major version
                    // the first one listed is kept. For example, 16.x then 17.x picks 17.x, while
                    // 17.2 then 17.8 keeps 17.2.
                    if (vsInstance.Version.Major > chosenInstance.Version.Major)
                    {
                        chosenInstance = vsInstance;
                    }
                }

                MSBuildLocator.RegisterInstance(chosenInstance);

                LogManager.Instance.log(new Message(MessageType.INFO, Messages.GetString("using.msbuild.version",
                    chosenInstance.Version.ToString(), chosenInstance.MSBuildPath)));
                LogManager.Instance.log(new Message(MessageType.INFO, "Install location: " + chosenInstance.MSBuildPath));
            }
            // If the locator failed, fall back to checking for an installed Visual Studio.
            catch (Exception)
            {
                LogManager.Instance.log(new Message(MessageType.INFO, Messages.GetString("msbuild.locator.failed")));

                // No versions installed.
                IRunner vsChecker = new VSChecker();
                // Any result other than -1 lets startup continue even though no MSBuild instance
                // was registered.
                if (vsChecker.run() == -1)
                {
                    // Main catches this, logs it as a warning and returns -1.
                    throw new InfoException("No versions of Visual Studio installed");
                }
            }
        }
    }
}
