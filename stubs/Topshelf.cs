// A stand-in for Topshelf, which no package registry here serves: only the members that Program.cs calls.
// It runs the service in the console until Control+C. Installing as a Windows service needs Topshelf and Windows, and is not rebuilt.
using System;
using System.Threading;
using Topshelf.Builders;
using Topshelf.HostConfigurators;

namespace Topshelf
{
    public enum TopshelfExitCode { Ok }

    public static class HostFactory
    {
        /// <summary>
        /// Always returns Ok and reads no command-line arguments, so verbs such as install or
        /// uninstall do nothing, unlike Topshelf, which parses them and returns other exit codes
        /// when a command fails.
        /// </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            host.RunService();
            return TopshelfExitCode.Ok;
        }
    }
}

namespace Topshelf.HostConfigurators
{
    public class HostConfigurator
    {
        internal string ServiceName, DisplayName, Description, Account = "current user";
        internal Action RunService;

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            RunService = () => service.Run(this);
        }

        public void RunAsLocalSystem() { Account = "LocalSystem"; }
        public void SetServiceName(string name) { ServiceName = name; }
        public void SetDisplayName(string name) { DisplayName = name; }
        public void SetDescription(string description) { Description = description; }
    }
}

namespace Topshelf.Builders
{
    public class ServiceConfigurator<T>
    {
        Func<HostConfigurator, T> factory;
        Action<T> started, stopped;

        public void ConstructUsing(Func<HostConfigurator, T> factory) { this.factory = factory; }
        public void WhenStarted(Action<T> started) { this.started = started; }
        public void WhenStopped(Action<T> stopped) { this.stopped = stopped; }

        internal void Run(HostConfigurator host)
        {
            T service = factory(host);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("{0} ({1}): {2}; runs as {3}. Control+C stops it.", host.ServiceName, host.DisplayName, host.Description, host.Account);
            started(service);
            stop.WaitOne();
            stopped(service);
        }
    }
}
