/*
 * Marks an existing tenant deploy as started. The handler finds the deploy record by tenant id,
 * stamps each supplied action and attaches it to that tenant, and stores the actions. It then sets
 * the deploy's begin date and InProgress status. The result is the deploy's tenant id, or 0 when
 * the request or its action list is null.
 */
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    public static class BeginTenantDeployCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantDeployActionRepository DeployActionRepository;
            private readonly ITenantDeployTaskRepository DeployTaskRepository;

            public Handler(ITenantDeployActionRepository deployActionRepository, ITenantDeployTaskRepository deployTaskRepository)
            {
                DeployActionRepository = deployActionRepository;
                DeployTaskRepository = deployTaskRepository;
            }

            public async Task<int> Handle(Request message)
            {
                // Assigned only after the deploy update succeeds, so a failure in either Create or
                // Update leaves 0.
                int result = 0;

                try
                {
                    if (message != null && message.Actions != null)
                    {
                        var deploy = await DeployTaskRepository.Find(message.TenantId);

                        if (deploy != null)
                        {
                            foreach (var action in message.Actions)
                            {
                                // Each action's TenantId is taken from the found deploy, so any
                                // value the caller set on an action is replaced.
                                action.CreationDate = DateTime.Now;
                                action.TenantId = deploy.TenantId;
                            }

                            await DeployActionRepository.Create(message.Actions);

                            deploy.BeginDate = DateTime.Now;
                            deploy.Status = TenantDeployStatus.InProgress;

                            await DeployTaskRepository.Update(deploy);

                            result = deploy.TenantId;
                        }
                        else
                        {
                            // Thrown inside the try, so a missing deploy reaches
                            // CommandExceptionHandler along with the request instead of leaving
                            // Handle directly.
                            throw new GeneralException("DeployNotFound");
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        public class Request : IRequest<int>
        {
            public List<TenantDeployActionInfo> Actions { get; set; }

            public int TenantId { get; set; }
        }
    }
}
