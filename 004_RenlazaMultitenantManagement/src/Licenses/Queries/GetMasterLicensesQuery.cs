#region Usings

using Renlaza.Common.Util;
using MediatR;
using Renlaza.Common.Exceptions;
using System.Threading.Tasks;
using Renlaza.MultiTenant.Licenses.Models;
using Renlaza.Common.Business;
using Renlaza.Common.Entities;
using System;
using Renlaza.Common.ServiceModel;
using Renlaza.Multitenant.Interfaces;

#endregion

namespace Renlaza.MultiTenant.Licenses.Queries
{
    /// <summary>
    /// Controlador de consulta para obtener [MÁSTER] la información de una licencia
    /// </summary>
    public static class MasterLicenseQuery
    {
        /// <summary>
        /// Query
        /// </summary>
        public class Request : IRequest<LicenseModel>
        {
            /// <summary>
            /// Id de la licencia a consultar
            /// </summary>
            public int Id { get; set; }
        }

        /// <summary>
        /// Manejador de la validacion y envio de solicitud
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, LicenseModel>
        {
            /// <summary>
            /// Resolvedor de la uri del servicio de licencias
            /// </summary>
            private readonly ILicenseUriResolver LicenseUri;

            /// <summary>
            /// Constructor del manejador
            /// </summary>
            /// <param name="licenseUri">Instancia del tipo ILicenseUriResolver</param>
            public Handler(ILicenseUriResolver licenseUri)
            {
                LicenseUri = licenseUri;
            }

            /// <summary>
            /// Manejador para la consulta
            /// </summary>
            /// <param name="message">Mensaje de consulta</param>
            /// <returns>Objeto de licencia</returns>
            public async Task<LicenseModel> Handle(Request message)
            {
                LicenseModel response = null;
                try
                {
                    // Validation runs inside the try, so a failure here, in resolving the URI or
                    // in the remote call all go to CommandExceptionHandler.
                    Validator.Validate(message);

                    // The service URI is resolved on every call rather than once in the
                    // constructor, so each request reads the current setting.
                    var proxy = new LicenseServiceClient(LicenseUri.Resolve());
                    var license = await proxy.Invoke(x => { return x.GetById(0, message.Id); });

                    // A missing license is not an error; the response stays null.
                    if (license != null)
                    {
                        response = LicenseModel.Convert(license);
                    }

                }
                catch (Exception error)
                {
                    CommandExceptionHandler.Handle(message, error);
                }

                // Null when the license does not exist, or when CommandExceptionHandler.Handle
                // returns instead of throwing.
                return response;
            }
        }
    }
}
