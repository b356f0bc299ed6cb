namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Enumerable que identifica los estados de un tenant
    /// </summary>
    public enum TenantStatusCode
    {
        /// <summary>
        /// Nuevo tenant
        /// </summary>
        New = 0,

        /// <summary>
        /// Tenant listo
        /// </summary>
        Ready,

        /// <summary>
        /// en configuración
        /// </summary>
        Configuring,

        /// <summary>
        /// eliminando
        /// </summary>
        Deleting,

        /// <summary>
        /// Tenant inhabilitado
        /// </summary>
        Disabled,

        /// <summary>
        /// en inhabilitación
        /// </summary>
        Disabling,

        /// <summary>
        /// en habilitación
        /// </summary>
        Enabling,

        /// <summary>
        /// con errores
        /// </summary>
        WithError,

        /// <summary>
        /// sin base de datos
        /// </summary>
        NotExist
    }
}
