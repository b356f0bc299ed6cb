/*
 * Serves read-only setup data for applications, Windows services and database versions. Each
 * operation builds a MediatR query request, sends it through the injected mediator and returns the
 * result. Every exception goes to the inherited HandleException. If that call returns rather than
 * throws, the caller gets the default response: an empty DTO or null.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Renlaza.Common.Entities;
using Renlaza.Common.Util;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Entities;
using Renlaza.Multitenant.Server.Queries;
using MediatR;

namespace Renlaza.Configuration.Ws
{
    /// <summary>
    /// Implements the <see cref="IApplication"/>
    /// </summary>
    public class Application : AuthenticatedWebServiceBase, IApplication
    {
        /// <summary>
        /// Stores the instance of the mediator
        /// </summary>
        private readonly IMediator Mediator;

        /// <summary>
        /// Initialize a new instance of <see cref="Application"/>
        /// </summary>
        /// <param name="mediator">Instance of the mediator</param>
        public Application(IMediator mediator)
        {
            Mediator = mediator;
        }

        /// <summary>
        /// Method for obtain the tenant configuration
        /// </summary>
        public async Task<TenantConfigurationDto> GetSetupConfiguration()
        {
            // Created before the try, so a handled failure still returns a non-null DTO, with none
            // of the three lists assigned.
            var response = new TenantConfigurationDto();

            try
            {
                var request = new GetApplicationsQuery.Request();

                // The three queries are all started before any is awaited, so they can overlap.
                var applicationsTask = Mediator.Send(request);

                var requestService = new GetWindowsServicesVersionsQuery.Request();
                var serviceVersionsTask = Mediator.Send(requestService);

                // Newest release first, because sorting is by ReleaseDate in descending order.
                var requestVersion = new MultiTenant.Databases.Queries.DatabaseVersionListQuery.Request
                {
                    ColumnOrder = nameof(MultiTenant.Databases.Queries.DatabaseVersionListQuery.ResponseInfo.ReleaseDate),
                    SortDirection = SortDirectionCode.Descending,
                };
                var databaseVersionsTask = Mediator.Send(requestVersion);
                // If any query faults, the await throws and control skips to the catch before any
                // property is set.
                await Task.WhenAll(new Task[] { applicationsTask, serviceVersionsTask, databaseVersionsTask });

                // Reading Result does not block here, because WhenAll has already completed every
                // task.
                response.Applications = applicationsTask.Result;
                response.ServiceVersions = serviceVersionsTask.Result;
                response.DatabaseVersions = databaseVersionsTask.Result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Method for obtain all the web applications servers
        /// </summary>
        /// <param name="id">Id the application</param>
        /// <param name="version">Desired version</param>
        public async Task<GetWebApplicationsServerQuery.Response> GetWebServers(string id, string version)
        {
            // Stays null when validation or the query fails and the exception is handled.
            GetWebApplicationsServerQuery.Response response = null;

            try
            {
                // Both checks run before the request is built, so a bad id or a null version skips
                // the mediator call.
                var application = Validator.ParseEnum<ApplicationCode>(id, "id");
                Validator.NotNull(version, "version");

                var request = new GetWebApplicationsServerQuery.Request
                {
                    Application = application,
                    Version = version,
                };

                response = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }

        /// <summary>
        /// Method for obtain all the windows services servers
        /// </summary>
        /// <param name="version">Desired version</param>
        public async Task<GetServiceServersQuery.Response> GetWindowsService(string version)
        {
            GetServiceServersQuery.Response response = null;

            try
            {
                Validator.NotNull(version, "version");

                var request = new GetServiceServersQuery.Request
                {
                    Version = version,
                };

                response = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return response;
        }
    }
}
