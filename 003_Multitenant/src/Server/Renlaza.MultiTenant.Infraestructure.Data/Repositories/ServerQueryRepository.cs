/*
 * Builds read-only server views for listing screens and role summaries. Search projects server
 * rows into ServerModel, keeps only top-level servers that match the text, counts them, reads one
 * page, then loads the roles for each server on that page using the same open context. GetRoles
 * loads the roles of one server and the setup applications attached to those roles, adds
 * application names, then splits the results by server type into flags and lists. Search passes
 * failures to ExceptionHandler and may return null, while GetRoles has no handler, so its
 * exceptions reach the caller.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Util;
using Renlaza.Multitenant.Infrastructure.Data;
using Renlaza.Multitenant.Server.Models;
using Renlaza.Multitenant.Server.Repositories;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    internal class ServerQueryRepository : QueryRepository<MultiTenantCommonContext>, IServerQueryRepository
    {
        public ServerQueryRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory) : base(contextFactory)
        {
        }

        /// <summary>
        /// Method to search for server with paging
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public async Task<ListDataInfo<ServerModel>> Search(BasicSearchInfo search)
        {
            ListDataInfo<ServerModel> result = null;

            try
            {
                using (var context = CreateContext())
                {
                    // Only the search term is lowercased; the Contains tests become SQL, so case
                    // matching is decided by the database. A null or empty term turns the text
                    // filter off.
                    var field = search.Search?.ToLower();
                    // ParentId null or equal to the row's own Id keeps only root servers; for
                    // example, server 5 with ParentId 5 is kept, and server 7 with ParentId 5 is
                    // dropped.
                    var query = ServerModelQuery(context)
                        .Where(c =>
                        ((c.ParentId == null || c.ParentId == c.Id) &&
                        (String.IsNullOrEmpty(field) || c.Name.Contains(field) || c.OsName.Contains(field))));

                    // Count covers every filtered row before paging, while Data holds only the
                    // page chosen by search, so these are two separate database calls.
                    result = new ListDataInfo<ServerModel>
                    {
                        Count = await query.CountAsync(),
                        Data = await query.Paginate(search).ToListAsync()
                    };

                    // One extra query runs for each server on the page, so a page of 20 costs 20
                    // role queries; this must finish before the context is disposed.
                    foreach (var item in result.Data)
                    {
                        var roles = await context.ServerRole.Where(role => role.ServerId == item.Id).ToListAsync();
                        // Type is turned into its enum name in memory, after ToListAsync has
                        // loaded the rows.
                        item.Roles = roles.Select(x => new ServerRolesModel { Id = x.Id, ServerId = x.ServerId, Type = x.Type.ToString()}).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, PolicyType.Type1);
            }

            return result;
        }

        /// <summary>
        /// Method to get all roles for a server
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public async Task<ServerConfiguredRolesModel> GetRoles(int serverId)
        {
            // Nothing here catches exceptions, unlike Search, so database errors reach the caller.
            using (var context = CreateContext())
            {
                var roles = await context.ServerRole.Where(x => x.ServerId == serverId).ToListAsync();
                // The inner join keeps only setup applications whose ServerRoleId is one of this
                // server's roles, and it carries the role type along; the second join matches the
                // Application id to the Application table to get its name.
                var applications = await context.SetupApplication
                    .Join(context.ServerRole.Where(x => x.ServerId == serverId), x => x.ServerRoleId, role => role.Id, (x, role) => new { x, role.Type })
                    .LeftJoin(context.Application, s => s.x.Application, a => a.Id, (s, a) => new ServerSetupAppModel { Application = s.x.Application, ApplicationName = a.Name, Path = s.x.Path, ProductVersion = s.x.ProductVersion, Type = s.Type, Version = s.x.ApplicationVersion })
                    .ToListAsync();

                // Each flag is true when at least one role of that type exists. A server with
                // WebServer and DatabaseServer roles gets WebRole and DatabaseRole true,
                // ServiceRole false and Services empty, and applications on DatabaseServer roles
                // appear in neither list.
                var result = new ServerConfiguredRolesModel
                {
                    DatabaseRole = roles.Any(x => x.Type == ServerType.DatabaseServer),
                    ServiceRole = roles.Any(x => x.Type == ServerType.WindowsServer),
                    Services = applications.Where(x => x.Type == ServerType.WindowsServer).ToList(),
                    WebConsoles = applications.Where(x => x.Type == ServerType.WebServer).ToList(),
                    WebRole = roles.Any(x => x.Type == ServerType.WebServer)
                };

                return result;
            }

        }

        /// <summary>
        /// Returned as IQueryable, so the filter and paging in Search become part of the same SQL
        /// statement. Roles is not set here; Search fills it in afterwards.
        /// </summary>
        private static IQueryable<ServerModel> ServerModelQuery(MultiTenantCommonContext context)
        {
            return context.Server.Select(
                server => new ServerModel
                {
                    Id = server.Id,
                    LogicalProcessors = server.LogicalProcessors,
                    MemTotal = server.MemTotal,
                    Name = server.Name,
                    OsArchitecture = server.OsArchitecture,
                    OsName = server.OsName,
                    OsServicePack = server.OsServicePack,
                    ParentId = server.ParentId,
                    PhysicalProcessors = server.PhysicalProcessors
                });

        }
    }
}
