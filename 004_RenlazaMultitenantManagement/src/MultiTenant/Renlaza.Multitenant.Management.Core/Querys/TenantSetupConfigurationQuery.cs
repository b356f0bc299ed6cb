/*
 * Gathers a tenant's full setup configuration into one TenantConfigurationModel: its id and alias,
 * the web applications and Windows services from the query repository, and the current and target
 * database versions. Handle loads the tenant by id and starts the version query and both
 * repository reads together. It builds the model once they have finished.
 */
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    /// <summary>
    /// Obtiene toda la configuracion setup del tenant
    /// </summary>
    public static class TenantSetupConfigurationQuery
    {
        /// <summary>
        /// Resolved for TenantSetupConfigurationQuery.Request, with the mediator and both
        /// repositories injected.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, TenantConfigurationModel>
        {
            private readonly IMediator Mediator;
            private readonly ITenantQueryRepository TenantQueryRepository;
            private readonly ITenantRepository TenantRepository;

            public Handler(
                IMediator mediator,
                ITenantQueryRepository tenantQueryRepository,
                ITenantRepository tenantRepository)
            {
                Mediator = mediator;
                TenantQueryRepository = tenantQueryRepository;
                TenantRepository = tenantRepository;
            }

            public async Task<TenantConfigurationModel> Handle(Request message)
            {
                // Null is returned when no tenant matches the id, or when an exception reaches the
                // handler and it returns.
                TenantConfigurationModel result = null;

                try
                {
                    TenantInfo tenant = await TenantRepository.Find(message.TenantId);

                    if (tenant != null)
                    {
                        // The version query starts alongside the two repository reads but is not
                        // part of WhenAll. Reading databaseVersion.Result while building the model
                        // waits for it at that point, and a failure there surfaces inside the try
                        // as an AggregateException.
                        Task<string> databaseVersion = Mediator.Send(new TenantDatabaseInfoQuery.Request() { Tenant = tenant });
                        // Applications come from GetWebSites, not the GetWebSitesDetail call the
                        // other tenant queries use.
                        Task<System.Collections.Generic.List<TenantApplicationInfo>> webSites = TenantQueryRepository.GetWebSites(tenant.Id);
                        Task<System.Collections.Generic.List<TenantWindowsServiceInfo>> services = TenantQueryRepository.GetServices(tenant.Id);

                        await Task.WhenAll(webSites, services);

                        result = new TenantConfigurationModel()
                        {
                            Id = tenant.Id,
                            Alias = tenant.Alias,
                            Applications = webSites.Result,
                            Database = new TenantDatabaseModel() { CurrentVersion = databaseVersion.Result, TargetVersion = tenant.DbTargetVersion },
                            Services = services.Result,
                            Status = tenant.Status
                        };
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        public class Request : IRequest<TenantConfigurationModel>
        {
            /// <summary>
            /// TenantId is the tenant id passed to TenantRepository.Find.
            /// </summary>
            public int TenantId { get; set; }
        }
    }
}
