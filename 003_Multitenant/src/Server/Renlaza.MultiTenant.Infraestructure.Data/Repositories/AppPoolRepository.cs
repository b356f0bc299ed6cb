/*
 * Reads app pool records from the multitenant common database, filtered by the server role they
 * belong to; each call opens its own context from the factory and disposes it before returning.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Infrastructure.Data;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Repositories;

using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Repository for the app pools
    /// </summary>
    internal class AppPoolRepository : AsyncRepositoryBase<AppPoolInfo, MultiTenantCommonContext>, IAppPoolRepository
    {
        /// <summary>
        /// The factory goes to the base class, and CreateContext in the method below builds a new
        /// context from it.
        /// </summary>
        public AppPoolRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory) : base(contextFactory)
        {

        }

        /// <summary>
        /// Method to list all app pools of a server role
        /// </summary>
        /// <param name="serverRoleId"></param>
        /// <returns></returns>
        public async Task<List<AppPoolInfo>> ListByServerRole(int serverRoleId)
        {
            // Stays null if the query throws and HandleException returns without rethrowing, so
            // callers must handle null as well as an empty list.
            List<AppPoolInfo> result = null;

            try
            {
                using (var context = CreateContext())
                {
                    // ToListAsync runs the query before the context is disposed; a role with no
                    // app pools gives an empty list, not null.
                    result = await context.AppPool.Where(x => x.ServerRoleId == serverRoleId).ToListAsync();
                }
            }
            catch (System.Exception e)
            {
                ExceptionHandler.HandleException(e, PolicyType.Type1);
            }

            return result;
        }
    }
}
