/*
 * Describes one server's role for a product: server id and name, role id, and server type code.
 */
using Renlaza.Common.Entities;

namespace Renlaza.Configuration.Entities
{
    public class ProductServerRoleDto
    {
        public int ServerId { get; set; }
        public string ServerName { get; set; }
        public int serverRoleId { get; set; }
        public ServerType ServerTypeId { get; set; }
    }
}
