/*
 * Looks up a single server record by exact name or by id, each in its own short-lived context, and
 * returns null when nothing matches or when the lookup throws and HandleException returns without
 * rethrowing.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Infrastructure.Data;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Repositories;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    internal class ServerRepository : AsyncRepositoryBase<ServerInfo, MultiTenantCommonContext>, IServerRepository
    {
        public ServerRepository(IDbContextFactory<MultiTenantCommonContext> dbContextFactory) : base(dbContextFactory)
        {

        }
        /// <summary>
        /// The name test is an equality check that becomes SQL; if several servers share a name,
        /// FirstOrDefault returns one of them with no ordering applied.
        /// </summary>
        public async Task<ServerInfo> Get(string name)
        {
            ServerInfo result = null;

            try
            {
                using (var context = CreateContext())
                {
                    result = await context.Server.FirstOrDefaultAsync(x => x.Name == name);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, PolicyType.Type1);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the name lookup; a missing id gives null, the same result as a failed
        /// query.
        /// </summary>
        public async Task<ServerInfo> Get(int id)
        {
            ServerInfo result = null;

            try
            {
                using (var context = CreateContext())
                {
                    result = await context.Server.FirstOrDefaultAsync(x => x.Id == id);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, PolicyType.Type1);
            }

            return result;
        }
    }
}
