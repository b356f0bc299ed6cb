/*
 * Maps ServerDetailDiskInfo onto the SERVER_DETAIL_DISK table in the given schema, keyed by Id.
 * The class is internal, so only code in the same assembly can register it.
 */
using Renlaza.Multitenant.Server;
using System;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Common.Data.Mapper
{
    /// <summary>
    /// ServerDetailDiskMapper
    /// </summary>
    internal class ServerDetailDiskMapper : EntityTypeConfiguration<ServerDetailDiskInfo>
    {
        /// <summary>
        /// ServerDetailDiskMapper
        /// </summary>
        /// <param name="schema"></param>
        public ServerDetailDiskMapper(string schema)
        {
            // llave primaria
            HasKey(x => x.Id);

            // Definición de tabla
            ToTable("SERVER_DETAIL_DISK", schema);
            Property(x => x.Id).HasColumnName("sedd_id".ToUpper());
            // ServerId is stored as a plain column, and no relationship to another table is
            // configured here.
            Property(x => x.ServerId).HasColumnName("sedd_server_id".ToUpper());
            Property(x => x.Name).HasColumnName("sedd_name".ToUpper());
            // Total and Free get no size or required rules, so their columns follow the
            // conventions for their property types.
            Property(x => x.Total).HasColumnName("sedd_total".ToUpper());
            Property(x => x.Free).HasColumnName("sedd_free".ToUpper());
        }
    }
}
