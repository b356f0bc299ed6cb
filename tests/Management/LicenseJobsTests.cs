/*
 * Starts the licence server as its own process for each test, passing it the LicenseServiceUrl app
 * setting, and checks that two MediatR requests fail with a FaultException whose code is
 * LicenseRefused. The constructor waits for the process's first output line before building the
 * mediator, and Dispose kills the process and waits for it to exit, so no server outlives its
 * test.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using MediatR;
using Renlaza.MultiTenant;
using Renlaza.MultiTenant.Licenses.Commands;
using Renlaza.MultiTenant.Licenses.Queries;
using Unity;
using Xunit;

namespace Renlaza.Tests.Management
{
    /// <summary>
    /// The licence jobs reach the licence server stand-in (its own process) through the real client and report its refusal.
    /// </summary>
    public class LicenseJobsTests : IDisposable
    {
        private readonly Process Server;

        private readonly IMediator Mediator;

        public LicenseJobsTests()
        {
            TestDatabase.Configure();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe");
            // Run under mono with the quoted executable path and the URL as its argument; standard
            // output is redirected so the ready line can be read.
            Server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {ConfigurationManager.AppSettings["LicenseServiceUrl"]}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the first line arrives, so no request is sent before the
            // server reports it is listening.
            Assert.Contains("listening", Server.StandardOutput.ReadLine());
            Mediator = new UnityContainer().AddNewExtension<MultiTenantExtension>().Resolve<IMediator>();
        }

        public void Dispose()
        {
            Server.Kill();
            Server.WaitForExit();
        }

        [Fact]
        public async Task TheLicenceServerRefusalReachesTheCaller()
        {
            var key = await Assert.ThrowsAsync<FaultException>(() => Mediator.Send(new GenerateMachineKeyCommand.Request()));
            Assert.Equal("LicenseRefused", key.Code.Name);

            var search = await Assert.ThrowsAsync<FaultException>(() => Mediator.Send(new TenantLicenseListQuery.Request { TenantId = 7, PageSize = 10, ColumnOrder = "id" }));
            Assert.Equal("LicenseRefused", search.Code.Name);
        }
    }
}
