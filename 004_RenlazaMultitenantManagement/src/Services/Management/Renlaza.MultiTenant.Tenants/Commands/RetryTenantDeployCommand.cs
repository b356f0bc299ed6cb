/*
 * Resets a tenant whose deployment ended with errors so that its failed resources are attempted
 * again. Handle loads the tenant and, only when its status is WithError, reads the tenant's web
 * site and Windows service details. It then passes them to the two SetWebSites and
 * SetWindowsServices pairs. Each pair splits the items into failed installs and failed removals
 * and writes every matching stored record back as Remove or Install with its error message
 * cleared. The handler returns the tenant id when the reset ran and 0 otherwise.
 */
namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common;
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.MultiTenant.Tenants.Models;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary> Contiene las clases para reintentar el despliegue de un tenant. </summary>
    public static class RetryTenantDeployCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantApplicationRepository TenantApplicationRepository;
            private readonly ITenantQueryRepository TenantQueryRepository;
            private readonly ITenantRepository TenantRepository;
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            public Handler(
                ITenantApplicationRepository tenantApplicationRepository,
                ITenantQueryRepository tenantQueryRepository,
                ITenantRepository tenantRepository,
                ITenantWindowsServiceRepository tenantWindowsServiceRepository)
            {
                TenantApplicationRepository = tenantApplicationRepository;
                TenantQueryRepository = tenantQueryRepository;
                TenantRepository = tenantRepository;
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
            }

            /// <summary>
            /// Returns the tenant id only after both resets finish; the id is assigned as the last
            /// step of the try block.
            /// </summary>
            public async Task<int> Handle(Request message)
            {
                var response = 0;

                try
                {
                    var tenant = await TenantRepository.Find(message.TenantId);
                    // A missing tenant, or one in any status other than WithError, falls through
                    // with nothing written, and the method returns 0.
                    if (tenant != null && tenant.Status == TenantStatusCode.WithError)
                    {
                        var webSites = await TenantQueryRepository.GetWebSitesDetail(tenant.Id);
                        var windowsServices = await TenantQueryRepository.GetServices(tenant.Id);

                        // Web sites are reset before Windows services, and each item is written as
                        // soon as it is processed, so a failure part way leaves the earlier items
                        // already updated.
                        SetWebSites(tenant.Id, webSites);
                        SetWindowsServices(tenant.Id, windowsServices);

                        response = tenant.Id;
                    }
                }
                catch (Exception x)
                {
                    // Any exception goes to CommandExceptionHandler with the request; if that call
                    // returns, the method returns 0, because response is assigned only after every
                    // write has succeeded.
                    CommandExceptionHandler.Handle(message, x);
                }

                return response;
            }

            /// <summary>
            /// Only items in InstallFailed or RemoveFailed are touched; items in any other deploy
            /// status are left as they are.
            /// </summary>
            private void SetWebSites(int tenantId, List<TenantWebSiteModel> webSites)
            {
                var install = webSites.Where(x => x.DeployStatus == DeployResourceStatus.InstallFailed).ToList();
                var remove = webSites.Where(x => x.DeployStatus == DeployResourceStatus.RemoveFailed).ToList();

                // Failed removals are queued again before failed installs, so within one tenant
                // the Remove records are written first.
                SetWebSites(tenantId, DeployResourceStatus.Remove, remove);
                SetWebSites(tenantId, DeployResourceStatus.Install, install);
            }

            /// <summary>
            /// Sets each web site's stored application record to the given action, looked up by
            /// tenant, application, server role and web site name; sites with no stored record are
            /// skipped.
            /// </summary>
            private void SetWebSites(int tenantId, DeployResourceStatus action, List<TenantWebSiteModel> webSites)
            {
                foreach (var webSite in webSites)
                {
                    // Each lookup and update blocks on its task, so the records are processed one
                    // at a time in list order.
                    var tenanApplication = TenantApplicationRepository.Get(tenantId, webSite.Application, webSite.ServerRoleId, webSite.WebSiteName).Result;
                    if (tenanApplication != null)
                    {
                        tenanApplication.DeployStatus = action;
                        // Clearing the error message makes the record carry no trace of the
                        // earlier failure once it is queued again.
                        tenanApplication.ErrorMessage = null;

                        TenantApplicationRepository.Update(tenanApplication).Wait();
                    }
                }
            }

            private void SetWindowsServices(int tenantId, List<TenantWindowsServiceInfo> services)
            {
                var install = services.Where(x => x.DeployStatus == DeployResourceStatus.InstallFailed).ToList();
                var remove = services.Where(x => x.DeployStatus == DeployResourceStatus.RemoveFailed).ToList();

                SetWindowsServices(tenantId, DeployResourceStatus.Remove, remove);
                SetWindowsServices(tenantId, DeployResourceStatus.Install, install);
            }

            /// <summary>
            /// Same reset for Windows services, keyed by tenant, service id and server role; a null
            /// or empty list writes nothing.
            /// </summary>
            private void SetWindowsServices(int tenantId, DeployResourceStatus action, List<TenantWindowsServiceInfo> services)
            {
                if (services != null && services.Any())
                {
                    foreach (var service in services)
                    {
                        var tenantWindowsService = TenantWindowsServiceRepository.Get(tenantId, service.ServiceId, service.ServerRoleId).Result;
                        if (tenantWindowsService != null)
                        {
                            tenantWindowsService.DeployStatus = action;
                            tenantWindowsService.ErrorMessage = null;

                            TenantWindowsServiceRepository.Update(tenantWindowsService).Wait();
                        }
                    }
                }
            }
        }

        /// <summary> Contiene los datos para realizar el comando de <see cref="RetryTenantDeployCommand"/> </summary>
        public class Request : IRequest<int>
        {
            /// <summary> Identificador del <see cref="TenantInfo">tenant</see> </summary>
            public int TenantId { get; set; }
        }
    }
}
