using System.Runtime.Serialization;
using System.Threading.Tasks;

using Renlaza.MultiTenant.Licenses.Models;

using Renlaza.Common.Business;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Commands
{
    /// <summary>
    /// Comando que implementa la distribucion de licenciamiento
    /// </summary>
    public static class DistributeLicenseCommand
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
            /// Metodo que implementa la distribucion de licenciamiento
            /// </summary>
            /// <param name="message">Mensaje de informacion del comando</param>
            /// <returns>Sin respuesta</returns>
            public async Task Handle(Request message)
            {
                try
                {
                    // The request is converted once, so the sublicense check and the distribution
                    // receive the same object.
                    Common.Entities.LicenseDistributionInfo distribution = message.Convert();

                    // One client serves both service calls below.
                    LicenseServiceClient client = new LicenseServiceClient(LicenseUri.Resolve());

                    bool hasSublicense = await client.Invoke(proxy => proxy.ExistSublicense(distribution));

                    // A reported sublicense stops the distribution. This exception is raised
                    // inside the try, so it reaches CommandExceptionHandler through the catch
                    // below, the same way a service error does.
                    if (hasSublicense)
                        throw new DataAccessException(DataAccessException.CodeEnum.LicenseSublicenseRegister);

                    // This line is reached only when ExistSublicense returned false.
                    await client.Invoke(proxy => proxy.Distribute(distribution));
                }
                catch (System.Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }
            }
        }

        /// <summary>
        /// Parametros de entrada del comando
        /// </summary>
        [DataContract]
        public class Request : LicenseDistributionModel, IRequest
        { }
    }
}
