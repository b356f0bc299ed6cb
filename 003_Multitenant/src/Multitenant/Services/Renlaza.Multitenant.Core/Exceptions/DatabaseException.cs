using Renlaza.Common;

namespace Renlaza.Multitenant.Exceptions
{
    /// <summary>
    /// Define los códigos de error para el manejo de bases de datos
    /// </summary>
    public enum DatabaseExceptionCode
    {
        /// <summary>
        /// Fallo la ejecución de los scripts
        /// </summary>
        IncrementalScriptsNotFound = 0,

        /// <summary>
        /// No se encontraron los scripts iniciales
        /// </summary>
        InitialScriptsNotFound = 1,

        /// <summary>
        /// Actualización invalida
        /// </summary>
        InvalidUpdate = 2,

        /// <summary>
        /// No se puede encontrar un paquete para la actualización
        /// </summary>
        PackageNotFound = 3,

        /// <summary>
        /// No se encontraron paquetes de actualización
        /// </summary>
        PackagesNotFound = 4,

        /// <summary>
        /// Falla la ejecución de un script
        /// </summary>
        ScriptFail = 5,

        /// <summary>
        /// Falla la obtención de las versiones del modelo
        /// </summary>
        VersionFail = 6,

        /// <summary>
        /// La versión cuenta con scripts válidos
        /// </summary>
        VersionHasDependencies = 7,

        /// <summary>
        /// Falló la ejecución del esquema de sistema
        /// </summary>
        VersionModelFail = 8,

        /// <summary>
        /// La versión no existe en los scripts técnicos
        /// </summary>
        VersionNotFound = 9,

        /// <summary>
        /// Falló la ejecución del script técnico de la versión
        /// </summary>
        VersionScriptFail = 10
    }
}
