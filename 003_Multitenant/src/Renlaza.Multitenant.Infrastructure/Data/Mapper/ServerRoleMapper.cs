/*
 * Maps ServerRoleInfo onto the SERVER_ROLE table in the given schema, keyed by Id, with no length
 * or required rules on any property.
 */
using Renlaza.Multitenant.Server;
using System.Data.Entity.ModelConfiguration;

namespace Renlaza.Multitenant.Infrastructure.Data.Mapper
{
    /// <summary>
    /// ServerRoleMapper
    /// </summary>
    public class ServerRoleMapper : EntityTypeConfiguration<ServerRoleInfo>
    {
        /// <summary>
        /// ServerRoleMapper
        /// </summary>
        /// <param name="schema"></param>
        public ServerRoleMapper(string schema)
        {
            // Llave primaria
            HasKey(t => t.Id);

            // Definición de tabla
            ToTable("SERVER_ROLE", schema);
            // The lower-case name is upper-cased, giving the column SERO_ID.
            Property(t => t.Id).HasColumnName("sero_id".ToUpper());
            // ServerId is a plain column, and no relationship to another table is configured here.
            Property(t => t.ServerId).HasColumnName("sero_server_id".ToUpper());
            Property(t => t.Type).HasColumnName("sero_type".ToUpper());
        }
    }
}
