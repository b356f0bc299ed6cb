namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Representación de un pool de aplicaciones en web server
    /// </summary>
    public class AppPoolInfo
    {
        /// <summary>
        /// Gets or sets identificador unico de un software
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets nombre de pool
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets identificador de rol de servidor
        /// </summary>
        public int ServerRoleId { get; set; }
    }
}
