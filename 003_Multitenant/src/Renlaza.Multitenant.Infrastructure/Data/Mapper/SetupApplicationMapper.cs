/*
 * Maps SetupApplicationInfo onto the SETUP_APPLICATION table in the given schema, with Id as key.
 * ApplicationVersion (at most 15 characters) and Path (at most 255) are both marked required, so
 * Entity Framework treats a missing value in either as invalid.
 */
using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// SetupApplicationMapper
    /// </summary>
    public class SetupApplicationMapper : EntityTypeConfiguration<SetupApplicationInfo>
    {
        /// <summary>
        /// SetupApplicationMapper
        /// </summary>
        /// <param name="schema"></param>
        public SetupApplicationMapper(string schema)
        {
            // Llave primaria
            HasKey(t => t.Id);

            // Condiciones de la propiedad Version
            Property(t => t.ApplicationVersion)
                .IsRequired()
                .HasMaxLength(15);

            // Condiciones de la propiedad Path
            Property(t => t.Path)
                .IsRequired()
                .HasMaxLength(255);

            // Definición de tabla
            ToTable("SETUP_APPLICATION", schema);
            Property(t => t.Id).HasColumnName("seap_id".ToUpper());
            Property(t => t.ServerRoleId).HasColumnName("seap_sero_id".ToUpper());
            // The Application property is stored in the SEAP_APPLICATION_ID column.
            Property(t => t.Application).HasColumnName("seap_application_id".ToUpper());
            Property(t => t.ApplicationVersion).HasColumnName("seap_application_version".ToUpper());
            // Path is stored in SEAP_APPLICATION_PATH, a column not named after the property.
            Property(t => t.Path).HasColumnName("seap_application_path".ToUpper());
            // ProductVersion gets no length or required rule, unlike ApplicationVersion.
            Property(t => t.ProductVersion).HasColumnName("seap_product_version".ToUpper());
        }
    }
}
