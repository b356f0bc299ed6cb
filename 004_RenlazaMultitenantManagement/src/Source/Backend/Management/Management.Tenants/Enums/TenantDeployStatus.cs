namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Enumerable que identifica los estados del deploy de tenants
    /// </summary>
    public enum TenantDeployStatus
    {
        /// <summary>
        /// Nuevo deploy
        /// </summary>
        New = 1,

        /// <summary>
        /// En redeployment
        /// </summary>
        InProgress = 2,

        /// <summary>
        /// Despliegue con fallo
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Despliegue terminado
        /// </summary>
        Completed = 4
    }
}
