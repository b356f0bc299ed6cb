/*
 * Maps WebSiteInfo onto the WEB_SITE table in the given schema, keyed by Id. Only Name has rules:
 * it is required and limited to 255 characters.
 */
using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// WebSiteMapper
    /// </summary>
    public class WebSiteMapper : EntityTypeConfiguration<WebSiteInfo>
    {
        /// <summary>
        /// WebSiteMapper
        /// </summary>
        /// <param name="schema"></param>
        public WebSiteMapper(string schema)
        {
            // llave primaria
            HasKey(x => x.Id);
            //Condiciones
            Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(255);

            // Definición de tabla
            ToTable("WEB_SITE", schema);
            Property(t => t.Id).HasColumnName("wsit_id".ToUpper());
            // ServerRoleId is mapped as a plain column, and no relationship is configured here.
            Property(t => t.ServerRoleId).HasColumnName("wsit_sero_id".ToUpper());
            Property(t => t.Name).HasColumnName("wsit_name".ToUpper());
            // IsDefault and DefaultPoolName have no required or length rules, so their columns
            // follow the conventions for their property types.
            Property(t => t.IsDefault).HasColumnName("wsit_default".ToUpper());
            Property(t => t.DefaultPoolName).HasColumnName("wsit_default_poolname".ToUpper());
        }
    }
}
