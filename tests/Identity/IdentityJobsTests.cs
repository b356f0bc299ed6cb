/*
 * Exercises the sign-in, session, user and directory-provider routes of the started back end over
 * HTTP. Call sends JSON (an empty object for a non-GET request without a body), adds the token
 * header when one is given, asserts the expected status and parses any body. The password sign-in
 * is answered with InvalidLicense, so SessionToken builds the session in process by reflection and
 * asks the mediator for the token; Payload decodes the token's claims for the checks. The LDAP
 * test needs the directory's address in the BACKEND_TEST_LDAP environment variable.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renlaza.Common.Identity;
using Renlaza.Common.Identity.Data;
using Renlaza.Common.Infraestructure;
using Renlaza.Common.Security;
using Renlaza.Configuration.Identity.Authentication.Queries;
using Unity;
using Xunit;

namespace Renlaza.Tests.Identity
{
    /// <summary>
    /// Sign-in, session, users and LDAP providers over HTTP against the started back end and the harness's slapd.
    /// </summary>
    public class IdentityJobsTests
    {
        /// <summary>
        /// Shares BackendHttpTests' lazy host, so the back end starts once, on first use by either
        /// class.
        /// </summary>
        private static readonly Lazy<string> Host = Backend.BackendHttpTests.Host;

        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Read on each use; when the variable is unset it yields null, and the provider bodies
        /// then carry a null server.
        /// </summary>
        private static string Ldap => Environment.GetEnvironmentVariable("BACKEND_TEST_LDAP");

        private static async Task<JToken> Call(string method, string path, object body = null, string token = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Host.Value + path);
            // Every non-GET request gets a JSON body, {} when none is given, as for the PUT on
            // UpdateNextExecution.
            if (method != "GET")
            {
                request.Content = new StringContent(body == null ? "{}" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            if (token != null)
            {
                // The token goes in the X-Authorization header, not the standard Authorization
                // header.
                request.Headers.Add("X-Authorization", token);
            }

            var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // The status must match exactly, so a test that expects 401 or 500 fails if the route
            // answers 200.
            Assert.True(status == response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
            // An empty body gives null, which the sign-out check reads as a null string.
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        /// <summary>
        /// The sign-in's token for a user, past the licence check that the licence server stand-in always refuses:
        /// the session starts as StartSession starts it once the check has passed, and the token comes from GetTokenQuery.
        /// </summary>
        private static async Task<JToken> SessionToken(string userName)
        {
            // Reading Host.Value first makes sure the back end has started before its identity
            // data and application container are used.
            _ = Host.Value;
            var account = new UserModule(new DbContextFactory<IdentityContext>()).Get(userName);
            // CreatePrincipal is a private static method, called by reflection with the account
            // and an expiry one hour from now.
            var principal = typeof(Common.Web.Controller.Authentication).GetMethod("CreatePrincipal", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { account, DateTime.UtcNow.AddHours(1) });
            // RenlazaPrincipal.Current has a non-public setter; it is set so the token query that
            // follows runs for this principal.
            typeof(RenlazaPrincipal).GetProperty(nameof(RenlazaPrincipal.Current)).GetSetMethod(true).Invoke(null, new[] { principal });
            return await ((ApplicationInstance)ApplicationContext.Instance).ApplicationContainer.Resolve<IMediator>().Send(new GetTokenQuery.Request());
        }

        private static JObject Payload(JToken token)
        {
            // Takes the middle, dot-separated segment of the token and maps base64url's - and _
            // back to + and /.
            var part = ((string)token).Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Pads with = to a multiple of four: a 22-character segment gets (4 - 22 % 4) % 4 = 2
            // padding characters, a 24-character one gets (4 - 0) % 4 = 0.
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '='))));
        }

        /// <summary>
        /// A leading minus marks a role unchecked: Roles("-Administrator", "Operator") yields
        /// Administrator unchecked and Operator checked.
        /// </summary>
        private static object Roles(params string[] names) => names.Select(x => new { name = x.TrimStart('-'), isChecked = !x.StartsWith("-") }).ToArray();

        /// <summary>
        /// Provider body for saving or testing; id 0 is sent for the first save, and schedule false
        /// sends a null scheduler.
        /// </summary>
        private static object Provider(int id, string password, bool schedule) => new
        {
            id,
            name = "Example directory",
            type = "LDAP",
            enabled = true,
            defaultProvider = true,
            passwordAttempts = 3,
            connection = new { authType = 1, server = Ldap, user = "cn=admin,dc=example,dc=org", password },
            userSettings = new { filter = "(objectClass=inetOrgPerson)", mappings = new { userName = "uid", name = "cn", email = "mail", ldapId = "entryUUID", department = "departmentNumber", officePhoneNumber = "telephoneNumber", officePhoneNumber2 = "otherPhone" } },
            groupSettings = new { filter = "(objectClass=groupOfNames)", mappings = new { groupName = "cn" } },
            scheduler = schedule ? new { frecuencyType = 3, recurseEvery = 1, startDate = 1700000000000L, cardinalDays = 7, daysOfWeek = 0, monthsOfYear = 0, ordinalDays = 0 } : null
        };

        [Fact]
        public async Task LocalUserSignsInReadsProfileManagesRolesAndSignsOut()
        {
            // A random user name keeps runs against the same database apart.
            var userName = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = (int)await Call("POST", "user/", new { userName, fullName = "Test User", email = userName + "@example.org", password = "Secret-1", roles = Roles("Administrator") });

            // The real sign-in answers 500 with InvalidLicense, so the token is taken from
            // SessionToken instead.
            Assert.Equal("InvalidLicense", (string)(await Call("POST", "authentication/", new { userName, password = "Secret-1", provider = 1 }, status: HttpStatusCode.InternalServerError))["message"]);
            var token = await SessionToken(userName);
            Assert.Equal(userName, (string)Payload(token)["sub"]);
            // The Administrator role yields exactly these three permissions, in this order.
            Assert.Equal(new[] { "configuration.read", "configuration.write", "users.manage" }, Payload(token)["permissions"].Select(x => (string)x));
            // GET on authentication with the token answers with a token for the same subject.
            Assert.Equal(userName, (string)Payload(await Call("GET", "authentication/", token: (string)token))["sub"]);
            var profile = await Call("GET", "session/profile", token: (string)token);
            Assert.Equal("Test User", (string)profile["UserName"]);
            Assert.Equal("Administrator", (string)profile["Roles"].Single());
            Assert.Contains(await Call("GET", "authentication/providers"), x => (string)x["name"] == "Local");

            var list = await Call("POST", "user/Search", new { search = userName, pageSize = 10, columnOrder = "userName" });
            Assert.Equal(userName + "@example.org", (string)list["data"].Single()["email"]);
            Assert.Equal("Operator", (string)(await Call("GET", "user/?autoComplete=Oper")).Single()["value"]);
            // Unchecks Administrator and checks Operator; the roles route then lists Operator
            // alone.
            Assert.True((bool)await Call("PUT", "user/" + id, new { userName, fullName = "Test User", isActive = true, roles = Roles("-Administrator", "Operator") }));
            Assert.Equal("Operator", (string)(await Call("GET", "user/" + id + "/roles"))["data"].Single()["name"]);

            // A wrong password is answered 401 with InvalidCredentials, not with the licence
            // error.
            var refused = await Call("POST", "authentication/", new { userName, password = "wrong", provider = 1 }, status: HttpStatusCode.Unauthorized);
            Assert.Equal("InvalidCredentials", (string)refused["message"]);
            // Signs out without a redirect; the same token then gets an empty reply, read as null.
            Assert.True((bool)await Call("PUT", "authentication/", new { redirect = false }, (string)token));
            Assert.Null((string)await Call("GET", "authentication/", token: (string)token));
        }

        [Fact]
        public async Task LdapProviderSettingsConnectionSignInAndSchedule()
        {
            // Saving with id 0 creates the provider, and the reply carries its new id.
            var saved = await Call("POST", "authProvider/", Provider(0, "admin-secret", true));
            var id = (int)saved["id"];
            var settings = await Call("GET", "authProvider/");
            Assert.Equal(id, (int)settings["id"]);
            Assert.Equal(Ldap, (string)settings["connection"]["server"]);
            Assert.Equal("uid", (string)settings["userSettings"]["mappings"]["userName"]);
            // The three optional attribute mappings are saved and read back unchanged.
            Assert.Equal(new[] { "departmentNumber", "telephoneNumber", "otherPhone" }, new[] { "department", "officePhoneNumber", "officePhoneNumber2" }.Select(x => (string)settings["userSettings"]["mappings"][x]));
            Assert.Equal(3, (int)settings["scheduler"]["frecuencyType"]);
            Assert.Equal(7, (int)settings["scheduler"]["cardinalDays"]);

            Assert.True((bool)await Call("POST", "authProvider/test", Provider(id, "admin-secret", true)));
            // The connection test answers false rather than an error status when the admin
            // password is wrong.
            Assert.False((bool)await Call("POST", "authProvider/test", Provider(id, "wrong", true)));

            // The directory user's correct password gets as far as the licence error, while
            // another name with that password gets 401.
            Assert.Equal("InvalidLicense", (string)(await Call("POST", "authentication/", new { userName = "ana", password = "ana-secret", provider = id }, status: HttpStatusCode.InternalServerError))["message"]);
            await Call("POST", "authentication/", new { userName = "luis", password = "ana-secret", provider = id }, status: HttpStatusCode.Unauthorized);

            // The directory user is found by e-mail and is marked as imported.
            var ana = (await Call("POST", "user/Search", new { search = "ana@example.org", pageSize = 10 }))["data"].Single();
            Assert.True((bool)ana["isImported"]);
            // The update reports success, yet the next search shows the imported user's name and
            // active flag unchanged.
            Assert.True((bool)await Call("PUT", "user/" + ana["id"], new { userName = "renamed", fullName = "Renamed", isActive = false }));
            ana = (await Call("POST", "user/Search", new { search = "ana@example.org", pageSize = 10 }))["data"].Single();
            Assert.Equal("ana", (string)ana["userName"]);
            Assert.True((bool)ana["isActive"]);

            // UpdateNextExecution resets the schedule: frequency type becomes 1 and the start date
            // falls within the last 60000 milliseconds.
            Assert.True((bool)await Call("PUT", "authProvider/UpdateNextExecution"));
            var scheduler = (await Call("GET", "authProvider/"))["scheduler"];
            Assert.Equal(1, (int)scheduler["frecuencyType"]);
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)scheduler["startDate"], 0, 60000);

            // Saving without a schedule and with a null password stores a JSON null scheduler, and
            // the connection test still passes.
            await Call("POST", "authProvider/", Provider(id, null, false));
            settings = await Call("GET", "authProvider/");
            Assert.Equal(JTokenType.Null, settings["scheduler"].Type);
            Assert.True((bool)await Call("POST", "authProvider/test", Provider(id, null, false)));

            // JObject.FromObject turns the anonymous body into an editable object so both flags
            // can be switched off.
            var disabled = JObject.FromObject(Provider(id, null, false));
            disabled["enabled"] = false;
            disabled["defaultProvider"] = false;
            saved = await Call("POST", "authProvider/", disabled);
            Assert.False((bool)saved["enabled"]);
            Assert.False((bool)saved["defaultProvider"]);
            Assert.False((bool)(await Call("GET", "authProvider/"))["enabled"]);
        }
    }
}
