/*
 * Starts the built worker service as a separate dotnet process for each step and checks what its
 * sc.exe calls left in the registry file. Run collects the exit code and both output streams.
 * Records parses the file, one string array per line. RepositoryRoot walks up to the solution
 * folder to find stubs. Dispose deletes the file after each test.
 */
using System.Diagnostics;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// Runs the built program with /Install and /Uninstall against the sc.exe stand-in in stubs/, each
/// test with its own registry file (SC_REGISTRY: one tab-separated line per service).
/// </summary>
public sealed class InstallTests : IDisposable
{
    private const string ServiceName = "VelroNex Worker Service";
    /// <summary>
    /// A new GUID for each instance; xUnit creates one instance per test, so no two tests share a
    /// file.
    /// </summary>
    private readonly string registry = Path.Combine(Path.GetTempPath(), $"sc-standin-{Guid.NewGuid():N}.tsv");

    public void Dispose() => File.Delete(registry);

    [Fact]
    public void InstallRegistersAndStartsTheServiceAndUninstallRemovesIt()
    {
        var (exitCode, output) = Run("/Install");

        Assert.Equal(0, exitCode);
        // Assert.Single fails on zero or several lines, so exactly one service is registered, with
        // every field compared in order.
        Assert.Equal(
            new[] { ServiceName, Path.Combine(AppContext.BaseDirectory, "Gartenia.VelroNex.WorkerService.exe"), "auto",
             "86400", "restart/5000/restart/5000/restart/5000", "RUNNING" },
            Assert.Single(Records()));
        // Empty output means neither sc.exe errors nor any other text reached the console.
        Assert.Equal("", output);

        (exitCode, output) = Run("/Uninstall");

        Assert.Equal(0, exitCode);
        Assert.Empty(Records());
        Assert.Equal("", output);
    }

    [Fact]
    public void UninstallRemovesAServiceThatIsNotRunning()
    {
        Run("/Install");
        // Rewrites the stored state, so /Uninstall finds a stopped service and must still delete
        // it.
        File.WriteAllText(registry, File.ReadAllText(registry).Replace("RUNNING", "STOPPED"));

        var (exitCode, output) = Run("/Uninstall");

        Assert.Equal(0, exitCode);
        Assert.Empty(Records());
        Assert.Equal("", output);
    }

    [Fact]
    public void UninstallWithNothingInstalledPrintsTheRefusalAndExitsNormally()
    {
        var (exitCode, output) = Run("/Uninstall");

        Assert.Equal(0, exitCode);
        // CliWrap drops sc.exe's own text; its exception names the command and the exit code,
        // 1060 (no such service) cut to 8 bits by Unix: 36. The refused stop does not end the
        // uninstall, the refused delete does.
        Assert.Contains("CommandExecutionException", output);
        Assert.Contains($"sc.exe delete \"{ServiceName}\"", output);
        Assert.Contains("non-zero exit code (36)", output);
    }

    /// <summary>
    /// A missing file reads as no records, as before the first /Install.
    /// </summary>
    private string[][] Records() =>
        File.Exists(registry) ? File.ReadAllLines(registry).Select(line => line.Split('\t')).ToArray() : [];

    private (int ExitCode, string Output) Run(string argument)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Gartenia.VelroNex.WorkerService.dll"));
        start.ArgumentList.Add(argument);
        // The stubs folder goes first on PATH, so its sc.exe is found before any other.
        start.Environment["PATH"] = Path.Combine(RepositoryRoot(), "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        start.Environment["SC_REGISTRY"] = registry;

        using var process = Process.Start(start)!;
        // Standard error is drained asynchronously while standard output is read; reading them one
        // after the other could block once the unread pipe's buffer fills.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        // The wait is bounded, so a hanging process fails the test instead of stalling the run.
        Assert.True(process.WaitForExit(60_000), "the program did not exit within a minute");
        // The two streams are joined, so the assertions find text written to either.
        return (process.ExitCode, output + error.Result);
    }

    private static string RepositoryRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the output folder until the solution file appears; reaching the root,
        // whose Parent is null, ends the search with an exception.
        while (!File.Exists(Path.Combine(folder.FullName, "Gartenia.VelroNex.sln")))
        {
            folder = folder.Parent ?? throw new InvalidOperationException("Gartenia.VelroNex.sln not found above " + AppContext.BaseDirectory);
        }
        return folder.FullName;
    }
}
