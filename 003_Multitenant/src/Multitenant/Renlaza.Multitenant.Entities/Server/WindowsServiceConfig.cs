using System.Runtime.Serialization;

namespace Renlaza.Multitenant.Entities
{
    /// <summary>
    ///  Objeto con la configuracion para cada windows service 
    /// </summary>
    [DataContract]
    public class WindowsServiceConfig
    {
        /// <summary>
        /// Nombre para mostrar del windows service
        /// </summary>
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Nombre del archivo ejecutable
        /// </summary>
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Nombre del windows service
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Parametros de inicio. Ejm. -a 4424
        /// </summary>
        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }

        /// <summary>
        /// Path del archivo
        /// </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }
    }
}
