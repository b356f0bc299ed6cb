using System.Threading.Tasks;

using Renlaza.Common.Business;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Commands
{
    /// <summary>
    /// Comando que implementa la eliminacion de licenciamiento
    /// </summary>
    public static class DeleteLicenseCommand
    {
        /// <summary>
        /// Manejador del comando
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request>
        {
            /// <summary>
            /// Servicio de informacion de licenciamiento
            /// </summary>
            private readonly ILicenseUriResolver LicenseUri;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="licenseUri">Resolver del servicio de licenciamiento</param>
            public Handler(ILicenseUriResolver licenseUri)
            {
                LicenseUri = licenseUri;
            }

            /// <summary>
            /// Metodo que implementa la eliminacion de licenciamiento
            /// </summary>
            /// <param name="message">Mensaje de informacion del comando</param>
            /// <returns>Sin respuesta</returns>
            public async Task Handle(Request message)
            {
                try
                {
                    // Resolve is called on every command rather than once in the constructor, and
                    // a new LicenseServiceClient is built for each call.
                    await new LicenseServiceClient(LicenseUri.Resolve()).Invoke(proxy => proxy.Delete(message.Id));
                }
                catch (System.Exception ex)
                {
                    // Every failure, including one from Resolve, is passed with the request to
                    // CommandExceptionHandler. There is no result to fall back to here.
                    CommandExceptionHandler.Handle(message, ex);
                }
            }
        }

        /// <summary>
        /// Paramentros de entrada del comando
        /// </summary>
        public class Request : IRequest
        {
            /// <summary>
            /// Id de la licencia
            /// </summary>
            public int Id { get; set; }
        }
    }
}
