/*
 * Runs the discovery tool as a separate dotnet process inside a fresh temporary folder for each
 * test instance. Each test checks the exit code, standard output, standard error, the built files
 * or the log file. Helpers create SDK-style projects with one source file. The tests cover
 * solution discovery with a configuration, web precompilation, skipping the build, a build
 * failure, a missing input and listing MSBuild instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class DiscoveryManagerTests
{
    private readonly string dir = Directory.CreateTempSubdirectory("dm").FullName;
    /// <summary>
    /// Ends with a space so that options can follow straight after the quoted assembly path.
    /// </summary>
    private readonly string discover = $"\"{AppContext.BaseDirectory}DiscoveryManager.dll\" ";

    // Runs dotnet as a user does, in the temporary folder.
    private (int code, string stdout, string stderr) run(string args)
    {
        var info = new ProcessStartInfo("dotnet", args) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        using var process = Process.Start(info);
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and block the child process.
        var stderr = process.StandardError.ReadToEndAsync();
        var stdout = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, stdout, stderr.Result);
    }

    private void project(string name, string sdk = "Microsoft.NET.Sdk", string code = "class C { }")
    {
        Directory.CreateDirectory($"{dir}/{name}");
        File.WriteAllText($"{dir}/{name}/C.cs", code);
        File.WriteAllText($"{dir}/{name}/{name}.csproj",
            $"<Project Sdk=\"{sdk}\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup></Project>");
    }

    [Fact]
    public void DiscoversSolutionInReleaseConfiguration()
    {
        project("A");
        project("B");
        run("new sln --format sln -n All");
        run("sln All.sln add A/A.csproj B/B.csproj");

        var (code, stdout, stderr) = run(discover + "-c Release All.sln");

        Assert.True(code == 0, stderr);
        Assert.StartsWith($"project {dir}/A/A.csproj", stdout);
        foreach (var name in new[] { "A", "B" })
        {
            // Matches the exact line order the writer prints: the project path, the output under
            // bin/Release, then the only source file.
            Assert.Contains($"{name}.csproj\noutput {dir}/{name}/bin/Release/net10.0/{name}.dll\nsource {dir}/{name}/C.cs\n", stdout);
            Assert.True(File.Exists($"{dir}/{name}/bin/Release/net10.0/{name}.dll"));
        }
    }

    [Fact]
    public void PrecompilesWebProjectIntoDir()
    {
        project("Web", "Microsoft.NET.Sdk.Web", "System.Console.WriteLine();");

        var (code, _, stderr) = run(discover + "-p out Web/Web.csproj");

        Assert.True(code == 0, stderr);
        Assert.True(File.Exists($"{dir}/out/Web/Web.dll"));
    }

    [Fact]
    public void NoBuildListsWithoutBuilding()
    {
        project("A");

        var (code, stdout, _) = run(discover + "-no_build A/A.csproj");

        Assert.Equal(0, code);
        Assert.StartsWith($"project {dir}/A/A.csproj", stdout);
        Assert.False(Directory.Exists($"{dir}/A/bin"));
    }

    [Fact]
    public void FailingBuildIsAnError()
    {
        project("A", code: "class C {");

        var (code, _, stderr) = run(discover + "A/A.csproj");

        // 255 is the exit code the test expects for a failed run, and the prefix matches how an
        // ERROR Message prints.
        Assert.Equal(255, code);
        Assert.Contains("ERROR: ", stderr);
    }

    [Fact]
    public void MissingFileIsLogged()
    {
        var (code, _, _) = run(discover + $"-l \"{dir}\" missing.sln");

        Assert.Equal(255, code);
        Assert.StartsWith("ERROR: ", File.ReadAllText($"{dir}/DiscoveryManager.log"));
    }

    [Fact]
    public void ListsMSBuildInstances()
    {
        var (code, stdout, _) = run(discover + "-s");

        Assert.Equal(0, code);
        // Passes when at least one printed MSBuild path contains an sdk folder.
        Assert.Contains("/sdk/", stdout);
    }
}
