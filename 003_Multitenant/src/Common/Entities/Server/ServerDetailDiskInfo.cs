namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Representacion del espacio en discos del servidor
    /// </summary>
    public class ServerDetailDiskInfo
    {
        /// <summary>
        /// Gets or sets tamaño libre del disco
        /// </summary>
        public long Free { get; set; }

        /// <summary>
        /// Gets or sets identificador del disco
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets nombre del disco del servidor
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets identificador del servidor
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// Gets or sets tamaño total del disco
        /// </summary>
        public long Total { get; set; }
    }
}
