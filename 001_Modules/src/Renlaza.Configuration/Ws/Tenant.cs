/*
 * Exposes the tenant operations of the REST service by turning each call into a MediatR request
 * and sending it through the injected mediator. Every method follows the same pattern: start from
 * a default result (null, false or 0), check or parse its input, and take the mediator's reply.
 * Any exception, including input failures and the method's own TenantNotFound, goes to
 * HandleException; when that returns instead of throwing, the caller gets the default value.
 * Methods that take an id string parse it to an int and write it onto the request, so the id
 * argument replaces any id sent in the body.
 */
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.Common.Web.Services;
using Renlaza.MultiTenant.Tenants.Commands;
using Renlaza.MultiTenant.Tenants.Queries;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Ws
{
    /// <summary>
    /// Servicio REST de los tenants.
    /// </summary>
    public class Tenant : AuthenticatedWebServiceBase, ITenantRemote
    {
        private readonly IMediator Mediator;

        /// <summary>
        /// The only constructor needs an IMediator, so instances must be built by something that
        /// can supply one rather than by a parameterless constructor.
        /// </summary>
        public Tenant(IMediator mediator)
        {
            Mediator = mediator;
        }

        public async Task<TenantAutoCompleteQuery.Response> AutoComplete(string search)
        {
            TenantAutoCompleteQuery.Response result = null;

            try
            {
                // The search text is checked before the query is built, so a failing check never
                // reaches the mediator and the caller gets null if HandleException returns.
                Validator.NotNull(search, nameof(search));
                result = await Mediator.Send(new TenantAutoCompleteQuery.Request { Search = search });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> ChangeStatusService(string id, ChangeServiceStatusCommand.Request request)
        {
            var result = false;

            try
            {
                // The body is validated before Id is set, so the checks see the Id as it arrived;
                // the parsed id then overwrites it.
                Validator.Validate(request);
                request.Id = Validator.Parse<int>(id, nameof(id));

                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<int> Create(CreateTenantCommand.Request request)
        {
            var result = 0;

            try
            {
                Validator.NotNull(request, nameof(request));
                // The command's integer reply is returned as is; 0 is also what the caller gets
                // when an exception is handled.
                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> Delete(string id)
        {
            var result = false;

            try
            {
                var tenantId = Validator.Parse<int>(id, nameof(id));
                // The delete reply is not read: true means only that parsing and sending finished
                // without an exception.
                await Mediator.Send(new DeleteTenantCommand.Request { Id = tenantId });

                result = true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<TenantQuery.Response> Get(string id)
        {
            TenantQuery.Response result = null;

            try
            {
                var tenantId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new TenantQuery.Request { Id = tenantId });

                // A missing tenant comes back from the query as null; throwing here sends it
                // through HandleException like any other failure, while the other lookups in this
                // class return a null reply unchanged.
                if (result == null)
                {
                    throw new GeneralException("TenantNotFound");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<TenantConfigurationQuery.Response> GetConfiguration(string id)
        {
            TenantConfigurationQuery.Response result = null;

            try
            {
                var tenantId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new TenantConfigurationQuery.Request { Id = tenantId });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<TenantInstalledApplicationsQuery.Response> GetInstalledApplications(string id)
        {
            TenantInstalledApplicationsQuery.Response result = null;

            try
            {
                var tenantId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new TenantInstalledApplicationsQuery.Request { Id = tenantId });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<TenantGetServiceStatusQuery.Response> GetServicesStatus(string id)
        {
            TenantGetServiceStatusQuery.Response result = null;

            try
            {
                var tenantId = Validator.Parse<int>(id, nameof(id));
                result = await Mediator.Send(new TenantGetServiceStatusQuery.Request { Id = tenantId });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<TenantListQuery.Response> Search(TenantListQuery.Request request)
        {
            TenantListQuery.Response result = null;

            try
            {
                Validator.NotNull(request, nameof(request));
                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> SetApplications(string id, SetTenantConfiguration.Request request)
        {
            var result = false;

            try
            {
                Validator.NotNull(request, nameof(request));
                request.TenantId = Validator.Parse<int>(id, nameof(id));

                // The command replies with a number and the result is only whether it is non-zero:
                // a reply of 0 gives false, a reply of 3 gives true.
                result = await Mediator.Send(request) != 0;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> SetDeploy(string id, CreateTenantDeployCommand.Request request)
        {
            var result = false;

            try
            {
                // A missing body is replaced by an empty request, so a deploy can be asked for
                // with only an id; unlike the other writers, this method never rejects a null
                // request.
                request = request ?? new CreateTenantDeployCommand.Request();
                request.TenantId = Validator.Parse<int>(id, nameof(id));

                result = await Mediator.Send(request) != 0;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<bool> TesConnection(string id, TestConnectionCommand.Request request)
        {
            var result = false;

            try
            {
                // Only a null body is rejected here; the id argument then overwrites whatever Id
                // the body carried before the command is sent.
                Validator.NotNull(request, nameof(request));
                request.Id = Validator.Parse<int>(id, nameof(id));

                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }

        public async Task<int> Update(string id, UpdateTenantCommand.Request request)
        {
            var result = 0;

            try
            {
                Validator.NotNull(request, nameof(request));
                // The parsed id overwrites any Id in the body, so an update always targets the
                // tenant named by the id argument.
                request.Id = Validator.Parse<int>(id, nameof(id));

                result = await Mediator.Send(request);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return result;
        }
    }
}
