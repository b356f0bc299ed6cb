/*
 * Checks whether a database connection can be opened with the settings in the request. The handler
 * copies the request into a ConnectionStringInfo and, when the request names an existing tenant
 * but carries no password, fills in that tenant's stored password. It then gets a provider from
 * DatabaseProviderFactory and returns that provider's TestConnection result. On an exception the
 * password in the request is masked before the request is passed to CommandExceptionHandler, and
 * the result stays false.
 */
namespace Renlaza.MultiTenant.Tenants.Commands
{
    using Renlaza.Common.Data;
    using Renlaza.Common.Exceptions;
    using Renlaza.MultiTenant.Tenants.Repositories;
    using MediatR;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary> Probar cadena de conexión. </summary>
    public static class TestConnectionCommand
    {
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            private readonly ITenantRepository TenantRepository;

            public Handler(ITenantRepository tenantRepository)
            {
                TenantRepository = tenantRepository;
            }

            public async Task<bool> Handle(Request message)
            {
                var isSuccess = false;
                try
                {
                    var configuration = message.Convert(new ConnectionStringInfo());

                    // An Id of 0 means no saved tenant, and a supplied password always wins over
                    // the stored one; the stored password is used only when both conditions point
                    // to a saved tenant.
                    if (message.Id != 0 && string.IsNullOrEmpty(message.Password))
                    {
                        var tenant = await TenantRepository.Find(message.Id);

                        if (tenant != null)
                        {
                            configuration.Password = tenant.Password;
                        }
                    }

                    DatabaseProvider databaseProvider = DatabaseProviderFactory.Instance(configuration);

                    isSuccess = databaseProvider.TestConnection();
                }
                catch (Exception x)
                {
                    if (message != null)
                    {
                        // The password is replaced with asterisks first, so the request handed to
                        // the exception handler no longer holds the plain password.
                        message.Password = "*****";
                    }

                    CommandExceptionHandler.Handle(message, x);
                }

                return isSuccess;
            }
        }

        /// <summary>
        /// Id is excluded from serialization, so a tenant id used for the password fallback must be
        /// set by the caller rather than read from the body.
        /// </summary>
        [DataContract]
        public class Request : ConnectionStringRequest, IRequest<bool>
        {
            [IgnoreDataMember]
            public int Id { get; set; }
        }
    }
}
