namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Comando para eliminar un Tenant
    /// </summary>
    public static class DeleteTenantCommand
    {
        /// <summary>
        /// Manejador del comando DeleteTenantCommand
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request>
        {
            /// <summary>
            /// Mediator para enviar comandos
            /// </summary>
            private readonly IMediator Mediator;

            /// <summary>
            /// Repositorio para obtener apliaciones de un tenant
            /// </summary>
            private readonly ITenantApplicationRepository TenantApplicationRepository;

            /// <summary>
            /// Repositorio para consultas de Tenant
            /// </summary>
            private readonly ITenantQueryRepository TenantQueryRepository;

            /// <summary>
            /// Repositorio de Tenant
            /// </summary>
            private readonly ITenantRepository TenantRepository;

            /// <summary>
            /// Repositorio para obtener Servicios windows de un tenant
            /// </summary>
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="mediator">Mediator</param>
            /// <param name="tenantQueryRepository">Repositorio de consultas Tenant</param>
            /// <param name="tenantRepository">Repositorio de un tenant</param>
            /// <param name="tenantWindowsServiceRepository">Repositorio de servicios windows de un Tenant</param>
            /// <param name="tenantApplicationRepository">Repositorio de aplicaciones de un Tenant</param>
            public Handler(IMediator mediator, ITenantQueryRepository tenantQueryRepository, ITenantRepository tenantRepository, ITenantWindowsServiceRepository tenantWindowsServiceRepository, ITenantApplicationRepository tenantApplicationRepository)
            {
                Mediator = mediator;
                TenantQueryRepository = tenantQueryRepository;
                TenantRepository = tenantRepository;
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
                TenantApplicationRepository = tenantApplicationRepository;
            }

            /// <summary>
            /// Manejador del comando para eliminar tenant
            /// </summary>
            /// <param name="message">Request con la información del tenant a eliminar</param>
            public async Task Handle(Request message)
            {
                try
                {
                    // An unknown id does nothing and raises no error.
                    var tenant = await TenantRepository.Find(message.Id);
                    if (tenant != null)
                    {
                        // Websites and services are marked for removal before the tenant is set to
                        // Deleting and before the deploy is requested, so the deploy already sees
                        // every resource flagged. Each update is saved on its own, so a failure
                        // partway leaves the earlier changes saved.
                        await RemoveWebsites(tenant.Id);
                        await RemoveService(tenant.Id);
                        tenant.Status = TenantStatusCode.Deleting;
                        await TenantRepository.Update(tenant);
                        // The deploy request carries only the tenant id; the deploy must read the
                        // Remove marks saved above.
                        await Mediator.Send(new CreateTenantDeployCommand.Request() { TenantId = tenant.Id });
                    }
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }
            }

            /// <summary>
            /// Marca el servicios windows para eliminar
            /// </summary>
            /// <param name="tenantId">Id del tenant</param>
            /// <returns>Tarea</returns>
            private async Task RemoveService(int tenantId)
            {
                // A null list skips the update; an empty list still calls Update with no items.
                var services = await TenantQueryRepository.GetServices(tenantId);
                if (services != null)
                {
                    foreach (var item in services)
                    {
                        // The previous error is cleared so a removal attempt does not show the
                        // message from an earlier failure.
                        item.ErrorMessage = null;
                        item.DeployStatus = DeployResourceStatus.Remove;
                    }

                    await TenantWindowsServiceRepository.Update(services);
                }
            }

            /// <summary>
            /// Marca los sitios web para eliminar
            /// </summary>
            /// <param name="tenantId">Id del tenant</param>
            /// <returns>Tarea</returns>
            private async Task RemoveWebsites(int tenantId)
            {
                // A null list skips the update; an empty list still calls Update with no items.
                var websites = await TenantQueryRepository.GetWebSites(tenantId);
                if (websites != null)
                {
                    foreach (var item in websites)
                    {
                        // The previous error is cleared so a removal attempt does not show the
                        // message from an earlier failure.
                        item.ErrorMessage = null;
                        item.DeployStatus = DeployResourceStatus.Remove;
                    }

                    await TenantApplicationRepository.Update(websites);
                }
            }
        }

        /// <summary>
        /// Request para eliminar un Tenant
        /// </summary>
        public class Request : IRequest
        {
            /// <summary>
            /// Identificador del tenant
            /// </summary>
            public int Id { get; set; }
        }
    }
}
