/*
 * Configures the Entity Framework mapping of TenantInfo to the TENANT table in the given schema.
 * Validation rules come first: Name and Alias are required, and they and several other text fields
 * are limited to 255 characters. Column bindings follow, each a lower-case tena_ name upper-cased
 * by ToUpper, so tena_mail becomes TENA_MAIL. Password and ConnectionString are excluded from the
 * mapping, so they are never written to the table.
 */
#region Usings

using System.Data.Entity.ModelConfiguration;
using Renlaza.Common.Data;
using Renlaza.MultiTenant.Tenants;

#endregion

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    internal class TenantMapper : EntityTypeConfiguration<TenantInfo>
    {
        #region Constructors

        public TenantMapper(string schema)
        {
            HasKey(t => t.Id);
            // IsRequired makes Name and Alias non-nullable in the model, so saving a tenant
            // without them fails Entity Framework validation.
            Property(t => t.Name)
                .IsRequired()
                .HasMaxLength(255);
            Property(t => t.Alias)
                .IsRequired()
                .HasMaxLength(255);
            Property(t => t.Schema)
                .HasMaxLength(255);
            Property(t => t.UserName)
                .HasMaxLength(255);
            Property(t => t.ProviderName)
                .HasMaxLength(255);
            Property(t => t.SecurePassword)
                .HasMaxLength(255);
            Property(t => t.ContactName)
                .HasMaxLength(255);
            Property(t => t.ContactPhone)
                .HasMaxLength(255);
            Property(t => t.Email)
                .HasMaxLength(255);
            Property(t => t.Description)
                .HasMaxLength(255);

            // Table & Column Mappings
            ToTable("TENANT", schema);
            Property(t => t.Id).HasColumnName("tena_id".ToUpper());
            Property(t => t.Alias).HasColumnName("tena_alias".ToUpper());
            Property(t => t.ContactName).HasColumnName("tena_contactname".ToUpper());
            Property(t => t.ContactPhone).HasColumnName("tena_contactphone".ToUpper());
            Property(t => t.DbError).HasColumnName("tena_db_error".ToUpper());
            Property(t => t.DbTargetVersion).HasColumnName("tena_db_target".ToUpper());
            Property(t => t.Description).HasColumnName("tena_description".ToUpper());
            Property(t => t.Email).HasColumnName("tena_mail".ToUpper());
            // ExtendedConfiguration is stored in tena_db_config. DbError, DbTargetVersion, Server
            // and Status get columns but no length limit here.
            Property(t => t.ExtendedConfiguration).HasColumnName("tena_db_config".ToUpper());
            // Only SecurePassword is persisted, in tena_password; the Password property is ignored
            // below.
            Property(t => t.SecurePassword).HasColumnName("tena_password".ToUpper());
            Property(t => t.Name).HasColumnName("tena_name".ToUpper());
            Property(t => t.ProviderName).HasColumnName("tena_db_provider".ToUpper());
            Property(t => t.Schema).HasColumnName("tena_schema".ToUpper());
            Property(t => t.Server).HasColumnName("tena_db_server".ToUpper());
            Property(t => t.Status).HasColumnName("tena_status".ToUpper());
            Property(t => t.UserName).HasColumnName("tena_username".ToUpper());
            Ignore(t => t.Password);
            Ignore(t => t.ConnectionString);
        }

        #endregion
    }
}
