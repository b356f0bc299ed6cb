// Stands in for the maker's licence server, which cannot be had. It hosts the licence service contract
// (Renlaza.Common.Business.ILicenseService) over SOAP with BasicHttpBinding and answers every operation with a
// refusal fault, always: no licence is ever registered, distributed, found or generated here.
// Its address is the LicenseServiceUrl setting of its .config (loopback).
namespace Stubs.LicenseServer
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Renlaza.Common.Business;
    using Renlaza.Common.Entities;
    using Stubs.ServiceModel;

    /// <summary>The licence service: every call is refused.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class RefusingLicenseService : ILicenseService
    {
        /// <summary>Fault code of the refusal.</summary>
        public const string RefusalCode = "LicenseRefused";

        public Task Delete(int id) => throw Refusal();

        public Task Distribute(LicenseDistributionInfo distribution) => throw Refusal();

        public Task<bool> ExistSublicense(LicenseDistributionInfo distribution) => throw Refusal();

        public Task<LicenseInfo> GetById(int tenantId, int id) => throw Refusal();

        public Task<List<LicenseInfo>> GetByParent(int parentId) => throw Refusal();

        public Task<byte[]> GetMachineKey() => throw Refusal();

        public Task<ListDataInfo<LicenseInfo>> MasterSearch(int tenantId, int? parentId, BasicSearchInfo search) => throw Refusal();

        public Task Register(byte[] data) => throw Refusal();

        private static FaultException Refusal()
        {
            return new FaultException(new FaultReason("The licence server refused the request"), new FaultCode(RefusalCode));
        }
    }

    /// <summary>Console host of the stand-in.</summary>
    public static class Program
    {
        /// <summary>Opens the stand-in on an address (SOAP, BasicHttpBinding).</summary>
        public static ServiceHost Open(Uri address)
        {
            var host = new ServiceHost(new RefusingLicenseService(), address);
            host.AddServiceEndpoint(typeof(ILicenseService), new BasicHttpBinding(), string.Empty);
            host.Description.Behaviors.Add(new TaskOperationBehavior());
            host.Description.Behaviors.Add(new WebFaultBehavior());
            host.Open();
            return host;
        }

        /// <summary>Runs the stand-in until stopped; an address given as argument replaces the setting.</summary>
        public static int Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["LicenseServiceUrl"];
            if (string.IsNullOrEmpty(address))
            {
                Console.Error.WriteLine("LicenseServiceUrl is not set in the .config file");
                return 1;
            }

            var host = Open(new Uri(address));
            Console.WriteLine("Licence server stand-in (refuses every call) listening on " + address);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            host.Close();
            return 0;
        }
    }
}
