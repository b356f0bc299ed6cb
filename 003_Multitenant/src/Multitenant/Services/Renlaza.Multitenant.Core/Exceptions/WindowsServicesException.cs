namespace Renlaza.Multitenant.Exceptions
{
    /// <summary>
    /// Define los errores de los servicios windows
    /// </summary>
    public enum WindowsServicesExceptionCode
    {
        /// <summary>
        /// No se encuentra el servicio
        /// </summary>
        NotFound = 0,
    }
}
