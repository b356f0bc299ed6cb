namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Enumerable que identifica los estados de los recursos dentro de los despliegues
    /// </summary>
    public enum DeployResourceStatus
    {
        /// <summary>
        /// Estado desconocido
        /// </summary>
        Unknown,
        
        /// <summary>
        /// Recurso en estado para instalar
        /// </summary>
        Install,

        /// <summary>
        /// Instalando
        /// </summary>
        Installing,

        /// <summary>
        /// recurso instalado
        /// </summary>
        Installed,
        
        /// <summary>
        /// Recurso en estado para eliminar
        /// </summary>
        Remove = 5,

        /// <summary>
        /// Values continue from Remove = 5, so Removing is 6, InstallFailed 7 and RemoveFailed 8.
        /// No member has the value 4, and inserting a member above Remove shifts these numbers.
        /// </summary>
        Removing,
        InstallFailed,
        RemoveFailed
    }
}
