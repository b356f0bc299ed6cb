using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Web;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Entities;

namespace Renlaza.Common.Web.Services
{
    /// <summary>
    /// Base de los servicios web REST.
    /// </summary>
    public abstract class WebServiceBase
    {
        /// <summary>
        /// Registra la excepción y la relanza como el error HTTP que recibe quien llama
        /// (<see cref="WebFaultException{T}"/> con un <see cref="WebError"/>): 400 si la entrada no es válida,
        /// 404 si lo pedido no existe (código terminado en NotFound), 500 en otro caso (el código de la falla de un
        /// servicio remoto va en el mensaje). Un <see cref="WebFaultException{T}"/> se relanza tal cual.
        /// </summary>
        /// <param name="exception">Excepción</param>
        protected static void HandleException(Exception exception)
        {
            // A wrapper around a single failure is unwrapped so the status and code come from the
            // real exception. With several inner exceptions, the aggregate itself is reported.
            if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
            {
                exception = aggregate.InnerException;
            }

            // A fault already shaped for the caller keeps its own status and body. Capture keeps
            // its original stack trace.
            if (exception.GetType().IsGenericType && exception.GetType().GetGenericTypeDefinition() == typeof(WebFaultException<>))
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            // Logged here. The throw below is what reaches the caller.
            ExceptionHandler.HandleException(exception, PolicyType.WebService, true);

            // For a FaultException the sub-code wins over the code, so a remote fault with
            // sub-code "TenantNotFound" reports that name. Other exceptions are read through any
            // public property named Code.
            var code = exception is FaultException fault
                ? fault.Code?.SubCode?.Name ?? fault.Code?.Name
                : exception.GetType().GetProperty("Code")?.GetValue(exception)?.ToString();
            // Invalid input wins over the code, so an ArgumentException whose code ends in
            // NotFound still gives 400. The suffix check is case-sensitive.
            var status = exception is ArgumentException || exception is ValidationException
                ? HttpStatusCode.BadRequest
                : code != null && code.EndsWith("NotFound", StringComparison.Ordinal) ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError;

            // Without a code, the type name becomes the message.
            throw new WebFaultException<WebError>(new WebError { Message = code ?? exception.GetType().Name, ExceptionMessage = exception.Message }, status);
        }
    }

    /// <summary>
    /// Base de los servicios web que atienden a usuarios con sesión: cada petición crea su instancia,
    /// que lee el token de quien llama de la cabecera <see cref="SSO.IssuerConfiguration.Header"/>.
    /// </summary>
    public abstract class AuthenticatedWebServiceBase : WebServiceBase
    {
        /// <summary>
        /// Inicializa el servicio para la petición en curso.
        /// </summary>
        protected AuthenticatedWebServiceBase()
        {
            var header = OpenIdClient.IssuerConfiguration?.Header;
            // If no header is configured, or there is no current web operation, the token stays
            // null.
            Token = string.IsNullOrEmpty(header) ? null : WebOperationContext.Current?.IncomingRequest.Headers[header];
            // Runs even with a null token.
            Controller.Authentication.StartRequest(Token);
        }

        /// <summary>
        /// Token de quien llama; null si la petición no trae uno.
        /// </summary>
        protected string Token { get; }
    }
}
