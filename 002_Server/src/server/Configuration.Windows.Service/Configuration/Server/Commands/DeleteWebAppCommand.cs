/*
 * Removes one tenant web application from a named IIS site and, once that tenant has no
 * applications left, also removes the tenant's virtual directory under the site root. Paths are
 * built from the tenant alias and application name and matched case-insensitively. Both removals
 * are saved together by one commit at the end, and a missing site raises an error instead.
 */
using Renlaza.Common.Exceptions;
using MediatR;
using Microsoft.Web.Administration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class DeleteWebAppCommand
    {
        public class Request : IRequest
        {
            public string Name { get; set; }

            public string SiteName { get; set; }

            public string TenantAlias { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request>
        {
            public async Task Handle(Request message)
            {
                using (var manager = new ServerManager())
                {
                    // Tenant alias "acme" and name "billing" give the tenant path "/acme" and the
                    // application path "/acme/billing".
                    var tenantPath = $"/{message.TenantAlias}";

                    var virtualPath = $"/{message.TenantAlias}/{message.Name}";

                    var webSite = manager.Sites.FirstOrDefault(s => s.Name.Equals(message.SiteName, StringComparison.InvariantCultureIgnoreCase));

                    if (webSite != null)
                    {
                        var app = webSite.Applications.FirstOrDefault(x => x.Path.Equals(virtualPath, StringComparison.InvariantCultureIgnoreCase));

                        if (app != null)
                            webSite.Applications.Remove(app);

                        // The trailing slash keeps tenant "/acme" from matching applications of
                        // "/acmeX". This lookup runs after the removal above, so the application
                        // just removed is not counted.
                        var apps = webSite.Applications.Where(ap => ap.Path.StartsWith(tenantPath + "/", StringComparison.InvariantCultureIgnoreCase));
                        if (!apps.ToList().Any())
                        {
                            var appRoot = webSite.Applications["/"];

                            var virtualDirectory = appRoot.VirtualDirectories.FirstOrDefault(vd => vd.Path.Equals(tenantPath, StringComparison.InvariantCultureIgnoreCase));
                            if (virtualDirectory != null)
                            {
                                appRoot.VirtualDirectories.Remove(virtualDirectory);
                            }
                        }

                        // Neither removal reaches IIS until this commit.
                        await Task.Run(() => manager.CommitChanges());
                    }
                    else
                        throw new GeneralException("SiteNotFound");
                }
            }
        }
    }
}
