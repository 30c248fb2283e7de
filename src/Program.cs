/*
 * Runs as a Windows service via Topshelf that watches for a process named Beagle and, if none is
 * running, launches Beagle.exe from the service's own directory through a temporary batch file.
 * Main sets up the host. When the service starts, Server.Start runs an endless polling loop on a
 * background thread, so the start callback returns at once. Stop does nothing, so the loop ends
 * only with the process.
 */
using System;
using Topshelf;
using Topshelf.Builders;
using Topshelf.HostConfigurators;
using System.ServiceProcess;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace TcpIpService
{
    class Program
    {
        static void Main(string[] args)
        {
            int exitCode = (int)HostFactory.Run(x =>
            {
                x.Service<Server>(s =>
                {
                    s.ConstructUsing(server => new Server());
                    // Start never returns, so it gets its own thread; marking it background keeps
                    // it from holding the process open at shutdown.
                    s.WhenStarted(server => new Thread(server.Start) { IsBackground = true }.Start());
                    s.WhenStopped(server => server.Stop());
                });

                x.RunAsLocalSystem();
                x.SetServiceName("BeagleApplicationStarter");
                x.SetDisplayName("Beagle Application Starter Service");
                x.SetDescription("This is a service program to start Beagle application");
            });

            // HostFactory.Run returns a TopshelfExitCode enum, and the cast hands its value to the
            // OS as the process exit code.
            Environment.ExitCode = exitCode;
        }
    }

    public class Server
    {     
        public void Start()
        { 
            bool beagleStarted = false;
            while (true)
            {
                Process[] existingBeagle = Process.GetProcessesByName("Beagle");

                if (existingBeagle.Length == 0)
                {
                    // beagleStarted is set on the first launch and never cleared, so at most one
                    // launch happens per Start call; after that, the loop only sleeps.
                    if (!beagleStarted)
                    {
                        beagleStarted = true;
                        String Path = Assembly.GetExecutingAssembly().Location;
                        // The trailing backslash lets the file name be appended directly to form
                        // the batch file's full path.
                        String dirPath = System.IO.Path.GetDirectoryName(Path) + "\\";
                        string batPath = dirPath + "BeagleExeStart.bat";
                        StreamWriter writer = new StreamWriter(batPath);
                        writer.WriteLine("START Beagle.exe");
                        writer.Close();

                        Process proto = null;
                        try
                        {
                            proto = new Process();

                            // This is the directory that the Process will execute it's file 
                            proto.StartInfo.WorkingDirectory = dirPath;

                            proto.StartInfo.FileName = "BeagleExeStart.bat";
                            // Enables the exe to be run as an admin user
                            proto.StartInfo.Verb = "runas";
                            proto.StartInfo.Arguments = "/C " + batPath;

                            proto.StartInfo.CreateNoWindow = false;
                            proto.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                            proto.Start();
                            // START in the batch file returns without waiting for Beagle.exe, so
                            // this wait ends once the batch process itself exits.
                            proto.WaitForExit();

                        }
                        catch (Exception e)
                        {

                            Console.WriteLine("Exception Occurred :{0},{1}", e.Message, e.StackTrace);
                        }

                        // The batch file is removed even when launching threw, because the catch
                        // above swallows the exception.
                        File.Delete(batPath);
                    }
                    else
                    {
                        // Polls every 10 seconds (10 * 1000 ms).
                        Thread.Sleep(10 * 1000);
                    }
                }
                else
                {
                    Thread.Sleep(10 * 1000);
                }
            }
        }

        public void Stop()
        {            
        }
    }
}
