/*
 * Authentication web service that forwards session, token and provider requests to MediatR
 * handlers. Most methods catch any exception, pass it to the inherited HandleException and return
 * the default result. StartSession instead turns authentication and license failures into HTTP
 * faults carrying the exception code.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Interfaces;
using Renlaza.Common.Util;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Identity.Authentication.Commands;
using Renlaza.Configuration.Identity.Authentication.Queries;
using Renlaza.Configuration.Identity.AuthProvider.Commands;
using Renlaza.Configuration.Identity.AuthProvider.Models;
using Renlaza.Multitenant.Entities;
using MediatR;
using System;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Ws
{
    public class Authentication : AuthenticatedWebServiceBase, IAuthenticationRemote
    {
        private readonly IMediator Mediator;

        /// <summary>
        /// Inicializa una nueva instancia de la autenticación para el servicio rest.
        /// </summary>
        public Authentication(IMediator mediator)
        {
            Mediator = mediator;
        }

        public async Task<bool> CloseSession(CloseSessionCommand.Request request)
        {
            var result = false;

            try
            {
                // Validator.NotNull runs inside the try, so a null request takes the same
                // exception path as a failed send.
                Validator.NotNull(request, nameof(request));
                result = await Mediator.Send(request);
            }
            catch(Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<GetProvidersQuery.Response> GetProviders()
        {
            GetProvidersQuery.Response result = null;

            try
            {
                result = await Mediator.Send(new GetProvidersQuery.Request());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<string> GetToken()
        {
            // The token query takes no input and the method returns whatever string the handler
            // produces, or null after a handled error.
            string result = null;

            try
            {
                result = await Mediator.Send(new GetTokenQuery.Request());
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<string> StartSession(StartSessionCommand.Request request)
        {
            string result = null;

            try
            {
                Validator.NotNull(request, nameof(request));
                result = await Mediator.Send(request);
            }
            catch (Common.Exceptions.AuthenticationException ex) {
                // Authentication failures become 401 and license failures 500, each with a
                // WebError whose Message is the exception code as text and whose ExceptionMessage
                // is its message; these faults leave the method and are not passed to
                // HandleException.
                throw new WebFaultException<WebError>(new WebError() { Message = ex.Code.ToString(), ExceptionMessage = ex.Message }, HttpStatusCode.Unauthorized);
            }
            catch (LicenseException ex)
            {
                throw new WebFaultException<WebError>(new WebError() { Message = ex.Code.ToString(), ExceptionMessage = ex.Message }, HttpStatusCode.InternalServerError);
            }
            catch (Exception ex)
            {
                // Any other exception goes to HandleException; if that returns, the method returns
                // null.
                HandleException(ex);
            }

            return result;
        }
    }
}
