namespace Renlaza.Multitenant.Exceptions
{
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
        ConfigurationNotFound = 1
    }
}
