/*
 * Maps TenantWindowsServiceInfo onto TENANT_WINDOWS_SERVICE in the given schema for Entity
 * Framework. Id is the key and Name is capped at 255 characters. Every other property gets an
 * explicit upper-case column name, on which ToUpper has no effect. As in the application mapping,
 * each row carries the tenant id, the server role id and its agent URL.
 */
#region Usings

using System.Data.Entity.ModelConfiguration;
using Renlaza.MultiTenant.Tenants;

#endregion

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    internal class TenantWindowsServiceMapper : EntityTypeConfiguration<TenantWindowsServiceInfo>
    {
        #region Constructors

        public TenantWindowsServiceMapper(string schema)
        {
            HasKey(t => t.Id);

            Property(t => t.Name).HasMaxLength(255);

            ToTable("TENANT_WINDOWS_SERVICE", schema);
            Property(t => t.Id).HasColumnName("ID".ToUpper());
            Property(t => t.Application).HasColumnName("APPLICATION_ID".ToUpper());
            Property(t => t.DeployStatus).HasColumnName("DEPLOY_STATUS".ToUpper());
            Property(t => t.DisplayName).HasColumnName("SERVICE_DISPLAY_NAME".ToUpper());
            Property(t => t.ErrorMessage).HasColumnName("ERROR_MESSAGE".ToUpper());
            Property(t => t.FileName).HasColumnName("SERVICE_FILE_NAME".ToUpper());
            Property(t => t.Name).HasColumnName("SERVICE_NAME".ToUpper());
            // Parameters is stored as a single column, SERVICE_PARAMETERS.
            Property(t => t.Parameters).HasColumnName("SERVICE_PARAMETERS".ToUpper());
            Property(t => t.Path).HasColumnName("SERVICE_PATH".ToUpper());
            Property(t => t.ServerRoleId).HasColumnName("SERVER_ROLE_ID".ToUpper());
            // ServiceId has its own column, WINDOWS_SERVICE_ID, separate from the row key Id.
            Property(t => t.ServiceId).HasColumnName("WINDOWS_SERVICE_ID".ToUpper());
            Property(t => t.TenantId).HasColumnName("TENANT_ID".ToUpper());
            Property(t => t.UrlAgent).HasColumnName("SERVER_ROLE_URL_AGENT".ToUpper());
            Property(t => t.Version).HasColumnName("SERVICE_VERSION".ToUpper());
        }

        #endregion
    }
}
