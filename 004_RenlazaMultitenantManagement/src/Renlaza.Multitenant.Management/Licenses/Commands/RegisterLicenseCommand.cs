using System.Threading.Tasks;

using Renlaza.Common.Business;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Commands
{
    /// <summary>
    /// Comando que implementa el registro de licenciamiento
    /// </summary>
    public static class RegisterLicenseCommand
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
            /// Metodo que implementa el registro de licenciamiento
            /// </summary>
            /// <param name="message">Mensaje de informacion del comando</param>
            /// <returns>Sin respuesta</returns>
            public async Task Handle(Request message)
            {
                try
                {
                    // Data is forwarded as is, with no null or length check and without being
                    // inspected here.
                    await new LicenseServiceClient(LicenseUri.Resolve()).Invoke(proxy => proxy.Register(message.Data));
                }
                catch (System.Exception ex)
                {
                    // Handling matches the other license commands: any failure, including one from
                    // Resolve, goes to CommandExceptionHandler with the request.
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
            /// Datos de la licencia
            /// </summary>
            public byte[] Data { get; set; }
        }
    }
}
