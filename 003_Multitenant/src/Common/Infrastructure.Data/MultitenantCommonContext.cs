namespace Renlaza.Multitenant.Infrastructure.Data
{
    using Renlaza.Common.Data.Mapper;
    using Renlaza.Common.Entities;
    using Renlaza.Common.Util;
    using Renlaza.Multitenant.Infrastructure.Data.Mapper;
    using Renlaza.Multitenant.Server;
    using System.Data.Common;
    using System.Data.Entity;

    /// <summary>
    /// Contexto de entidad para contrucción multitenant
    /// </summary>
    public class MultiTenantCommonContext : DbContextBase
    {
        /// <summary>
        /// inicializa la clase MultiTenantContext
        /// </summary>
        static MultiTenantCommonContext()
        {
            // A null initializer stops Entity Framework from creating or checking the database for
            // this context, so the tables must already exist.
            Database.SetInitializer<MultiTenantCommonContext>(null);
        }

        /// <summary>
        /// The caller supplies both the connection and the schema. Schema is then handed to every
        /// mapper so each table resolves inside it.
        /// </summary>
        public MultiTenantCommonContext(DbConnection connection, string schema)
                                : base(connection, schema)
        {
        }

        /// <summary>
        /// Gets or sets DbSet de Application
        /// </summary>
        public DbSet<ApplicationInfo> Application { get; set; }

        /// <summary>
        /// Gets or sets dbset de ApplicationWebSite
        /// </summary>
        public DbSet<ApplicationWebSiteInfo> ApplicationWebSite { get; set; }

        /// <summary>
        /// Gets or sets DbSet de AplicationWindowsService
        /// </summary>
        public DbSet<ApplicationWindowsServiceInfo> ApplicationWindowsService { get; set; }

        /// <summary>
        /// Gets or sets dbset de AppPool
        /// </summary>
        public DbSet<AppPoolInfo> AppPool { get; set; }

        /// <summary>
        /// Gets or sets dbset de ServerInfo
        /// </summary>
        public DbSet<ServerInfo> Server { get; set; }

        /// <summary>
        /// Gets or sets dbset de ServerInfoDetailDisk
        /// </summary>
        public DbSet<ServerDetailDiskInfo> ServerDetailDisk { get; set; }

        /// <summary>
        /// Gets or sets DbSet de ServerRoleInfo
        /// </summary>
        public DbSet<ServerRoleInfo> ServerRole { get; set; }

        /// <summary>
        /// Gets or sets DbSet de Setting
        /// </summary>
        public DbSet<SettingInfo> Setting { get; set; }

        /// <summary>
        /// Gets or sets DbSet de SetupApplication
        /// </summary>
        public DbSet<SetupApplicationInfo> SetupApplication { get; set; }

        /// <summary>
        /// Gets or sets dbset de WebSite
        /// </summary>
        public DbSet<WebSiteInfo> WebSite { get; set; }

        /// <summary>
        /// Configuración de modelo de la base de datos
        /// </summary>
        /// <param name="modelBuilder">Modelo de contrucción base de datos</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Base configuration runs first. Each entity exposed as a DbSet above has its mapper
            // added here; a type left without one falls back to Entity Framework conventions for
            // table and column names.
            base.OnModelCreating(modelBuilder);
            modelBuilder.Configurations.Add(new ApplicationMapper(Schema))
                .Add(new ApplicationWebSiteMapper(Schema))
                .Add(new ApplicationWindowsServiceMapper(Schema))
                .Add(new AppPoolMapper(Schema))
                .Add(new ServerDetailDiskMapper(Schema))
                .Add(new ServerMapper(Schema))
                .Add(new ServerRoleMapper(Schema))
                .Add(new SettingMapper(Schema))
                .Add(new SetupApplicationMapper(Schema))
                 .Add(new WebSiteMapper(Schema));
        }
    }
}
