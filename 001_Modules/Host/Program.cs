// Stands in for the ASP.NET host's part (IIS with System.Web, which routes requests to the WCF services that
// Global registers in RouteTable.Routes): no ASP.NET host here can run WCF routes on Mono. Like ASP.NET at start,
// it runs Global's static constructor and then Application_Start; then it opens every ServiceRoute through the
// route's own ServiceHostFactory at <BaseAddress setting>/<route> (v9/...), and serves until the process is stopped.
namespace Renlaza.Configuration.Host
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.Threading;
    using System.Web.Routing;

    /// <summary>Console host of the configuration back end.</summary>
    public static class Program
    {
        private static readonly Lazy<Global> Application = new Lazy<Global>(() =>
        {
            RuntimeHelpers.RunClassConstructor(typeof(Global).TypeHandle);
            var global = new Global();
            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(global, new object[] { global, EventArgs.Empty });
            return global;
        });

        /// <summary>
        /// Starts Global as ASP.NET does (once in a process) and opens each of its service routes under the base address.
        /// Mono's channel listeners leave a transaction of their own as the ambient one of the thread that opens them,
        /// so this runs on a thread of its own, not the caller's.
        /// </summary>
        public static List<ServiceHostBase> Start(string baseAddress)
        {
            List<ServiceHostBase> hosts = null;
            Exception error = null;
            var start = new Thread(() =>
            {
                try
                {
                    hosts = Open(baseAddress);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            start.Start();
            start.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            return hosts;
        }

        private static List<ServiceHostBase> Open(string baseAddress)
        {
            _ = Application.Value;

            var hosts = new List<ServiceHostBase>();
            foreach (var route in RouteTable.Routes.OfType<ServiceRoute>())
            {
                var host = route.CreateServiceHost(new Uri(baseAddress.TrimEnd('/') + "/" + route.RoutePrefix));
                host.Open();
                hosts.Add(host);
            }

            return hosts;
        }

        /// <summary>Serves until stopped; a base address given as argument replaces the BaseAddress setting.</summary>
        public static int Main(string[] args)
        {
            var baseAddress = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["BaseAddress"];
            if (string.IsNullOrEmpty(baseAddress))
            {
                Console.Error.WriteLine("BaseAddress is not set in the .config file");
                return 1;
            }

            var hosts = Start(baseAddress);
            foreach (var host in hosts)
            {
                Console.WriteLine("Listening on " + host.BaseAddresses[0]);
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();

            foreach (var host in hosts)
            {
                host.Abort();
            }

            return 0;
        }
    }
}
