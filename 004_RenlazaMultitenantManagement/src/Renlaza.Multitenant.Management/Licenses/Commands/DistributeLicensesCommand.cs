using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using Renlaza.Common.Business;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Licenses.Models;
using Renlaza.Multitenant.Interfaces;

using MediatR;

namespace Renlaza.MultiTenant.Licenses.Commands
{
    /// <summary>
    /// Comando que implementa la distribucion de licenciamiento
    /// </summary>
    public static class DistributeLicensesCommand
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
                    LicenseServiceClient client = new LicenseServiceClient(LicenseUri.Resolve());

                    // Every entry that is not an Insert has its LicenseId deleted first, and this
                    // includes Updates. An Update is therefore a delete followed by a fresh
                    // distribution, and any other action ends after the delete. All deletions
                    // finish before the first sublicense check.
                    foreach (RequestInfo license in message.Where(x => x.Action != ObjectAction.Insert))
                        await client.Invoke(proxy => proxy.Delete(license.LicenseId));

                    List<LicenseDistributionInfo> data = new List<LicenseDistributionInfo>();

                    // ToList converts every Insert and Update before any distribution is sent. A
                    // conversion error therefore stops the batch after the deletions but before
                    // any distribution.
                    data.AddRange(message.Where(x => x.Action == ObjectAction.Insert || x.Action == ObjectAction.Update).Select(x => x.Convert()).ToList());

                    foreach (LicenseDistributionInfo license in data)
                    {
                        bool hasSublicense = await client.Invoke(proxy => proxy.ExistSublicense(license));
                        // Unlike DistributeLicenseCommand, a reported sublicense does not throw
                        // here. That entry is skipped and the loop continues.
                        if (!hasSublicense)
                            await client.Invoke(proxy => proxy.Distribute(license));
                    }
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
        public class Request : List<RequestInfo>, IRequest
        { }

        /// <summary>
        /// Informacion del comando
        /// </summary>
        [DataContract]
        public class RequestInfo : LicenseFeatureModel
        {
            /// <summary>
            /// Accion
            /// </summary>
            [DataMember(Name = "action")]
            public ObjectAction Action { get; set; }

            /// <summary>
            /// Caracteristicas de la licencia
            /// </summary>
            [DataMember(Name = "features")]
            public List<LicenseFeatureModel> Features { get; set; }

            /// <summary>
            /// Id de la licencia
            /// </summary>
            [DataMember(Name = "id")]
            public int LicenseId { get; set; }

            /// <summary>
            /// Id de la licencia padre
            /// </summary>
            [DataMember(Name = "parentId")]
            public int ParentId { get; set; }

            /// <summary>
            /// Id del tenant
            /// </summary>
            [DataMember(Name = "tenantId")]
            public int TenantId { get; set; }

            /// <summary>
            /// Metodo que convierte el comando (request) a la informacion de negocio
            /// </summary>
            /// <returns>Informacion de negocio</returns>
            public LicenseDistributionInfo Convert()
            {
                // LicenseId is not carried over, and Features must not be null. Example: the
                // features {Code 7, Value a} and {Name "concurrency", Code 0, Value b} give
                // AdditionalFeatures {"7": a} and ConcurrencyNumber b. NamedNumber is the default
                // of Value's type when no feature is named "named". Two features with the same
                // nonzero Code make ToDictionary throw. Name matching is case-sensitive.
                return new LicenseDistributionInfo
                {
                    AdditionalFeatures = Features.Where(x => x.Code != 0).ToDictionary(x => x.Code.ToString(), x => x.Value),
                    ConcurrencyNumber = Features.Where(x => x.Name == "concurrency").Select(x => x.Value).FirstOrDefault(),
                    NamedNumber = Features.Where(x => x.Name == "named").Select(x => x.Value).FirstOrDefault(),
                    ParentId = ParentId,
                    TenantId = TenantId,
                };
            }
        }
    }
}
