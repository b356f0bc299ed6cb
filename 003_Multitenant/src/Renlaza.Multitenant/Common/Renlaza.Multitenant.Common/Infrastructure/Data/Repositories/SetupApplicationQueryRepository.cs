/*
 * Answers read-only setup queries: which applications have which installed versions, which catalog
 * Windows services and web sites can be placed on a server role (with install path and agent URL),
 * and which web and Windows servers host a setup. Each public method opens its own context through
 * CreateContext, runs one or more Entity Framework queries and disposes the context at the end of
 * its using block. Any exception is passed to ExceptionHandler.HandleException; if that returns,
 * the method returns the null it started with. Setups of ApplicationCode.Control are treated
 * apart: GetApplications leaves them out, while service listings, Windows server lookups and
 * ListServicesVersion read only those rows. GetService and GetServices share ListServices, which
 * pairs filtered catalog services with the matching Control setups.
 */
namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.Multitenant.Infrastructure.Data;
    using Renlaza.Multitenant.Server;
    using Renlaza.Multitenant.Server.Models;
    using Renlaza.Multitenant.Server.Repositories;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Gets CreateContext from QueryRepository, built on the context factory passed to the
    /// constructor.
    /// </summary>
    internal class SetupApplicationQueryRepository : QueryRepository<MultiTenantCommonContext>, ISetupApplicationQueryRepository
    {
        public SetupApplicationQueryRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory)
            : base(contextFactory)
        {
        }

        public async Task<List<ApplicationVersionModel>> GetApplications()
        {
            // Stays null when the query throws and the handler does not rethrow.
            List<ApplicationVersionModel> applicationsResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Distinct application and version pairs, Control excluded. This query is only
                    // composed here and runs as part of the next statement.
                    var sub = context.SetupApplication
                        .Where(sa => sa.Application != ApplicationCode.Control)
                        .Select(sa => new
                        {
                            sa.Application,
                            sa.ApplicationVersion
                        })
                        .Distinct();

                    // The correlated SelectMany works as an inner join, so applications with no
                    // setup rows drop out. Grouping runs in memory after ToListAsync. For example,
                    // setups (A,1.0), (A,1.0) and (A,2.0) become (A,1.0) and (A,2.0), giving one
                    // model A with Versions [1.0, 2.0]. IsSuite is part of the key but is not
                    // copied to the model.
                    applicationsResult = (await context.Application
                        .SelectMany(
                            a => sub.Where(sa => sa.Application == a.Id),
                            (a, sa) => new { a, sa })
                        .ToListAsync())
                        .GroupBy(
                            g => new { g.a.Id, g.a.Name, g.a.IsSuite },
                            g => new { g.a, g.sa.ApplicationVersion })
                        .Select(g => new ApplicationVersionModel()
                        {
                            Id = g.Key.Id,
                            Name = g.Key.Name,
                            Versions = g.Select(x => x.ApplicationVersion).ToList()
                        })
                        .ToList();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return applicationsResult;
        }

        public async Task<WindowsServiceModel> GetService(
            int serviceId,
            int serverRoleId,
            string version)
        {
            // If several setups match, for example when version is null and the role holds two
            // Control versions, the first row is returned. Null when nothing matches.
            return (await this.ListServices(ws => ws.Id == serviceId, serverRoleId, version)).FirstOrDefault();
        }

        public async Task<List<WindowsServiceModel>> GetServices(
            ApplicationCode application,
            int serverRoleId,
            string version = null)
        {
            // A null version lists the services for every Control version installed on the role.
            return await this.ListServices(ws => ws.Application == application, serverRoleId, version);
        }

        /// <summary>
        /// Servicios del catálogo instalables en el rol de servicios Windows con la versión de servicios indicada.
        /// </summary>
        private async Task<List<WindowsServiceModel>> ListServices(
            System.Linq.Expressions.Expression<System.Func<ApplicationWindowsServiceInfo, bool>> filter,
            int serverRoleId,
            string version)
        {
            // Null is returned when the query fails.
            List<WindowsServiceModel> servicesResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Control setups on the role, filtered by version unless it is null or empty.
                    // The two joins reach Server for UrlAgent, so a setup whose role or server row
                    // is missing yields nothing.
                    var setups = context.SetupApplication
                        .Where(sa => sa.ServerRoleId == serverRoleId && sa.Application == ApplicationCode.Control
                            && (string.IsNullOrEmpty(version) || sa.ApplicationVersion == version))
                        .Join(context.ServerRole, sa => sa.ServerRoleId, sr => sr.Id, (sa, sr) => new { sa, sr })
                        .Join(context.Server, x => x.sr.ServerId, server => server.Id, (x, server) => new { x.sa, server.UrlAgent });

                    // The filter is an expression tree so EF can translate it to SQL. Every
                    // filtered service is paired with every setup: 2 services and 2 installed
                    // versions give 4 models, each with its own Path and Version.
                    servicesResult = await context.ApplicationWindowsService
                        .Where(filter)
                        .SelectMany(ws => setups, (ws, x) => new WindowsServiceModel()
                        {
                            Application = ws.Application,
                            DisplayName = ws.DisplayName,
                            FileName = ws.FileName,
                            Name = ws.Name,
                            Parameters = ws.Parameters,
                            Path = x.sa.Path,
                            ServerRoleId = x.sa.ServerRoleId,
                            ServiceId = ws.Id,
                            UrlAgent = x.UrlAgent,
                            Version = x.sa.ApplicationVersion
                        })
                        .ToListAsync();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return servicesResult;
        }

        public async Task<List<ServerWebApplicationModel>> GetWebServers(
            ApplicationCode application, string version)
        {
            List<ServerWebApplicationModel> serversResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Unlike the other lookups, version is compared exactly, so a null version
                    // matches no row. Distinct collapses several setups on the same web server
                    // role into one entry.
                    var roles = await context.SetupApplication
                        .Where(sa => sa.Application == application && sa.ApplicationVersion == version)
                        .Join(context.ServerRole.Where(sr => sr.Type == ServerType.WebServer), sa => sa.ServerRoleId, sr => sr.Id, (sa, sr) => sr)
                        .Join(context.Server, sr => sr.ServerId, server => server.Id, (sr, server) => new { RoleId = sr.Id, ServerId = server.Id, ServerName = server.Name })
                        .Distinct()
                        .ToListAsync();

                    // Role ids are materialized so Contains can be translated into an IN list for
                    // sites and pools.
                    var roleIds = roles.Select(r => r.RoleId).ToList();
                    var sites = await context.WebSite.Where(ws => roleIds.Contains(ws.ServerRoleId)).ToListAsync();
                    var pools = await context.AppPool.Where(ap => roleIds.Contains(ap.ServerRoleId)).ToListAsync();

                    // Built in memory and sorted by server name. A pool is flagged default when a
                    // default site on the same role names it as DefaultPoolName. For example, if
                    // the default site has pool P, then P is true and the other pools on that role
                    // are false.
                    serversResult = roles
                        .OrderBy(r => r.ServerName)
                        .Select(r => new ServerWebApplicationModel()
                        {
                            Pools = pools.Where(ap => ap.ServerRoleId == r.RoleId)
                                .Select(ap => new WebResourceModel()
                                {
                                    Id = ap.Id,
                                    IsDafault = sites.Any(ws => ws.ServerRoleId == r.RoleId && ws.IsDefault && ws.DefaultPoolName == ap.Name),
                                    Name = ap.Name
                                })
                                .ToList(),
                            ServerId = r.ServerId,
                            ServerName = r.ServerName,
                            ServerRoleId = r.RoleId,
                            WebSites = sites.Where(ws => ws.ServerRoleId == r.RoleId)
                                .Select(ws => new WebResourceModel()
                                {
                                    Id = ws.Id,
                                    IsDafault = ws.IsDefault,
                                    Name = ws.Name
                                })
                                .ToList()
                        })
                        .ToList();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return serversResult;
        }

        public async Task<List<WebSiteModel>> GetWebSites(
            ApplicationCode application, int serverRoleId, string version = null)
        {
            // Null is returned when the query fails.
            List<WebSiteModel> webSites = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Same setup query as ListServices, but for the given application rather than
                    // Control.
                    var setups = context.SetupApplication
                        .Where(sa => sa.ServerRoleId == serverRoleId && sa.Application == application
                            && (string.IsNullOrEmpty(version) || sa.ApplicationVersion == version))
                        .Join(context.ServerRole, sa => sa.ServerRoleId, sr => sr.Id, (sa, sr) => new { sa, sr })
                        .Join(context.Server, x => x.sr.ServerId, server => server.Id, (x, server) => new { x.sa, server.UrlAgent });
                    // Descending order on a bool puts a default site first. If no site is default,
                    // some other site on the role is taken, and null is returned when the role has
                    // no sites.
                    var site = await context.WebSite
                        .Where(ws => ws.ServerRoleId == serverRoleId)
                        .OrderByDescending(ws => ws.IsDefault)
                        .FirstOrDefaultAsync();

                    // Each catalog site of the application is paired with each matching setup,
                    // then sorted by Order.
                    webSites = await context.ApplicationWebSite
                        .Where(aws => aws.Application == application)
                        .SelectMany(aws => setups, (aws, x) => new WebSiteModel()
                        {
                            Application = aws.Application,
                            DisplayName = aws.DisplayName,
                            Id = aws.Id,
                            Name = aws.Name,
                            Order = aws.Order,
                            Path = x.sa.Path,
                            ServerRoleId = x.sa.ServerRoleId,
                            UrlAgent = x.UrlAgent,
                            Version = x.sa.ApplicationVersion
                        })
                        .OrderBy(ws => ws.Order)
                        .ToListAsync();

                    // Every model gets the same site and pool name taken from the one site chosen
                    // above, or null if the role had none.
                    webSites.ForEach(ws =>
                    {
                        ws.SiteName = site?.Name;
                        ws.PoolName = site?.DefaultPoolName;
                    });
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return webSites;
        }

        public async Task<List<ServerRoleModel>> GetWindowsServers(string version = null)
        {
            // Null is returned when the query fails.
            List<ServerRoleModel> serversResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Distinct role and server pairs for Windows server roles holding a Control
                    // setup, filtered by version unless it is null or empty.
                    var sub = context.SetupApplication
                        .SelectMany(
                            sta => context.ServerRole.Where(x => x.Id == sta.ServerRoleId),
                            (sta, sr) => new { sta, sr })
                        .Where(x => x.sta.Application == ApplicationCode.Control
                            && (string.IsNullOrEmpty(version) || x.sta.ApplicationVersion == version)
                            && x.sr.Type == ServerType.WindowsServer)
                        .Select(x => new
                        {
                            RoleId = x.sr.Id,
                            x.sr.ServerId
                        })
                        .Distinct();

                    // A server with two qualifying roles appears twice, once per RoleId. Type is
                    // always set to Local, whatever the role type is.
                    serversResult = await context.Server
                        .SelectMany(
                            server => sub.Where(x => x.ServerId == server.Id),
                            (server, sr) => new
                            {
                                server,
                                sr
                            })
                        .OrderBy((m) => m.server.Name)
                        .Select(m => new ServerRoleModel
                        {
                            Id = m.server.Id,
                            LogicalProcessors = m.server.LogicalProcessors,
                            MemTotal = m.server.MemTotal,
                            Name = m.server.Name,
                            OsArchitecture = m.server.OsArchitecture,
                            OsName = m.server.OsName,
                            OsServicePack = m.server.OsServicePack,
                            PhysicalProcessors = m.server.PhysicalProcessors,
                            RoleId = m.sr.RoleId,
                            Type = ServerType.Local
                        })
                        .ToListAsync();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return serversResult;
        }

        public async Task<List<string>> ListServicesVersion()
        {
            // Null is returned when the query fails.
            List<string> result = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    // Distinct Control versions installed on Windows server roles. No ordering is
                    // applied, so the order is whatever the database returns.
                    result = await context.SetupApplication
                        .SelectMany(
                            sta => context.ServerRole.Where(x => x.Id == sta.ServerRoleId),
                            (sta, sr) => new { sta, sr })
                        .Where(x => x.sta.Application == ApplicationCode.Control
                            && x.sr.Type == ServerType.WindowsServer)
                        .Select(x => x.sta.ApplicationVersion)
                        .Distinct()
                        .ToListAsync();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
