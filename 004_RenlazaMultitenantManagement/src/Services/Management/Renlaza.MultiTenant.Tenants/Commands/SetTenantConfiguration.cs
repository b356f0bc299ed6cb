/*
 * Applies a requested set of application additions and removals to an existing tenant and keeps
 * the tenant's shared Server services in step with them. Handle first stores a new target database
 * version when one is given. It then marks the applications being removed, creates or refreshes
 * the records for the applications being added, and finally re-reads the tenant's sites and
 * services to decide whether the common Server services must be added, moved to the requested role
 * and version, or removed. Every changed record is left in Install or Remove status with its error
 * cleared, and the handler returns the tenant id, or 0 when nothing was applied.
 */
namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common;
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Multitenant.Server.Models;
    using Renlaza.Multitenant.Server.Repositories;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary> Respuesta el comando para guardar una instalación de tenant. </summary>
    public static class SetTenantConfiguration
    {
        /// <summary>
        /// All writes go through the tenant repositories; the setup repository is only read, to get
        /// the web site and service definitions for an application, role and version.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ISetupApplicationQueryRepository SetupApplicationQueryRepository;
            private readonly ITenantApplicationRepository TenantApplicationRepository;
            private readonly ITenantQueryRepository TenantQueryRepository;
            private readonly ITenantRepository TenantRepository;
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            public Handler(
                ITenantApplicationRepository tenantApplicationRepository,
                ITenantQueryRepository tenantQueryRepository,
                ITenantRepository tenantRepository,
                ITenantWindowsServiceRepository tenantWindowsServiceRepository,
                ISetupApplicationQueryRepository setupApplicationQueryRepository)
            {
                TenantApplicationRepository = tenantApplicationRepository;
                TenantQueryRepository = tenantQueryRepository;
                TenantRepository = tenantRepository;
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
                SetupApplicationQueryRepository = setupApplicationQueryRepository;
            }

            /// <summary>
            /// Nothing is applied when the request or its application list is null, when the tenant
            /// is not found, or when the tenant is in Deleting or Configuring status; in those
            /// cases the result is 0.
            /// </summary>
            public async Task<int> Handle(Request message)
            {
                var response = 0;

                try
                {
                    if (message != null && message.Applications != null)
                    {
                        var tenant = await TenantRepository.Find(message.TenantId);

                        if (tenant != null && tenant.Status != TenantStatusCode.Deleting && tenant.Status != TenantStatusCode.Configuring)
                        {
                            // The target version is written only when one is supplied and it
                            // differs from the stored one, so an empty value keeps the current
                            // target.
                            if (!string.IsNullOrEmpty(message.DatabaseVersion) && tenant.DbTargetVersion != message.DatabaseVersion)
                            {
                                tenant.DbTargetVersion = message.DatabaseVersion;
                                await TenantRepository.Update(tenant);
                            }

                            // The order matters: removals and additions are written first, and
                            // CheckRemoveCommonServices then queries the stored sites and
                            // services, so its decision sees the statuses those two steps just
                            // set.
                            await SetRemoveApplications(message, tenant);
                            await SetAddApplications(message, tenant);
                            await CheckRemoveCommonServices(message, tenant);

                            response = tenant.Id;
                        }
                    }
                }
                catch (Exception x)
                {
                    // If the exception handler returns instead of throwing, the result stays 0,
                    // because response is assigned only after all three steps complete.
                    CommandExceptionHandler.Handle(message, x);
                }

                return response;
            }

            /// <summary>
            /// Picks one of three outcomes from the stored state. If any web site is not in Remove
            /// and no Server service exists, the common services are created. If any web site is
            /// not in Remove and a Server service exists, the services are moved to the requested
            /// role and version. If every site is in Remove, including the case of no sites at all,
            /// the common services are removed.
            /// </summary>
            private async Task CheckRemoveCommonServices(Request message, TenantInfo tenant)
            {
                var websites = await TenantQueryRepository.GetWebSites(tenant.Id);
                var services = await TenantQueryRepository.GetServices(tenant.Id);

                var otherApplications = websites.Any(x => x.DeployStatus != DeployResourceStatus.Remove);
                if (otherApplications && !services.Any(x => x.Application == ApplicationCode.Server))
                {
                    await CommonServicesAdd(message, tenant);
                }
                else if (otherApplications)
                {
                    await ModifyServices(message, services);
                }
                else if (!websites.Any() || !websites.Any(x => x.DeployStatus != DeployResourceStatus.Remove))
                {
                    await CommonServicesRemove(services);
                }
            }

            /// <summary>
            /// Creates the Server application's services for the requested common-service role and
            /// version in one batch; if the setup catalog returns none, nothing is created.
            /// </summary>
            private async Task CommonServicesAdd(Request message, TenantInfo tenant)
            {
                var commonServices = await SetupApplicationQueryRepository.GetServices(ApplicationCode.Server, message.ServiceRoleId, message.ServiceVersion);
                if (commonServices.Any())
                {
                    var serviceList = commonServices.Select(service => ConvertServiceModel(service, tenant)).ToList();

                    await TenantWindowsServiceRepository.Create(serviceList);
                }
            }

            /// <summary>
            /// Server services are marked for removal only when every other service is already in
            /// Remove. Example: 2 Server services plus 1 other service in Remove gives 2 + 1 = 3 of
            /// 3, so both are marked; with a fourth service still in Install the sum is 3 of 4 and
            /// nothing changes.
            /// </summary>
            private async Task CommonServicesRemove(List<TenantWindowsServiceInfo> services)
            {
                var commonServices = services.Where(x => x.Application == ApplicationCode.Server).ToList();
                var otherServices = services.Where(x => x.Application != ApplicationCode.Server && x.DeployStatus == DeployResourceStatus.Remove).ToList();

                if (commonServices.Count + otherServices.Count == services.Count)
                {
                    foreach (var commonService in commonServices)
                    {
                        commonService.ErrorMessage = null;
                        commonService.DeployStatus = DeployResourceStatus.Remove;
                    }

                    await TenantWindowsServiceRepository.Update(commonServices);
                }
            }

            /// <summary>
            /// Builds a new Install record from a setup definition. DisplayName and Name are format
            /// templates filled with the tenant alias, and Parameters is filled with the tenant id;
            /// for example, a Name of "Svc_{0}" with alias "acme" becomes "Svc_acme".
            /// </summary>
            private TenantWindowsServiceInfo ConvertServiceModel(WindowsServiceModel service, TenantInfo tenant)
            {
                return new TenantWindowsServiceInfo
                {
                    Application = service.Application,
                    DeployStatus = DeployResourceStatus.Install,
                    DisplayName = string.Format(service.DisplayName, tenant.Alias),
                    FileName = service.FileName,
                    Name = string.Format(service.Name, tenant.Alias),
                    Parameters = string.Format(service.Parameters, tenant.Id),
                    Path = service.Path,
                    ServerRoleId = service.ServerRoleId,
                    ServiceId = service.ServiceId,
                    TenantId = tenant.Id,
                    UrlAgent = service.UrlAgent,
                    Version = service.Version
                };
            }

            /// <summary>
            /// Selects every stored service whose server role or version differs from the requested
            /// common-service settings and looks up the setup definition with the same service id
            /// for the requested role and version.
            /// </summary>
            private async Task ModifyServices(Request message, List<TenantWindowsServiceInfo> services)
            {
                var otherServices = services.Where(x => x.ServerRoleId != message.ServiceRoleId || x.Version != message.ServiceVersion).ToList();
                if (otherServices.Any())
                {
                    foreach (var service in otherServices)
                    {
                        var serviceModel = await SetupApplicationQueryRepository.GetService(service.ServiceId, message.ServiceRoleId, message.ServiceVersion);
                        // When no definition exists for the requested role and version, the
                        // service keeps its old values but is still included in the batch update
                        // below.
                        if (serviceModel != null)
                        {
                            service.DeployStatus = DeployResourceStatus.Install;
                            service.Path = serviceModel.Path;
                            // Parameters is rebuilt from the definition's template with the
                            // request's tenant id, which is the id Handle used to load the tenant.
                            service.Parameters = string.Format(serviceModel.Parameters, message.TenantId);
                            service.ServerRoleId = serviceModel.ServerRoleId;
                            service.UrlAgent = serviceModel.UrlAgent;
                            service.Version = serviceModel.Version;
                        }
                    }

                    await TenantWindowsServiceRepository.Update(otherServices);
                }
            }

            /// <summary>
            /// Web sites come from each application's own server role and version, but services
            /// always use the request-level ServiceRoleId and ServiceVersion. Both lists are sorted
            /// by application before the records are created or refreshed.
            /// </summary>
            private async Task SetAddApplications(Request message, TenantInfo tenant)
            {
                var applications = message.Applications.Where(x => x.Action == ObjectAction.Add).ToList();
                if (applications.Any())
                {
                    var siteList = new List<WebSiteModel>();
                    var servicesList = new List<WindowsServiceModel>();

                    foreach (var app in applications)
                    {
                        var webSites = await SetupApplicationQueryRepository.GetWebSites(app.Application, app.ServerRoleId, app.Version);
                        var services = await SetupApplicationQueryRepository.GetServices(app.Application, message.ServiceRoleId, message.ServiceVersion);

                        // Pool and site names from the request override the catalog values only
                        // when both are supplied; if only one is given, the catalog values stay.
                        SetWebSitesAdvanceConfig(app, webSites);

                        siteList.AddRange(webSites);
                        servicesList.AddRange(services);
                    }

                    SetWebSites(message.TenantId, siteList.OrderBy(x => x.Application).ToList());
                    SetWindowsServices(servicesList.OrderBy(x => x.Application).ToList(), tenant);
                }
            }

            /// <summary>
            /// Marks every stored site matching the application, role and version, and every stored
            /// service of that application whatever its role or version, as Remove with its error
            /// cleared. The sites and services are then saved in two batch updates.
            /// </summary>
            private async Task SetRemoveApplications(Request message, TenantInfo tenant)
            {
                var applications = message.Applications.Where(x => x.Action == ObjectAction.Remove).ToList();
                if (applications.Any())
                {
                    var siteList = new List<TenantApplicationInfo>();
                    var servicesList = new List<TenantWindowsServiceInfo>();

                    foreach (var app in applications)
                    {
                        var webSites = await TenantApplicationRepository.List(tenant.Id, app.Application, app.ServerRoleId, app.Version);
                        var services = await TenantWindowsServiceRepository.List(tenant.Id, app.Application);

                        siteList.AddRange(webSites);
                        servicesList.AddRange(services);
                    }

                    foreach (var item in siteList)
                    {
                        item.DeployStatus = DeployResourceStatus.Remove;
                        item.ErrorMessage = null;
                    }

                    foreach (var item in servicesList)
                    {
                        item.DeployStatus = DeployResourceStatus.Remove;
                        item.ErrorMessage = null;
                    }

                    await TenantApplicationRepository.Update(siteList);
                    await TenantWindowsServiceRepository.Update(servicesList);
                }
            }

            /// <summary>
            /// Creates or refreshes one application record per catalog web site, keyed by tenant,
            /// application, server role and site name. The stored path is the catalog path joined
            /// with the site name, for example "C:\sites" and "app" giving "C:\sites\app".
            /// </summary>
            private void SetWebSites(int tenantId, List<WebSiteModel> webSites)
            {
                foreach (var webSite in webSites)
                {
                    var tenanApplication = TenantApplicationRepository.Get(tenantId, webSite.Application, webSite.ServerRoleId, webSite.Name).Result;
                    var pathReplace = Path.Combine(webSite.Path, webSite.Name);

                    if (tenanApplication == null)
                    {
                        tenanApplication = new TenantApplicationInfo
                        {
                            Application = webSite.Application,
                            DeployStatus = DeployResourceStatus.Install,
                            DisplayName = webSite.DisplayName,
                            Name = webSite.Name,
                            Path = pathReplace,
                            PoolName = webSite.PoolName,
                            ServerRoleId = webSite.ServerRoleId,
                            SiteName = webSite.SiteName,
                            TenantId = tenantId,
                            UrlAgent = webSite.UrlAgent,
                            Version = webSite.Version
                        };

                        TenantApplicationRepository.Create(tenanApplication).Wait();
                    }
                    else
                    {
                        tenanApplication.DeployStatus = DeployResourceStatus.Install;
                        tenanApplication.ErrorMessage = null;
                        tenanApplication.Path = pathReplace;
                        tenanApplication.PoolName = webSite.PoolName;
                        tenanApplication.SiteName = webSite.SiteName;
                        tenanApplication.UrlAgent = webSite.UrlAgent;
                        tenanApplication.Version = webSite.Version;

                        TenantApplicationRepository.Update(tenanApplication).Wait();
                    }
                }
            }

            /// <summary>
            /// Mutates the catalog models in place so that the values set here are the ones
            /// SetWebSites later stores.
            /// </summary>
            private void SetWebSitesAdvanceConfig(RequestInfo app, List<WebSiteModel> webSites)
            {
                if (!string.IsNullOrEmpty(app.PoolName) && !string.IsNullOrEmpty(app.SiteName))
                {
                    foreach (var webSite in webSites)
                    {
                        webSite.PoolName = app.PoolName;
                        webSite.SiteName = app.SiteName;
                    }
                }
            }

            /// <summary>
            /// Creates a record with ConvertServiceModel when none exists for the tenant, service
            /// id and server role. An existing record gets only its status, error, path, agent URL
            /// and version refreshed, so its formatted Name and Parameters are kept.
            /// </summary>
            private void SetWindowsServices(List<WindowsServiceModel> services, TenantInfo tenant)
            {
                if (services != null && services.Any())
                {
                    foreach (var service in services)
                    {
                        var tenantWindowsService = TenantWindowsServiceRepository.Get(tenant.Id, service.ServiceId, service.ServerRoleId).Result;
                        if (tenantWindowsService == null)
                        {
                            tenantWindowsService = ConvertServiceModel(service, tenant);

                            TenantWindowsServiceRepository.Create(tenantWindowsService).Wait();
                        }
                        else
                        {
                            tenantWindowsService.DeployStatus = DeployResourceStatus.Install;
                            tenantWindowsService.ErrorMessage = null;
                            tenantWindowsService.Path = service.Path;
                            tenantWindowsService.UrlAgent = service.UrlAgent;
                            tenantWindowsService.Version = service.Version;

                            TenantWindowsServiceRepository.Update(tenantWindowsService).Wait();
                        }
                    }
                }
            }
        }

        /// <summary> Contiene los datos para realizar el comando de <see cref="SetTenantConfiguration"/> </summary>
        [DataContract]
        public class Request : IRequest<int>
        {
            /// <summary> Atributo que contiene la informacion de las aplicaciones a procesar </summary>
            [DataMember(Name = "applications")]
            public List<RequestInfo> Applications { get; set; }

            /// <summary> Versión objetivo de base de datos. </summary>
            [DataMember(Name = "databaseVersion")]
            public string DatabaseVersion { get; set; }

            /// <summary>
            /// Identificador del <see cref="ServerRoleInfo">rol del servidor</see> al que pertenece los servicios comunes
            /// </summary>
            [DataMember(Name = "serviceRoleId")]
            public int ServiceRoleId { get; set; }

            /// <summary> Version de los servicios comunes </summary>
            [DataMember(Name = "serviceVersion")]
            public string ServiceVersion { get; set; }

            /// <summary> Identificador del <see cref="TenantInfo">tenant</see> </summary>
            [IgnoreDataMember]
            public int TenantId { get; set; }
        }

        /// <summary> Contiene los datos para modificar aplicaciones </summary>
        [DataContract]
        public class RequestInfo
        {
            /// <summary> Acción que se realizará </summary>
            [DataMember(Name = "action")]
            public ObjectAction Action { get; set; }

            /// <summary> Aplicación </summary>
            [DataMember(Name = "application")]
            public ApplicationCode Application { get; set; }

            /// <summary> Nombre del grupo de aplicaciones del sitio web </summary>
            [DataMember(Name = "poolName")]
            public string PoolName { get; set; }

            /// <summary>
            /// Identificador del <see cref="ServerRoleInfo">rol del servidor</see> al que pertenece la aplicacion
            /// </summary>
            [DataMember(Name = "serverRoleId")]
            public int ServerRoleId { get; set; }

            /// <summary> Nombre del sitio web </summary>
            [DataMember(Name = "siteName")]
            public string SiteName { get; set; }

            /// <summary> Version de la aplicación </summary>
            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
    }
}
