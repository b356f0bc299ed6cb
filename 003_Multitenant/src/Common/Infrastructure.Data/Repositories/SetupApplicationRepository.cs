/*
 * Reads the setup applications of one server role from the multitenant context; each call opens
 * and disposes its own context, created by the factory handed to the base class.
 */
using System.Data.Entity.Infrastructure;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.Multitenant.Infrastructure.Data;
    using Renlaza.Multitenant.Server;
    using Renlaza.Multitenant.Server.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Repositorio de aplicaciones de servidor Set Up
    /// </summary>
    internal class SetupApplicationRepository : AsyncRepositoryBase<SetupApplicationInfo, MultiTenantCommonContext>, ISetupApplicationRepository
    {
        public SetupApplicationRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory)
            : base(contextFactory)
        {
        }

        /// <summary>
        /// Listar aplicaciones de servidor configurable para el server role
        /// </summary>
        /// <param name="serverRoleId">identificador de server role</param>
        /// <returns>lista de aplicaciones</returns>
        public async Task<List<SetupApplicationInfo>> ListByServerRole(int serverRoleId)
        {
            // If HandleException returns instead of throwing, the method returns this null rather
            // than an empty list.
            List<SetupApplicationInfo> list = null;

            try
            {
                using (var context = CreateContext())
                {
                    // The filter runs in the database as one query; a role with no rows yields an
                    // empty list, not null.
                    list = await context.SetupApplication.Where(x => x.ServerRoleId == serverRoleId).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return list;
        }
    }
}
