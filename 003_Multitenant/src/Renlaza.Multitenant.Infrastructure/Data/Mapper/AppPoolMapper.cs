/*
 * Maps AppPoolInfo onto the WEB_APPPOOL table in the schema given to the constructor. Id is the
 * key, and Name is required and limited to 255 characters.
 */
using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// AppPoolMapper
    /// </summary>
    public class AppPoolMapper : EntityTypeConfiguration<AppPoolInfo>
    {
        /// <summary>
        /// AppPoolMapper
        /// </summary>
        /// <param name="schema"></param>
        public AppPoolMapper(string schema)
        {
            // llave primaria
            HasKey(t => t.Id);
            //Condiciones
            Property(t => t.Name)
                .IsRequired()
                .HasMaxLength(255);

            // Definición de tabla
            ToTable("WEB_APPPOOL", schema);
            // Each column name is written in lower case and upper-cased at run time, so Id maps to
            // WAPO_ID.
            Property(t => t.Id).HasColumnName("wapo_id".ToUpper());
            // ServerRoleId is mapped as a plain column, and no relationship is configured here.
            Property(t => t.ServerRoleId).HasColumnName("wapo_sero_id".ToUpper());
            Property(t => t.Name).HasColumnName("wapo_name".ToUpper());
        }
    }
}
