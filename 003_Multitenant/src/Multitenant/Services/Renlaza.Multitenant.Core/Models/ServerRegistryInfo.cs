using Renlaza.Common.Entities;

namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Producto instalado en un rol de servidor.
    /// </summary>
    public class ServerRegistryInfo
    {
        public ApplicationCode AppCode { get; set; }

        public string CurrentVersion { get; set; }

        public string InstallPath { get; set; }

        public LicenseVersionCode ProductVersion { get; set; }

        public ServerType Type { get; set; }
    }
}
