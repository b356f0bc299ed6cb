using Renlaza.ADBT.DbPackages.Models;
using Renlaza.MultiTenant.Databases;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    /// <summary>
    /// Tabla de mapeo de versiones de bases de datos
    /// </summary>
    internal class DataBaseVersionMapper : EntityTypeConfiguration<DatabaseVersionInfo>
    {
        /// <summary>
        /// Realiza el mapeo de la tabla de versiones de base de datos
        /// </summary>
        public DataBaseVersionMapper(string schema)
        {
            this.HasKey(x => x.Id);

            this.Property(x => x.Version).HasMaxLength(60).IsRequired();

            // Table and column names come from nameof on DATABASE_VERSIONS members, upper-cased.
            // For example, db_version maps to column DB_VERSION, so renaming a member renames the
            // column it maps to.
            this.ToTable(nameof(DATABASE_VERSIONS).ToUpper(), schema);

            // Propiedades
            this.Property(x => x.Dependecy).HasColumnName(nameof(DATABASE_VERSIONS.db_dependency_version).ToUpper());
            this.Property(x => x.Id).HasColumnName(nameof(DATABASE_VERSIONS.id).ToUpper());
            this.Property(x => x.Provider).HasColumnName(nameof(DATABASE_VERSIONS.db_provider).ToUpper());
            this.Property(x => x.ReleaseDate).HasColumnName(nameof(DATABASE_VERSIONS.release_date).ToUpper());
            this.Property(x => x.Version).HasColumnName(nameof(DATABASE_VERSIONS.db_version).ToUpper());
            this.Property(x => x.Data).HasColumnName(nameof(DATABASE_VERSIONS.db_info).ToUpper());
            // Model has no column, so EF never loads or saves it.
            this.Ignore(t => t.Model);
        }
    }
}
