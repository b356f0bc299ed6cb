/*
 * Removes a deploy action together with the tenant resource it points to. Handle dispatches on the
 * request's Type. For WebApplication it deletes the action and then the tenant application whose
 * id is the action's ResourceId. For WindowsService it does the same with the tenant Windows
 * service. Other types do nothing, and true is returned whenever control reaches the end,
 * including after CommandExceptionHandler returns.
 */
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    public static class RemoveDeployAction
    {
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            private readonly ITenantDeployActionRepository DeployActionRepository;
            private readonly ITenantApplicationRepository TenantApplicationRepository;
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            public Handler(ITenantDeployActionRepository deployActionRepository,
                           ITenantApplicationRepository tenantApplicationRepository,
                           ITenantWindowsServiceRepository tenantWindowsServiceRepository)
            {
                DeployActionRepository = deployActionRepository;
                TenantApplicationRepository = tenantApplicationRepository;
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
            }

            public async Task<bool> Handle(Request message)
            {
                try
                {
                    // Type comes from the request, not from the stored action, so the caller
                    // decides which resource repository is searched.
                    if (message.Type == DeployResourceType.WebApplication)
                    {
                        await RemoveWebApplication(message.ActionId);
                    }
                    else if (message.Type == DeployResourceType.WindowsService)
                    {
                        await RemoveWindowsService(message.ActionId);
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return true;
            }

            private async Task RemoveWebApplication(int actionId)
            {
                var action = await DeployActionRepository.Find(actionId);

                if (action != null)
                {
                    // The action is deleted before its resource is looked up, and its ResourceId
                    // is then read from the object already in memory. If no resource matches, only
                    // the action is removed.
                    await DeployActionRepository.Delete(action);

                    var app = await TenantApplicationRepository.Find(action.ResourceId);

                    if (app != null)
                    {
                        await TenantApplicationRepository.Delete(app);
                    }
                }
            }

            private async Task RemoveWindowsService(int actionId)
            {
                var action = await DeployActionRepository.Find(actionId);

                if (action != null)
                {
                    await DeployActionRepository.Delete(action);

                    // Same steps as RemoveWebApplication; only the repository that holds the
                    // resource differs.
                    var service = await TenantWindowsServiceRepository.Find(action.ResourceId);

                    if (service != null)
                    {
                        await TenantWindowsServiceRepository.Delete(service);
                    }
                }
            }
        }

        public class Request : IRequest<bool>
        {
            /// <summary>
            /// Id of the deploy action. The resource id is taken from the stored action, not from
            /// the request.
            /// </summary>
            public int ActionId { get; set; }

            public DeployResourceType Type { get; set; }
        }
    }
}
