using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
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
    /// Consulta de licenciamiento
    /// </summary>
    public static class TenantLicenseListQuery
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
            /// <returns>Lista licenciamiento de acuerdo a los parametros de busqueda</returns>
            public async Task<Response> Handle(Request message)
            {
                Response response = null;

                try
                {
                    // Validation runs before the service call, so a request that fails it never
                    // reaches the license service.
                    message.Validate();

                    // TenantId is marked IgnoreDataMember, so it is never filled from the
                    // serialized request and stays 0 unless code sets it before this handler runs.
                    // It goes in the first argument, where MasterLicenseListQuery passes 0.
                    ListDataInfo<LicenseInfo> licenses = await new LicenseServiceClient(LicenseUri.Resolve())
                        .Invoke(proxy => proxy.MasterSearch(message.TenantId, 0, new BasicSearchInfo
                        {
                            ColumnOrder = message.ColumnOrder,
                            PageSize = message.PageSize,
                            Search = message.Search,
                            SortDirection = message.SortDirection,
                            StartIndex = message.StartIndex
                        }));

                    response = new Response
                    {
                        Count = licenses.Count,
                        Data = new List<LicenseModel>(licenses.Data.Select(LicenseModel.Convert))
                    };
                }
                catch (System.Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                // The response is null when CommandExceptionHandler.Handle returned instead of
                // throwing.
                return response;
            }
        }

        /// <summary>
        /// Parametros de la consulta
        /// </summary>
        [DataContract]
        public class Request : BasicSearchInfo, IRequest<Response>
        {
            /// <summary>
            /// Id de licenciamiento
            /// </summary>
            [Required]
            [IgnoreDataMember]
            public int TenantId { get; set; }
        }

        /// <summary>
        /// Informacion de resultado de la consulta
        /// </summary>
        public class Response : ListDataInfo<LicenseModel>
        { }
    }
}
