namespace Renlaza.Configuration.Infraestructure
{
    /// <summary>
    /// Información de un servicio windows según WMI (Win32_Service)
    /// </summary>
    public class WindowsServiceInfo
    {
        /// <summary>
        /// Nombre del servicio
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Nombre visible del servicio
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Línea de comandos del servicio
        /// </summary>
        public string PathName { get; set; }

        /// <summary>
        /// Identificador del proceso del servicio, 0 si no está en ejecución
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Estado del servicio (Running, Stopped, Paused, ...)
        /// </summary>
        public string State { get; set; }
    }
}
