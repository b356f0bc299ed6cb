using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Infrastructure.Data;
using Renlaza.Multitenant.Server;
using Renlaza.Multitenant.Server.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// repositorio de sitios web
    /// </summary>
    internal class WebSiteRepository : AsyncRepositoryBase<WebSiteInfo, MultiTenantCommonContext>, IWebSiteRepository
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="contextFactory">Factoria de contexto de entidad</param>
        public WebSiteRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory)
                                                                    : base(contextFactory)
        {
        }

        /// <summary>
        /// Obtiene el sitio web por defecto
        /// </summary>
        /// <param name="serverRoleId">Identificador de tipo de servidor</param>
        /// <returns>Sitio web por defecto</returns>
        public async Task<string> GetDefault(int serverRoleId)
        {
            // Null both when the role has no default site and when the query fails and the handler
            // returns.
            string webSite = null;

            try
            {
                using (var context = this.CreateContext())
                {
                    // If several sites are flagged default for the role, the first row returned
                    // wins. No ordering is applied, so which one is not fixed.
                    webSite = await context.WebSite
                                           .Where(x => x.ServerRoleId == serverRoleId && x.IsDefault == true)
                                           .Select(x => x.Name)
                                           .FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return webSite;
        }

        /// <summary>
        /// Lista de sitios web relacionados al servidor
        /// </summary>
        /// <param name="serverRoleId">identificador de server role</param>
        /// <returns>lista de sitios web</returns>
        public async Task<List<WebSiteInfo>> ListByServerRole(int serverRoleId)
        {
            // Null after a handled failure, but an empty list when the role has no sites. Callers
            // must treat the two cases differently.
            List<WebSiteInfo> list = null;

            try
            {
                // A new context is created for each call and disposed before the list is returned.
                using (var context = CreateContext())
                {
                    list = await context.WebSite.Where(x => x.ServerRoleId == serverRoleId).ToListAsync();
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
