/*
 * Entity Framework mapping of ApplicationWebSiteInfo to the APPLICATION_WEB_SITE table in the
 * schema passed by the caller, with required and length rules and upper-case column names.
 */
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    using Renlaza.Multitenant.Server;

    /// <summary>
    /// Mapa de aplicaciones en sitios web
    /// </summary>
    internal class ApplicationWebSiteMapper : EntityTypeConfiguration<ApplicationWebSiteInfo>
    {
        public ApplicationWebSiteMapper(string schema)
        {
            this.HasKey(t => t.Id);
            this.Property(t => t.Name).IsRequired().HasMaxLength(32);
            this.Property(t => t.DisplayName).IsRequired().HasMaxLength(250);
            this.Property(x => x.Application).IsRequired();

            this.ToTable("APPLICATION_WEB_SITE", schema);

            // ToUpper turns each name such as weap_id into WEAP_ID, so every column is addressed
            // by an upper-case identifier.
            this.Property(x => x.Id).HasColumnName("weap_id".ToUpper());
            this.Property(x => x.Name).HasColumnName("weap_name".ToUpper());
            this.Property(x => x.DisplayName).HasColumnName("weap_display_name".ToUpper());
            this.Property(x => x.Application).HasColumnName("weap_appl_id".ToUpper());
            // Order gets no IsRequired or length rule, unlike the other mapped properties.
            this.Property(x => x.Order).HasColumnName("weap_order".ToUpper());
        }
    }
}
