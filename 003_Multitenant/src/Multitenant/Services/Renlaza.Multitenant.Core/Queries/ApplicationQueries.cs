/*
 * Four MediatR queries read installed software from ISetupApplicationQueryRepository: application
 * versions, Windows service versions, web servers for an application version, and service servers
 * for a service version. Each handler makes one repository call inside a try block and returns
 * what it built. Any exception goes to CommandExceptionHandler.Handle together with the request.
 * If that call returns instead of throwing, three of the queries yield an empty list and the
 * services-version query yields null. The response types derive from List<T>, so callers get the
 * rows directly as a list.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Models;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Queries
{
    /// <summary>
    /// Aplicaciones instaladas en los servidores con sus versiones.
    /// </summary>
    public static class GetApplicationsQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly ISetupApplicationQueryRepository SetupApplicationQueryRepository;

            public Handler(ISetupApplicationQueryRepository setupApplicationQueryRepository)
            {
                SetupApplicationQueryRepository = setupApplicationQueryRepository;
            }

            /// <summary>
            /// The response is created before the try, so a caller never gets null from this query,
            /// even when the repository call fails and the handler returns.
            /// </summary>
            public async Task<Response> Handle(Request message)
            {
                var response = new Response();

                try
                {
                    // AddRange copies the repository rows into the Response list type that the
                    // handler's signature requires.
                    response.AddRange(await SetupApplicationQueryRepository.GetApplications());
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return response;
            }
        }

        public class Request : IRequest<Response>
        {
        }

        /// <summary>
        /// The class adds no members; it exists so the request can name a concrete response type.
        /// </summary>
        public class Response : List<ApplicationVersionModel>
        {
        }
    }

    /// <summary>
    /// Versiones de los servicios Windows instaladas en los servidores.
    /// </summary>
    public static class GetWindowsServicesVersionsQuery
    {
        public class Handler : IAsyncRequestHandler<Request, List<string>>
        {
            private readonly ISetupApplicationQueryRepository SetupApplicationQueryRepository;

            public Handler(ISetupApplicationQueryRepository setupApplicationQueryRepository)
            {
                SetupApplicationQueryRepository = setupApplicationQueryRepository;
            }

            /// <summary>
            /// This handler returns a plain List&lt;string&gt; rather than a Response subclass, and
            /// its result starts as null.
            /// </summary>
            public async Task<List<string>> Handle(Request message)
            {
                // Null here means the repository call failed and CommandExceptionHandler.Handle
                // returned. An empty list means the call succeeded with no data.
                List<string> response = null;

                try
                {
                    response = await SetupApplicationQueryRepository.ListServicesVersion();
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return response;
            }
        }

        public class Request : IRequest<List<string>>
        {
        }
    }

    /// <summary>
    /// Servidores web con la versión de una aplicación, con sus sitios y pools.
    /// </summary>
    public static class GetWebApplicationsServerQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly ISetupApplicationQueryRepository SetupApplicationQueryRepository;

            public Handler(ISetupApplicationQueryRepository setupApplicationQueryRepository)
            {
                SetupApplicationQueryRepository = setupApplicationQueryRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                var response = new Response();

                try
                {
                    // Both request values are passed to the repository unchanged. This handler
                    // does no checking of its own, for example for an empty Version.
                    response.AddRange(await SetupApplicationQueryRepository.GetWebServers(message.Application, message.Version));
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return response;
            }
        }

        public class Request : IRequest<Response>
        {
            public ApplicationCode Application { get; set; }

            public string Version { get; set; }
        }

        public class Response : List<ServerWebApplicationModel>
        {
        }
    }

    /// <summary>
    /// Servidores de servicios Windows con una versión de servicios.
    /// </summary>
    public static class GetServiceServersQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly ISetupApplicationQueryRepository SetupApplicationQueryRepository;

            public Handler(ISetupApplicationQueryRepository setupApplicationQueryRepository)
            {
                SetupApplicationQueryRepository = setupApplicationQueryRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                var response = new Response();

                try
                {
                    // Only a version is given here, with no application code, unlike the
                    // web-server query.
                    response.AddRange(await SetupApplicationQueryRepository.GetWindowsServers(message.Version));
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return response;
            }
        }

        public class Request : IRequest<Response>
        {
            public string Version { get; set; }
        }

        public class Response : List<ServerRoleModel>
        {
        }
    }
}
