/*
 * Runs tenant deploys in process through MediatR against a running agent and checks the results in
 * PostgreSQL, IIS and the tenant's stored status. Each test uploads packages built by Package,
 * creates a tenant with its own database through Tenant, then calls Deploy, which starts the work,
 * waits on Worker and reads the tenant back. Package, Sql and Executables are internal so the HTTP
 * deploy test reuses them. Releases is static, so release dates keep rising across every package
 * built in the test process, whichever class builds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Web.Administration;
using Npgsql;
using Renlaza.ADBT.DbDeployment.Factories;
using Renlaza.Common.Entities;
using Renlaza.Common.Modules;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Repositories;
using Renlaza.MultiTenant;
using Renlaza.MultiTenant.Databases.Commands;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Commands;
using Renlaza.MultiTenant.Tenants.Queries;
using Renlaza.MultiTenant.Tenants.Repositories;
using Renlaza.Tests.Agent;
using Renlaza.Tests.Management;
using Unity;
using Xunit;

namespace Renlaza.Tests.Deploy
{
    /// <summary>
    /// The tenant deploy (task 101, run by Worker) through MediatR with the container joined by MultiTenantExtension,
    /// against a running agent; each tenant's database is a database of its own on the harness's PostgreSQL.
    /// </summary>
    public class TenantDeployTests : IClassFixture<AgentFixture>
    {
        /// <summary>
        /// Counts the packages built; Interlocked keeps the values distinct when test classes run
        /// at the same time.
        /// </summary>
        private static int Releases;

        private readonly AgentFixture Agent;

        /// <summary>
        /// Each test instance builds its own container; the mediator and every repository used here
        /// are resolved from it.
        /// </summary>
        private readonly IUnityContainer Container = new UnityContainer().AddNewExtension<MultiTenantExtension>();

        private readonly IMediator Mediator;

        public TenantDeployTests(AgentFixture agent)
        {
            Agent = agent;
            Mediator = Container.Resolve<IMediator>();
        }

        internal static object Sql(string database, string sql)
        {
            // A null database means the backend database. Pooling off lets the connection really
            // close when disposed, and Enlist off keeps it out of any ambient transaction, where
            // CREATE DATABASE could not run.
            var builder = new NpgsqlConnectionStringBuilder(TestDatabase.ConnectionString) { Database = database ?? "backend", Pooling = false, Enlist = false };
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows; a count comes back as long, which is why callers compare with 0L, while
                // an int column comes back as int.
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
            }
        }

        /// <summary>The services' executables (catalogue file names) in the Windows role's folder.</summary>
        internal static void Executables(string folder)
        {
            // File.WriteAllText overwrites, so repeated calls leave the same two empty files.
            foreach (var name in new[] { "Renlaza.AML.Service.exe", "Renlaza.Server.Service.exe" }) File.WriteAllText(Path.Combine(folder, name), "");
        }

        /// <summary>A package (zip with manifest.json) released after the ones made before it.</summary>
        internal static MemoryStream Package(string version, string dependency, string initial, string incremental)
        {
            // Dates start from a fixed base and add one hour per package: the first package built
            // gets base plus one hour, the second base plus two, so a later upload always carries
            // a later release date.
            var release = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(Interlocked.Increment(ref Releases));
            // Scripts whose body is null are dropped, so a package built without an incremental
            // script holds only initial.sql.
            var files = new Dictionary<string, string> { { "initial.sql", initial }, { "incremental.sql", incremental } }.Where(x => x.Value != null).ToList();
            // The manifest has provider, version, a round-trip release date and dependency, then
            // one section per kept script named after the file without its extension, as in
            // "initial":{"scripts":["initial.sql"]}. A null dependency is written as an empty
            // string, not left out.
            var manifest = $"{{\"provider\":\"PostgreSQL\",\"version\":\"{version}\",\"releaseDate\":\"{release:o}\",\"dependency\":\"{dependency}\""
                + string.Concat(files.Select(x => $",\"{Path.GetFileNameWithoutExtension(x.Key)}\":{{\"scripts\":[\"{x.Key}\"]}}")) + "}";
            var data = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after disposing the archive, which finishes
            // writing the zip.
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                foreach (var file in files.Concat(new[] { new KeyValuePair<string, string>("manifest.json", manifest) }))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open(), Encoding.UTF8))
                    {
                        writer.Write(file.Value);
                    }
                }
            }
            // Rewound so the reader of the package starts at its first byte.
            data.Position = 0;
            return data;
        }

        private async Task<string> Upload(string dependency, string initial, string incremental = null)
        {
            // The version is "5." plus the hex of a GUID's hash code, so each upload is a new
            // version.
            var version = "5." + Guid.NewGuid().GetHashCode().ToString("x");
            Assert.True(await Mediator.Send(new AddDatabaseVersionCommand.Request { File = Package(version, dependency, initial, incremental) }));
            return version;
        }

        /// <summary>A tenant with its own database, the agent's server roles and, if asked, the application AML.</summary>
        private async Task<(int id, string alias)> Tenant(string version, bool application)
        {
            Executables(Agent.Folder);
            await Mediator.Send(new SetRolesCommand.Request
            {
                ServerId = Agent.Agent.ServerId,
                Web = new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.AML, Path = "/srv/aml", Version = "1.0" } },
                Windows = new List<SetRolesCommand.RequestInfo> { new SetRolesCommand.RequestInfo { Application = ApplicationCode.Control, Path = Agent.Folder, Version = "2.0" } }
            });
            var roles = Container.Resolve<IServerRoleRepository>();
            var request = TenantJobsTests.NewTenant(new CreateTenantCommand.Request());
            Sql(null, $"CREATE DATABASE \"{request.Alias}\"");
            // The schema is set to the alias, which is also the name of the database just created.
            request.Schema = request.Alias;
            var id = await Mediator.Send(request);
            var apps = new List<SetTenantConfiguration.RequestInfo>();
            // Without the application, apps stays empty and only the database version and services
            // are configured.
            if (application)
            {
                var web = await roles.GetRole(Agent.Agent.ServerId, ServerType.WebServer);
                apps.Add(new SetTenantConfiguration.RequestInfo { Action = ObjectAction.Add, Application = ApplicationCode.AML, ServerRoleId = web.Id, Version = "1.0" });
            }
            var windows = await roles.GetRole(Agent.Agent.ServerId, ServerType.WindowsServer);
            // SetTenantConfiguration answers with the tenant's id.
            Assert.Equal(id, await Mediator.Send(new SetTenantConfiguration.Request { TenantId = id, DatabaseVersion = version, ServiceRoleId = windows.Id, ServiceVersion = "2.0", Applications = apps }));
            return (id, request.Alias);
        }

        private async Task<TenantInfo> Deploy(int id, Func<Task> start = null)
        {
            // The default start is a deploy command; a caller may pass another, such as deleting
            // the tenant, and the same wait and read-back follow.
            await (start ?? (() => Mediator.Send(new CreateTenantDeployCommand.Request { TenantId = id })))();
            Assert.True(Worker.WaitAll(TimeSpan.FromMinutes(2)));
            // The tenant is read only after the worker has finished, so its status and errors
            // reflect the completed deploy.
            return await Container.Resolve<ITenantRepository>().Find(id);
        }

        /// <summary>
        /// Reads the version recorded in the tenant's database through the deploy client built from
        /// the tenant's connection string and schema.
        /// </summary>
        private string Version(TenantInfo tenant) => Container.Resolve<IDbClientFactory>().Create(tenant.ConnectionString, tenant.Schema).GetVersion();

        /// <summary>
        /// A new ServerManager on each call reads the current IIS configuration, so changes made by
        /// the agent are seen.
        /// </summary>
        private static Application WebApplication(string path) => new ServerManager().Sites.Single(s => s.Name == "Default Web Site").Applications[path];

        [Fact]
        public async Task DeploysTheDatabaseWebApplicationsAndServicesThroughTheAgent()
        {
            var v1 = await Upload(null, "CREATE TABLE sample (id int);");
            var v2 = await Upload(v1, "CREATE TABLE sample (id int, name text);", "ALTER TABLE sample ADD name text;");
            var (id, alias) = await Tenant(v2, true);

            var tenant = await Deploy(id);
            Assert.Equal(TenantStatusCode.Ready, tenant.Status);
            Assert.Equal(v2, Version(tenant));
            Assert.Equal(0L, Sql(alias, $"SELECT count(name) FROM \"{alias}\".sample"));
            // The tenant's aml application maps to an aml folder under the web role's path
            // /srv/aml.
            Assert.Equal("/srv/aml/aml", WebApplication($"/{alias}/aml").VirtualDirectories.Single().PhysicalPath);
            Assert.NotNull(WebApplication($"/{alias}/amlapi"));

            var services = await Mediator.Send(new TenantGetServiceStatusQuery.Request { Id = id });
            Assert.Equal(new[] { alias + "AmlService", alias + "CommonService" }, services.Select(x => x.Name).OrderBy(x => x));
            Assert.All(services, x => Assert.Equal(WindowsServiceStatusCode.Running, x.Status));
        }

        [Fact]
        public async Task AFailingScriptLeavesAnErrorThatTheNextDeployRetries()
        {
            var v1 = await Upload(null, "CREATE TABLE sample (id int);");
            var (id, alias) = await Tenant(v1, false);
            Assert.Equal(TenantStatusCode.Ready, (await Deploy(id)).Status);

            // v2's incremental script reads from a table seed that does not exist yet, so
            // upgrading from v1 fails.
            var v2 = await Upload(v1, "CREATE TABLE sample (id int);", "INSERT INTO sample SELECT id FROM seed;");
            // Only the database version changes; the empty list adds no applications.
            await Mediator.Send(new SetTenantConfiguration.Request { TenantId = id, DatabaseVersion = v2, Applications = new List<SetTenantConfiguration.RequestInfo>() });
            var failed = await Deploy(id);
            Assert.Equal(TenantStatusCode.WithError, failed.Status);
            Assert.Contains("\"seed\" does not exist", failed.DbError);
            // The failed script leaves the version recorded in the tenant's database at v1.
            Assert.Equal(v1, Version(failed));
            // The tenant's newest deploy action, by highest ID, must hold InstallFailed.
            Assert.Equal((int)DeployResourceStatus.InstallFailed, Sql(null, $"SELECT \"DEPLOY_STATUS\" FROM multitenant.\"TENANT_DEPLOY_ACTION\" WHERE \"TENANT_ID\" = {id} ORDER BY \"ID\" DESC LIMIT 1"));

            // A seed table with one row whose id is 7 lets the same incremental script run on the
            // retry, so sample then holds that row.
            Sql(alias, "CREATE TABLE public.seed AS SELECT 7 AS id");
            var retried = await Deploy(id);
            Assert.Equal(TenantStatusCode.Ready, retried.Status);
            // A successful deploy clears the earlier database error.
            Assert.Null(retried.DbError);
            Assert.Equal(v2, Version(retried));
            Assert.Equal(7, Sql(alias, $"SELECT id FROM \"{alias}\".sample"));
        }

        [Fact]
        public async Task DeletingATenantRemovesItsApplicationsAndServicesThenAsksTheLicenceServer()
        {
            var (id, alias) = await Tenant(await Upload(null, "CREATE TABLE sample (id int);"), true);
            Assert.Equal(TenantStatusCode.Ready, (await Deploy(id)).Status);
            // The service names are kept before the delete so the agent can be asked about them
            // afterwards.
            var names = (await Container.Resolve<ITenantQueryRepository>().GetServices(id)).Select(x => x.Name).ToList();
            Assert.NotNull(WebApplication($"/{alias}/aml"));

            // The tenant itself goes only once the licence server drops its licences: its stand-in refuses, and the deploy ends with an error.
            Assert.Equal(TenantStatusCode.WithError, (await Deploy(id, () => Mediator.Send(new DeleteTenantCommand.Request { Id = id }))).Status);
            Assert.Null(WebApplication($"/{alias}/aml"));
            Assert.Null(WebApplication($"/{alias}/amlapi"));
            // The agent is asked directly through ConfigurationClient, and each saved service must
            // report status 0.
            var status = await new ConfigurationClient(Agent.Url).Invoke(x => x.GetServicesStatus(names));
            Assert.All(names, x => Assert.Equal(0, status[x]));
            // The tenant's web site records are gone along with the IIS applications.
            Assert.Empty(await Container.Resolve<ITenantQueryRepository>().GetWebSites(id));
        }
    }
}
