/*
 * Lists the applications installed for a tenant, along with the database version state and the
 * server that hosts its services. Handle loads the tenant and starts the web-site and
 * services-server repository reads. While those run, it awaits the current database version from
 * TenantDatabaseInfoQuery and copies the tenant's target version, provider and status. It then
 * reduces the web sites to one entry per application code and adds the services server when there
 * is one.
 */
using Renlaza.Common.Data;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Server.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    /// <summary>
    /// Consulta las aplicaciones instaladas y los sitios web asociados a cada una
    /// </summary>
    public static class TenantInstalledApplicationsQuery
    {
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

            public async Task<Response> Handle(Request message)
            {
                // When no tenant matches the id, the response stays with null members and default
                // values.
                Response result = new Response();

                try
                {
                    TenantInfo tenant = await TenantRepository.Find(message.Id);

                    if (tenant != null)
                    {
                        // Both repository tasks start here and run while the database version
                        // query below is awaited. The web sites are looked up by the request id,
                        // and the services server by the loaded tenant's Id.
                        Task<List<Tenants.Models.TenantWebSiteModel>> applications = TenantQueryRepository.GetWebSitesDetail(message.Id);
                        Task<ServerRoleModel> serviceServer = TenantQueryRepository.GetServicesServer(tenant.Id);

                        // The version is null when the tenant's status is NotExist.
                        result.DatabaseCurrentVersion = await Mediator.Send(new TenantDatabaseInfoQuery.Request() { Tenant = tenant });
                        // Applications is created before WhenAll. If a repository read fails, the
                        // returned result still carries an empty list along with the version and
                        // status already set.
                        result.Applications = new List<ResponseApplicationInfo>();
                        result.DatabaseTargetVersion = tenant.DbTargetVersion;
                        // The provider code is resolved from the tenant's stored provider name.
                        result.Provider = DatabaseProviderType.Get(tenant.ProviderName).Code;
                        result.Status = tenant.Status;

                        await Task.WhenAll(applications, serviceServer);

                        // Distinct keeps first-appearance order, so applications are listed in the
                        // repository's order and are not sorted.
                        List<ApplicationCode> apps = applications.Result.Select(x => x.Application).Distinct().ToList();

                        foreach (ApplicationCode code in apps)
                        {
                            // Only the first web site of each application is reported, and its
                            // pool, site and server fields stand for the whole application.
                            // webModel is never null because code was taken from this same list.
                            Tenants.Models.TenantWebSiteModel webModel = applications.Result.FirstOrDefault(x => x.Application == code);

                            result.Applications.Add(new ResponseApplicationInfo()
                            {
                                Application = webModel.Application,
                                ApplicationName = webModel.ApplicationName,
                                ApplicationVersion = webModel.ApplicationVersion,
                                DeployStatus = webModel.DeployStatus,
                                PoolName = webModel.PoolName,
                                ServerId = webModel.ServerId,
                                ServerName = webModel.ServerName,
                                ServerRoleId = webModel.ServerRoleId,
                                SiteName = webModel.SiteName
                            });
                        }

                        // Server stays null when the tenant has no services server.
                        if (serviceServer.Result != null)
                        {
                            result.Server = new ResponseServerInfo()
                            {
                                ServerId = serviceServer.Result.Id,
                                ServerName = serviceServer.Result.Name,
                                ServerRoleId = serviceServer.Result.RoleId,
                                Version = serviceServer.Result.Version
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the handler returns, the result is returned as filled up to the failing
                    // step.
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        public class Request : IRequest<Response>
        {
            public int Id { get; set; }
        }

        [DataContract]
        public class Response
        {
            [DataMember(Name = "applications")]
            public List<ResponseApplicationInfo> Applications { get; set; }

            /// <summary>
            /// The setter is internal, so only code in this assembly, such as the handler above,
            /// can assign the current version.
            /// </summary>
            [DataMember(Name = "databaseCurrentVersion")]
            public string DatabaseCurrentVersion { get; internal set; }

            [DataMember(Name = "databaseTargetVersion")]
            public string DatabaseTargetVersion { get; set; }

            [DataMember(Name = "provider")]
            public DatabaseProviderCode Provider { get; set; }

            [DataMember(Name = "server")]
            public ResponseServerInfo Server { get; set; }

            [DataMember(Name = "status")]
            public TenantStatusCode Status { get; set; }
        }

        [DataContract]
        public class ResponseApplicationInfo
        {
            /// <summary>
            /// Serialized as "id" even though the property is named Application.
            /// </summary>
            [DataMember(Name = "id")]
            public ApplicationCode Application { get; set; }

            [DataMember(Name = "applicationName")]
            public string ApplicationName { get; set; }

            /// <summary>
            /// Serialized as "version".
            /// </summary>
            [DataMember(Name = "version")]
            public string ApplicationVersion { get; set; }

            [DataMember(Name = "deployStatus")]
            public DeployResourceStatus DeployStatus { get; set; }

            [DataMember(Name = "poolName")]
            public string PoolName { get; set; }

            [DataMember(Name = "serverId")]
            public int ServerId { get; set; }

            [DataMember(Name = "serverName")]
            public string ServerName { get; set; }

            [DataMember(Name = "serverRoleId")]
            public int ServerRoleId { get; set; }

            [DataMember(Name = "siteName")]
            public string SiteName { get; set; }
        }

        [DataContract]
        public class ResponseServerInfo
        {
            [DataMember(Name = "serverId")]
            public int ServerId { get; set; }

            [DataMember(Name = "serverName")]
            public string ServerName { get; set; }

            [DataMember(Name = "serverRoleId")]
            public int ServerRoleId { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
    }
}
