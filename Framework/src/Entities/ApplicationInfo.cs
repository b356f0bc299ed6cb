namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Aplicación de la plataforma (tabla APPLICATION).
    /// </summary>
    public class ApplicationInfo
    {
        public ApplicationCode Id { get; set; }

        public bool IsSuite { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Parámetro de configuración de una aplicación (tabla SETTING).
    /// </summary>
    public class SettingInfo
    {
        public ApplicationCode Application { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
