/*
 * Drives a whole tenant deploy over HTTP against the back end whose address comes from
 * BackendHttpTests.Host, while the agent from AgentFixture serves the server's roles. Call sends
 * each request through one shared HttpClient, fails the test on any non-success status and parses
 * the reply as JSON. Upload builds a package with TenantDeployTests.Package and posts it as
 * multipart form data. The test's steps depend on order: roles are set before their ids are read,
 * both versions are uploaded before the tenant targets the second, and the deploy starts only
 * after the tenant's configuration is patched.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Renlaza.Common.Modules;
using Renlaza.Tests.Agent;
using Renlaza.Tests.Backend;
using Xunit;

namespace Renlaza.Tests.Deploy
{
    /// <summary>
    /// A whole tenant deploy through the back end's routes (the host the back-end tests start) with a running agent.
    /// </summary>
    public class TenantDeployHttpTests : IClassFixture<AgentFixture>
    {
        /// <summary>
        /// Static, so every test in the class reuses one client and its connections.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        private readonly AgentFixture Agent;

        public TenantDeployHttpTests(AgentFixture agent)
        {
            Agent = agent;
        }

        /// <summary>
        /// The back end's base address; Call appends each path to it as given, without adding a
        /// separator.
        /// </summary>
        private static string V9 => BackendHttpTests.Host.Value;

        private static async Task<JToken> Call(string method, string path, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), V9 + path);
            if (body != null)
            {
                // An HttpContent body, such as the multipart upload, is sent unchanged; any other
                // object is serialized to JSON, so an empty anonymous object goes out as {}.
                request.Content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // On failure the message carries the method, path, numeric status and response text,
            // so a server error's body shows in the test output.
            Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
            // Callers cast the result to bool or int or index into it; a reply that is not JSON
            // makes JToken.Parse throw.
            return JToken.Parse(text);
        }

        private static async Task<string> Upload(string dependency, string initial, string incremental = null)
        {
            // The version is "6." plus the hex of a GUID's hash code, for example 6.1a2b3c4d, so
            // each run uploads a version unlikely to exist already.
            var version = "6." + Guid.NewGuid().GetHashCode().ToString("x");
            // The package stream is copied into a byte array and labelled application/zip.
            var file = new ByteArrayContent(TenantDeployTests.Package(version, dependency, initial, incremental).ToArray()) { Headers = { ContentType = new MediaTypeHeaderValue("application/zip") } };
            // The form field is named file, and the file name is the version plus .zip; the route
            // replies with a JSON boolean that must be true.
            Assert.True((bool)await Call("POST", "database", new MultipartFormDataContent { { file, "file", version + ".zip" } }));
            return version;
        }

        [Fact]
        public async Task ATenantDeploysEndToEndThroughTheRoutes()
        {
            // Writes the service executables into the agent's folder before the Windows role
            // points at that folder.
            TenantDeployTests.Executables(Agent.Folder);
            var server = Agent.Agent.ServerId;
            // Application 3 gets two Windows entries in the same folder, versions 2.0 and 2.1, so
            // the tenant can later switch its service version.
            Assert.True((bool)await Call("PATCH", $"server/{server}/roles", new
            {
                web = new[] { new { application = 1, path = "/srv/aml", version = "1.0" } },
                windows = new[] { new { application = 3, path = Agent.Folder, version = "2.0" }, new { application = 3, path = Agent.Folder, version = "2.1" } }
            }));
            // Each application route lists roles for every server; Single keeps the entry for this
            // server and fails if there is none or more than one.
            var webRole = (int)(await Call("GET", "application/AML/1.0")).Single(x => (int)x["serverId"] == server)["roleId"];
            var serviceRole = (int)(await Call("GET", "application/2.0")).Single(x => (int)x["serverId"] == server)["roleId"];

            var v1 = await Upload(null, "CREATE TABLE sample (id int);");
            // v2 depends on v1 and has both a full initial script and an incremental ALTER.
            var v2 = await Upload(v1, "CREATE TABLE sample (id int, name text);", "ALTER TABLE sample ADD name text;");

            var db = new NpgsqlConnectionStringBuilder(TestDatabase.ConnectionString);
            // The alias is "h" plus ten hex digits of a fresh GUID; it names the tenant, its new
            // database and its schema.
            var alias = "h" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // A null database name makes Sql run on the backend database, where the tenant's
            // database is created.
            TenantDeployTests.Sql(null, $"CREATE DATABASE \"{alias}\"");
            // The tenant reuses the harness's PostgreSQL host, port and credentials but points at
            // the database just created.
            var id = (int)await Call("POST", "tenant", new { alias, name = "Tenant " + alias, server = db.Host + ":" + db.Port, schema = alias, userName = db.Username, password = db.Password, provider = "PostgreSQL" });
            Assert.True((bool)await Call("PATCH", $"tenant/{id}/applications", new
            {
                applications = new[] { new { action = 1, application = 1, serverRoleId = webRole, version = "1.0" } },
                databaseVersion = v2,
                serviceRoleId = serviceRole,
                serviceVersion = "2.0"
            }));

            // The deploy route only starts the work, so the assertion after it requires
            // Worker.WaitAll to report completion within two minutes.
            Assert.True((bool)await Call("POST", $"tenant/{id}/deploy", new { }));
            Assert.True(Worker.WaitAll(TimeSpan.FromMinutes(2)));

            var installed = await Call("GET", $"tenant/{id}/applications");
            Assert.Equal(1, (int)installed["status"]);
            Assert.Equal(v2, (string)installed["databaseCurrentVersion"]);
            // count(name) counts non-null names, so 0 shows the name column added by v2 exists in
            // the tenant's empty sample table.
            Assert.Equal(0L, TenantDeployTests.Sql(alias, $"SELECT count(name) FROM \"{alias}\".sample"));
            // The tenant's web application is expected under Default Web Site at /alias/aml.
            Assert.NotNull(new ServerManager().Sites.Single(s => s.Name == "Default Web Site").Applications[$"/{alias}/aml"]);

            var services = await Call("GET", $"tenant/{id}/services");
            // The names are sorted before comparing, so the order the route returns them in does
            // not matter.
            Assert.Equal(new[] { alias + "AmlService", alias + "CommonService" }, services.Select(x => (string)x["name"]).OrderBy(x => x));
            Assert.All(services, x => Assert.Equal(4, (int)x["status"]));

            // Asking for target status 1 on the AML service must change the status the route
            // reports for it to 1.
            Assert.True((bool)await Call("PATCH", $"tenant/{id}/services", new { serviceName = alias + "AmlService", targetStatus = 1 }));
            Assert.Equal(1, (int)(await Call("GET", $"tenant/{id}/services")).Single(x => (string)x["name"] == alias + "AmlService")["status"]);

            // An empty applications list with service version 2.1 changes only the service
            // version; the configuration then reports 2.1 for the application whose code is
            // Server.
            Assert.True((bool)await Call("PATCH", $"tenant/{id}/applications", new { applications = new object[0], serviceRoleId = serviceRole, serviceVersion = "2.1" }));
            Assert.Equal("2.1", (string)(await Call("GET", $"tenant/{id}/configuration"))["applications"].Single(x => (string)x["code"] == "Server")["version"]);
        }
    }
}
