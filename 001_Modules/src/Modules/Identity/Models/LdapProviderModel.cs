/*
 * Translates an authentication provider between its stored form and this client-facing model. The
 * first Convert fills the model from a provider, its LDAP configuration and its schedule. The
 * second Convert builds a fresh LDAP configuration from the model, and ConvertProvider builds the
 * provider record. Type round-trips as text: the first Convert writes the enum name, and
 * ConvertProvider parses it back.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Extensions;
using Renlaza.MultiTenant.Entities;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Identity.AuthProvider.Models
{
    [DataContract]
    public class LdapProviderModel
    {
        /// <summary>
        /// All three nested models start non-null, so a deserialized or new model can be read
        /// without null checks on them.
        /// </summary>
        public LdapProviderModel()
        {
            Connection = new LdapConnectionModel();
            GroupSettings = new LdapGroupMappingModel();
            UserSettings = new LdapUserMappingModel();
        }

        [DataMember(Name = "connection")]
        public LdapConnectionModel Connection { get; set; }

        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "groupSettings")]
        public LdapGroupMappingModel GroupSettings { get; set; }

        [DataMember(Name = "id")]
        public int? Id { get; set; }

        [DataMember(Name = "defaultProvider")]
        public bool IsDefaultProvider { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "passwordAttempts")]
        public int? PasswordAttempts { get; set; }

        [DataMember(Name = "scheduler")]
        public SchedulerModel Scheduler { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "userSettings")]
        public LdapUserMappingModel UserSettings { get; set; }

        /// <summary>
        /// The provider must not be null. When config is null, the connection, user settings and
        /// group settings are reset to empty models. Otherwise, config.Options must not be null.
        /// </summary>
        public void Convert(AuthProviderInfo provider, LdapConfigurationInfo config, ScheduleInfo schedule, bool defaultProvider)
        {
            Id = provider.Id;
            Name = provider.Name;
            Type = provider.AuthType.ToString();
            Enabled = provider.Enabled;
            PasswordAttempts = provider.MaxInvalidPasswordAttempt;
            IsDefaultProvider = defaultProvider;

            // The password is always set to null here, so the stored secret is never copied into
            // the model. The server comes from the provider, not from the configuration.
            Connection = config == null ? new LdapConnectionModel() :
                         new LdapConnectionModel()
                         {
                             User = config.Options.LdapUser,
                             Password = null,
                             Server = provider.Server
                         };

            // This is set after the connection is built, so it applies even when config is null.
            // Without provider settings, it falls back to the enum's zero value.
            Connection.AuthType = provider.Settings == null
                                ? 0
                                : provider.Settings.AuthType;

            UserSettings = config == null ? new LdapUserMappingModel() :
                           new LdapUserMappingModel()
                           {
                               Filter = config.Options.LdapFilterUser,
                               Mappings = UserMappings.Convert(config)
                           };

            GroupSettings = config == null ? new LdapGroupMappingModel() :
                            new LdapGroupMappingModel()
                            {
                                Filter = config.Options.LdapFilterGroup,
                                Mappings = GroupMappings.Convert(config)
                            };

            // No schedule leaves Scheduler null rather than an empty model.
            Scheduler = schedule == null ? null : SchedulerModel.Convert(schedule);
        }

        /// <summary>
        /// LdapId takes the model's Id, or 0 when unset. The record Id is copied from oldConfig so
        /// an update targets the existing record, and is 0 for a new one. Connection must not be
        /// null. Paging is fixed at 1000 and group hierarchy is on.
        /// </summary>
        public LdapConfigurationInfo Convert(LdapConfigurationInfo oldConfig = null)
        {
            var config = new LdapConfigurationInfo()
            {
                LdapId = Id ?? 0,
                Id = oldConfig == null ? 0 : oldConfig.Id,
                IsActive = true,

                FieldsList = new List<LdapFieldInfo>(),
            };

            config.Options = new LdapMappingOptionsInfo()
            {
                LdapUser = Connection.User,
                PageSize = 1000,
                AddGroupHierarchy = true,
            };

            // The options object was just created, so only a non-empty incoming password is
            // written.
            if (!string.IsNullOrEmpty(Connection.Password))
                config.Options.LdapPassword = Connection.Password;

            // An empty incoming password keeps the old one. For example, a model whose
            // Connection.Password is "" inherits oldConfig.Options.LdapPassword, or null without
            // old options.
            if (string.IsNullOrEmpty(config.Options.LdapPassword))
                config.Options.LdapPassword = oldConfig == null || oldConfig.Options == null
                                            ? null
                                            : oldConfig.Options.LdapPassword;

            // User field entries are added before group entries. Each settings block is skipped
            // when null, but its Mappings must be non-null.
            if (UserSettings != null)
            {
                config.Options.LdapFilterUser = UserSettings.Filter;
                config.FieldsList.AddRange(UserSettings.Mappings.Convert());
            }

            if (GroupSettings != null)
            {
                config.Options.LdapFilterGroup = GroupSettings.Filter;
                config.FieldsList.AddRange(GroupSettings.Mappings.Convert());
            }

            return config;
        }

        /// <summary>
        /// The parse is passed AuthenticationType.Standard alongside Type. LDAP settings are
        /// attached only for ActiveDirectory, carrying the connection's auth type and server.
        /// Otherwise Settings is null.
        /// </summary>
        public AuthProviderInfo ConvertProvider()
        {
            AuthenticationType authType = Type.Parse<AuthenticationType>(AuthenticationType.Standard);

            return new AuthProviderInfo
            {
                Id = Id ?? 0,
                AuthType = authType,
                Name = Name,

                Settings = authType != AuthenticationType.ActiveDirectory ? null : new LdapSettingInfo()
                {
                    AuthType = Connection.AuthType,
                    ServerName = Connection.Server
                },

                Server = Connection != null
                        ? Connection.Server
                        : null,

                Enabled = Enabled,
                MaxInvalidPasswordAttempt = PasswordAttempts
            };
        }
    }
}
