/*
 * Reads the current schema version of a tenant's database for other queries, which send this
 * request through the mediator. The client is built from the tenant's connection string and
 * schema. The result is null when the tenant's status is NotExist, or when the read throws and the
 * exception handler returns.
 */
using Renlaza.ADBT.DbDeployment.Factories;
using Renlaza.Common.Exceptions;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    /// <summary>
    /// Consulta la informacion de una base de datos
    /// </summary>
    public static class TenantDatabaseInfoQuery
    {
        public class Handler : IAsyncRequestHandler<Request, string>
        {
            private readonly IDbClientFactory DbClientFactory;

            public Handler(IDbClientFactory dbClientfactory)
            {
                DbClientFactory = dbClientfactory;
            }

            public async Task<string> Handle(Request message)
            {
                string result = null;

                try
                {
                    if (message.Tenant.Status != TenantStatusCode.NotExist)
                    {
                        // GetVersion is synchronous, so it runs inside a thread-pool task. The
                        // lambda writes the captured result variable, and the method reads it only
                        // after the await.
                        await Task.Run(() =>
                        {
                            var client = DbClientFactory.Create(message.Tenant.ConnectionString, message.Tenant.Schema);

                            result = client.GetVersion();
                        });
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        public class Request : IRequest<string>
        {
            public TenantInfo Tenant { get; set; }
        }
    }
}
