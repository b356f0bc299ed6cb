/*
 * Loads one tenant by id and returns its details. After validating the request, the handler copies
 * the stored tenant's fields into a TenantModel-derived response. It then reads the Encrypt and
 * TrustServerCertificate flags from the tenant's ExtendedConfiguration text through ObjectInfo.
 * The result is null when the tenant is missing, or when an exception reaches
 * CommandExceptionHandler and control returns.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    public static class TenantQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Shares its name with the enclosing static class; inside Handler, the name
            /// TenantQuery resolves to this repository field.
            /// </summary>
            private readonly ITenantQueryRepository TenantQuery;

            public Handler(ITenantQueryRepository tenantQuery)
            {
                TenantQuery = tenantQuery;
            }

            public async Task<Response> Handle(Request message)
            {
                Response response = null;

                try
                {
                    Validator.Validate(message);

                    var tenant = await TenantQuery.Get(message.Id);

                    if (tenant != null)
                    {
                        response = new Response
                        {
                            Alias = tenant.Alias,
                            ContactName = tenant.ContactName,
                            ContactPhone = tenant.ContactPhone,
                            CurrentVersion = tenant.CurrentVersion,
                            Description = tenant.Description,
                            Email = tenant.Email,
                            Id = tenant.Id,
                            Name = tenant.Name,
                            Provider = tenant.Provider,
                            Schema = tenant.Schema,
                            Server = tenant.Server,
                            Status = tenant.Status,
                            TargetVersion = tenant.TargetVersion,
                            UserName = tenant.UserName
                        };

                        // When ExtendedConfiguration is null or empty, both flags keep their
                        // default of false. Otherwise each one is read by name with
                        // GetProperty<bool>.
                        if (!string.IsNullOrEmpty(tenant.ExtendedConfiguration))
                        {
                            // ObjectInfo wraps the stored text as its Properties so that
                            // individual settings can be read by key.
                            var configuration = new ObjectInfo { Properties = tenant.ExtendedConfiguration };

                            response.Encrypt = configuration.GetProperty<bool>("Encrypt");
                            response.TrustServerCertificate = configuration.GetProperty<bool>("TrustServerCertificate");
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        public class Request : IRequest<Response>
        {
            /// <summary>
            /// id de la compañia
            /// </summary>
            public int Id { get; set; }
        }

        /// <summary>
        /// Extends TenantModel with the two connection flags. These are filled from the extended
        /// configuration rather than copied from a tenant field.
        /// </summary>
        [DataContract]
        public class Response : TenantModel
        {
            /// <summary>
            /// Encriptación de la cadena de conexión.
            /// </summary>
            [DataMember(Name = "encrypt")]
            public bool Encrypt { get; set; }

            /// <summary>
            /// Confianza en el certificado del servidor.
            /// </summary>
            [DataMember(Name = "trustServerCertificate")]
            public bool TrustServerCertificate { get; set; }
        }
    }
}
