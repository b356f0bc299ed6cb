using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Commands
{
    /// <summary>
    /// Makes a role's stored app pools equal the given names, matched by exact, case-sensitive
    /// string comparison.
    /// </summary>
    public static class SetAppPoolsCommand
    {
        public class Handler : IAsyncRequestHandler<Request>
        {
            private readonly IAppPoolRepository AppPoolRepository;

            public Handler(IAppPoolRepository appPoolRepository)
            {
                AppPoolRepository = appPoolRepository;
            }

            public async Task Handle(Request message)
            {
                try
                {
                    // AppPools must not be null. Delete and Create call the repository even when
                    // their lists are empty.
                    await Delete(message);

                    await Create(message);
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }
            }

            private async Task Create(Request message)
            {
                var currentAppPools = await AppPoolRepository.ListByServerRole(message.ServerRoleId);

                var addAppPools = message.AppPools.Where(appPool => !currentAppPools.Any(x => x.Name == appPool)).
                    Select(x => new AppPoolInfo()
                    {
                        Name = x,
                        ServerRoleId = message.ServerRoleId

                    }).
                    ToList();

                await AppPoolRepository.Create(addAppPools);
            }

            private async Task Delete(Request message)
            {
                var currentAppPools = await AppPoolRepository.ListByServerRole(message.ServerRoleId);

                var removeAppPools = currentAppPools.Where(current => !message.AppPools.Any(x => x == current.Name)).
                    ToList();

                await AppPoolRepository.Delete(removeAppPools);
            }
        }

        public class Request : IRequest
        {
            public List<string> AppPools { get; set; }

            public int ServerRoleId { get; set; }
        }
    }

    /// <summary>
    /// Syncs a role's stored web sites with the request, matching by Name.
    /// </summary>
    public static class SetWebSitesCommand
    {
        public class Handler : IAsyncRequestHandler<Request>
        {
            private readonly IWebSiteRepository WebSiteRepository;

            public Handler(IWebSiteRepository webSiteRepository)
            {
                WebSiteRepository = webSiteRepository;
            }

            public async Task Handle(Request message)
            {
                try
                {
                    // Each step re-reads the stored sites. Delete removes names not requested,
                    // Update rewrites the rest, and Create inserts names not yet stored.
                    await Delete(message);

                    await Update(message);

                    await Create(message);
                }
                catch(Exception e)
                {
                    CommandExceptionHandler.Handle(message, e);
                }
            }

            private async Task Create(Request message)
            {
                // The request list is not deduplicated, so a repeated new name is inserted once
                // per entry.
                var sites = await WebSiteRepository.ListByServerRole(message.ServerRoleId);

                var newSites = message.WebSites.Where(webSite => !sites.Any(x => x.Name == webSite.Name)).
                    Select(x => new WebSiteInfo()
                    {
                        DefaultPoolName = x.DefaultPoolName,
                        IsDefault = x.IsDefault,
                        Name = x.Name,
                        ServerRoleId = message.ServerRoleId
                    }).
                    ToList();

                if(newSites.Any())
                {
                    await WebSiteRepository.Create(newSites);
                }
            }

            private async Task Delete(Request message)
            {
                var currentWebSites = await WebSiteRepository.ListByServerRole(message.ServerRoleId);

                var removeWebSites = currentWebSites.Where(current => !message.WebSites.Any(x => x.Name == current.Name)).
                    ToList();

                if(removeWebSites.Any())
                {
                    await WebSiteRepository.Delete(removeWebSites);
                }
            }

            private async Task Update(Request message)
            {
                var currentWebSites = await WebSiteRepository.ListByServerRole(message.ServerRoleId);

                var updateWebSites = currentWebSites.Where(current => message.WebSites.Any(x => x.Name == current.Name)).
                    Select(x =>
                    {
                        // When a name repeats in the request, the first entry's pool and default
                        // flag are used.
                        var site = message.WebSites.First(w => w.Name == x.Name);

                        // Keeps the stored Id, Name and ServerRoleId; only DefaultPoolName and
                        // IsDefault come from the request.
                        return new WebSiteInfo()
                        {
                            Id = x.Id,
                            DefaultPoolName = site.DefaultPoolName,
                            IsDefault = site.IsDefault,
                            Name = x.Name,
                            ServerRoleId = x.ServerRoleId
                        };
                    }).
                    ToList();

                if(updateWebSites.Any())
                {
                    await WebSiteRepository.Update(updateWebSites);
                }
            }
        }

        public class Request : IRequest
        {
            public int ServerRoleId { get; set; }

            public List<RequestInfo> WebSites { get; set; }
        }

        public class RequestInfo
        {
            public string DefaultPoolName { get; set; }

            public bool IsDefault { get; set; }

            public string Name { get; set; }
        }
    }
}
