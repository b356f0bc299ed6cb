/*
 * Runs the server commands and queries end to end by sending requests through the MediatR mediator
 * from a Unity container, against the database that TestDatabase selects. Each test makes its own
 * server with NewServer, which stores the row through the repository and then gives it a web role
 * with sites. Roles builds SetRolesCommand requests. The tests read results back both through
 * queries and straight from repositories. Parallel runs are turned off for the assembly, and
 * random server names keep rows left by other tests from matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Queries;
using Renlaza.Multitenant.Server.Repositories;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlaza.Tests.Servers
{
    /// <summary>
    /// The servers part's jobs through MediatR, with the container joined as the programs join it.
    /// </summary>
    public class ServerJobsTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh container;
        /// repositories are resolved from it to check stored rows beside what the mediator returns.
        /// </summary>
        private readonly IUnityContainer Container;

        private readonly IMediator Mediator;

        public ServerJobsTests()
        {
            // This runs before the container is built, so the connection string already points at
            // the harness database when registered types are resolved.
            TestDatabase.Configure();
            Container = new UnityContainer().AddNewExtension<MultitenantCommonContainerExtension>();
            Mediator = Container.Resolve<IMediator>();
        }

        private async Task<ServerInfo> NewServer(params string[] sites)
        {
            // The "N" format gives 32 hex digits with no dashes, so the name is "srv-" plus eight
            // of them, e.g. "srv-3f9a0c1b"; tests later search on that part.
            var server = new ServerInfo { Name = "srv-" + Guid.NewGuid().ToString("N").Substring(0, 8), OsName = "Debian", UrlAgent = "http://127.0.0.1:1/agent" };
            await Container.Resolve<IServerRepository>().Create(server);
            // The command uses server.Id, so it is sent only after Create has run. The first site
            // becomes the default (i == 0), and each pool is named after its site, e.g. "Intranet"
            // gives "IntranetPool".
            await Mediator.Send(new SetWebRoleCommand.Request
            {
                ServerId = server.Id,
                WebSites = sites.Select((x, i) => new SetWebRoleCommand.SiteRequestInfo { SiteName = x, DefaultPoolName = x + "Pool", IsDefault = i == 0 }).ToList()
            });
            return server;
        }

        private static SetRolesCommand.Request Roles(int serverId, string webVersion, string serviceVersion)
        {
            // A null version gives an empty list, so a caller can drop that role: Roles(id, "1.0",
            // null) yields one AML web entry and no Windows entries.
            return new SetRolesCommand.Request
            {
                ServerId = serverId,
                Web = webVersion == null ? new List<SetRolesCommand.RequestInfo>() : new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.AML, Path = "/srv/aml", Version = webVersion } },
                Windows = serviceVersion == null ? new List<SetRolesCommand.RequestInfo>() : new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.Control, Path = "/srv/control", Version = serviceVersion } }
            };
        }

        [Fact]
        public async Task SetRolesThenGetRolesReadsThemBack()
        {
            var server = await NewServer("Default Web Site");

            Assert.True(await Mediator.Send(Roles(server.Id, "1.0", "2.0")));
            var roles = await Mediator.Send(new GetServerRolesQuery.Request { ServerId = server.Id });

            Assert.True(roles.WebRole);
            Assert.True(roles.ServiceRole);
            // Neither request set a database role, so it is expected to stay off.
            Assert.False(roles.DatabaseRole);
            var console = Assert.Single(roles.WebConsoles);
            Assert.Equal(ApplicationCode.AML, console.Application);
            Assert.Equal("AML", console.ApplicationName);
            Assert.Equal("/srv/aml", console.Path);
            Assert.Equal("1.0", console.Version);
            Assert.Equal("2.0", Assert.Single(roles.Services).Version);
        }

        [Fact]
        public async Task SetRolesAddsUpdatesAndRemovesSetupApplications()
        {
            var server = await NewServer("Default Web Site");
            await Mediator.Send(Roles(server.Id, "1.0", "2.0"));

            // The second request replaces the whole set: AML keeps its version with a new path,
            // AFI is added, and the empty Windows list is expected to remove the service role.
            var request = Roles(server.Id, "1.0", null);
            request.Web[0].Path = "/srv/aml-moved";
            request.Web.Add(new SetRolesCommand.RequestInfo { Application = ApplicationCode.AFI, Path = "/srv/afi", Version = "3.1" });
            await Mediator.Send(request);
            var roles = await Mediator.Send(new GetServerRolesQuery.Request { ServerId = server.Id });

            Assert.False(roles.ServiceRole);
            Assert.Empty(roles.Services);
            // Sorting the formatted strings makes the check independent of the order the query
            // returns.
            Assert.Equal(new[] { "AFI 3.1 /srv/afi", "AML 1.0 /srv/aml-moved" }, roles.WebConsoles.Select(x => $"{x.Application} {x.Version} {x.Path}").OrderBy(x => x));
        }

        [Fact]
        public async Task SetWebRoleAddsUpdatesAndRemovesSitesAndPools()
        {
            var server = await NewServer("Default Web Site", "Intranet");
            // Sites and pools are listed by role id, not server id, so the web role's id is read
            // first.
            var roleId = (await Container.Resolve<IServerRoleRepository>().GetRole(server.Id, ServerType.WebServer)).Id;

            // "Default Web Site" is left out, Intranet becomes the default and Extranet is added;
            // both name SharedPool, so exactly one pool is expected.
            await Mediator.Send(new SetWebRoleCommand.Request
            {
                ServerId = server.Id,
                WebSites = new List<SetWebRoleCommand.SiteRequestInfo>
                {
                    new SetWebRoleCommand.SiteRequestInfo { SiteName = "Intranet", DefaultPoolName = "SharedPool", IsDefault = true },
                    new SetWebRoleCommand.SiteRequestInfo { SiteName = "Extranet", DefaultPoolName = "SharedPool" }
                }
            });

            var sites = await Container.Resolve<IWebSiteRepository>().ListByServerRole(roleId);
            Assert.Equal(new[] { "Extranet False SharedPool", "Intranet True SharedPool" }, sites.Select(x => $"{x.Name} {x.IsDefault} {x.DefaultPoolName}").OrderBy(x => x));
            Assert.Equal("Intranet", await Container.Resolve<IWebSiteRepository>().GetDefault(roleId));
            Assert.Equal(new[] { "SharedPool" }, (await Container.Resolve<IAppPoolRepository>().ListByServerRole(roleId)).Select(x => x.Name));

            // An empty site list is expected to remove the web role itself, not just its sites.
            await Mediator.Send(new SetWebRoleCommand.Request { ServerId = server.Id, WebSites = new List<SetWebRoleCommand.SiteRequestInfo>() });
            Assert.Null(await Container.Resolve<IServerRoleRepository>().GetRole(server.Id, ServerType.WebServer));
        }

        [Fact]
        public async Task SearchFindsServersByTextAndAnEmptySearchListsAll()
        {
            var server = await NewServer("Default Web Site");
            await NewServer("Default Web Site");

            // For "srv-3f9a0c1b" the search is "3F9A0C1B": the upper-cased name without its "SRV-"
            // prefix, so a case-insensitive partial match is expected.
            var found = await Mediator.Send(new ServerListQuery.Request { Search = server.Name.ToUpper().Substring(4) });
            // With PageSize 1, Count is expected to hold the total across pages (at least the two
            // servers made here) while Data holds one page.
            var all = await Mediator.Send(new ServerListQuery.Request { Search = "", PageSize = 1, ColumnOrder = "name" });

            Assert.Equal(server.Name, Assert.Single(found.Data).Name);
            // The role type is compared with the enum member's name.
            Assert.Equal(ServerType.WebServer.ToString(), Assert.Single(found.Data[0].Roles).Type);
            Assert.True(all.Count >= 2);
            Assert.Single(all.Data);
        }

        [Fact]
        public async Task DeleteRemovesTheServerAndAMissingServerIsAnError()
        {
            var server = await NewServer("Default Web Site");

            await Mediator.Send(new DeleteServerCommand.Request { Id = server.Id });

            Assert.Null(await Container.Resolve<IServerRepository>().Get(server.Id));
            // A second delete of the same id is expected to fail with the "ServerNotFound" code,
            // and reading roles of the deleted server is also expected to throw.
            var error = await Assert.ThrowsAsync<GeneralException>(() => Mediator.Send(new DeleteServerCommand.Request { Id = server.Id }));
            Assert.Equal("ServerNotFound", error.Code);
            await Assert.ThrowsAsync<GeneralException>(() => Mediator.Send(new GetServerRolesQuery.Request { ServerId = server.Id }));
        }

        [Fact]
        public async Task SetupConfigurationListsApplicationVersionsAndServiceVersions()
        {
            var server = await NewServer("Default Web Site");
            await Mediator.Send(Roles(server.Id, "7.1", "8.2"));

            var applications = await Mediator.Send(new GetApplicationsQuery.Request());
            var serviceVersions = await Mediator.Send(new GetWindowsServicesVersionsQuery.Request());

            Assert.Contains("7.1", applications.Single(x => x.Id == ApplicationCode.AML).Versions);
            // Control was given only as a Windows entry, so it is not expected among the
            // applications; its version is expected in the service versions instead.
            Assert.DoesNotContain(applications, x => x.Id == ApplicationCode.Control);
            Assert.Contains("8.2", serviceVersions);
        }

        [Fact]
        public async Task WebServersOfAnApplicationVersionComeWithTheirSitesAndPools()
        {
            var server = await NewServer("Default Web Site", "Intranet");
            await Mediator.Send(Roles(server.Id, "5.5", null));

            var servers = await Mediator.Send(new GetWebApplicationsServerQuery.Request { Application = ApplicationCode.AML, Version = "5.5" });

            var web = Assert.Single(servers);
            Assert.Equal(server.Name, web.ServerName);
            // IsDafault is the member name as it stands. Pool names follow NewServer, so "Default
            // Web Site" gives "Default Web SitePool".
            Assert.Equal(new[] { "Default Web Site True", "Intranet False" }, web.WebSites.Select(x => $"{x.Name} {x.IsDafault}").OrderBy(x => x));
            Assert.Equal(new[] { "Default Web SitePool True", "IntranetPool False" }, web.Pools.Select(x => $"{x.Name} {x.IsDafault}").OrderBy(x => x));
        }

        [Fact]
        public async Task WindowsServiceServersOfAVersion()
        {
            var server = await NewServer("Default Web Site");
            await Mediator.Send(Roles(server.Id, null, "9.3"));

            var servers = await Mediator.Send(new GetServiceServersQuery.Request { Version = "9.3" });

            var found = Assert.Single(servers);
            Assert.Equal(server.Id, found.Id);
            // RoleId is expected to be the server's WindowsServer role, not its web role.
            Assert.Equal((await Container.Resolve<IServerRoleRepository>().GetRole(server.Id, ServerType.WindowsServer)).Id, found.RoleId);
        }
    }
}
