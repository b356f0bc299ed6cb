namespace Renlaza.MultiTenant.Infraestructure.Data.Mapper
{
    /// <summary>
    /// Nombres de la tabla de versiones de base de datos y sus columnas
    /// </summary>
    internal sealed class DATABASE_VERSIONS
    {
        public int id;
        public int db_provider;
        public string db_version;
        public System.DateTime release_date;
        public int? db_dependency_version;
        public string db_info;
    }

    /// <summary>
    /// Nombres de la tabla de paquetes de versiones de base de datos y sus columnas
    /// </summary>
    internal sealed class DATABASE_VERSIONS_PACKAGE
    {
        public int version_id;
        public string file_name;
        public string file_hash;
        public long file_size;
        public byte[] file_data;
    }
}
