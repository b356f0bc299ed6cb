/*
 * Records a status report for one deploy action and copies it onto the resource the action
 * concerns. The handler loads the action and sets its status and last-update time. It keeps the
 * request's error text only for InstallFailed or RemoveFailed. It mirrors status and error onto
 * the tenant, web application or Windows service, and then saves the action. It returns the action
 * id, or 0 when the action is missing or an exception reaches CommandExceptionHandler.
 */
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    internal static class SetDeployActionCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantDeployActionRepository DeployActionRepository;
            private readonly ITenantApplicationRepository TenantApplicationRepository;
            private readonly ITenantRepository TenantRepository;
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            public Handler(ITenantDeployActionRepository deployActionRepository,
                           ITenantApplicationRepository tenantApplicationRepository,
                           ITenantRepository tenantRepository,
                           ITenantWindowsServiceRepository tenantWindowsServiceRepository)
            {
                DeployActionRepository = deployActionRepository;
                TenantApplicationRepository = tenantApplicationRepository;
                TenantRepository = tenantRepository;
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
            }

            public async Task<int> Handle(Request message)
            {
                int result = 0;

                try
                {
                    var action = await DeployActionRepository.Find(message.Id);

                    if (action != null)
                    {
                        action.LastUpdate = DateTime.Now;
                        action.DeployStatus = message.Status;

                        // Any other status clears Error and ignores the request's Error. For
                        // example, text "x" sent with InstallFailed is stored, while the same text
                        // sent with any non-failure status stores null, wiping an earlier failure
                        // message.
                        if (action.DeployStatus == DeployResourceStatus.InstallFailed || action.DeployStatus == DeployResourceStatus.RemoveFailed)
                        {
                            action.Error = message.Error;
                        }
                        else
                        {
                            action.Error = null;
                        }

                        // The resource is updated before the action itself. If the resource update
                        // throws, the action update is skipped and the result stays 0.
                        await UpdateResource(action);
                        await DeployActionRepository.Update(action);

                        result = action.Id;
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }

            private async Task UpdateResource(TenantDeployActionInfo action)
            {
                // For a Database action only the tenant's DbError is written, from action.Error;
                // the tenant's status is not touched.
                if (action.Type == DeployResourceType.Database)
                {
                    var tenant = await TenantRepository.Find(action.TenantId);

                    if (tenant != null)
                    {
                        tenant.DbError = action.Error;

                        await TenantRepository.Update(tenant);
                    }
                }

                // This is a new if rather than an else-if, but Type holds a single value, so at
                // most one of the three branches runs.
                if (action.Type == DeployResourceType.WebApplication)
                {
                    var app = await TenantApplicationRepository.Find(action.ResourceId);

                    if (app != null)
                    {
                        app.DeployStatus = action.DeployStatus;
                        app.ErrorMessage = action.Error;

                        await TenantApplicationRepository.Update(app);
                    }
                }
                else if (action.Type == DeployResourceType.WindowsService)
                {
                    var service = await TenantWindowsServiceRepository.Find(action.ResourceId);

                    if (service != null)
                    {
                        service.DeployStatus = action.DeployStatus;
                        service.ErrorMessage = action.Error;

                        await TenantWindowsServiceRepository.Update(service);
                    }
                }
            }
        }

        /// <summary>
        /// Status is applied to the action whatever its value; Error matters only for the two
        /// failure statuses.
        /// </summary>
        public class Request : IRequest<int>
        {
            public string Error { get; set; }
            public int Id { get; set; }
            public DeployResourceStatus Status { get; set; }
        }
    }
}
