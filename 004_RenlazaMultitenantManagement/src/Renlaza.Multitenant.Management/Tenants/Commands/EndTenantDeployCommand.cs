/*
 * Closes a deploy that is InProgress, using IsSuccess to settle both the deploy and its tenant.
 * For a tenant in Deleting, success removes the tenant's licenses through the license service and
 * then the tenant itself. Failure marks that tenant WithError and the deploy Failed. For any other
 * tenant, success gives Ready and Completed, failure gives WithError and Failed, and the end date
 * is stamped. The result is the tenant id, or 0 when no InProgress deploy exists, when a deleting
 * tenant is removed, or when an exception reaches CommandExceptionHandler.
 */
using Renlaza.Common.Business;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Tenants.Repositories;
using Renlaza.Multitenant.Interfaces;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    public static class EndTenantDeployCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantDeployTaskRepository DeployTaskRepository;
            private readonly ILicenseUriResolver LicenseUri;
            private readonly ITenantRepository TenantRepository;

            public Handler(ITenantDeployTaskRepository deployTaskRepository,
                            ILicenseUriResolver licenseUri,
                            ITenantRepository tenantRepository)
            {
                DeployTaskRepository = deployTaskRepository;
                LicenseUri = licenseUri;
                TenantRepository = tenantRepository;
            }

            public async Task<int> Handle(Request message)
            {
                int result = 0;

                try
                {
                    var deploy = await DeployTaskRepository.Find(message.TenantId);

                    // A deploy in any other status, such as New before BeginTenantDeployCommand
                    // ran, is left as it is and the call returns 0.
                    if (deploy != null
                        && deploy.Status == TenantDeployStatus.InProgress)
                    {
                        var tenant = await TenantRepository.Find(deploy.TenantId);

                        if (tenant.Status == TenantStatusCode.Deleting)
                        {
                            if (message.IsSuccess)
                            {
                                // Licenses are removed before the tenant row. On this path the
                                // deploy record is neither updated nor deleted, and result stays
                                // 0.
                                await DeleteLicense(tenant.Id);

                                await TenantRepository.Delete(tenant);
                            }
                            else
                            {
                                tenant.Status = TenantStatusCode.WithError;

                                await TenantRepository.Update(tenant);

                                deploy.EndDate = DateTime.Now;
                                deploy.Status = TenantDeployStatus.Failed;

                                await DeployTaskRepository.Update(deploy);

                                result = deploy.TenantId;
                            }
                        }
                        else
                        {
                            if (message.IsSuccess)
                            {
                                tenant.Status = TenantStatusCode.Ready;
                                deploy.Status = TenantDeployStatus.Completed;
                            }
                            else
                            {
                                tenant.Status = TenantStatusCode.WithError;
                                deploy.Status = TenantDeployStatus.Failed;
                            }

                            await TenantRepository.Update(tenant);

                            deploy.EndDate = DateTime.Now;

                            await DeployTaskRepository.Update(deploy);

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
            /// Asks the license service, at the address given by ILicenseUriResolver, for the
            /// tenant's licenses ordered by id. Count is checked before Data is walked. Each
            /// returned license is then deleted with its own awaited call, one after another.
            /// </summary>
            private async Task DeleteLicense(int tenantId)
            {
                var client = new LicenseServiceClient(LicenseUri.Resolve());

                var lics = await client.Invoke(x => x.MasterSearch(tenantId, null, new BasicSearchInfo { ColumnOrder = "id" }));

                if (lics.Count > 0)
                {
                    foreach (var lic in lics.Data)
                    {
                        await client.Invoke(x => x.Delete(lic.Id));
                    }
                }
            }
        }

        public class Request : IRequest<int>
        {
            /// <summary>
            /// Chooses the success or failure branch. With false on a deleting tenant, the tenant
            /// is kept and marked WithError.
            /// </summary>
            public bool IsSuccess { get; set; }

            /// <summary>
            /// Id de la compañia.
            /// </summary>
            public int TenantId { get; set; }
        }
    }
}
