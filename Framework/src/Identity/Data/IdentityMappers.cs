/*
 * Fluent Entity Framework mappings that tie the identity entities to their tables and columns
 * inside the schema each mapper receives. Each table's columns share a short prefix, and columns
 * pointing at another table reuse that table's prefix, such as USER_AUPR_ID against
 * AUTH_PROVIDER's AUPR_ID. Properties passed to Ignore are not persisted; ScheduleInfo's
 * day-of-month set is stored through its DaysValue bitmask instead.
 */
using System.Data.Entity.ModelConfiguration;
using Renlaza.Common.Entities;

namespace Renlaza.Common.Identity.Data
{
    /// <summary>
    /// Mapeo de la tabla USER.
    /// </summary>
    public class UserMapper : EntityTypeConfiguration<UserInfo>
    {
        public UserMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("USER", schema);
            Property(t => t.Id).HasColumnName("USER_ID");
            // IsRequired makes the column non-nullable and makes saving fail validation when
            // UserName is null. HasMaxLength caps it at 255 characters, which is also checked on
            // save.
            Property(t => t.UserName).IsRequired().HasMaxLength(255).HasColumnName("USER_USERNAME");
            Property(t => t.Name).HasMaxLength(255).HasColumnName("USER_NAME");
            Property(t => t.Email).HasMaxLength(255).HasColumnName("USER_EMAIL");
            Property(t => t.Phone1).HasMaxLength(50).HasColumnName("USER_PHONE1");
            Property(t => t.IsActive).HasColumnName("USER_IS_ACTIVE");
            Property(t => t.IsBuiltin).HasColumnName("USER_IS_BUILTIN");
            Property(t => t.GuidLDAP).HasMaxLength(255).HasColumnName("USER_GUID_LDAP");
            Property(t => t.ProviderId).HasColumnName("USER_AUPR_ID");
            Property(t => t.Password).HasColumnName("USER_PASSWORD");
        }
    }

    /// <summary>
    /// Mapeo de la tabla ROLE.
    /// </summary>
    public class RoleMapper : EntityTypeConfiguration<RoleInfo>
    {
        public RoleMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("ROLE", schema);
            Property(t => t.Id).HasColumnName("ROLE_ID");
            Property(t => t.Name).IsRequired().HasMaxLength(255).HasColumnName("ROLE_NAME");
            Property(t => t.Description).HasColumnName("ROLE_DESCRIPTION");
            Property(t => t.IsActive).HasColumnName("ROLE_IS_ACTIVE");
            Property(t => t.AppCode).HasColumnName("ROLE_APPL_ID");
        }
    }

    /// <summary>
    /// Mapeo de la tabla ROLE_ACCESS.
    /// </summary>
    public class RoleAccessMapper : EntityTypeConfiguration<RoleAccessInfo>
    {
        public RoleAccessMapper(string schema)
        {
            // The key is the pair of user and role, so a user can hold several roles but the same
            // role only once.
            HasKey(t => new { t.UserId, t.RoleId });
            ToTable("ROLE_ACCESS", schema);
            Property(t => t.UserId).HasColumnName("ROAC_USER_ID");
            Property(t => t.RoleId).HasColumnName("ROAC_ROLE_ID");
        }
    }

    /// <summary>
    /// Mapeo de la tabla PERMISSION.
    /// </summary>
    public class PermissionMapper : EntityTypeConfiguration<PermissionInfo>
    {
        public PermissionMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("PERMISSION", schema);
            Property(t => t.Id).HasColumnName("PERM_ID");
            Property(t => t.RoleId).HasColumnName("PERM_ROLE_ID");
            Property(t => t.Name).IsRequired().HasMaxLength(255).HasColumnName("PERM_NAME");
        }
    }

    /// <summary>
    /// Mapeo de la tabla AUTH_PROVIDER.
    /// </summary>
    public class AuthProviderMapper : EntityTypeConfiguration<AuthProviderInfo>
    {
        public AuthProviderMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("AUTH_PROVIDER", schema);
            // Settings has no column, so only the properties mapped below are read from and
            // written to AUTH_PROVIDER.
            Ignore(t => t.Settings);
            Property(t => t.Id).HasColumnName("AUPR_ID");
            Property(t => t.Name).HasMaxLength(255).HasColumnName("AUPR_NAME");
            Property(t => t.AuthType).HasColumnName("AUPR_TYPE");
            Property(t => t.Server).HasMaxLength(500).HasColumnName("AUPR_SERVER");
            Property(t => t.Enabled).HasColumnName("AUPR_ENABLED");
            Property(t => t.MaxInvalidPasswordAttempt).HasColumnName("AUPR_MAX_ATTEMPTS");
            Property(t => t.SettingsAuthType).HasColumnName("AUPR_LDAP_AUTH_TYPE");
        }
    }

    /// <summary>
    /// Mapeo de la tabla LDAP_CONFIGURATION.
    /// </summary>
    public class LdapConfigurationMapper : EntityTypeConfiguration<LdapConfigurationInfo>
    {
        public LdapConfigurationMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("LDAP_CONFIGURATION", schema);
            // Options and FieldsList are not persisted; the Stored properties mapped below are the
            // values actually kept in the table.
            Ignore(t => t.Options);
            Ignore(t => t.FieldsList);
            Property(t => t.Id).HasColumnName("LDCO_ID");
            Property(t => t.LdapId).HasColumnName("LDCO_AUPR_ID");
            Property(t => t.IsActive).HasColumnName("LDCO_IS_ACTIVE");
            Property(t => t.ScheduleId).HasColumnName("LDCO_SCHE_ID");
            Property(t => t.StoredUser).HasColumnName("LDCO_USER");
            Property(t => t.StoredPassword).HasColumnName("LDCO_PASSWORD");
            Property(t => t.StoredFilterUser).HasColumnName("LDCO_FILTER_USER");
            Property(t => t.StoredFilterGroup).HasColumnName("LDCO_FILTER_GROUP");
            Property(t => t.StoredPageSize).HasColumnName("LDCO_PAGE_SIZE");
            Property(t => t.StoredGroupHierarchy).HasColumnName("LDCO_GROUP_HIERARCHY");
            Property(t => t.StoredFields).HasColumnName("LDCO_FIELDS");
        }
    }

    /// <summary>
    /// Mapeo de la tabla SCHEDULE.
    /// </summary>
    public class ScheduleMapper : EntityTypeConfiguration<ScheduleInfo>
    {
        public ScheduleMapper(string schema)
        {
            HasKey(t => t.Id);
            ToTable("SCHEDULE", schema);
            // DayOfMonth is a 33-slot indexer with no column shape, so it is ignored and saved
            // instead through DaysValue on SCHE_DAYS_OF_MONTH.
            Ignore(t => t.Days);
            Property(t => t.Id).HasColumnName("SCHE_ID");
            Property(t => t.Name).HasMaxLength(255).HasColumnName("SCHE_NAME");
            Property(t => t.TaskId).HasColumnName("SCHE_TASK_ID");
            Property(t => t.ApplicationId).HasColumnName("SCHE_APPL_ID");
            // Enums are stored as their integer values, so Daily is saved as 3.
            Property(t => t.FrecuencyTypeValue).HasColumnName("SCHE_FRECUENCY");
            Property(t => t.StartDate).HasColumnName("SCHE_START_DATE");
            Property(t => t.EndDate).HasColumnName("SCHE_END_DATE");
            Property(t => t.LastExecutionDate).HasColumnName("SCHE_LAST_EXECUTION");
            Property(t => t.MaximumDelay).HasColumnName("SCHE_MAX_DELAY");
            Property(t => t.RecurseEvery).HasColumnName("SCHE_RECURSE_EVERY");
            // The flags combine into one integer, for example Monday | Friday is 2 + 32 = 34.
            Property(t => t.DaysOfWeek).HasColumnName("SCHE_DAYS_OF_WEEK");
            Property(t => t.Months).HasColumnName("SCHE_MONTHS");
            Property(t => t.OrdinalDays).HasColumnName("SCHE_ORDINAL_DAYS");
            // Bit i holds day i, with bit 32 for the last day of the month. Days 1 and 32 give 2 +
            // 4294967296 = 4294967298, which needs a 64-bit column value.
            Property(t => t.DaysValue).HasColumnName("SCHE_DAYS_OF_MONTH");
        }
    }
}
