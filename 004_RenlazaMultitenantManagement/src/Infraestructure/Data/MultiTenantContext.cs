/*
 * Maps the multi-tenant management tables onto an Entity Framework 6 context built over a
 * caller-supplied connection and schema. The DbSet properties expose database versions, version
 * packages, tenants, tenant applications, deploy records, deploy actions and Windows services.
 * Every mapper registered in OnModelCreating receives the context's Schema, so the mapped tables
 * are placed in that schema rather than in a fixed one.
 */
using Renlaza.Common.Util;
using Renlaza.Multitenant.Infrastructure.Data;
using Renlaza.MultiTenant.Databases;
using Renlaza.MultiTenant.Infraestructure.Data.Mapper;
using Renlaza.MultiTenant.Tenants;
using System.Data.Common;
using System.Data.Entity;

namespace Renlaza.MultiTenant.Infraestructure.Data
{
    public class MultiTenantContext : MultiTenantCommonContext
    {
        #region Properties

        public DbSet<DatabaseVersionInfo> DatabaseVersion { get; set; }

        /// <summary>
        /// Versiones (Paquetes) para generación y distribución de scripts
        /// </summary>
        public DbSet<DatabaseVersionPackageInfo> DatabaseVersionPackage { get; set; }

        public DbSet<TenantInfo> Tenant { get; set; }

        public DbSet<TenantApplicationInfo> TenantApplication { get; set; }

        public DbSet<TenantDeployInfo> TenantDeploy { get; set; }

        public DbSet<TenantDeployActionInfo> TenantDeployAction { get; set; }

        public DbSet<TenantWindowsServiceInfo> TenantWindowsService { get; set; }
        #endregion
        #region Constructors
        static MultiTenantContext()
        {
            // Passing null as the initializer stops Entity Framework from creating, checking or
            // migrating the database on first use, so the tables must already exist in the target
            // schema.
            Database.SetInitializer<MultiTenantContext>(null);
        }

        public MultiTenantContext(DbConnection connection, string schema)
            : base(connection, schema)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Mapeo de entidades (tablas) con la base de datos
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base mappings are applied first, and the tenant-management mappers below are
            // added on top of them.
            base.OnModelCreating(modelBuilder);

            // Each mapper is built with this.Schema, so one compiled model places its tables in
            // the schema given to the constructor.
            modelBuilder.Configurations.Add(new DataBaseVersionMapper(this.Schema));
            modelBuilder.Configurations.Add(new DatabaseVersionPackageMapper(this.Schema));
            modelBuilder.Configurations.Add(new TenantApplicationMapper(this.Schema));
            modelBuilder.Configurations.Add(new TenantDeployActionMapper(this.Schema));
            modelBuilder.Configurations.Add(new TenantDeployTaskMapper(this.Schema));
            modelBuilder.Configurations.Add(new TenantMapper(this.Schema));
            modelBuilder.Configurations.Add(new TenantWindowsServiceMapper(this.Schema));
        }

        #endregion
    }
}
