/*
 * Entity Framework fluent mappings place ApplicationInfo and SettingInfo on the APPLICATION and
 * SETTING tables, inside the schema passed to each constructor. Each constructor maps properties
 * to prefixed column names and requires Name, with a limit of 255 characters.
 */
using System.Data.Entity.ModelConfiguration;
using Renlaza.Common.Entities;

namespace Renlaza.Common.Data.Mapper
{
    /// <summary>
    /// Mapeo de la tabla APPLICATION.
    /// </summary>
    public class ApplicationMapper : EntityTypeConfiguration<ApplicationInfo>
    {
        public ApplicationMapper(string schema)
        {
            HasKey(t => t.Id);
            Property(t => t.Name).IsRequired().HasMaxLength(255);
            ToTable("APPLICATION", schema);
            Property(t => t.Id).HasColumnName("APPL_ID");
            Property(t => t.Name).HasColumnName("APPL_NAME");
            Property(t => t.IsSuite).HasColumnName("APPL_IS_SUITE");
        }
    }

    /// <summary>
    /// Mapeo de la tabla SETTING.
    /// </summary>
    public class SettingMapper : EntityTypeConfiguration<SettingInfo>
    {
        public SettingMapper(string schema)
        {
            // The composite key allows each application at most one setting per name.
            HasKey(t => new { t.Application, t.Name });
            Property(t => t.Name).IsRequired().HasMaxLength(255);
            ToTable("SETTING", schema);
            Property(t => t.Application).HasColumnName("SETT_APPL_ID");
            Property(t => t.Name).HasColumnName("SETT_NAME");
            Property(t => t.Value).HasColumnName("SETT_VALUE");
        }
    }
}
