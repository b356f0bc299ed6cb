using System.Threading.Tasks;

using Renlaza.Common.Business;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Commands
{
    /// <summary>
    /// Comando que implementa la generacion de la llave de la maquina
    /// </summary>
    public static class GenerateMachineKeyCommand
    {
        /// <summary>
        /// Manejador del comando
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, byte[]>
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
            /// Metodo que implementa la generacion del key para la maquina
            /// </summary>
            /// <param name="message">Mensaje de informacion del comando</param>
            /// <returns>Llave de la maquina</returns>
            public async Task<byte[]> Handle(Request message)
            {
                // The key starts null and stays null when CommandExceptionHandler.Handle returns
                // instead of throwing, so that is the result in that case.
                byte[] data = null;

                try
                {
                    // The request carries no data, so the key comes entirely from the license
                    // service.
                    data = await new LicenseServiceClient(LicenseUri.Resolve()).Invoke(proxy => proxy.GetMachineKey());
                }
                catch (System.Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return data;
            }
        }

        /// <summary>
        /// Paramentros de entrada del comando
        /// </summary>
        public class Request : IRequest<byte[]>
        { }
    }
}
