using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Services
{
    /// <summary>
    /// Guarda el registro del servidor del agente en un archivo, de modo que se conserve entre arranques
    /// </summary>
    public class ServerConfigurationService : IServerConfigurationService
    {
        /// <summary>
        /// Objeto de sincronización del archivo
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// Serializador del registro
        /// </summary>
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(ServerConfigurationInfo));

        /// <summary>
        /// Ruta del archivo del registro
        /// </summary>
        private readonly string FilePath;

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="filePath">Ruta del archivo del registro (admite variables de entorno, %HOME%)</param>
        public ServerConfigurationService(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            this.FilePath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(filePath));
        }

        /// <summary>
        /// Obtiene el servidor registrado, o null si el agente aún no se registró
        /// </summary>
        public Task<ServerConfigurationInfo> GetRegister()
        {
            lock (Sync)
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<ServerConfigurationInfo>(null);

                using (var stream = File.OpenRead(FilePath))
                {
                    return Task.FromResult((ServerConfigurationInfo)Serializer.ReadObject(stream));
                }
            }
        }

        /// <summary>
        /// Guarda el servidor registrado
        /// </summary>
        public Task SetRegister(ServerConfigurationInfo server)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

                var temporary = FilePath + ".tmp";
                using (var stream = File.Create(temporary))
                {
                    Serializer.WriteObject(stream, server);
                }

                if (File.Exists(FilePath))
                    File.Replace(temporary, FilePath, null);
                else
                    File.Move(temporary, FilePath);
            }

            return Task.FromResult(true);
        }
    }
}
