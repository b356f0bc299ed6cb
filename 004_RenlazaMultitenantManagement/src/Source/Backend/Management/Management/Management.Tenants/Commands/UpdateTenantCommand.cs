namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Comando para actualizar un tenant
    /// </summary>
    public static class UpdateTenantCommand
    {
        /// <summary>
        /// Manejador del comando UpdateTenantCommand
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            /// <summary>
            /// Repositorio de Tenants
            /// </summary>
            private readonly ITenantRepository TenantRepository;

            /// <summary>
            /// Mediator para tener acceso a los mediator
            /// </summary>
            /// <param name="mediator">Mediator</param>
            /// <param name="tenantRepository">repositorio de tenant</param>
            public Handler(IMediator mediator, ITenantRepository tenantRepository)
            {
                TenantRepository = tenantRepository;
            }

            /// <summary>
            /// Manejador del comando para actualizar tenants
            /// </summary>
            /// <param name="message">Request con la info del tenant</param>
            /// <returns>Id del tenant actualizado </returns>
            public async Task<int> Handle(Request message)
            {
                // Zero is returned when the tenant is not found or when a handled failure occurs.
                var response = 0;
                try
                {
                    // The request is validated before the tenant is loaded, so invalid input never
                    // touches the repository.
                    Validator.Validate(message);
                    var tenant = await TenantRepository.Find(message.Id);
                    if (tenant != null)
                    {
                        // The alias is fixed once created. The comparison is ordinal and
                        // case-sensitive, so a change in letter case alone also throws.
                        if (tenant.Alias != message.Alias) throw new ArgumentException("Alias name can not be changed", "Alias");
                        tenant = message.Convert(tenant);
                        await TenantRepository.Update(tenant);
                        // The id is read from the instance returned by Convert, which is the one
                        // saved.
                        response = tenant.Id;
                    }
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }

                return response;
            }
        }

        /// <summary>
        /// Request para actualizar tenant
        /// </summary>
        [DataContract]
        public class Request : TenantRequest, IRequest<int>
        {
            /// <summary>
            /// Obtiene o establece el identificador del tenant
            /// </summary>
            [DataMember(Name = "id")]
            public int Id { get; set; }
        }
    }
}
