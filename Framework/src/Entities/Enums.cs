namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Aplicaciones de la plataforma (el valor es la llave de la tabla APPLICATION).
    /// </summary>
    public enum ApplicationCode
    {
        None = 0,
        AML = 1,
        AFI = 2,
        Control = 3,
        Server = 4
    }

    /// <summary>
    /// Tipos de rol de un servidor.
    /// </summary>
    public enum ServerType
    {
        Local = 0,
        WebServer = 1,
        WindowsServer = 2,
        DatabaseServer = 3,
        Appl = 4,
        Middle = 5,
        Task = 6
    }

    /// <summary>
    /// Versión de producto de una licencia.
    /// </summary>
    public enum LicenseVersionCode
    {
        None = 0,
        Service = 1
    }

    /// <summary>
    /// Dirección de ordenamiento.
    /// </summary>
    public enum SortDirectionCode
    {
        Ascending = 0,
        Descending = 1
    }
}
