/*
 * Groups one application's code and name with the servers that hold a role for it. It has no data
 * contract attributes.
 */
using Renlaza.Common.Entities;
using System.Collections.Generic;

namespace Renlaza.Configuration.Entities
{
    public class ProductRoleDto
    {
        public ApplicationCode ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public List<ProductServerRoleDto> Servers { get; set; }
    }
}
