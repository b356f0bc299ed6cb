/*
 * Deletes a server by id through a MediatR handler. The handler loads the server from
 * IServerRepository, raises GeneralException("ServerNotFound") when the lookup returns null, and
 * otherwise passes the loaded entity to Delete. Any exception goes to
 * CommandExceptionHandler.Handle.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Commands
{
    /// <summary>
    /// Elimina un servidor (sus roles, aplicaciones, sitios y pools se eliminan con él).
    /// </summary>
    public static class DeleteServerCommand
    {
        public class Handler : IAsyncRequestHandler<Request>
        {
            private readonly IServerRepository ServerRepository;

            public Handler(IServerRepository serverRepository)
            {
                ServerRepository = serverRepository;
            }

            /// <summary>
            /// The not-found exception is thrown inside the try, so it reaches
            /// CommandExceptionHandler.Handle with the request just as a repository failure would.
            /// If that call returns, Handle completes without error.
            /// </summary>
            public async Task Handle(Request message)
            {
                try
                {
                    // Delete takes the entity rather than the id, so this lookup must come first.
                    var server = await ServerRepository.Get(message.Id);

                    if(server is null)
                    {
                        throw new GeneralException("ServerNotFound");
                    }

                    await ServerRepository.Delete(server);
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }
            }
        }

        public class Request : IRequest
        {
            public int Id { get; set; }
        }
    }
}
