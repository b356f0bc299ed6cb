/*
 * Returns the server registration stored by the configuration service, with its name refreshed
 * from the server repository when that repository has a server with the stored id. When nothing is
 * registered the response is null. Any exception goes to CommandExceptionHandler.Handle, and if
 * that returns, the caller also gets null.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Configuration.Server.Services;
using Renlaza.Multitenant.Server.Repositories;
using log4net;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Commands
{
    public static class GetServerRegisterCommand
    {
        public class Request : IRequest<Response>
        {
        }

        public class Response
        {
            public string Host { get; set; }

            public int? ServerId { get; set; }

            public string ServerName { get; set; }
        }

        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly IServerConfigurationService ServerConfigurationService;

            private readonly IServerRepository ServerRepository;

            public Handler(IServerConfigurationService serverConfigurationService, IServerRepository serverRepository)
            {
                this.ServerConfigurationService = serverConfigurationService;
                this.ServerRepository = serverRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                Response result = null;
                try
                {
                    var configuration = await ServerConfigurationService.GetRegister();

                    if (configuration != null)
                    {
                        // The lookup uses the registered id, which RegisterServerCommand stores
                        // after saving the server record.
                        var server = await ServerRepository.Get(configuration.ServerId);

                        if (server != null)
                        {
                            // The stored name is replaced so the response carries the repository's
                            // current name; if no server is found, the stored name is kept.
                            configuration.ServerName = server.Name;
                        }

                        result = new Response { ServerId = configuration.ServerId, ServerName = configuration.ServerName };
                    }
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }
                return result;
            }
        }
    }
}
