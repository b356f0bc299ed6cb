/*
 * Resolves the tenant by returning the fixed id given at construction, unchanged on every Resolve
 * call.
 */
using Renlaza.Common.Interfaces;

namespace Renlaza.MultiTenant.Infraestructure
{
    internal class TenantResolver : ITenantResolver
    {

        private readonly int TenantId;

        public TenantResolver(int tenantId)
        {
            this.TenantId = tenantId;
        }

        public int Resolve()
        {
            return this.TenantId;
        }
    }
}
