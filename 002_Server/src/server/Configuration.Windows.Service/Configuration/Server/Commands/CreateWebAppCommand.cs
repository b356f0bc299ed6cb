using Renlaza.Common.Exceptions;
using MediatR;
using Microsoft.Web.Administration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    /// <summary>
    /// Crea la aplicación web de un tenant en un sitio del IIS: el directorio virtual /{alias} en la aplicación
    /// raíz del sitio y la aplicación /{alias}/{nombre} con su ruta y su pool
    /// </summary>
    public static class CreateWebAppCommand
    {
        public class Request : IRequest
        {
            /// <summary>
            /// Nombre de la aplicación web
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Ruta física de la aplicación
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// Pool de la aplicación; sin él, el pool por defecto del sitio
            /// </summary>
            public string PoolName { get; set; }

            /// <summary>
            /// Nombre del sitio web
            /// </summary>
            public string SiteName { get; set; }

            /// <summary>
            /// Alias del tenant
            /// </summary>
            public string TenantAlias { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request>
        {
            public async Task Handle(Request message)
            {
                try
                {
                    using (var manager = new ServerManager())
                    {
                        var tenantPath = $"/{message.TenantAlias}";

                        var virtualPath = $"/{message.TenantAlias}/{message.Name}";

                        var webSite = manager.Sites.FirstOrDefault(s => s.Name.Equals(message.SiteName, StringComparison.InvariantCultureIgnoreCase));

                        if (webSite == null)
                            throw new GeneralException("SiteNotFound");

                        var appRoot = webSite.Applications["/"];

                        //El directorio virtual del tenant apunta a la carpeta del sitio
                        if (!appRoot.VirtualDirectories.Any(vd => vd.Path.Equals(tenantPath, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            var rootDirectory = appRoot.VirtualDirectories.FirstOrDefault(vd => vd.Path == "/");
                            appRoot.VirtualDirectories.Add(tenantPath, rootDirectory?.PhysicalPath);
                        }

                        //Si la aplicación ya existe se vuelve a crear con la ruta y el pool indicados
                        var app = webSite.Applications.FirstOrDefault(x => x.Path.Equals(virtualPath, StringComparison.InvariantCultureIgnoreCase));

                        if (app != null)
                            webSite.Applications.Remove(app);

                        app = webSite.Applications.Add(virtualPath, message.Path);

                        if (!string.IsNullOrWhiteSpace(message.PoolName))
                            app.ApplicationPoolName = message.PoolName;

                        await Task.Run(() => manager.CommitChanges());
                    }
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }
            }
        }
    }
}
