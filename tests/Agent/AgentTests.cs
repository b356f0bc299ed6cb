/*
 * Starts the agent in this process once for the whole test class through xUnit's class fixture,
 * then checks it both through its own container (mediator and repositories) and over the network
 * through ConfigurationClient. The fixture finds a free loopback port by binding a TcpListener to
 * port 0 and releasing it, and gives the agent a fresh temporary folder named in
 * BACKEND_TEST_STATE. Because every test shares one fixture, they share one agent, one folder and
 * one registered server. The tests compare the stored server with /proc/meminfo and
 * /etc/os-release, read site changes back through ServerManager, and follow a service through its
 * status codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Web.Administration;
using Renlaza.Common.Entities;
using Renlaza.Configuration;
using Renlaza.Configuration.Server.Commands;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Entities;
using Renlaza.Multitenant.Server.Repositories;
using Unity;
using Xunit;

namespace Renlaza.Tests.Agent
{
    /// <summary>The agent started in this process on a free port; the stand-ins' state in a temporary folder (BACKEND_TEST_STATE, see App.config).</summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Eight hex characters keep each run's server name distinct, so the registration
        /// assertions cannot match a server left by an earlier run.
        /// </summary>
        public readonly string Name = "agent-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public readonly string Url;

        public readonly ConfigurationWindowsService Agent;

        public AgentFixture()
        {
            TestDatabase.Configure();
            Directory.CreateDirectory(Folder);
            // Set before Start is called, so the folder is already named when the agent comes up.
            Environment.SetEnvironmentVariable("BACKEND_TEST_STATE", Folder);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the operating system choose a free port; the listener is stopped right
            // after so the agent can bind that same port.
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/Configuration";
            listener.Stop();
            // A constructor cannot await, so the start is waited on synchronously and a failure
            // aborts the fixture.
            Agent = ConfigurationWindowsService.Start(Name, Url, Path.Combine(Folder, "server.xml")).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Agent.Dispose();
            // Runs after the agent is disposed, and is recursive because the tests write files
            // such as worker.exe into the folder.
            Directory.Delete(Folder, true);
        }
    }

    public class AgentTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture Fixture;

        private readonly ConfigurationClient Client;

        public AgentTests(AgentFixture fixture)
        {
            Fixture = fixture;
            Client = new ConfigurationClient(fixture.Url);
        }

        [Fact]
        public async Task RegistersThisMachineWithItsSiteAsWebRole()
        {
            var container = Fixture.Agent.Container;
            var register = await container.Resolve<IMediator>().Send(new GetServerRegisterCommand.Request());
            Assert.Equal(Fixture.Agent.ServerId, register.ServerId);
            Assert.Equal(Fixture.Name, register.ServerName);

            var server = await container.Resolve<IServerRepository>().Get(Fixture.Agent.ServerId);
            // Expected bytes: a first line such as "MemTotal:       16314560 kB" split on spaces
            // and reversed starts "kB", "16314560", so skipping one gives 16314560, and times 1024
            // gives 16706109440.
            Assert.Equal(long.Parse(File.ReadLines("/proc/meminfo").First().Split(' ').Reverse().Skip(1).First()) * 1024, server.MemTotal);
            Assert.Equal(Environment.ProcessorCount, server.LogicalProcessors);
            // Checks only that the stored name appears somewhere in the file, not which field it
            // came from.
            Assert.Contains(server.OsName, File.ReadAllText("/etc/os-release"));
            Assert.Equal(Fixture.Url, server.UrlAgent);

            var role = await container.Resolve<IServerRoleRepository>().GetRole(server.Id, ServerType.WebServer);
            var site = Assert.Single(await container.Resolve<IWebSiteRepository>().ListByServerRole(role.Id));
            // Exactly one site must be linked to the web role, and it must be the default site
            // with the default pool.
            Assert.Equal("Default Web Site/DefaultAppPool", site.Name + "/" + site.DefaultPoolName);
        }

        [Fact]
        public async Task CreatesAndRemovesATenantWebApplication()
        {
            var config = new WebSiteConfig { Name = "aml", Path = "/srv/acme/aml", PoolName = "AcmePool", SiteName = "Default Web Site", TenantAlias = "acme" };
            await Client.Invoke(x => x.CreateWebSite(config));

            var site = new ServerManager().Sites.Single(s => s.Name == config.SiteName);
            // The tenant alias becomes a virtual directory "/acme" on the root application, and
            // the application itself sits at "/acme/aml", alias then name.
            Assert.Contains(site.Applications["/"].VirtualDirectories, d => d.Path == "/acme");
            Assert.Equal("AcmePool", site.Applications["/acme/aml"].ApplicationPoolName);
            Assert.Equal("/srv/acme/aml", site.Applications["/acme/aml"].VirtualDirectories.Single().PhysicalPath);

            await Client.Invoke(x => x.RemoveWebSite(config));
            site = new ServerManager().Sites.Single(s => s.Name == config.SiteName);
            // Reading the manager again after removal must give no application at that path and no
            // alias directory.
            Assert.Null(site.Applications["/acme/aml"]);
            Assert.DoesNotContain(site.Applications["/"].VirtualDirectories, d => d.Path == "/acme");

            config.SiteName = "No Such Site";
            // The fault's message carries only the error code, here SiteNotFound.
            Assert.Equal("SiteNotFound", (await Assert.ThrowsAsync<FaultException>(() => Client.Invoke(x => x.CreateWebSite(config)))).Message);
        }

        [Fact]
        public async Task InstallsStartsPausesStopsAndRemovesAWindowsService()
        {
            // An empty file is enough: creation checks that the executable exists, as the
            // MissingExecutable case at the end shows.
            File.WriteAllText(Path.Combine(Fixture.Folder, "worker.exe"), "");
            var config = new WindowsServiceConfig { Name = "acme-worker", DisplayName = "Acme worker", FileName = "worker.exe", Parameters = "-a 1", Path = Fixture.Folder };
            // Asks for one name and reads that name's entry from the dictionary the agent returns.
            Func<Task<int>> status = async () => (await Client.Invoke(x => x.GetServicesStatus(new List<string> { config.Name })))[config.Name];

            await Client.Invoke(x => x.CreateWindowsService(config));
            // These follow the Windows service states: 4 running, 7 paused, 1 stopped; 0 is what
            // the agent reports once the service is removed.
            Assert.Equal(4, await status());
            await Client.Invoke(x => x.PauseWindowsService(config.Name));
            Assert.Equal(7, await status());
            await Client.Invoke(x => x.StopWindowsService(config.Name));
            Assert.Equal(1, await status());
            await Client.Invoke(x => x.StartWindowsService(config.Name));
            Assert.Equal(4, await status());
            await Client.Invoke(x => x.RemoveWindowsService(config.Name));
            Assert.Equal(0, await status());

            config.FileName = "missing.exe";
            Assert.Equal("MissingExecutable", (await Assert.ThrowsAsync<FaultException>(() => Client.Invoke(x => x.CreateWindowsService(config)))).Message);
        }
    }
}
