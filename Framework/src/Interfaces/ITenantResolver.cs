namespace Renlaza.Common.Interfaces
{
    /// <summary>
    /// Resuelve el cliente (tenant) del contexto actual.
    /// </summary>
    public interface ITenantResolver
    {
    }
}
