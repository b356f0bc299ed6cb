/*
 * Maps TenantDeployActionInfo onto TENANT_DEPLOY_ACTION in the given schema, keyed by Id. Column
 * names are written in lower case and upper-cased by ToUpper, so id becomes ID and creation_date
 * becomes CREATION_DATE.
 */
#region Usings

using System.Data.Entity.ModelConfiguration;
using Renlaza.MultiTenant.Tenants;

#endregion

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    internal class TenantDeployActionMapper : EntityTypeConfiguration<TenantDeployActionInfo>
    {
        #region Constructors

        public TenantDeployActionMapper(string schema)
        {
            HasKey(x => x.Id);

            ToTable("TENANT_DEPLOY_ACTION", schema);
            Property(x => x.Id).HasColumnName("id".ToUpper());
            Property(x => x.CreationDate).HasColumnName("creation_date".ToUpper());
            Property(x => x.TenantId).HasColumnName("tenant_id".ToUpper());
            Property(x => x.ResourceId).HasColumnName("resource_id".ToUpper());
            // Property and column names differ here: Type goes to resource_type and Error to
            // error_message.
            Property(x => x.Type).HasColumnName("resource_type".ToUpper());
            Property(x => x.DeployStatus).HasColumnName("deploy_status".ToUpper());
            Property(x => x.ServerRoleId).HasColumnName("server_role_id".ToUpper());
            Property(x => x.LastUpdate).HasColumnName("last_update".ToUpper());
            Property(x => x.Error).HasColumnName("error_message".ToUpper());
        }

        #endregion
    }
}
