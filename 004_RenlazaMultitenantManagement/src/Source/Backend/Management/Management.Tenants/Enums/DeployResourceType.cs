namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Enumerable que identifica los tipos de recursos
    /// </summary>
    public enum DeployResourceType
    {
        /// <summary>
        /// Base de datos
        /// </summary>
        Database = 1,

        /// <summary>
        /// Aplicaciones web
        /// </summary>
        WebApplication,

        /// <summary>
        /// Servicios web
        /// </summary>
        WebService,

        /// <summary>
        /// Servicios windows
        /// </summary>
        WindowsService
    }
}
