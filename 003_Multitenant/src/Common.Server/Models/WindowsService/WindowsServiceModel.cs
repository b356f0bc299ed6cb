namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;

    /// <summary>
    /// Modelo
    /// </summary>
    public class WindowsServiceModel
    {
        /// <summary>
        /// Gets or sets id de aplicación
        /// </summary>
        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Gets or sets display name del servicio
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets nombre del servicio en el servidor de aplicación
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets o sets Nombre del servicio
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets parametros de ejecución
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Gets el nombre del servicio en el server AS
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets identificador del server role
        /// </summary>
        public int ServerRoleId { get; set; }

        /// <summary>
        /// Gets or sets identificador del servicio a instalar
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Gets or sets la url de destino del agente
        /// </summary>
        public string UrlAgent { get; set; }

        /// <summary>
        /// Gets or sets la versión a instalar
        /// </summary>
        public string Version { get; set; }
    }
}
