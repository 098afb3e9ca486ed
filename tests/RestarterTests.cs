using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class RestarterTests
{
    const string Emulator = "snowlight v3.exe";
    const string EmulatorLine = "Emulator stand-in running";

    // A new working folder, holding a copy of the stand-in (run bit kept) when asked.
    static string Folder(bool withEmulator)
    {
        string dir = Directory.CreateTempSubdirectory("restarter").FullName;
        if (withEmulator)
            File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../stubs", Emulator), Path.Combine(dir, Emulator));
        return dir;
    }

    // Runs the built program in dir, as a user would but on a 512 KiB stack, so that a stack that
    // grows with each restart runs out in seconds, reading its output as characters until done
    // holds or 20 seconds pass; then says whether it had exited and stops it with its child.
    static (string Output, bool Exited) Run(string dir, Func<string, bool> done)
    {
        var info = new ProcessStartInfo("sh", new[] { "-c", "ulimit -s 512 && exec dotnet \"$0\"", Path.Combine(AppContext.BaseDirectory, "Restarter.dll") })
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
        };
        using var process = Process.Start(info)!;
        var output = new StringBuilder();
        Task.Run(() =>
        {
            int c;
            while ((c = process.StandardOutput.Read()) >= 0)
                lock (output) output.Append((char)c);
        });
        string Text() { lock (output) return output.ToString(); }
        var watch = Stopwatch.StartNew();
        while (!done(Text()) && watch.Elapsed < TimeSpan.FromSeconds(20))
            Thread.Sleep(50);
        bool exited = process.WaitForExit(500);
        process.Kill(entireProcessTree: true);
        return (Text(), exited);
    }

    // The stand-in's line shows twice: it was started, exited, was logged and started again.
    static bool Restarted(string text) => text.Split(EmulatorLine).Length > 2;

    [Fact]
    public void StartsTheEmulatorAndRestartsItWhenItExits()
    {
        var (output, _) = Run(Folder(true), Restarted);

        Assert.Contains("Comprobando que exista el emulador...", output);
        Assert.Contains("Iniciando ", output);
        int closed = output.IndexOf("se ha cerrado, reiniciando...");
        Assert.InRange(output.IndexOf(EmulatorLine), 0, closed);
        Assert.Contains(EmulatorLine, output.Substring(closed));
    }

    [Fact]
    public void KeepsRestartingAnEmulatorThatExitsAtOnce()
    {
        string dir = Folder(true);
        File.WriteAllText(Path.Combine(dir, Emulator), "#!/bin/sh\n");
        bool manyRestarts(string text) => text.Split("reiniciando").Length > 5000;

        var (output, exited) = Run(dir, manyRestarts);

        Assert.False(exited);
        Assert.True(manyRestarts(output));
    }

    [Fact]
    public void LogsEachExitMakingTheLogOrAppendingToIt()
    {
        string dir = Folder(true);
        string log = Path.Combine(dir, "RestarterLog.ini");

        Run(dir, Restarted);
        string[] first = File.ReadAllLines(log);
        Run(dir, Restarted);
        string[] lines = File.ReadAllLines(log);

        Assert.NotEmpty(first);
        Assert.Equal(first, lines[..first.Length]);
        Assert.True(lines.Length > first.Length);
        Assert.All(lines, line => Assert.Matches(@"^\[.+\]SnowLight V3 Cayó o fue cerrado$", line));
    }

    [Fact]
    public void ReportsAMissingEmulatorAndStaysOpen()
    {
        var (output, exited) = Run(Folder(false), text => text.Contains("no fue encontrado"));

        Assert.Contains("no fue encontrado", output);
        Assert.False(exited);
    }
}
