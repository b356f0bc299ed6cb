/*
 * Maps TenantDeployInfo onto TENANT_DEPLOY in the given schema, with lower-case column names
 * upper-cased by ToUpper.
 */
#region Usings

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Renlaza.MultiTenant.Tenants;

#endregion

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    internal class TenantDeployTaskMapper : EntityTypeConfiguration<TenantDeployInfo>
    {
        #region Constructors

        public TenantDeployTaskMapper(string schema)
        {
            // TenantId is the key and is not generated by the database. Each row must be inserted
            // with the tenant's id already set, so there is one row per tenant.
            HasKey(x => x.TenantId);
            Property(x => x.TenantId).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            ToTable("TENANT_DEPLOY", schema);

            Property(x => x.TenantId).HasColumnName("tenant_id".ToUpper());
            Property(x => x.CreationDate).HasColumnName("creation_date".ToUpper());
            Property(x => x.BeginDate).HasColumnName("begin_date".ToUpper());
            Property(x => x.EndDate).HasColumnName("end_date".ToUpper());
            Property(x => x.Status).HasColumnName("deploy_status".ToUpper());
        }

        #endregion
    }
}
