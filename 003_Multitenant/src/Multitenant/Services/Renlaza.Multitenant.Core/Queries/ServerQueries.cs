/*
 * Holds two MediatR queries over servers. The first is a paged, validated search through
 * IServerQueryRepository. The second reads a server's configured roles after confirming through
 * IServerRepository that the server exists. Both handlers start with a null response and fill it
 * only on success. Exceptions go to CommandExceptionHandler.Handle with the request, so if that
 * call returns, the caller receives null.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Server.Models;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Queries
{
    /// <summary>
    /// Búsqueda paginada de servidores.
    /// </summary>
    public static class ServerListQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly IServerQueryRepository ServerQueryRepository;

            public Handler(IServerQueryRepository serverQueryRepository)
            {
                ServerQueryRepository = serverQueryRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                Response response = null;

                try
                {
                    // Validation runs before the repository is touched, so a request that fails
                    // validation never reaches Search and ends in the catch block.
                    Validator.Validate(message);
                    var list = await ServerQueryRepository.Search(message);
                    // The repository result is copied into a new Response, taking only Count and
                    // Data, because the handler's declared type is Response.
                    response = new Response { Count = list.Count, Data = list.Data };
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return response;
            }
        }

        [DataContract]
        public class Request : BasicSearchInfo, IRequest<Response>
        {
        }

        [DataContract]
        public class Response : ListDataInfo<ServerModel>
        {
        }
    }

    /// <summary>
    /// Roles configurados de un servidor.
    /// </summary>
    public static class GetServerRolesQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly IServerQueryRepository ServerQueryRepository;

            private readonly IServerRepository ServerRepository;

            public Handler(IServerQueryRepository serverQueryRepository, IServerRepository serverRepository)
            {
                ServerQueryRepository = serverQueryRepository;
                ServerRepository = serverRepository;
            }

            public async Task<Response> Handle(Request message)
            {
                Response response = null;

                try
                {
                    // The existence check separates a missing server, which throws ServerNotFound,
                    // from an existing server that simply has no roles configured.
                    if(await ServerRepository.Get(message.ServerId) is null)
                    {
                        throw new GeneralException("ServerNotFound");
                    }

                    var roles = await ServerQueryRepository.GetRoles(message.ServerId);
                    // The Response is built field by field from the repository result, covering
                    // the five role fields: DatabaseRole, ServiceRole, Services, WebConsoles and
                    // WebRole.
                    response = new Response
                    {
                        DatabaseRole = roles.DatabaseRole,
                        ServiceRole = roles.ServiceRole,
                        Services = roles.Services,
                        WebConsoles = roles.WebConsoles,
                        WebRole = roles.WebRole
                    };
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
            public int ServerId { get; set; }
        }

        [DataContract]
        public class Response : ServerConfiguredRolesModel
        {
        }
    }
}
