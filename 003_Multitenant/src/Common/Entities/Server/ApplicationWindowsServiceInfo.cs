namespace Renlaza.Multitenant.Server
{
    using Renlaza.Common.Entities;

    /// <summary>
    /// Configuración de aplicaciones de Windows Services
    /// </summary>
    public class ApplicationWindowsServiceInfo
    {
        /// <summary>
        /// Gets or sets id de aplicación
        /// </summary>
        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Gets or sets display name de sitio web
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets nombre de servicio
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets identificador unico
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets nombre de sitio web
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets parametos de ejecución
        /// </summary>
        public string Parameters { get; set; }
    }
}
