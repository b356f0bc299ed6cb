using System.Data.Entity.ModelConfiguration;
using Renlaza.MultiTenant.Databases;

namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    /// <summary>
    /// Tabla de mapeo de versiones de base de datos
    /// </summary>
    internal class DatabaseVersionPackageMapper : EntityTypeConfiguration<DatabaseVersionPackageInfo>
    {
        /// <summary>
        /// Realiza el mapeo de las las versiones que seran guardadas en la base de datos
        /// </summary>
        public DatabaseVersionPackageMapper(string schema)
        {
            HasKey(x => x.VersionId);

            // The database does not generate VersionId. Callers must set it before insert, and a
            // repeated value collides on the primary key.
            Property(x => x.VersionId).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            // EF validates on save, so a null Hash or one over 64 characters makes the whole
            // SaveChanges fail.
            Property(x => x.Hash).HasMaxLength(64).IsRequired();

            ToTable(nameof(DATABASE_VERSIONS_PACKAGE).ToUpper(), schema);

            Property(x => x.VersionId).HasColumnName(nameof(DATABASE_VERSIONS_PACKAGE.version_id).ToUpper());
            Property(x => x.FileName).HasColumnName(nameof(DATABASE_VERSIONS_PACKAGE.file_name).ToUpper());
            Property(x => x.Hash).HasColumnName(nameof(DATABASE_VERSIONS_PACKAGE.file_hash).ToUpper());
            Property(x => x.Size).HasColumnName(nameof(DATABASE_VERSIONS_PACKAGE.file_size).ToUpper());
            Property(x => x.File).HasColumnName(nameof(DATABASE_VERSIONS_PACKAGE.file_data).ToUpper());
        }
    }
}
