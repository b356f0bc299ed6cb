/*
 * Server administration web service: each method parses the route id where there is one, sends the
 * matching MediatR command or query and returns its result. Exceptions, including a failed id
 * parse, are passed to the inherited HandleException, after which the method returns false or
 * null.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Identity.Authentication.Commands;
using Renlaza.Multitenant.Server.Commands;
using Renlaza.Multitenant.Server.Queries;
using MediatR;
using System;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Ws
{
    public class Server : AuthenticatedWebServiceBase, IServerRemote
    {
        private readonly IMediator Mediator;

        public Server(IMediator mediator)
        {
            Mediator = mediator;
        }

        public async Task<bool> Delete(string id)
        {
            var result = false;

            try
            {
                // The route id arrives as a string, and Validator.Parse turns it into the int the
                // command needs.
                var serverId = Validator.Parse<int>(id, nameof(id));
                await Mediator.Send(new DeleteServerCommand.Request { Id = serverId });

                // The delete result is not read, so true only means the send completed without
                // throwing.
                result = true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<GetServerRolesQuery.Response> GetRoles(string id)
        {
            GetServerRolesQuery.Response result = null;

            try
            {
                var serverId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new GetServerRolesQuery.Request { ServerId = serverId });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<ServerListQuery.Response> Search(ServerListQuery.Request request)
        {
            ServerListQuery.Response result = null;

            try
            {
                // The search request is passed to the mediator unchanged, with no null or
                // validation check here.
                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> SetRoles(string id, SetRolesCommand.Request request)
        {
            var result = false;

            try
            {
                // The body is validated before the id is parsed, and the parsed route id then
                // overwrites any ServerId in the body, so the route decides which server is
                // changed.
                Validator.Validate(request);
                var serverId = Validator.Parse<int>(id, nameof(id));
                request.ServerId = serverId;

                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }
    }
}
