/*
 * User administration web service backed by MediatR. Create and Update send the user command and
 * then, when roles are supplied, a separate SetUserRolesCommand for the same user id, while
 * GetRoles and AutoComplete are plain queries. Create, List and Update log through
 * ExceptionHandler and rethrow as an HTTP 500 fault carrying the exception message. AutoComplete
 * and GetRoles use the inherited HandleException instead.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Identity.Users.Commands;
using Renlaza.Configuration.Identity.Users.Queries;
using MediatR;
using System;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Ws
{
    public class User : AuthenticatedWebServiceBase, IUserRemote
    {
        private readonly IMediator Mediator;

        public User(IMediator mediator)
        {
            Mediator = mediator;
        }

        public async Task<AutoCompleteRolesQuery.Response> AutoComplete(string search)
        {
            AutoCompleteRolesQuery.Response result = null;

            try
            {
                Validator.NotNull(search, nameof(search));
                result = await Mediator.Send(new AutoCompleteRolesQuery.Request()
                {
                    Search = search
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<int> Create(CreateUserCommand.Request request)
        {
            var result = 0;

            try
            {
                // The create handler returns the new user id; a result of 0 skips the role
                // assignment and is returned as is.
                result = await Mediator.Send(request);

                // Roles are sent only when the list is not null; an empty list is still sent to
                // SetUserRolesCommand.
                if(result != 0 && request.Roles != null)
                {
                    await Mediator.Send(new SetUserRolesCommand.Request()
                    {
                        UserId = result,
                        Roles = request.Roles
                    });
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // Because the fault is thrown, callers see an HTTP 500 with the message rather
                // than a 0 result whenever creation or role assignment fails.
                throw new WebFaultException<string>(ex.Message, HttpStatusCode.InternalServerError);
            }

            return result;
        }

        public async Task<UserRolesQuery.Response> GetRoles(string id)
        {
            UserRolesQuery.Response result = null;

            try
            {
                var userId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new UserRolesQuery.Request
                {
                    UserId = userId
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<UserListQuery.Response> List(UserListQuery.Request request)
        {
            UserListQuery.Response result = null;

            try
            {
                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw new WebFaultException<string>(ex.Message, HttpStatusCode.InternalServerError);
            }
            return result;
        }

        public async Task<bool> Update(string id, UpdateUserCommand.Request request)
        {
            var result = false;

            try
            {
                var userId = Validator.Parse<int>(id, nameof(id));
                Validator.NotNull(request, nameof(request));
                // The route id overwrites request.Id and is reused for the role command, so both
                // sends target the user named in the URL.
                request.Id = userId;

                await Mediator.Send(request);

                // When Roles is null, no role command is sent.
                if (request.Roles != null)
                {
                    await Mediator.Send(new SetUserRolesCommand.Request
                    {
                        Roles = request.Roles,
                        UserId = userId
                    });
                }

                // True is returned only after both sends complete; any failure ends in the 500
                // fault below.
                result = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw new WebFaultException<string>(ex.Message, HttpStatusCode.InternalServerError);
            }

            return result;
        }
    }
}
