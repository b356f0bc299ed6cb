namespace Renlaza.Configuration.Infraestructure
{
    /// <summary>
    /// Información de un servicio windows según WMI (Win32_Service)
    /// </summary>
    public class WindowsServiceInfo
    {
        /// <summary>
        /// Identificador del proceso del servicio, 0 si no está en ejecución
        /// </summary>
        public int ProcessId { get; set; }
    }
}
