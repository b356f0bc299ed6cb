using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// ServerMapper
    /// </summary>
    public class ServerMapper : EntityTypeConfiguration<ServerInfo>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="schema"></param>
        public ServerMapper(string schema)
        {
            //Definición de llave primaria
            HasKey(t => t.Id);
            //Condiciones de la propiedad Name del objeto Server
            Property(t => t.Name)
                .IsRequired()
                .HasMaxLength(255);

            //Condiciones de la propiedad OsName del objeto Server
            Property(t => t.OsName)
                .HasMaxLength(255);

            //Condiciones de la propiedad OsArchitecture del objeto Server
            Property(t => t.OsArchitecture)
                .HasMaxLength(255);

            //Condiciones de la propiedad OsServicePack del objeto Server
            Property(t => t.OsServicePack)
                .HasMaxLength(255);

            // Definición de tabla
            ToTable("SERVER", schema);
            // Upper-casing gives SERV_ID; all SERVER columns share the serv_ prefix.
            Property(t => t.Id).HasColumnName("serv_id".ToUpper());
            Property(t => t.Name).HasColumnName("serv_name".ToUpper());
            Property(t => t.OsName).HasColumnName("serv_os_name".ToUpper());
            Property(t => t.OsArchitecture).HasColumnName("serv_os_architecture".ToUpper());
            // The property and column names differ here: OsServicePack maps to SERV_OS_PACK.
            Property(t => t.OsServicePack).HasColumnName("serv_os_pack".ToUpper());
            Property(t => t.MemTotal).HasColumnName("serv_mem_total".ToUpper());
            // The logical and physical processor counts map to SERV_PROC_LOGICAL and
            // SERV_PROC_PHYSICAL.
            Property(t => t.LogicalProcessors).HasColumnName("serv_proc_logical".ToUpper());
            Property(t => t.PhysicalProcessors).HasColumnName("serv_proc_physical".ToUpper());
            // ParentId is mapped only as a plain column; no self-relationship is configured here.
            Property(t => t.ParentId).HasColumnName("serv_parent".ToUpper());
            // UrlAgent has no length or required rule, unlike Name and the Os fields.
            Property(t => t.UrlAgent).HasColumnName("serv_url_agent".ToUpper());
        }
    }
}
