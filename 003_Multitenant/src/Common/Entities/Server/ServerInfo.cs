namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Representación del servidor para multitenant.
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// Gets or sets identificador unico del servidor
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets el número de procesadores lógicos
        /// </summary>
        public int? LogicalProcessors { get; set; }

        /// <summary>
        /// Gets or sets el total de memoria del servidor
        /// </summary>
        public long? MemTotal { get; set; }

        /// <summary>
        /// Gets or sets nombre de servidor
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets arquitectura del sistema operativo
        /// </summary>
        public string OsArchitecture { get; set; }

        /// <summary>
        /// Gets or sets nombre del sistema operativo
        /// </summary>
        public string OsName { get; set; }

        /// <summary>
        /// Gets or sets version instalada del sistema operativo
        /// </summary>
        public string OsServicePack { get; set; }

        /// <summary>
        /// Gets or sets identificador del servidor padre
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Gets or sets el número de procesadores físicos
        /// </summary>
        public int? PhysicalProcessors { get; set; }

        /// <summary>
        /// Gets or sets url del agente
        /// </summary>
        public string UrlAgent { get; set; }
    }
}
