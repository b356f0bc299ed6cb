namespace Renlaza.Multitenant.Server.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Modelo con información del servidor
    /// </summary>
    [DataContract]
    public class ServerDetail
    {
        /// <summary>
        /// Número de procesadores lógicos
        /// </summary>
        [DataMember(Name = "logicalProcessors")]
        public int? LogicalProcessors { get; set; }

        /// <summary>
        /// Total de memoria RAM del servidor
        /// </summary>
        [DataMember(Name = "memTotal")]
        public long? MemTotal { get; set; }

        /// <summary>
        /// Nombre del servidor
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Arquitectura del sistema operativo
        /// </summary>
        [DataMember(Name = "osArchitecture")]
        public string OsArchitecture { get; set; }

        /// <summary>
        /// Nombre del sistema operativo
        /// </summary>
        [DataMember(Name = "osName")]
        public string OsName { get; set; }

        /// <summary>
        /// Versión instalada del sistema operativo
        /// </summary>
        [DataMember(Name = "osServicePack")]
        public string OsServicePack { get; set; }

        /// <summary>
        /// Número de procesadores físicos
        /// </summary>
        [DataMember(Name = "physicalProcessors")]
        public int? PhysicalProcessors { get; set; }
    }
}
