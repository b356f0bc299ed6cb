/*
 * Entity Framework context over the identity tables; it maps each entity set through the mapper
 * classes using the schema given to the constructor.
 */
using System.Data.Common;
using System.Data.Entity;
using Renlaza.Common.Data.Mapper;
using Renlaza.Common.Entities;
using Renlaza.Common.Util;

namespace Renlaza.Common.Identity.Data
{
    /// <summary>
    /// Contexto de datos de los módulos de identidad: usuarios, roles, proveedores de autenticación,
    /// configuraciones LDAP, programaciones y parámetros.
    /// </summary>
    public class IdentityContext : DbContextBase
    {
        static IdentityContext()
        {
            // A null initializer stops Entity Framework from creating or checking the database, so
            // the tables must already exist in the schema.
            Database.SetInitializer<IdentityContext>(null);
        }

        public IdentityContext(DbConnection connection, string schema)
            : base(connection, schema)
        {
        }

        public DbSet<UserInfo> Users { get; set; }

        public DbSet<RoleInfo> Roles { get; set; }

        public DbSet<RoleAccessInfo> RoleAccess { get; set; }

        public DbSet<PermissionInfo> Permissions { get; set; }

        public DbSet<AuthProviderInfo> AuthProviders { get; set; }

        public DbSet<LdapConfigurationInfo> LdapConfigurations { get; set; }

        public DbSet<ScheduleInfo> Schedules { get; set; }

        public DbSet<SettingInfo> Settings { get; set; }

        /// <summary>
        /// Configuración del modelo de la base de datos.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base configuration runs first, then every mapper receives the same schema so
            // that all tables resolve inside it. Configurations.Add returns the registrar, which
            // is what allows the chained calls.
            base.OnModelCreating(modelBuilder);
            modelBuilder.Configurations.Add(new UserMapper(Schema))
                .Add(new RoleMapper(Schema))
                .Add(new RoleAccessMapper(Schema))
                .Add(new PermissionMapper(Schema))
                .Add(new AuthProviderMapper(Schema))
                .Add(new LdapConfigurationMapper(Schema))
                .Add(new ScheduleMapper(Schema))
                .Add(new SettingMapper(Schema));
        }
    }
}
