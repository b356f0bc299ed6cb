using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// Mapeo de los servicios windows
    /// </summary>
    internal class ApplicationWindowsServiceMapper : EntityTypeConfiguration<ApplicationWindowsServiceInfo>
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="schema"></param>
        public ApplicationWindowsServiceMapper(string schema)
        {
            //Definición de llave primaria

            HasKey(t => t.Id);
            //Condiciones de la propiedad FileName
            Property(t => t.FileName)
                .HasMaxLength(50)
                .IsRequired();
            //Condiciones de la propiedad DisplayName
            Property(t => t.DisplayName)
                .HasMaxLength(50)
                 .IsRequired();

            //Condiciones de la propiedad Name
            Property(t => t.Name)
                .HasMaxLength(50)
                .IsRequired();

            //Condiciones de la propiedad Parameters
            Property(t => t.Parameters)
                .HasMaxLength(50)
                .IsRequired();

            // Definición de tabla
            ToTable("APPLICATION_WINDOWS_SERVICE", schema);
            // Names are upper-cased, e.g. "wise_id" becomes WISE_ID. Every column of
            // APPLICATION_WINDOWS_SERVICE uses the wise_ prefix.
            Property(x => x.Id).HasColumnName("wise_id".ToUpper());
            // The Application property maps to WISE_APPL_ID.
            Property(x => x.Application).HasColumnName("wise_appl_id".ToUpper());
            Property(x => x.FileName).HasColumnName("wise_file_name".ToUpper());
            Property(x => x.DisplayName).HasColumnName("wise_display_name".ToUpper());
            Property(x => x.Name).HasColumnName("wise_name".ToUpper());
            // Parameters is required like the other three strings, so a service without start
            // parameters still needs a value. All four are limited to 50 characters.
            Property(x => x.Parameters).HasColumnName("wise_parameters".ToUpper());
        }
    }
}
