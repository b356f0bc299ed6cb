using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using Renlaza.Common.Business;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Licenses.Models;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Queries
{
    /// <summary>
    /// Consulta de licenciamiento de hijos
    /// </summary>
    public static class ChildLicenseListQuery
    {
        /// <summary>
        /// Manejador de la consulta
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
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
            /// Metodo que implementa la consulta
            /// </summary>
            /// <param name="message">Mensaje de informacion de la consulta</param>
            /// <returns>Listado de licenciamiento de acuerdo al padre</returns>
            public async Task<Response> Handle(Request message)
            {
                // The response stays null when CommandExceptionHandler.Handle returns instead of
                // throwing.
                Response response = null;

                try
                {
                    // Validation runs before the service call, so a request that fails it never
                    // reaches the license service.
                    message.Validate();

                    List<LicenseInfo> licenses = await new LicenseServiceClient(LicenseUri.Resolve()).Invoke(proxy => proxy.GetByParent(message.Id));

                    response = new Response
                    {
                        Consolidate = LicenseDistributionModel.Convert(LicenseDetailInfo.Consolidate(licenses.Select(x => x.Detail).ToList())),
                        List = new List<LicenseModel>(licenses.OrderBy(x => x.Company.Name).Select(LicenseModel.Convert))
                    };
                }
                catch (System.Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        /// <summary>
        /// Parametros de la consulta
        /// </summary>
        public class Request : IRequest<Response>
        {
            /// <summary>
            /// Id de la licencia padre
            /// </summary>
            public int Id { get; set; }
        }

        /// <summary>
        /// Informacion de resultado de la consulta
        /// </summary>
        [DataContract]
        public class Response
        {
            /// <summary>
            /// Licenciamiento consolidado
            /// </summary>
            [DataMember(Name = "consolidate")]
            public LicenseDistributionModel Consolidate { get; set; }

            /// <summary>
            /// Lista de licencias hijas de la consulta
            /// </summary>
            [DataMember(Name = "list")]
            public List<LicenseModel> List { get; set; }
        }
    }
}
