/*
 * Builds one combined view of a tenant for a MediatR request: its status, its database deployment
 * state and, per application code, the web sites and Windows services deployed for it. Handle
 * loads the tenant by id. It then runs the database lookup and the application lookup at the same
 * time and copies both results into a Response. The database part gets the schema version from
 * TenantDatabaseInfoQuery through the mediator and compares it with the tenant's target version to
 * choose a deploy status. The nested DataContract classes fix the field names used when the result
 * is serialized.
 */
using Renlaza.Common.Data;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.ServiceModel;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using Renlaza.Multitenant.Server;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    /// <summary>
    /// Informacion extendida del tenant
    /// </summary>
    public static class TenantConfigurationQuery
    {
        /// <summary>
        /// Resolved for TenantConfigurationQuery.Request, with the mediator and both repositories
        /// injected through the constructor.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly IMediator Mediator;
            private readonly ITenantQueryRepository TenantQueryRepository;
            private readonly ITenantRepository TenantRepository;

            public Handler(
                IMediator mediator,
                ITenantQueryRepository tenantQueryRepository,
                ITenantRepository tenantRepository)
            {
                Mediator = mediator;
                TenantQueryRepository = tenantQueryRepository;
                TenantRepository = tenantRepository;
            }

            /// <summary>
            /// When no tenant matches the id, the Response comes back empty, with null lists, a
            /// null Database and the default Status. It is filled in only when both lookups
            /// complete.
            /// </summary>
            public async Task<Response> Handle(Request message)
            {
                Response result = new Response();
                try
                {
                    TenantInfo tenant = await TenantRepository.Find(message.Id);

                    if (tenant != null)
                    {
                        // Both tasks start before either is awaited, so the database version query
                        // and the repository reads run at the same time. WhenAll means the Result
                        // reads below no longer block.
                        Task<ResponseDatabase> database = GetDatabaseInfo(tenant);
                        Task<List<ResponseInfo>> applications = GetApplicationInfo(tenant);

                        await Task.WhenAll(database, applications);

                        result.Applications = applications.Result;
                        result.Database = database.Result;
                        result.Status = tenant.Status;
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions from any step, including either task surfaced through WhenAll, go
                    // to the shared handler. If it returns, the result is returned as filled so
                    // far.
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }

            /// <summary>
            /// Builds one ResponseInfo per distinct application code found in the tenant's web
            /// sites or Windows services. Each entry lists every site and service with that code.
            /// </summary>
            private async Task<List<ResponseInfo>> GetApplicationInfo(TenantInfo tenant)
            {
                List<ResponseInfo> result = new List<ResponseInfo>();
                // The two reads are awaited one after the other, not at the same time.
                List<TenantWebSiteModel> webSites = await TenantQueryRepository.GetWebSitesDetail(tenant.Id);
                List<TenantWindowsServiceInfo> services = await TenantQueryRepository.GetServices(tenant.Id);
                // This union of both sources is de-duplicated and sorted, so an application that
                // has only services still gets an entry. For example, sites with codes B and A
                // plus a service with code C give A, B, C.
                List<ApplicationCode> apps = webSites.Select(x => x.Application).Concat(services.Select(x => x.Application)).Distinct().OrderBy(x => x).ToList();

                foreach (ApplicationCode app in apps)
                {
                    ResponseInfo appInfo = new ResponseInfo() { Id = app };

                    // The name and version come from the first web site with this code when there
                    // is one, and otherwise from the first service.
                    if (webSites.Any(x => x.Application == app))
                    {
                        TenantWebSiteModel webModel = webSites.FirstOrDefault(x => x.Application == app);
                        appInfo.Application = webModel.ApplicationName;
                        appInfo.Version = webModel.ApplicationVersion;
                    }
                    else
                    {
                        // serviceModel cannot be null here. Every code in apps came from webSites
                        // or services, and this branch runs only when no web site has the code.
                        // Services carry no application name, so the code's ToString value is used
                        // instead.
                        TenantWindowsServiceInfo serviceModel = services.FirstOrDefault(x => x.Application == app);
                        appInfo.Application = serviceModel.Application.ToString();
                        appInfo.Version = serviceModel.Version;
                    }

                    // Every site with this code is listed, and each keeps its own version. An
                    // application that has only services gets an empty list, not null.
                    appInfo.WebSites = webSites.Where(x => x.Application == app).Select(x => new WebSiteRespose()
                    {
                        Name = x.WebSiteName,
                        DisplayName = x.WebSiteDisplayName,
                        DeployStatus = x.DeployStatus,
                        ErrorMessage = x.ErrorMessage,
                        SiteName = x.SiteName,
                        PoolName = x.PoolName,
                        Version = x.ApplicationVersion
                    })
                    .ToList();

                    // The services are filtered the same way, so an application that has only web
                    // sites gets an empty list.
                    appInfo.WindowsServices = services.Where(x => x.Application == app).Select(x => new WindowsServiceResponse()
                    {
                        DeployStatus = x.DeployStatus,
                        DisplayName = x.DisplayName,
                        Name = x.Name,
                        ErrorMessage = x.ErrorMessage
                    })
                    .ToList();

                    result.Add(appInfo);
                }

                return result;
            }

            /// <summary>
            /// Describes the tenant database from the stored tenant fields plus the live version
            /// read through TenantDatabaseInfoQuery. The deploy status comes from comparing that
            /// version with the tenant's target version.
            /// </summary>
            private async Task<ResponseDatabase> GetDatabaseInfo(TenantInfo tenant)
            {
                ResponseDatabase result = new ResponseDatabase()
                {
                    Name = tenant.Alias,
                    Provider = DatabaseProviderType.Get(tenant.ProviderName).Code,
                    Server = tenant.Server,
                    Version = await Mediator.Send(new TenantDatabaseInfoQuery.Request() { Tenant = tenant })
                };

                // With target 2.1 and a current version of 2.0, the status is Install, or
                // InstallFailed with DbError when the tenant status is WithError. Matching
                // versions give Installed. An empty target never gives Installed, and neither does
                // a null version against a non-empty target.
                if (string.IsNullOrEmpty(tenant.DbTargetVersion) || result.Version != tenant.DbTargetVersion)
                {
                    if (tenant.Status == TenantStatusCode.WithError)
                    {
                        result.DeployStatus = DeployResourceStatus.InstallFailed;
                        result.ErrorMessage = tenant.DbError;
                    }
                    else
                        result.DeployStatus = DeployResourceStatus.Install;
                }
                else
                    result.DeployStatus = DeployResourceStatus.Installed;

                return result;
            }
        }

        /// <summary>
        /// Id is the tenant id passed to TenantRepository.Find.
        /// </summary>
        public class Request : IRequest<Response>
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Serialized with lower-case names. Database and Applications stay null when no tenant was
        /// found.
        /// </summary>
        [DataContract]
        public class Response
        {
            [DataMember(Name = "applications")]
            public List<ResponseInfo> Applications { get; set; }

            [DataMember(Name = "database")]
            public ResponseDatabase Database { get; set; }

            [DataMember(Name = "status")]
            public TenantStatusCode Status { get; set; }
        }

        [DataContract]
        public class ResponseDatabase
        {
            [DataMember(Name = "deployStatus")]
            public DeployResourceStatus DeployStatus { get; set; }

            [DataMember(Name = "errorMessage")]
            public string ErrorMessage { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "provider")]
            public DatabaseProviderCode Provider { get; set; }

            [DataMember(Name = "server")]
            public string Server { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }
        }

        [DataContract]
        public class ResponseInfo
        {
            /// <summary>
            /// The display name is serialized as "code", while the enum code in Id is serialized as
            /// "id".
            /// </summary>
            [DataMember(Name = "code")]
            public string Application { get; set; }

            [DataMember(Name = "id")]
            public ApplicationCode Id { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "webSites")]
            public List<WebSiteRespose> WebSites { get; set; }

            [DataMember(Name = "windowsServices")]
            public List<WindowsServiceResponse> WindowsServices { get; set; }
        }

        [DataContract]
        public class WebSiteRespose
        {
            [DataMember(Name = "deployStatus")]
            public DeployResourceStatus DeployStatus { get; set; }

            [DataMember(Name = "displayName")]
            public string DisplayName { get; set; }

            [DataMember(Name = "errorMessage")]
            public string ErrorMessage { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "poolName")]
            public string PoolName { get; set; }

            [DataMember(Name = "siteName")]
            public string SiteName { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }
        }

        [DataContract]
        public class WindowsServiceResponse
        {
            [DataMember(Name = "deployStatus")]
            public DeployResourceStatus DeployStatus { get; set; }

            [DataMember(Name = "displayName")]
            public string DisplayName { get; set; }

            [DataMember(Name = "errorMessage")]
            public string ErrorMessage { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }
        }
    }
}
