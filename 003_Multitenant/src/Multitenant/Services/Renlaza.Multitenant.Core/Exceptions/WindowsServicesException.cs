namespace Renlaza.Multitenant.Exceptions
{
    /// <summary>
    /// Error de un servicio Windows del agente.
    /// </summary>
    [System.Serializable]
    public class MultitenantWindowsServicesException : Renlaza.Common.CodeException<WindowsServicesExceptionCode>
    {
        /// <summary>
        /// Carries only the code; unlike the deploy exception, no overload takes an inner
        /// exception.
        /// </summary>
        public MultitenantWindowsServicesException(WindowsServicesExceptionCode code) : base(code)
        {
        }
    }

    /// <summary>
    /// Define los errores de los servicios windows
    /// </summary>
    public enum WindowsServicesExceptionCode
    {
        /// <summary>
        /// No se encuentra el servicio
        /// </summary>
        NotFound = 0,

        /// <summary>
        /// No se encuentra el ejecutable del servicio
        /// </summary>
        MissingExecutable = 1,
    }
}
