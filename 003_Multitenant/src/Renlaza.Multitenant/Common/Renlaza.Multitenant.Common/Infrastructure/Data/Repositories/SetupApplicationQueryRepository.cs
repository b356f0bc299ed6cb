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

    internal class SetupApplicationQueryRepository : QueryRepository<MultiTenantCommonContext>, ISetupApplicationQueryRepository
    {
        public SetupApplicationQueryRepository(IDbContextFactory<MultiTenantCommonContext> contextFactory)
            : base(contextFactory)
        {
        }

        public async Task<List<ApplicationVersionModel>> GetApplications()
        {
            List<ApplicationVersionModel> applicationsResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    var sub = context.SetupApplication
                        .Where(sa => sa.Application != ApplicationCode.Control)
                        .Select(sa => new
                        {
                            sa.Application,
                            sa.ApplicationVersion
                        })
                        .Distinct();

                    applicationsResult = await context.Application
                        .SelectMany(
                            a => sub.Where(sa => (int)sa.Application == (int)a.Id),
                            (a, sa) => new { a, sa })
                        .GroupBy(
                            g => new { g.a.Id, g.a.Name, g.a.IsSuite },
                            g => new { g.a, g.sa.ApplicationVersion })
                        .Select(g => new ApplicationVersionModel()
                        {
                            Id = g.Key.Id,
                            Name = g.Key.Name,
                            Versions = g.Select(x => x.ApplicationVersion).ToList()
                        })
                        .ToListAsync();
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
            WindowsServiceModel serviceResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    var base1 = await context.WindowsServices
                        .Where(ws => ws.Id == serviceId)
                        .Select(ws => new KeyModel<string, int, string, string>()
                        {
                            Value1 = ws.Name,
                            Value2 = ws.RequiredRole,
                            Value3 = ws.Id,
                            Value4 = ws.Name
                        })
                        .FirstOrDefaultAsync();

                    serviceResult = new WindowsServiceModel()
                    {
                        Id = base1.Value2,
                        Name = base1.Value1,
                        NameLower = base1.Value1.ToLower(),
                        Parameter = base1.Value3
                    };
                }
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbEx)
            {
                ExceptionHandler.HandleException(dbEx);
            }

            return serviceResult;
        }

        public async Task<List<WindowsServiceModel>> GetServices(
            ApplicationCode application,
            int serverRoleId,
            string version = null)
        {
            List<WindowsServiceModel> servicesResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    var base1 = await context.WindowsServices
                        .Where(ws => ws.Application == application && ws.Version == version && ws.ServerRoleId == serverRoleId)
                        .Select(ws => new KeyModel<string, int, string, string>()
                        {
                            Value1 = ws.Name,
                            Value2 = ws.RequiredRole,
                            Value3 = ws.Id,
                            Value4 = ws.Name
                        })
                        .ToListAsync();

                    servicesResult = base1
                        .Select(r => new WindowsServiceModel()
                        {
                            Id = r.Value2,
                            Name = r.Value1,
                            NameLower = r.Value1.ToLower(),
                            Parameter = r.Value3
                        })
                        .ToList();
                }
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbEx)
            {
                ExceptionHandler.HandleException(dbEx);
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
                    serversResult = await context.WebSites
                        .Where(ws => ws.Application == application && ws.Version == version)
                        .Select(r => new ServerWebApplicationModel()
                        {
                            Id = r.ServerId,
                            AppPools = r.AppPools
                                .Select(site => new WebResourceModel()
                                {
                                    Id = site.Id,
                                    IsDafault = site.IsDefault,
                                    Name = site.Name
                                })
                                .ToList(),
                            Path = r.PhysicalPath,
                            Name = r.Name
                        })
                        .ToListAsync();
                }
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbEx)
            {
                ExceptionHandler.HandleException(dbEx);
            }

            return serversResult;
        }

        public async Task<List<WebSiteModel>> GetWebSites(
            ApplicationCode application, int serverRoleId, string version = null)
        {
            List<WebSiteModel> serversResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    serversResult = await context.WebSites
                        .Where(ws => ws.Application == application && ws.Version == version)
                        .Select(r => new WebSiteModel()
                        {
                            ServerId = r.ServerId,
                            Path = r.PhysicalPath,
                            Name = r.Name
                        })
                        .ToListAsync();
                }
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbEx)
            {
                ExceptionHandler.HandleException(dbEx);
            }

            return serversResult;
        }

        public async Task<List<ServerRoleModel>> GetWindowsServers(string version = null)
        {
            List<ServerRoleModel> serversResult = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    var sub = context.SetupApplication
                        .SelectMany(
                            sta => context.ServerRole.Where(x => x.Id == sta.ServerRoleId),
                            (sta, sr) => new { sta, sr })
                        .Where(x => x.sta.Application == ApplicationCode.Control
                            && (string.IsNullOrEmpty(version) || x.sta.ApplicationVersion == version)
                            && (int)x.sr.Type == 2)
                        .Select(x => new
                        {
                            RoleId = x.sr.Id,
                            x.sr.ServerId
                        })
                        .Distinct();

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
            List<string> result = null;

            try
            {
                using (MultiTenantCommonContext context = this.CreateContext())
                {
                    result = await context.SetupApplication
                        .SelectMany(
                            sta => context.ServerRole.Where(x => x.Id == sta.ServerRoleId),
                            (sta, sr) => new { sta, sr })
                        .Where(x => x.sta.Application == ApplicationCode.Control
                            && (int)x.sr.Type == 2)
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
