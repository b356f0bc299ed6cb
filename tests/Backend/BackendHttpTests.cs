/*
 * Drives the back end's v9 HTTP routes end to end, with JSON request and response bodies. Host
 * starts the back end's host program once per process on a free loopback port; Lazy's default
 * thread-safe mode keeps concurrent tests from starting it twice, and tests in other classes can
 * reach it too. Send builds each request, passing HttpContent through unchanged and serializing
 * any other body to JSON, then asserts the status it expects. Call parses the response body as a
 * JToken. The tests cover tenants, server roles and the application servers that follow them,
 * multipart package upload and download, and a licence server's refusal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Renlaza.Common.Infraestructure;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Repositories;
using Renlaza.Tests.Management;
using Unity;
using Xunit;

namespace Renlaza.Tests.Backend
{
    /// <summary>
    /// The v9 routes over HTTP against the back end started as its host starts it: JSON in, JSON out with the contracts' names.
    /// </summary>
    public class BackendHttpTests
    {
        internal static readonly Lazy<string> Host = new Lazy<string>(() =>
        {
            TestDatabase.Configure();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            Configuration.Host.Program.Start(address);
            return address + "v9/";
        });

        private static readonly HttpClient Http = new HttpClient();

        private static async Task<HttpResponseMessage> Send(string method, string path, object body = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Host.Value + path);
            if (body != null)
            {
                // Newtonsoft keeps property names as written, so the camelCase names of the
                // anonymous objects in these tests are the names the routes receive.
                request.Content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            var response = await Http.SendAsync(request);
            // Assert.True with a message is used instead of Assert.Equal so a failure shows the
            // method, path, status code and response body.
            Assert.True(status == response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
            return response;
        }

        private static async Task<JToken> Call(string method, string path, object body = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            // Parsed as JToken and not JObject because some routes answer with a bare value, such
            // as a number, true or null.
            return JToken.Parse(await (await Send(method, path, body, status)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TenantCreatedThenReadListedAndTested()
        {
            var db = new NpgsqlConnectionStringBuilder(TestDatabase.ConnectionString);
            var alias = "h" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var connection = new { server = db.Host + ":" + db.Port, schema = db.Database, userName = db.Username, provider = "PostgreSQL" };
            // The route answers with the new id as a bare JSON number; the same connection object
            // is sent again to the test route below.
            var id = (int)await Call("POST", "tenant", new { alias, name = "Tenant " + alias, contactName = "Ana Ruiz", connection.server, connection.schema, connection.userName, password = db.Password, connection.provider });

            var tenant = await Call("GET", "tenant/" + id);
            Assert.Equal(alias, (string)tenant["alias"]);
            Assert.Equal("Ana Ruiz", (string)tenant["contactName"]);
            // List results come wrapped in a "data" array; searching by the unique alias must
            // return only this tenant.
            Assert.Equal(id, (int)(await Call("POST", "tenant/list", new { search = alias, pageSize = 10, columnOrder = "alias" }))["data"].Single()["id"]);
            Assert.Equal(alias, (string)(await Call("GET", "tenant?autoComplete=" + alias)).Single()["value"]);
            Assert.True((bool)await Call("POST", $"tenant/{id}/test", connection));

            // A non-numeric id gives 400 and an unknown one gives 404; each body's message carries
            // only the error name.
            Assert.Equal("ArgumentException", (string)(await Call("GET", "tenant/abc", status: HttpStatusCode.BadRequest))["message"]);
            Assert.Equal("TenantNotFound", (string)(await Call("GET", "tenant/999999", status: HttpStatusCode.NotFound))["message"]);
        }

        [Fact]
        public async Task ServerRolesSetThenReadAndTheApplicationServersFollow()
        {
            // Read only to start the back end, so the application context holds its container
            // before it is cast and used.
            _ = Host.Value;
            var container = ((ApplicationInstance)ApplicationContext.Instance).ApplicationContainer;
            var server = new ServerInfo { Name = "srv-" + Guid.NewGuid().ToString("N").Substring(0, 8), OsName = "Debian", UrlAgent = "http://127.0.0.1:1/agent" };
            await container.Resolve<IServerRepository>().Create(server);
            await container.Resolve<IMediator>().Send(new SetWebRoleCommand.Request { ServerId = server.Id, WebSites = new List<SetWebRoleCommand.SiteRequestInfo> { new SetWebRoleCommand.SiteRequestInfo { SiteName = "Default Web Site", DefaultPoolName = "DefaultPool", IsDefault = true } } });
            // The server id keeps the version unique per run, e.g. id 42 gives "7.42", so the
            // lookup by version below finds only this server.
            var version = "7." + server.Id;

            // Sets a web console at /srv/aml with that version; the read that follows must report
            // the web role and the version.
            Assert.True((bool)await Call("PATCH", $"server/{server.Id}/roles", new { web = new[] { new { application = 1, path = "/srv/aml", version } } }));

            var roles = await Call("GET", $"server/{server.Id}/roles");
            Assert.True((bool)roles["webRole"]);
            Assert.Equal(version, (string)roles["webConsoles"].Single()["version"]);
            Assert.Equal(server.Name, (string)(await Call("GET", "application/AML/" + version)).Single()["serverName"]);
            Assert.NotNull((await Call("GET", "application"))["databaseVersions"]["data"]);
            // Sending only an empty windows list must still clear the web consoles, as the next
            // line asserts.
            Assert.True((bool)await Call("PATCH", $"server/{server.Id}/roles", new { windows = new object[0] }));
            Assert.Empty((await Call("GET", $"server/{server.Id}/roles"))["webConsoles"]);

            await Call("GET", "server/999999/roles", status: HttpStatusCode.NotFound);
            // An application name the back end does not know gives 400, not 404.
            await Call("GET", "application/Nothing/1.0", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public async Task PackageUploadedAsMultipartThenSearchedAndDownloaded()
        {
            // The hex of a Guid's hash, e.g. "8.1a2b3c4d"; a negative hash still prints as eight
            // hex digits, so the version stays unique.
            var version = "8." + Guid.NewGuid().GetHashCode().ToString("x");
            var package = TenantJobsTests.Package(version, null, "initial/001.sql").ToArray();
            // One part named "file" with file name package.zip and content type application/zip,
            // sent as is because it is already HttpContent.
            var upload = new MultipartFormDataContent { { new ByteArrayContent(package) { Headers = { ContentType = new MediaTypeHeaderValue("application/zip") } }, "file", "package.zip" } };
            Assert.True((bool)await Call("POST", "database", upload));

            Assert.Equal(version, (string)(await Call("POST", "database/list", new { search = version, pageSize = 10, columnOrder = "version" }))["data"].Single()["version"]);
            // The stored size must equal the uploaded byte count.
            Assert.Equal(package.Length, (long)(await Call("POST", "database/detail", new { provider = 1, version }))["fileSize"]);
            // An unknown version answers 200 with a JSON null body rather than an error status.
            Assert.Equal(JTokenType.Null, (await Call("POST", "database/detail", new { provider = 1, version = "0.0.0" })).Type);

            var download = await Send("POST", "database/package", new { provider = 1, version });
            Assert.Equal(version + ".zip", download.Content.Headers.ContentDisposition.FileName);
            // The downloaded bytes must match the upload exactly, and the file is named after the
            // version.
            Assert.Equal(package, await download.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task LicenceCallsReportTheLicenceServerRefusal()
        {
            // Opened on a thread of its own: Mono leaves a transaction of the listener's as the opening thread's ambient one.
            ServiceHost server = null;
            var open = new Thread(() => server = Stubs.LicenseServer.Program.Open(new Uri(ConfigurationManager.AppSettings["LicenseServiceUrl"])));
            open.Start();
            // Join makes sure the host is open and assigned before any call is sent.
            open.Join();
            try
            {
                // The licence server's refusal reaches the client as 500, with the error name as
                // the message.
                var refusal = await Call("GET", "license/machinekey", status: HttpStatusCode.InternalServerError);
                Assert.Equal("LicenseRefused", (string)refusal["message"]);
                Assert.Equal("LicenseRefused", (string)(await Call("POST", "license/Search", new { pageSize = 10, columnOrder = "id" }, HttpStatusCode.InternalServerError))["message"]);
            }
            finally
            {
                // In finally so the licence host is closed even when an assertion fails.
                server.Close();
            }
        }
    }
}
