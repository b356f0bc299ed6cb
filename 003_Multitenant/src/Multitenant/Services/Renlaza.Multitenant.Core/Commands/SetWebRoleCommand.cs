/*
 * Makes a server's web role follow the list of sites in a request. A non-empty list makes sure the
 * role exists and forwards its app pools and sites through the mediator to SetAppPoolsCommand and
 * SetWebSitesCommand. A null or empty list deletes any existing web role. Handle returns the role
 * Id in the first case and 0 otherwise, including when an exception is passed to
 * CommandExceptionHandler.Handle and that call returns.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Commands
{
    public static class SetWebRoleCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly IMediator Mediator;

            private readonly IServerRoleRepository ServerRoleRepository;

            public Handler(IMediator mediator, IServerRoleRepository serverRoleRepository)
            {
                Mediator = mediator;
                ServerRoleRepository = serverRoleRepository;
            }

            public async Task<int> Handle(Request message)
            {
                var result = 0;

                try
                {
                    var webRole = await ServerRoleRepository.GetRole(message.ServerId, ServerType.WebServer);

                    if(!(message.WebSites is null) && message.WebSites.Any())
                    {
                        if(webRole is null)
                        {
                            webRole = await AddWebRole(message);
                        }

                        // SetSites runs for both new and existing roles, using the Id read from
                        // the object that AddWebRole passed to Create.
                        await SetSites(webRole.Id, message);

                        result = webRole.Id;
                    }
                    else if(!(webRole is null))
                    {
                        // The result stays 0 after a deletion.
                        await ServerRoleRepository.Delete(webRole);
                    }
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }

                return result;
            }

            private async Task<ServerRoleInfo> AddWebRole(Request message)
            {
                var webRole = new ServerRoleInfo()
                {
                    ServerId = message.ServerId,
                    Type = ServerType.WebServer
                };

                await ServerRoleRepository.Create(webRole);

                return webRole;
            }

            private async Task SetSites(int webRoleId, Request message)
            {
                // Pools are sent before the sites that name them, and pool names are
                // de-duplicated: sites {s1, poolA}, {s2, poolA} and {s3, poolB} yield AppPools
                // [poolA, poolB].
                await Mediator.Send(new SetAppPoolsCommand.Request()
                {
                    AppPools = message.WebSites.Select(x => x.DefaultPoolName).Distinct().ToList(),
                    ServerRoleId = webRoleId
                });

                await Mediator.Send(new SetWebSitesCommand.Request()
                {
                    ServerRoleId = webRoleId,
                    WebSites = message.WebSites.Select(x => new SetWebSitesCommand.RequestInfo()
                    {
                        DefaultPoolName = x.DefaultPoolName,
                        IsDefault = x.IsDefault,
                        Name = x.SiteName
                    }).
                    ToList()
                });
            }
        }

        public class Request : IRequest<int>
        {
            public int ServerId { get; set; }

            public List<SiteRequestInfo> WebSites { get; set; }
        }

        public class SiteRequestInfo
        {
            public string DefaultPoolName { get; set; }

            public bool IsDefault { get; set; }

            public string SiteName { get; set; }
        }
    }
}
