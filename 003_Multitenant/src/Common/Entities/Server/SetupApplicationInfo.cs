namespace Renlaza.Multitenant.Server
{
    using Renlaza.Common.Entities;

    /// <summary>
    /// Representación de aplicación de platafoma univery, creador aplicaciones, ITSM, WOrkspace, incidentes
    /// </summary>
    public class SetupApplicationInfo
    {
        /// <summary>
        /// Gets or sets id de aplicación
        /// </summary>
        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Gets or sets identificador unico del software
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets la version de la app
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets nombre unico de aplicación
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets product version
        /// </summary>
        public LicenseVersionCode ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets identificador de rol de servidor
        /// </summary>
        public int ServerRoleId { get; set; }
    }
}
