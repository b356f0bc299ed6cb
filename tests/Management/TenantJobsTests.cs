/*
 * Tests the tenant, server-role and database-package jobs in process through MediatR, with a new
 * container for each test instance. NewTenant and Connection fill requests so a tenant points at
 * the harness's PostgreSQL database, and other test classes reuse them. NewServerRoles registers a
 * server with web and Windows roles and reads their ids straight from the SERVER_ROLE table;
 * Package builds minimal zip packages. Aliases, server names and versions are random, so runs
 * against the same database do not clash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MediatR;
using Npgsql;
using Renlaza.ADBT.Exceptions;
using Renlaza.Common.Data;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Repositories;
using Renlaza.MultiTenant;
using Renlaza.MultiTenant.Databases.Commands;
using Renlaza.MultiTenant.Databases.Queries;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Commands;
using Renlaza.MultiTenant.Tenants.Queries;
using Renlaza.MultiTenant.Tenants.Repositories;
using Unity;
using Xunit;

namespace Renlaza.Tests.Management
{
    /// <summary>
    /// The tenants part's jobs through MediatR, with the container joined by MultiTenantExtension.
    /// </summary>
    public class TenantJobsTests
    {
        private readonly IUnityContainer Container;

        private readonly IMediator Mediator;

        public TenantJobsTests()
        {
            TestDatabase.Configure();
            Container = new UnityContainer().AddNewExtension<MultiTenantExtension>();
            Mediator = Container.Resolve<IMediator>();
        }

        /// <summary>A tenant whose database is the harness's own.</summary>
        internal static T NewTenant<T>(T request, string password = null) where T : TenantRequest
        {
            // The alias is "t" plus ten hex digits of a fresh GUID, so each call makes a new
            // tenant.
            request.Alias = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
            request.Name = "Tenant " + request.Alias;
            request.ContactName = "Ana Ruiz";
            request.ContactPhone = "555-0101";
            return Connection(request, password);
        }

        internal static T Connection<T>(T request, string password = null) where T : ConnectionStringRequest
        {
            var db = new NpgsqlConnectionStringBuilder(TestDatabase.ConnectionString);
            // Server is written as host:port, for example localhost:5432.
            request.Server = db.Host + ":" + db.Port;
            // The schema defaults to the harness's database name; callers that use a database of
            // their own override it.
            request.Schema = db.Database;
            request.UserName = db.Username;
            // Null takes the harness's password, but an explicit empty string is kept: with an
            // existing tenant's id, the update and connection tests show the stored password is
            // then kept or used.
            request.Password = password ?? db.Password;
            request.Provider = "PostgreSQL";
            request.TrustServerCertificate = true;
            return request;
        }

        private async Task<int> Create() => await Mediator.Send(NewTenant(new CreateTenantCommand.Request()));

        [Fact]
        public async Task CreateThenGetReadsTheTenantBack()
        {
            var request = NewTenant(new CreateTenantCommand.Request());
            var id = await Mediator.Send(request);

            var tenant = await Mediator.Send(new TenantQuery.Request { Id = id });
            Assert.Equal(request.Alias, tenant.Alias);
            Assert.Equal(request.Server, tenant.Server);
            Assert.Equal("PostgreSQL", tenant.Provider);
            Assert.Equal(TenantStatusCode.New, tenant.Status);
            Assert.False(tenant.Encrypt);
            Assert.True(tenant.TrustServerCertificate);
            // The password read back through the repository equals the one sent.
            Assert.Equal(request.Password, (await Container.Resolve<ITenantRepository>().Find(id)).Password);
        }

        [Fact]
        public async Task CreatingATenantWhoseAliasExistsIsRefused()
        {
            var request = NewTenant(new CreateTenantCommand.Request());
            await Mediator.Send(request);

            // Sending the same request twice makes the second fail with code Exists.
            var error = await Assert.ThrowsAsync<DataAccessException>(() => Mediator.Send(request));
            Assert.Equal(DataAccessException.CodeEnum.Exists, error.Code);
        }

        [Fact]
        public async Task UpdateChangesTheTenantButNotItsAlias()
        {
            var id = await Create();
            var tenant = await Mediator.Send(new TenantQuery.Request { Id = id });
            // An empty password with the tenant's id leaves the stored password as it was, as the
            // check after the update shows.
            var update = NewTenant(new UpdateTenantCommand.Request { Id = id }, password: "");
            update.Alias = tenant.Alias;
            update.Name = "Renamed";

            Assert.Equal(id, await Mediator.Send(update));
            var read = await Container.Resolve<ITenantRepository>().Find(id);
            Assert.Equal("Renamed", read.Name);
            Assert.Equal(new NpgsqlConnectionStringBuilder(TestDatabase.ConnectionString).Password, read.Password);

            update.Alias = "other" + tenant.Alias;
            // Changing the alias on update is refused with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => Mediator.Send(update));
        }

        [Fact]
        public async Task ListAndAutoCompleteFindTheTenant()
        {
            var id = await Create();
            var alias = (await Mediator.Send(new TenantQuery.Request { Id = id })).Alias;

            // The upper-cased alias still finds the tenant, as the only match.
            var list = await Mediator.Send(new TenantListQuery.Request { Search = alias.ToUpper(), PageSize = 10, ColumnOrder = "alias" });
            Assert.Equal(1, list.Count);
            Assert.Equal(id, Assert.Single(list.Data).Id);

            // The first eight characters of the alias, "t" and seven hex digits, act as the
            // prefix; the result must hold the pair of id and alias.
            var found = await Mediator.Send(new TenantAutoCompleteQuery.Request { Search = alias.Substring(0, 8) });
            Assert.Contains(found, x => x.Key == id.ToString() && x.Value == alias);
        }

        [Fact]
        public async Task TestConnectionWithAGoodAndAWrongPassword()
        {
            // Full credentials from the harness connect.
            var good = Connection(new TestConnectionCommand.Request());
            Assert.True(await Mediator.Send(good));

            var id = await Create();
            // With a tenant's id and an empty password, the test uses that tenant's stored
            // password.
            var stored = Connection(new TestConnectionCommand.Request { Id = id }, password: "");
            Assert.True(await Mediator.Send(stored));

            var wrong = Connection(new TestConnectionCommand.Request(), password: "wrong");
            await Assert.ThrowsAsync<PostgresException>(() => Mediator.Send(wrong));
            // A wrong password raises PostgresException, and the request's password has then been
            // masked as *****.
            Assert.Equal("*****", wrong.Password);
        }

        private async Task<(int web, int service)> NewServerRoles()
        {
            var server = new ServerInfo { Name = "srv-" + Guid.NewGuid().ToString("N").Substring(0, 8), UrlAgent = "http://127.0.0.1:1/agent" };
            await Container.Resolve<IServerRepository>().Create(server);
            // The web role's default site uses the pool TenantsPool, which each tenant web site
            // created later inherits.
            await Mediator.Send(new SetWebRoleCommand.Request
            {
                ServerId = server.Id,
                WebSites = new List<SetWebRoleCommand.SiteRequestInfo> { new SetWebRoleCommand.SiteRequestInfo { SiteName = "Default Web Site", DefaultPoolName = "TenantsPool", IsDefault = true } }
            });
            await Mediator.Send(new SetRolesCommand.Request
            {
                ServerId = server.Id,
                Web = new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.AML, Path = "/srv/aml", Version = "1.0" } },
                Windows = new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.Control, Path = "/srv/control", Version = "2.0" } }
            });
            var roles = await Mediator.Send(new Renlaza.Multitenant.Server.Queries.GetServerRolesQuery.Request { ServerId = server.Id });
            using (var connection = new NpgsqlConnection(TestDatabase.ConnectionString))
            {
                connection.Open();
                // SERO_TYPE holds ServerType values; for each type the last row read wins, and a
                // type with no row makes the lookup throw KeyNotFoundException.
                var command = new NpgsqlCommand("SELECT \"SERO_TYPE\", \"SERO_ID\" FROM multitenant.\"SERVER_ROLE\" WHERE \"SERO_SERVER_ID\" = @id", connection);
                command.Parameters.AddWithValue("id", server.Id);
                var ids = new Dictionary<int, int>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) ids[reader.GetInt32(0)] = reader.GetInt32(1);
                }
                return (ids[(int)ServerType.WebServer], ids[(int)ServerType.WindowsServer]);
            }
        }

        /// <summary>
        /// AML on the web role at 1.0, service 2.0 and database 1.0.0; only the action differs
        /// between install and removal.
        /// </summary>
        private SetTenantConfiguration.Request Applications(int tenantId, ObjectAction action, (int web, int service) roles)
        {
            return new SetTenantConfiguration.Request
            {
                TenantId = tenantId,
                ServiceRoleId = roles.service,
                ServiceVersion = "2.0",
                DatabaseVersion = "1.0.0",
                Applications = new List<SetTenantConfiguration.RequestInfo> { new SetTenantConfiguration.RequestInfo { Action = action, Application = ApplicationCode.AML, ServerRoleId = roles.web, Version = "1.0" } }
            };
        }

        [Fact]
        public async Task SetApplicationsInstallsThenRemovesWithTheCommonServices()
        {
            var id = await Create();
            var roles = await NewServerRoles();
            var query = Container.Resolve<ITenantQueryRepository>();

            // Adding AML creates two web sites, aml and amlapi, in Install status, and two
            // services: one for the application and a common one.
            Assert.Equal(id, await Mediator.Send(Applications(id, ObjectAction.Add, roles)));

            var sites = await query.GetWebSites(id);
            Assert.Equal(new[] { "aml", "amlapi" }, sites.Select(x => x.Name).OrderBy(x => x));
            Assert.All(sites, x => Assert.Equal(DeployResourceStatus.Install, x.DeployStatus));
            Assert.All(sites, x => Assert.Equal("TenantsPool", x.PoolName));
            var services = await query.GetServices(id);
            Assert.Equal(2, services.Count);
            var common = Assert.Single(services, x => x.Application == ApplicationCode.Server);
            var alias = (await Mediator.Send(new TenantQuery.Request { Id = id })).Alias;
            Assert.Equal(alias + "CommonService", common.Name);
            // The common service is named alias plus CommonService and takes "-tenant" and the
            // tenant's id as parameters.
            Assert.Equal("-tenant " + id, common.Parameters);

            var installed = await Mediator.Send(new TenantInstalledApplicationsQuery.Request { Id = id });
            var app = Assert.Single(installed.Applications);
            Assert.Equal("AML", app.ApplicationName);
            Assert.Equal(roles.web, app.ServerRoleId);
            Assert.Equal(DatabaseProviderCode.PostgreSQL, installed.Provider);
            Assert.Equal("1.0.0", installed.DatabaseTargetVersion);
            // No deploy has run, so the current version is null while the target is 1.0.0.
            Assert.Null(installed.DatabaseCurrentVersion);

            var configuration = await Mediator.Send(new TenantConfigurationQuery.Request { Id = id });
            // The configuration lists AML first, then Server.
            Assert.Equal(new[] { "AML", "Server" }, configuration.Applications.Select(x => x.Id.ToString()));
            Assert.Equal(2, configuration.Applications[0].WebSites.Count);
            Assert.Equal(DeployResourceStatus.Install, configuration.Database.DeployStatus);

            // Removal marks the tenant's web sites and services with Remove status.
            Assert.Equal(id, await Mediator.Send(Applications(id, ObjectAction.Remove, roles)));

            Assert.All(await query.GetWebSites(id), x => Assert.Equal(DeployResourceStatus.Remove, x.DeployStatus));
            Assert.All(await query.GetServices(id), x => Assert.Equal(DeployResourceStatus.Remove, x.DeployStatus));
        }

        internal static MemoryStream Package(string version, string dependency, params string[] scripts)
        {
            var data = new MemoryStream();
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                // The manifest has a fixed release date and one initial section listing the given
                // paths; a null dependency leaves the dependency key out.
                var manifest = $"{{\"provider\":\"PostgreSQL\",\"version\":\"{version}\",\"releaseDate\":\"2024-03-01T10:00:00Z\","
                    + (dependency == null ? "" : $"\"dependency\":\"{dependency}\",")
                    + $"\"initial\":{{\"scripts\":[{string.Join(",", scripts.Select(x => "\"" + x + "\""))}]}}}}";
                foreach (var entry in new[] { "manifest.json" }.Concat(scripts))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entry).Open(), Encoding.UTF8))
                    {
                        // Every script entry gets the same CREATE TABLE body.
                        writer.Write(entry == "manifest.json" ? manifest : "CREATE TABLE sample (id int);");
                    }
                }
            }
            // Rewound so the reader of the package starts at its first byte.
            data.Position = 0;
            return data;
        }

        [Fact]
        public async Task UploadAPackageThenListDetailAndDownloadIt()
        {
            var version = "9." + Guid.NewGuid().GetHashCode().ToString("x");
            var package = Package(version, null, "initial/001.sql");
            // The file name sent is p.zip, but the detail reports the version plus .zip.
            Assert.True(await Mediator.Send(new AddDatabaseVersionCommand.Request { File = package, FileName = "p.zip" }));

            var list = await Mediator.Send(new DatabaseVersionListQuery.Request { Search = version, PageSize = 10, ColumnOrder = "version" });
            Assert.Equal(version, Assert.Single(list.Data).Version);

            var detail = await Mediator.Send(new GetDatabaseVersionDetailQuery.Request { Provider = DatabaseProviderCode.PostgreSQL, Version = version });
            Assert.Equal(new[] { "initial/001.sql" }, detail.Initial.Scripts);
            Assert.Equal(version + ".zip", detail.FileName);
            // The stored size equals the uploaded length, and the download returns the same bytes.
            Assert.Equal(package.Length, detail.FileSize);

            var download = await Mediator.Send(new GetDatabaseVersionPackageQuery.Request { Provider = DatabaseProviderCode.PostgreSQL, Version = version });
            Assert.Equal(package.ToArray(), ((MemoryStream)download.Stream).ToArray());

            var next = Package(version + ".1", version, "initial/002.sql");
            Assert.True(await Mediator.Send(new AddDatabaseVersionCommand.Request { File = next }));
            // A package whose dependency is the first version records the first's id as its
            // DependencyId.
            Assert.Equal(detail.Id, (await Mediator.Send(new GetDatabaseVersionDetailQuery.Request { Provider = DatabaseProviderCode.PostgreSQL, Version = version + ".1" })).DependencyId);
        }

        [Fact]
        public async Task APackageWhoseDependencyIsMissingIsRefused()
        {
            var version = "8." + Guid.NewGuid().GetHashCode().ToString("x");
            var error = await Assert.ThrowsAsync<GeneralException>(() => Mediator.Send(new AddDatabaseVersionCommand.Request { File = Package(version, "0.0.missing", "a.sql") }));
            // The GeneralException wraps a DatabaseToolsException whose code is
            // UpdatePackageDependecyNotFound.
            Assert.Equal(DatabaseToolsExceptionCode.UpdatePackageDependecyNotFound, Assert.IsType<DatabaseToolsException>(error.InnerException).Code);
            // Nothing is stored for the refused package, so its detail query returns null.
            Assert.Null(await Mediator.Send(new GetDatabaseVersionDetailQuery.Request { Provider = DatabaseProviderCode.PostgreSQL, Version = version }));
        }
    }
}
