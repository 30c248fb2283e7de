/*
 * Runs the service in two ways and checks its console behaviour. The first test runs the Server
 * in-process on a background thread and captures console output. That output must not contain
 * "Exception Occurred" while a process named Beagle runs, and must show it within 15 seconds after
 * that process is killed. The second test starts the built assembly under a pseudo-terminal and
 * checks that Control+C ends it with exit code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TcpIpService;
using Xunit;

public class ServerTests
{
    [Fact]
    public void LaunchesBeagleOnceItIsNoLongerRunning()
    {
        string beagle = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Beagle");
        // Copying sleep gives a real process named Beagle, which needs a Unix-like system with
        // /bin/sleep.
        File.Copy("/bin/sleep", beagle, true);
        var output = new StringWriter();
        bool launchedWhileRunning;
        // The server thread writes to this while the test reads it, so access is synchronized.
        Console.SetOut(TextWriter.Synchronized(output));
        using (Process running = Process.Start(beagle, "60"))
        {
            // A background thread keeps the never-ending server from holding the test host open.
            new Thread(new Server().Start) { IsBackground = true }.Start();
            Thread.Sleep(2000);
            launchedWhileRunning = output.ToString().Contains("Exception Occurred");
            running.Kill();
            running.WaitForExit();
        }
        Assert.False(launchedWhileRunning);
        var waited = Stopwatch.StartNew();
        // Polls every 200 ms, for up to 15 seconds.
        while (!output.ToString().Contains("Exception Occurred") && waited.Elapsed.TotalSeconds < 15)
            Thread.Sleep(200);
        Assert.Contains("Exception Occurred", output.ToString());
    }

    [Fact]
    public void ControlCStopsTheServiceWithExitCodeZero()
    {
        // script gives mono a pseudo-terminal, so a written \x03 arrives as an interrupt rather
        // than as plain input.
        var info = new ProcessStartInfo("script", "-qec \"exec mono " + typeof(Server).Assembly.Location + "\" /dev/null")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, Environment = { ["TERM"] = "xterm", ["SHELL"] = "/bin/sh" } };
        using (Process service = Process.Start(info))
        {
            // Reading the banner line first ensures the service has started before Control+C is
            // sent.
            Assert.Contains("BeagleApplicationStarter", service.StandardOutput.ReadLine());
            service.StandardInput.Write("\x03");
            service.StandardInput.Flush();
            Assert.True(service.WaitForExit(5000));
            Assert.Equal(0, service.ExitCode);
        }
    }
}
