/*
 * Exposes authentication provider settings as a web service by turning each call into a MediatR
 * request and reshaping the result. GetLdapSettings reads the default provider, SetLdapSettings
 * creates or updates one, and TestConnection checks a connection and folds any failure into false.
 * UpdateNextExecution reuses GetLdapSettings to find the provider's scheduler and then reschedules
 * its job through the schedule module. The mediator and the schedule module come in through the
 * constructor and are the only state.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Interfaces;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Identity.AuthProvider.Commands;
using Renlaza.Configuration.Identity.AuthProvider.Models;
using MediatR;
using System;
using System.Threading.Tasks;
namespace Renlaza.Configuration.Ws
{
    public class AuthProvider : AuthenticatedWebServiceBase, IAuthProviderRemote
    {
        private readonly IMediator Mediator;
        private readonly ISchedule ScheduleModule;

        public AuthProvider(IMediator mediator, ISchedule scheduleModule)
        {
            Mediator = mediator;
            ScheduleModule = scheduleModule;
        }

        public async Task<GetProviderCommand.Response> GetLdapSettings()
        {
            GetProviderCommand.Response result = null;

            // Consulta el proveedor por defecto.
            var defaultProviderId = await Mediator.Send(new GetDefaultProviderCommand.Request());

            // A missing id and an id of 0 both mean there is no default provider, so no provider
            // lookup is sent.
            if (defaultProviderId.HasValue && defaultProviderId != 0)
            {
                result = await Mediator.Send(new GetProviderCommand.Request() { ProviderId = defaultProviderId.Value });
            }

            // Creación de respuesta.
            return result ?? new GetProviderCommand.Response { };
        }     

        public async Task<LdapProviderModel> SetLdapSettings(LdapProviderModel request)
        {
            LdapProviderModel result = null;

            LdapProviderModel createOrUpdate = null;
            // Only a request with Id 0 and a Type other than Local creates a provider; every other
            // request, including Id 0 with Type Local, goes to the update command.
            if (request.Id == 0 && request.Type != AuthenticationType.Local.ToString())
            {
                createOrUpdate = await Mediator.Send(new CreateProviderCommand.Request()
                {
                    Connection = request.Connection,
                    Enabled = request.Enabled,
                    GroupSettings = request.GroupSettings,
                    Id = request.Id,
                    IsDefaultProvider = request.IsDefaultProvider,
                    Name = request.Name,
                    PasswordAttempts = request.PasswordAttempts,
                    Scheduler = request.Scheduler,
                    Type = request.Type,
                    UserSettings = request.UserSettings,
                    
                });
            }
            else
            {
                createOrUpdate = await Mediator.Send(new UpdateProviderCommand.Request()
                {
                    Connection = request.Connection,
                    Enabled = request.Enabled,
                    GroupSettings = request.GroupSettings,
                    Id = request.Id,
                    IsDefaultProvider = request.IsDefaultProvider,
                    Name = request.Name,
                    PasswordAttempts = request.PasswordAttempts,
                    Scheduler = request.Scheduler,
                    Type = request.Type,
                    UserSettings = request.UserSettings,
                });
            }

            // The handler's model is copied field by field into a new LdapProviderModel; when the
            // send returns null, the method returns null.
            if (createOrUpdate != null)
            {
                result = new LdapProviderModel()
                {
                    Connection = createOrUpdate.Connection,
                    Enabled = createOrUpdate.Enabled,
                    GroupSettings = createOrUpdate.GroupSettings,
                    Id = createOrUpdate.Id,
                    IsDefaultProvider = createOrUpdate.IsDefaultProvider,
                    Name = createOrUpdate.Name,
                    PasswordAttempts = createOrUpdate.PasswordAttempts,
                    Scheduler = createOrUpdate.Scheduler,
                    Type = createOrUpdate.Type,
                    UserSettings = createOrUpdate.UserSettings
                };
            }

            return result;
        }

        public async Task<bool> TestConnection(LdapProviderModel request)
        {
            var result = false;

            // Any exception from the test command is swallowed and reported as false, so callers
            // cannot tell a failed test from an error.
            try
			{
                result = await Mediator.Send(new TestProviderCommand.Request()
                {
                    Connection = request.Connection,
                    Enabled = request.Enabled,
                    GroupSettings = request.GroupSettings,
                    Id = request.Id,
                    IsDefaultProvider = request.IsDefaultProvider,
                    Name = request.Name,
                    PasswordAttempts = request.PasswordAttempts,
                    Scheduler = request.Scheduler,
                    Type = request.Type,
                    UserSettings = request.UserSettings
                });
            }
			catch (Exception)
			{
				result = false;
			}

			return result;
        }

        /// <summary>
        /// Actualiza la proxima ejecución del JOB.
        /// </summary>
        /// <returns>Valor true para si se ha actualizo el job, de lo contrario false.</returns>
        public async Task<bool> UpdateNextExecution()
        {
            var result = false;
            // Settings are read outside the try block, so a failure while loading the default
            // provider reaches the caller instead of becoming false.
            var settings = await GetLdapSettings();
            try
            {
                if(settings != null && settings.Scheduler != null)
                {
                    var scheduleInfo = ScheduleModule.Get(settings.Scheduler.Id);

                    if(scheduleInfo != null)
                    {
                        // The job is switched to a per-minute frequency starting now, and true is
                        // returned only after the update completes without throwing; an unknown
                        // schedule id leaves result false.
                        scheduleInfo.FrecuencyTypeValue = FrecuencyType.Minute;
                        scheduleInfo.StartDate = DateTime.Now;

                        ScheduleModule.Update(scheduleInfo);

                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }
    }
}
