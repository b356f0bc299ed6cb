/*
 * Forwards a stop, start or pause request for a tenant's Windows service to the agent that hosts
 * it. The handler loads the service record by the request's Id and ServiceName and opens a
 * ConfigurationClient on the record's UrlAgent. It then calls the proxy operation that matches
 * TargetStatus. Exceptions go to CommandExceptionHandler. If control returns, the handler returns
 * true whether or not anything was sent.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Server = Renlaza.Multitenant.Server;

namespace Renlaza.MultiTenant.Tenants.Commands
{
    public static class ChangeServiceStatusCommand
    {
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            private readonly ITenantWindowsServiceRepository TenantWindowsServiceRepository;

            public Handler(ITenantWindowsServiceRepository tenantWindowsServiceRepository)
            {
                TenantWindowsServiceRepository = tenantWindowsServiceRepository;
            }

            public async Task<bool> Handle(Request message)
            {
                try
                {
                    var service = await TenantWindowsServiceRepository.Get(message.Id, message.ServiceName);

                    if (service != null)
                    {
                        var client = new ConfigurationClient(service.UrlAgent);

                        // Only Stopped, Running and Paused map to calls; any other
                        // WindowsServiceStatusCode value falls through the switch without
                        // contacting the agent.
                        switch (message.TargetStatus)
                        {
                            case Server.WindowsServiceStatusCode.Stopped:
                                // The agent is addressed with the stored service Name, not with
                                // the ServiceName from the request, although both took part in the
                                // lookup.
                                await client.Invoke(proxy => proxy.StopWindowsService(service.Name));
                                break;
                            case Server.WindowsServiceStatusCode.Running:
                                await client.Invoke(proxy => proxy.StartWindowsService(service.Name));
                                break;
                            case Server.WindowsServiceStatusCode.Paused:
                                await client.Invoke(proxy => proxy.PauseWindowsService(service.Name));
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return true;
            }
        }

        [DataContract]
        public class Request : IRequest<bool>
        {
            /// <summary>
            /// Excluded from the data contract, so a deserialized request leaves Id at 0 until code
            /// sets it after deserialization.
            /// </summary>
            [IgnoreDataMember]
            public int Id { get; set; }

            /// <summary>
            /// Nombre del servicio.
            /// </summary>
            [DataMember(Name = "serviceName")]
            public string ServiceName { get; set; }

            /// <summary>
            /// Estado objetivo.
            /// </summary>
            [DataMember(Name = "targetStatus")]
            public Server.WindowsServiceStatusCode TargetStatus { get; set; }
        }
    }
}
