/*
 * Reconciles the stored setup-application rows of a server with the Windows services and web
 * products reported in a request. Handle turns missing lists into empty ones, processes the
 * Windows role first and the web role second, and returns true only when both finish. For each
 * role, the reported entries become ServerRegistryInfo records, and SetupApplications removes,
 * updates and inserts rows keyed by application code, product version and installed version. The
 * Windows role is created or deleted here depending on whether any services were reported, while
 * the web role is used only if it already exists.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Commands
{
    public static class SetRolesCommand
    {
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            private readonly IServerRoleRepository ServerRoleRepository;

            private readonly ISetupApplicationRepository SetupApplicationRepository;

            public Handler(IServerRoleRepository serverRoleRepository, ISetupApplicationRepository setupApplicationRepository)
            {
                ServerRoleRepository = serverRoleRepository;
                SetupApplicationRepository = setupApplicationRepository;
            }

            /// <summary>
            /// Returns false when message is null. If either step throws, the exception goes to
            /// CommandExceptionHandler.Handle, and when that call returns the result is false, even
            /// if the Windows step already saved its changes.
            /// </summary>
            public async Task<bool> Handle(Request message)
            {
                var result = false;

                try
                {
                    if(message != null)
                    {
                        // Null lists become empty, so an omitted "windows" field deletes the
                        // Windows role and an omitted "web" field removes every row of an existing
                        // web role.
                        var windowsServices = message.Windows ?? new List<RequestInfo>();
                        var webConsoles = message.Web ?? new List<RequestInfo>();

                        await SetWindowsServices(message.ServerId, windowsServices);
                        await SetWebApplications(message.ServerId, webConsoles);

                        result = true;
                    }
                }
                catch(System.Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return result;
            }

            /// <summary>
            /// Agrega las aplicaciones
            /// </summary>
            /// <param name="id">Rol asignado al servidor</param>
            /// <param name="products">Aplicaciones desintaladar en el servidor</param>
            /// <returns></returns>
            private async Task AddApplications(int id, List<ServerRegistryInfo> products)
            {
                var currentProducts = await SetupApplicationRepository.ListByServerRole(id);

                // Each reported entry whose (AppCode, ProductVersion, CurrentVersion) triple has
                // no stored row becomes a new row for this role. Repeated missing triples are each
                // inserted, because the filter does not remove duplicates.
                var addProducts = products.Where(product
                    => !currentProducts.Any(x => x.Application == product.AppCode &&
                        x.ProductVersion == product.ProductVersion &&
                        x.ApplicationVersion == product.CurrentVersion)).
                        Select(x => new SetupApplicationInfo()
                        {
                            Application = x.AppCode,
                            ApplicationVersion = x.CurrentVersion,
                            Path = x.InstallPath,
                            ProductVersion = x.ProductVersion,
                            ServerRoleId = id
                        }).
                        ToList();

                // Create is skipped when nothing is new.
                if(addProducts.Any())
                {
                    await SetupApplicationRepository.Create(addProducts);
                }
            }

            /// <summary>
            /// elimina las aplicaciones
            /// </summary>
            /// <param name="id">Rol asignado al servidor</param>
            /// <param name="products">Aplicaciones desintaladar en el servidor</param>
            /// <returns></returns>
            private async Task RemoveApplications(int id, List<ServerRegistryInfo> products)
            {
                var currentProducts = await SetupApplicationRepository.ListByServerRole(id);

                if(currentProducts.Any())
                {
                    // A stored row is removed when no reported entry matches its Application,
                    // ProductVersion and ApplicationVersion. A version change therefore deletes
                    // the old row here, and AddApplications inserts the new one: stored A 1.0 with
                    // reported A 1.1 ends as A 1.1.
                    var removeProducts = currentProducts.Where(current => !products.Any(x => x.AppCode == current.Application
                  && x.ProductVersion == current.ProductVersion
                  && x.CurrentVersion == current.ApplicationVersion)).
                    ToList();

                    if(removeProducts.Any())
                    {
                        await SetupApplicationRepository.Delete(removeProducts);
                    }
                }
            }

            /// <summary>
            /// Ajusta las aplicaciones
            /// </summary>
            /// <param name="id">Rol asignado al servidor</param>
            /// <param name="products">Aplicaciones desintaladar en el servidor</param>
            /// <returns></returns>
            private async Task SetupApplications(int id, List<ServerRegistryInfo> products)
            {
                // Removal runs first, and each step re-reads the role's rows, so
                // UpdateApplications sees only the surviving rows and AddApplications inserts just
                // the missing triples. For example, stored {A,1.0} and {B,2.0} with reported
                // {A,1.0,new path} and {C,3.0} deletes B, sets A's Path, then inserts C.
                await RemoveApplications(id, products);
                await UpdateApplications(id, products);
                await AddApplications(id, products);
            }

            /// <summary>
            /// Ajusta los productos web
            /// </summary>
            /// <param name="serverId">Id del servidor</param>
            /// <param name="webConsoles">Productos informados por el agente</param>
            /// <returns></returns>
            private async Task SetWebApplications(int serverId, List<RequestInfo> webConsoles)
            {
                //Rol existente web
                var webRole = await ServerRoleRepository.GetRole(serverId, ServerType.WebServer);

                // The web role is neither created nor deleted here; SetWebRoleCommand's handler
                // does that. Without the role, the reported web products are ignored.
                if(webRole is null)
                {
                    return;
                }
                //Productos a guardar
                var spInfo = webConsoles.Select(x => new ServerRegistryInfo()
                {
                    AppCode = x.Application,
                    CurrentVersion = x.Version,
                    InstallPath = x.Path,
                    ProductVersion = LicenseVersionCode.Service,
                    Type = ServerType.WebServer
                }).
                ToList();

                // An empty webConsoles list still reaches SetupApplications and so deletes every
                // stored row of the web role.
                await SetupApplications(webRole.Id, spInfo);
            }

            /// <summary>
            /// Ajusta los servicios
            /// </summary>
            /// <param name="serverId">Id del servidor</param>
            /// <param name="services">Servicios informados por el agente</param>
            /// <returns></returns>
            private async Task SetWindowsServices(int serverId, List<RequestInfo> services)
            {
                //Construye el rol windows
                var windowsRole = await ServerRoleRepository.GetRole(serverId, ServerType.WindowsServer);

                // No role with services reported creates the role and then syncs. A role with no
                // services deletes the role without syncing. A role with services only syncs. No
                // role and no services does nothing.
                if(windowsRole is null && services.Any())
                {
                    windowsRole = new ServerRoleInfo()
                    {
                        ServerId = serverId,
                        Type = ServerType.WindowsServer
                    };

                    await ServerRoleRepository.Create(windowsRole);
                }
                else if(!(windowsRole is null) && !services.Any())
                {
                    await ServerRoleRepository.Delete(windowsRole);
                }

                // After a delete, windowsRole is still non-null, so the services.Any() check is
                // what stops rows from being synced onto the deleted role.
                if(!(windowsRole is null) && services.Any())
                {
                    //Productos a guardar
                    var spInfo = services.Select(x => new ServerRegistryInfo()
                    {
                        AppCode = x.Application,
                        CurrentVersion = x.Version,
                        InstallPath = x.Path,
                        ProductVersion = LicenseVersionCode.Service,
                        Type = ServerType.WindowsServer
                    }).
                    ToList();

                    await SetupApplications(windowsRole.Id, spInfo);
                }
            }

            /// <summary>
            /// Actualiza las aplicaciones
            /// </summary>
            /// <param name="id">Rol asignado al servidor</param>
            /// <param name="products">Aplicaciones desintaladar en el servidor</param>
            /// <returns></returns>
            private async Task UpdateApplications(int id, List<ServerRegistryInfo> products)
            {
                var currentProducts = await SetupApplicationRepository.ListByServerRole(id);

                if(currentProducts.Any())
                {
                    var updateProducts = new List<SetupApplicationInfo>();

                    foreach(var item in currentProducts)
                    {
                        // FirstOrDefault takes the first matching reported entry, so with
                        // duplicate triples the first entry's InstallPath wins.
                        var product = products.FirstOrDefault(x =>
                            x.AppCode == item.Application
                            && x.ProductVersion == item.ProductVersion
                            && x.CurrentVersion == item.ApplicationVersion);

                        if(!(product is null))
                        {
                            item.Path = product.InstallPath;
                            // Every matched row is sent to Update, even when its Path is
                            // unchanged.
                            updateProducts.Add(item);
                        }
                    }

                    if(updateProducts.Any())
                    {
                        await SetupApplicationRepository.Update(updateProducts);
                    }
                }
            }
        }

        [DataContract]
        public class Request : IRequest<bool>
        {
            /// <summary>
            /// Not serialized, so ServerId never comes from the request body and must be set on the
            /// Request before it is sent.
            /// </summary>
            [IgnoreDataMember]
            public int ServerId { get; set; }

            [DataMember(Name = "web")]
            public List<RequestInfo> Web { get; set; }

            [DataMember(Name = "windows")]
            public List<RequestInfo> Windows { get; set; }
        }

        [DataContract]
        public class RequestInfo
        {
            /// <summary>
            /// Application, Path and Version become AppCode, InstallPath and CurrentVersion.
            /// CurrentVersion is compared for equality with the stored ApplicationVersion.
            /// </summary>
            [DataMember(Name = "application")]
            public ApplicationCode Application { get; set; }

            [DataMember(Name = "path")]
            public string Path { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
    }
}
