/*
 * Configures how Entity Framework maps TenantApplicationInfo onto the TENANT_APPLICATION table in
 * the schema passed to the constructor. Id is the key, and SiteName and PoolName are limited to
 * 255 characters. Every property is then bound to an upper-case column name; ToUpper leaves these
 * already upper-case literals unchanged.
 */
#region Usings

using System.Data.Entity.ModelConfiguration;
using Renlaza.MultiTenant.Tenants;

#endregion

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    internal class TenantApplicationMapper : EntityTypeConfiguration<TenantApplicationInfo>
    {
        #region Constructors

        public TenantApplicationMapper(string schema)
        {
            HasKey(t => t.Id);
            Property(t => t.SiteName).HasMaxLength(255);
            Property(t => t.PoolName).HasMaxLength(255);

            ToTable("TENANT_APPLICATION", schema);
            Property(t => t.Id).HasColumnName("ID".ToUpper());
            Property(t => t.TenantId).HasColumnName("TENANT_ID".ToUpper());
            Property(t => t.ServerRoleId).HasColumnName("SERVER_ROLE_ID".ToUpper());
            // The server role id and its agent URL are both plain columns of this table, stored on
            // each application row.
            Property(t => t.UrlAgent).HasColumnName("SERVER_ROLE_URL_AGENT".ToUpper());
            Property(t => t.Application).HasColumnName("APPLICATION_ID".ToUpper());
            Property(t => t.Name).HasColumnName("APPLICATION_NAME".ToUpper());
            Property(t => t.DisplayName).HasColumnName("APPLICATION_DISPLAY_NAME".ToUpper());
            Property(t => t.Path).HasColumnName("APPLICATION_PATH".ToUpper());
            Property(t => t.Version).HasColumnName("APPLICATION_VERSION".ToUpper());
            // SiteName and PoolName go to WEB_SITE and WEB_APOOL, whose 255-character limit was
            // set above.
            Property(t => t.SiteName).HasColumnName("WEB_SITE".ToUpper());
            Property(t => t.PoolName).HasColumnName("WEB_APOOL".ToUpper());
            Property(t => t.DeployStatus).HasColumnName("DEPLOY_STATUS".ToUpper());
            Property(t => t.ErrorMessage).HasColumnName("ERROR_MESSAGE".ToUpper());
        }

        #endregion
    }
}
