/*
 * Saves an authentication provider as an LDAP provider and keeps its LDAP configuration and sync
 * schedule consistent with the request. Handle stores the provider first, because its Id is needed
 * to look up the current configuration and to name and link the schedule. The schedule is then
 * removed or created/updated, and only after that is the configuration created or updated, so it
 * can point at the schedule's new Id. If the request asks for it, the provider is marked as
 * default through the mediator. Any exception goes to CommandExceptionHandler, and if that
 * returns, the method returns null instead of a Response.
 */
namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Common.Interfaces;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Renlaza.Common.Entities;
    using Models;

    /// <summary>
    /// Updates an LDAP authentication provider
    /// </summary>
    public static class UpdateProviderCommand
    {
        /// <summary>
        /// Handler UpdateProviderCommand
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// The authentication provider
            /// </summary>
            private readonly IAuthProvider AuthProvider;

            /// <summary>
            /// The ldap configuration
            /// </summary>
            private readonly ILdapConfiguration LdapConfiguration;

            /// <summary>
            /// The mediator
            /// </summary>
            private readonly IMediator Mediator;

            /// <summary>
            /// The schedule
            /// </summary>
            private readonly ISchedule Schedule;

            /// <summary>
            /// Initializes a new instance of the <see cref="Handler"/> class.
            /// </summary>
            /// <param name="authProvider">The authentication provider.</param>
            /// <param name="ldapConfiguration">The ldap configuration.</param>
            /// <param name="mediator">The mediator.</param>
            /// <param name="schedule">The schedule.</param>
            public Handler(IAuthProvider authProvider, ILdapConfiguration ldapConfiguration, IMediator mediator, ISchedule schedule)
            {
                // The constructor takes each collaborator as an interface, so the container or a
                // test supplies the implementations.
                this.AuthProvider = authProvider;
                this.LdapConfiguration = ldapConfiguration;
                this.Mediator = mediator;
                this.Schedule = schedule;
            }

            /// <summary>
            /// Run Command.
            /// </summary>
            /// <param name="message">Object Request</param>
            /// <returns>Return object Response</returns>
            public async Task<Response> Handle(Request message)
            {
                AuthProviderInfo provider;
                LdapConfigurationInfo config;

                Response response = null;
                try
                {
                    message.Type = AuthenticationType.LDAP.ToString();
                    provider = message.ConvertProvider();

                    provider = await Task.Run(() => this.AuthProvider.Update(provider));
                    // The result is null when this provider has no LDAP configuration yet.
                    // DeleteSchedule and SetSchedule both accept that case.
                    var currentConfig = await Task.Run(() => this.LdapConfiguration.GetConfig(provider.Id).FirstOrDefault());

                    ScheduleInfo schedule = null;

                    // A request without a scheduler means sync scheduling is turned off, so any
                    // schedule linked to the current configuration is removed.
                    if (message.Scheduler == null)
                    {
                        await DeleteSchedule(currentConfig);
                    }
                    else
                    {
                        schedule = message.Scheduler.Convert();
                        schedule = await SetSchedule(schedule, provider.Id, currentConfig);
                    }

                    config = null;

                    if (message.Type != AuthenticationType.CUSTOM.ToString())
                    {
                        config = message.Convert(currentConfig);
                        // With no scheduler, schedule is still null here, so the configuration is
                        // saved without a schedule link.
                        config.ScheduleId = schedule?.Id;
                        config.LdapId = provider.Id;

                        // An Id of 0 marks a configuration that has never been stored. For
                        // example, the first save of a provider goes to Create, and later saves go
                        // to Update.
                        if (config.Id != 0)
                        {
                            currentConfig = await Task.Run(() => this.LdapConfiguration.Update(config));
                        }
                        else
                        {
                            currentConfig = await Task.Run(() => this.LdapConfiguration.Create(config));
                        }

                        // The stored result replaces the converted one, so the Response carries
                        // what persistence returned, including a newly assigned Id.
                        config = currentConfig;
                    }

                    if (message.IsDefaultProvider)
                    {
                        await this.Mediator.Send(new SetDefaultProviderCommand.Request { ProviderId = provider.Id });
                    }

                    response = new Response();
                    // config may be null here if the configuration branch was skipped. Convert
                    // receives it as is.
                    response.Convert(provider, config, schedule, message.IsDefaultProvider);
                }
                catch (Exception ex)
                {
                    Common.Exceptions.CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }

            /// <summary>
            /// Deletes the schedule.
            /// </summary>
            /// <param name="currentConfig">The current configuration.</param>
            /// <returns>Task.</returns>
            private async Task DeleteSchedule(LdapConfigurationInfo currentConfig)
            {
                int scheduleId;

                // Nothing happens when there is no configuration or it has no schedule.
                if (currentConfig?.ScheduleId != null)
                {
                    // The Id is copied before ScheduleId is cleared, because clearing it would
                    // lose the value needed for the delete.
                    scheduleId = currentConfig.ScheduleId.Value;
                    currentConfig.ScheduleId = null;
                    // The configuration is unlinked and saved before the schedule is deleted, so
                    // it never refers to a schedule that no longer exists.
                    LdapConfiguration.Update(currentConfig);

                    await Task.Run(() =>
                    {
                        Schedule.Delete(scheduleId);
                    });
                }
            }

            /// <summary>
            /// Sets the schedule.
            /// </summary>
            /// <param name="schedule">The schedule.</param>
            /// <param name="providerId">The provider identifier.</param>
            /// <param name="currentConfig">The current configuration.</param>
            /// <returns>ScheduleInfo.</returns>
            private async Task<ScheduleInfo> SetSchedule(ScheduleInfo schedule, int providerId, LdapConfigurationInfo currentConfig)
            {
                schedule.TaskId = 1;
                // The name comes from the provider Id. For example, provider 7 gives "LDAP SYNC
                // 7".
                schedule.Name = string.Format("LDAP SYNC {0}", providerId);

                // If the configuration already links a schedule, that record is updated under its
                // existing Id instead of a second schedule being created.
                if (currentConfig?.ScheduleId != null)
                {
                    schedule.Id = currentConfig.ScheduleId.Value;
                    schedule = await Task.Run(() => Schedule.Update(schedule));
                }
                else
                {
                    schedule = await Task.Run(() => Schedule.Create(schedule));
                }

                return schedule;
            }
        }

        /// <summary>
        /// Request message.
        /// </summary>
        public class Request : LdapProviderModel, IRequest<Response>
        {
        }

        /// <summary>
        /// Response data.
        /// </summary>
        public class Response : LdapProviderModel
        {
        }
    }
}
