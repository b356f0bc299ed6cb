/*
 * Reports the runtime state of a tenant's Windows services. Every service the repository lists for
 * the tenant id is first added with status Unknown. Only the installed services are then queried
 * through a ConfigurationClient pointed at an agent URL, and each reported code overwrites the
 * entry with the same name. Services that are not installed, or that the agent does not report,
 * stay Unknown.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.ServiceModel;
using Renlaza.Multitenant;
using Renlaza.Multitenant.Server;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    /// <summary>
    /// Consulta el estado de los servicios windows del tenant
    /// </summary>
    public static class TenantGetServiceStatusQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly ITenantQueryRepository TenantQueryRepository;

            public Handler(ITenantQueryRepository tenantQueryRepository)
            {
                TenantQueryRepository = tenantQueryRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                Response result = new Response();

                try
                {
                    List<TenantWindowsServiceInfo> services = await TenantQueryRepository.GetServices(message.Id);

                    result.AddRange(services.Select(x => new ResponseInfo() { Name = x.Name, Status = WindowsServiceStatusCode.Unknown }));

                    // Only names whose DeployStatus is Installed are sent to the agent. Services
                    // in any other deploy state keep Unknown.
                    List<string> installed = services.Where(x => x.DeployStatus == DeployResourceStatus.Installed).Select(x => x.Name).ToList();

                    if (installed.Any())
                    {
                        // The agent URL comes from the first listed service. That service exists
                        // here because installed is non-empty, which means services is non-empty
                        // too.
                        Dictionary<string, int> status = await new ConfigurationClient(services.FirstOrDefault().UrlAgent).Invoke(x => x.GetServicesStatus(installed));

                        // A null reply leaves every entry at Unknown.
                        if (status != null)
                        {
                            foreach (string key in status.Keys)
                            {
                                // Names from the agent that match no listed service are skipped.
                                // If two services share a name, only the first entry is updated.
                                // The integer codes are cast directly to WindowsServiceStatusCode.
                                ResponseInfo component = result.FirstOrDefault(x => x.Name == key);

                                if (component != null)
                                    component.Status = (WindowsServiceStatusCode)status[key];
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        public class Request : IRequest<Response>
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// The response is itself the list, so it serializes as an array of name and status
        /// entries.
        /// </summary>
        public class Response : List<ResponseInfo>
        {
        }

        [DataContract]
        public class ResponseInfo
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "status")]
            public WindowsServiceStatusCode Status { get; set; }
        }
    }
}
