/*
 * Answers read-only tenant queries against MultiTenantContext, where each call opens its own
 * context from the factory, runs one Entity Framework query (or two, for Search and
 * GetServicesServer) and disposes the context before returning. Most methods wrap the work in
 * try/catch, pass failures to ExceptionHandler.HandleException and then return their local result,
 * which is still null if the query threw and the handler returned. Get and Search build on the
 * private projections TenantModelQuery and TenantListModelQuery, which stay IQueryable so filters
 * and paging are added before anything runs. GetServicesServer first finds the tenant's AFI
 * application row and then calls GetServer with that row's server role.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using MediatR;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Modela la consulta de datos asociados a los Tenants
    /// </summary>
    internal class TenantQueryRepository : QueryRepository<MultiTenantContext>, ITenantQueryRepository
    {
        /// <summary>
        /// Inicializa la instancia de <see cref="TenantQueryRepository"/>
        /// </summary>
        /// <param name="contextFactory"></param>
        public TenantQueryRepository(IDbContextFactory<MultiTenantContext> contextFactory
            ) : base(contextFactory)
        {
        }

        /// <summary>        
        /// <inheritdoc cref="ITenantQueryRepository.AutoComplete(string)"/>
        /// </summary>              
        public async Task<List<TenantAutoCompleteModel>> AutoComplete(string value)
        {
            // AutoComplete has no try/catch, so database errors, and a null value failing at
            // ToLower, reach the caller instead of going through ExceptionHandler.
            using (var context = this.CreateContext())
            {
                // Lowercasing the input and each Alias makes the match case-insensitive, so "ABC"
                // matches an alias such as "xAbcx".
                value = value.ToLower();
                // Sorting by Alias before Take(10) returns the ten alphabetically first matches,
                // not ten arbitrary ones; with 25 matches only the first ten by alias come back.
                return await context.Tenant
                    .Where(tenant => tenant.Alias.ToLower().Contains(value))
                    .Select(tenant =>
                    new TenantAutoCompleteModel
                    {
                        Id = tenant.Id,
                        Alias = tenant.Alias
                    }
                    )
                    .OrderBy(x => x.Alias)
                    .Take(10)
                    .ToListAsync() ?? new List<TenantAutoCompleteModel>();
            }
        }

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.Get(int)"/>
        /// </summary>
        /// <param name="id">Identificador del cliente</param>
        /// <returns>Cliente con el identificador solicitado</returns>
        public async Task<TenantModel> Get(int id)
        {
            // Stays null when no tenant has this id, because FirstOrDefaultAsync then yields null,
            // or when the query throws and the handler returns.
            TenantModel result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // TenantModelQuery supplies the projection, and the Id filter is composed onto
                    // it, so only the matching row is read and mapped.
                    result = await TenantModelQuery(context)
                                    .Where(tenant => tenant.Id == id)
                                    .FirstOrDefaultAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// Obtiene una lista de los servicios de windows por cliente
        /// </summary>
        /// <param name="id">Identificador del cliente</param>
        /// <returns>lista con servicios windows de un cliente</returns>
        public async Task<List<TenantWindowsServiceInfo>> GetServices(int id)
        {
            // Ends as an empty list when the tenant has no Windows services, and stays null only
            // if the query fails.
            List<TenantWindowsServiceInfo> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    result = await context.TenantWindowsService.Where(x => x.TenantId == id).ToListAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;

        }

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.GetServicesServer(int)"/>
        /// </summary>                
        public async Task<Multitenant.Server.Models.ServerRoleModel> GetServicesServer(int id)
        {
            // Holds the tenant's AFI application row, which is needed only for its ServerRoleId.
            TenantApplicationInfo tenantApp = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // FirstOrDefaultAsync has no OrderBy, so if a tenant has several AFI rows the
                    // query does not fix which one is used.
                    tenantApp = await context.TenantApplication.FirstOrDefaultAsync(x => x.Application == ApplicationCode.AFI && x.TenantId == id);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            // GetServer runs only after the first context is disposed and opens a second one; a
            // tenant with no AFI row gives null without a second query.
            return tenantApp == null ? null : await GetServer(tenantApp.ServerRoleId);
        }

        /// <summary>
        /// Obtiene el servidor de un rol con la versión instalada en él
        /// </summary>
        /// <param name="serverRoleId">Identificador del rol de servidor</param>
        /// <returns>Servidor del rol</returns>
        private async Task<Multitenant.Server.Models.ServerRoleModel> GetServer(int serverRoleId)
        {
            // Stays null when the role does not exist, when its server is missing (the join drops
            // the row), or when the query fails.
            Multitenant.Server.Models.ServerRoleModel result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // The inner join on ServerId keeps a role only if its server exists; Id is the
                    // server's id while RoleId is the role's. Version is a correlated subquery
                    // taking the first SetupApplication version for the role, or null if the role
                    // has none.
                    result = await context.ServerRole.Where(role => role.Id == serverRoleId)
                        .Join(context.Server, role => role.ServerId, server => server.Id, (role, server) => new Multitenant.Server.Models.ServerRoleModel
                        {
                            Id = server.Id,
                            LogicalProcessors = server.LogicalProcessors,
                            MemTotal = server.MemTotal,
                            Name = server.Name,
                            OsArchitecture = server.OsArchitecture,
                            OsName = server.OsName,
                            OsServicePack = server.OsServicePack,
                            PhysicalProcessors = server.PhysicalProcessors,
                            RoleId = role.Id,
                            Type = role.Type,
                            Version = context.SetupApplication.Where(setup => setup.ServerRoleId == role.Id).Select(setup => setup.ApplicationVersion).FirstOrDefault()
                        })
                        .FirstOrDefaultAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.GetWebSites(int)"/>
        /// </summary>
        /// <param name="id">Identificador del cliente</param>
        /// <returns>Lista de objetos asociados a los sitios Web del cliente</returns>
        public async Task<List<TenantApplicationInfo>> GetWebSites(int id)
        {
            // Unlike the AFI lookup above, this returns every application row of the tenant, AFI
            // included.
            List<TenantApplicationInfo> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    result = await context.TenantApplication.Where(x => x.TenantId == id).ToListAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.GetWebSitesDetail(int)"/>
        /// </summary>
        /// <param name="id">Identificador del cliente</param>
        /// <returns>Lista de los sitios web con detalles asociados</returns>
        public async Task<List<TenantWebSiteModel>> GetWebSitesDetail(int id)
        {
            // Stays null only on failure; a tenant with no applications ends with an empty list.
            List<TenantWebSiteModel> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // Three inner joins (role, server, application catalog) drop any tenant
                    // application whose role, server or application row is missing. Ordering by
                    // application code and then Id keeps the list stable between calls.
                    result = await context.TenantApplication.Where(tenantApp => tenantApp.TenantId == id)
                    .Join(context.ServerRole, tenantApp => tenantApp.ServerRoleId, role => role.Id, (tenantApp, role) => new { tenantApp, role })
                    .Join(context.Server, query => query.role.ServerId, server => server.Id, (query, server) => new { query.tenantApp, server })
                    .Join(context.Application, query => query.tenantApp.Application, app => app.Id, (query, app) => new { query.tenantApp, query.server, app })
                    .OrderBy(query => query.tenantApp.Application).ThenBy(query => query.tenantApp.Id)
                    .Select(query => new TenantWebSiteModel
                    {
                        Application = query.tenantApp.Application,
                        ApplicationName = query.app.Name,
                        ApplicationVersion = query.tenantApp.Version,
                        DeployStatus = query.tenantApp.DeployStatus,
                        ErrorMessage = query.tenantApp.ErrorMessage,
                        Id = query.tenantApp.Id,
                        PoolName = query.tenantApp.PoolName,
                        ServerId = query.server.Id,
                        ServerName = query.server.Name,
                        ServerRoleId = query.tenantApp.ServerRoleId,
                        SiteName = query.tenantApp.SiteName,
                        WebSiteDisplayName = query.tenantApp.DisplayName,
                        WebSiteName = query.tenantApp.Name
                    }
                    ).ToListAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.Search(BasicSearchInfo)"/>
        /// </summary>
        /// <param name="search">objeto que contiene la información de paginción y busqueda</param>
        /// <returns>Una lista de los clientes según los resultados de búsqueda</returns>
        public async Task<ListDataInfo<TenantListModel>> Search(BasicSearchInfo search)
        {
            // Stays null if the search fails, so callers get null rather than an empty
            // ListDataInfo.
            ListDataInfo<TenantListModel> list = null;
            try
            {
                using (MultiTenantContext context = this.CreateContext())
                {
                    //Se extrac el valor de búsqueda, se aplica convertidor a minúscula en pro de evitar esa conversión en cada condición
                    string field = search.Search.ToLower();
                    // When the search text is empty, IsNullOrEmpty(field) is true for every row
                    // and all tenants match; otherwise a tenant matches if any of the four fields
                    // contains the text, ignoring case. A null search.Search throws at ToLower
                    // inside the try and goes to the handler.
                    var query = TenantListModelQuery(context).Where(tenant => string.IsNullOrEmpty(field) ||
                                                                tenant.Name.ToLower().Contains(field) ||
                                                                tenant.ContactName.ToLower().Contains(field) ||
                                                                tenant.Alias.ToLower().Contains(field) ||
                                                                tenant.ContactPhone.ToLower().Contains(field));


                    // Count runs on the filtered query before Paginate, so it is the total number
                    // of matches and not the page size, e.g. 57 matches with a page of 10 gives
                    // Count 57 and ten rows in Data. The two awaits run one after the other on the
                    // same context, as a single context supports only one operation at a time.
                    list = new ListDataInfo<TenantListModel>()
                    {
                        Count = await query.CountAsync(),
                        Data = await query.Paginate(search).ToListAsync()
                    };

                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return list;
        }

        #region Protected and private Methods

        /// <summary>
        /// <inheritdoc cref="ITenantQueryRepository.Search(BasicSearchInfo)"/>
        /// <para>Modela la consulta de la entidad para la búsqueda de entidades tipo cliente</para>
        /// </summary>
        /// <param name="context">Gestor del modelo de datos en Entity</param>
        /// <returns>Consulta tipo <see cref="TenantListModel"/></returns>
        private static IQueryable<TenantListModel> TenantListModelQuery(MultiTenantContext context)
        {
            // Projects only the columns the list view shows; returning IQueryable lets Search add
            // its filter and paging so they run in the database.
            return context.Tenant
                .Select(tenant => new TenantListModel()
                {
                    Alias = tenant.Alias,
                    ContactName = tenant.ContactName,
                    ContactPhone = tenant.ContactPhone,
                    Description = tenant.Description,
                    Id = tenant.Id,
                    Name = tenant.Name,
                    Status = tenant.Status
                });
        }

        /// <summary>
        /// Modela la consulta de la entidad para la búsqueda de entidades tipo cliente
        /// </summary>
        /// <param name="context">Gestor del modelo de datos en Entity</param>
        /// <returns>Consulta tipo <see cref="TenantModel"/></returns>
        private static IQueryable<TenantModel> TenantModelQuery(MultiTenantContext context)
        {
            // Maps ProviderName to Provider and DbTargetVersion to TargetVersion, and adds
            // connection data (Schema, Server, UserName) and Email that the list projection leaves
            // out.
            return context.Tenant
                .Select(tenant => new TenantModel()
                {
                    Alias = tenant.Alias,
                    ContactName = tenant.ContactName,
                    ContactPhone = tenant.ContactPhone,
                    Description = tenant.Description,
                    Email = tenant.Email,
                    ExtendedConfiguration = tenant.ExtendedConfiguration,
                    Id = tenant.Id,
                    Name = tenant.Name,
                    Provider = tenant.ProviderName,
                    Schema = tenant.Schema,
                    Server = tenant.Server,
                    Status = tenant.Status,
                    TargetVersion = tenant.DbTargetVersion,
                    UserName = tenant.UserName
                });
        }

        #endregion
    }
}
