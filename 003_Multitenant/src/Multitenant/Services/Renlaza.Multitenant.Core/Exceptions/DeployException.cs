namespace Renlaza.Multitenant.Exceptions
{
    /// <summary>
    /// Error de un despliegue de tenant.
    /// </summary>
    [System.Serializable]
    public class MultitenantDeployException : Renlaza.Common.CodeException<DeployExceptionCode>
    {
        /// <summary>
        /// Reports a tenant deploy failure identified by its code.
        /// </summary>
        public MultitenantDeployException(DeployExceptionCode code) : base(code)
        {
        }

        /// <summary>
        /// Also passes the exception that caused the failure to the base class.
        /// </summary>
        public MultitenantDeployException(DeployExceptionCode code, System.Exception innerException) : base(code, innerException)
        {
        }
    }

    /// <summary>
    /// Define los códigos de error para el manejo de despliegues
    /// </summary>
    public enum DeployExceptionCode
    {
        /// <summary>
        /// Fallo el despliegue de la base de datos
        /// </summary>
        DatabaseFail = 0,

        /// <summary>
        /// No se puede encontrar el archivo de configuración
        /// </summary>
        ConfigurationNotFound = 1,

        /// <summary>
        /// Fallo la actualización de la base de datos del tenant
        /// </summary>
        DbUpgradeFailed = 2,

        /// <summary>
        /// El tenant no está disponible para desplegarse
        /// </summary>
        TenantUnavailable = 3
    }
}
