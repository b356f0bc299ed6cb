/*
 * Creates a tenant after validating the request and rejecting an alias that is already in use. The
 * handler converts the request into a new TenantInfo, stores it and returns the tenant's Id as
 * read after Create. Any failure, including the duplicate alias, is passed to
 * CommandExceptionHandler, and the result is 0 if that handler returns.
 */
namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;

    /// <summary> Contiene las clases para la creación de tenants </summary>
    public static class CreateTenantCommand
    {
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            private readonly ITenantRepository TenantRepository;

            public Handler(ITenantRepository tenantRepository)
            {
                TenantRepository = tenantRepository;
            }

            public async System.Threading.Tasks.Task<int> Handle(Request message)
            {
                int response = 0;

                try
                {
                    Validator.Validate(message);

                    // The alias check runs before anything is written, so a taken alias ends the
                    // command with an Exists DataAccessException and no new record.
                    var tenantWithAlias = await TenantRepository.GetByAlias(message.Alias);
                    if (tenantWithAlias != null)
                    {
                        throw new DataAccessException(DataAccessException.CodeEnum.Exists);
                    }

                    var tenant = message.Convert(new TenantInfo());
                    await TenantRepository.Create(tenant);

                    // The Id is read after Create, so it is the value the repository left on the
                    // entity.
                    response = tenant.Id;
                }
                catch (Exception x)
                {
                    CommandExceptionHandler.Handle(message, x);
                }

                return response;
            }
        }

        /// <summary>
        /// Carries the TenantRequest fields as they are, with an int result for the created
        /// tenant's id.
        /// </summary>
        public class Request : TenantRequest, IRequest<int>
        {
        }
    }
}
