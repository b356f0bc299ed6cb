/*
 * Starts a fresh deploy for a tenant. The handler loads the tenant and sends a
 * RetryTenantDeployCommand when the tenant is WithError. It moves any tenant that is not being
 * deleted to Configuring and replaces any existing deploy record with a New one. It then hands a
 * deploy task for the tenant to Worker. It returns the tenant id, or 0 when the request is null,
 * the tenant is missing, or an exception reaches CommandExceptionHandler and control returns.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Modules;
using Renlaza.MultiTenant.Tasks;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    public static class CreateTenantDeployCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantDeployTaskRepository DeployTaskRepository;
            private readonly IMediator Mediator;
            private readonly ITenantRepository TenantRepository;

            public Handler(ITenantDeployTaskRepository deployTaskRepository,
                            IMediator mediator,
                            ITenantRepository tenantRepository)
            {
                DeployTaskRepository = deployTaskRepository;
                Mediator = mediator;
                TenantRepository = tenantRepository;
            }

            public async Task<int> Handle(Request message)
            {
                int result = 0;

                try
                {
                    if (message != null)
                    {
                        var tenant = await TenantRepository.Find(message.TenantId);

                        if (tenant != null)
                        {
                            // A tenant in Deleting keeps that status, yet it still gets a new
                            // deploy record and task below.
                            if (tenant.Status != TenantStatusCode.Deleting)
                            {
                                if (tenant.Status == TenantStatusCode.WithError)
                                {
                                    // Sent before the status changes to Configuring and before
                                    // that change is saved.
                                    await Mediator.Send(new RetryTenantDeployCommand.Request { TenantId = tenant.Id });
                                }

                                tenant.Status = TenantStatusCode.Configuring;

                                await TenantRepository.Update(tenant);
                            }

                            // An earlier deploy found for the tenant is deleted, not reused. The
                            // record created below therefore starts with only its creation date,
                            // New status and tenant id set.
                            var deploy = await DeployTaskRepository.Find(message.TenantId);

                            if (deploy != null)
                            {
                                await DeployTaskRepository.Delete(deploy);
                            }

                            deploy = new TenantDeployInfo
                            {
                                CreationDate = DateTime.Now,
                                Status = TenantDeployStatus.New,
                                TenantId = message.TenantId
                            };

                            await DeployTaskRepository.Create(deploy);

                            // Called only after the new record is stored. RunTask returns nothing,
                            // so the task's outcome never affects the result.
                            RunTask(tenant.Id);

                            result = deploy.TenantId;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }

            /// <summary>
            /// Builds a TaskExecuteInfo for the deploy task id. Its only parameter is the tenant id
            /// as a decimal string under PARAMETER_TENANT_ID. The handler passes it to
            /// Worker.Execute with 0 as the second argument.
            /// </summary>
            private static void RunTask(int tenantId)
            {
                var parameters = new Dictionary<string, string>
                {
                    { TenantDeployTask.PARAMETER_TENANT_ID, tenantId.ToString() }
                };

                var task = new Common.Entities.TaskExecuteInfo
                {
                    Parameters = parameters,
                    TaskId = TenantDeployTask.DEPLOY_TASK_ID
                };

                Worker.Execute(task, 0);
            }
        }

        [DataContract]
        public class Request : IRequest<int>
        {
            /// <summary>
            /// Id de la compañia.
            /// </summary>
            [IgnoreDataMember]
            public int TenantId { get; set; }
        }
    }
}
