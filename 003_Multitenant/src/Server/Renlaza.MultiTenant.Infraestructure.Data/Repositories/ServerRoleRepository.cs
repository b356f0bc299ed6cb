/*
 * Fetches the role record of a given type on a given server, and returns null when there is none
 * or when the query fails and HandleException returns.
 */
using Renlaza.Common.Entities;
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
    internal class ServerRoleRepository : AsyncRepositoryBase<ServerRoleInfo, MultiTenantCommonContext>, IServerRoleRepository
    {
        public ServerRoleRepository(IDbContextFactory<MultiTenantCommonContext> dbContextFactory) : base(dbContextFactory)
        {

        }


        /// <summary>
        /// Method to get  a role of the server
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<ServerRoleInfo> GetRole(int serverId, ServerType type)
        {
            // Stays null both when no role matches and when an exception is handled without
            // rethrowing.
            ServerRoleInfo role = null;

            try
            {
                using (var context = CreateContext())
                {
                    // SingleOrDefault throws if two roles share the same server and type; that
                    // exception goes to HandleException, so duplicates count as a failure rather
                    // than picking one.
                    role = await context.ServerRole.SingleOrDefaultAsync(x => x.ServerId == serverId && x.Type == type);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, PolicyType.Type1);
            }

            return role;
        }
    }
}
