using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace Renlaza.Common.Data
{
    /// <summary>
    /// Proveedores de base de datos soportados.
    /// </summary>
    public enum DatabaseProviderCode
    {
        None = 0,
        PostgreSQL = 1
    }

    /// <summary>
    /// Tipo de proveedor de base de datos: código y nombre con que se guarda.
    /// </summary>
    public class DatabaseProviderType
    {
        private static readonly List<DatabaseProviderType> Types = new List<DatabaseProviderType>
        {
            new DatabaseProviderType(DatabaseProviderCode.PostgreSQL, "PostgreSQL")
        };

        private DatabaseProviderType(DatabaseProviderCode code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Código del proveedor.
        /// </summary>
        public DatabaseProviderCode Code { get; }

        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Obtiene el tipo de proveedor por su nombre (o su código numérico); lanza <see cref="ArgumentException"/> si no existe.
        /// </summary>
        /// <param name="name">Nombre del proveedor</param>
        public static DatabaseProviderType Get(string name)
        {
            var type = Types.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)
                || (int.TryParse(name, out var code) && (int)x.Code == code));
            if (type == null)
            {
                throw new ArgumentException($"Unknown database provider '{name}'", nameof(name));
            }
            return type;
        }
    }

    /// <summary>
    /// Datos de conexión a una base de datos.
    /// </summary>
    public class ConnectionStringInfo
    {
        /// <summary>
        /// Servidor ("host" o "host:puerto").
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Base de datos (catálogo).
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Usuario.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Contraseña.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Cifrar la conexión.
        /// </summary>
        public bool Encrypt { get; set; }

        /// <summary>
        /// Confiar en el certificado del servidor.
        /// </summary>
        public bool TrustServerCertificate { get; set; }

        /// <summary>
        /// Cadena de conexión del proveedor.
        /// </summary>
        public string ConnectionString
        {
            get { return DatabaseProviderFactory.Instance(this).ConnectionString; }
        }
    }

    /// <summary>
    /// Acceso a un servidor de base de datos de un proveedor.
    /// </summary>
    public abstract class DatabaseProvider
    {
        protected DatabaseProvider(ConnectionStringInfo configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Datos de conexión.
        /// </summary>
        public ConnectionStringInfo Configuration { get; }

        /// <summary>
        /// Cadena de conexión del proveedor.
        /// </summary>
        public abstract string ConnectionString { get; }

        /// <summary>
        /// Abre una conexión con los datos dados; lanza la excepción del proveedor si no se puede.
        /// </summary>
        /// <returns>Verdadero si la conexión se abrió</returns>
        public abstract bool TestConnection();
    }

    /// <summary>
    /// Proveedor PostgreSQL (Npgsql).
    /// </summary>
    public class PostgreSqlDatabaseProvider : DatabaseProvider
    {
        public PostgreSqlDatabaseProvider(ConnectionStringInfo configuration) : base(configuration)
        {
        }

        public override string ConnectionString
        {
            get
            {
                var server = Configuration.Server ?? string.Empty;
                var separator = server.LastIndexOfAny(new[] { ':', ',' });
                var builder = new NpgsqlConnectionStringBuilder
                {
                    Host = separator > 0 ? server.Substring(0, separator) : server,
                    Database = Configuration.Schema,
                    Username = Configuration.UserName,
                    Password = Configuration.Password,
                    Timeout = 15
                };
                if (separator > 0)
                {
                    builder.Port = int.Parse(server.Substring(separator + 1));
                }
                if (Configuration.Encrypt)
                {
                    builder.SslMode = SslMode.Require;
                    builder.TrustServerCertificate = Configuration.TrustServerCertificate;
                }
                return builder.ConnectionString;
            }
        }

        public override bool TestConnection()
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                return connection.State == System.Data.ConnectionState.Open;
            }
        }
    }

    /// <summary>
    /// Crea el proveedor de base de datos que corresponde a unos datos de conexión.
    /// </summary>
    public static class DatabaseProviderFactory
    {
        /// <summary>
        /// Obtiene el proveedor para los datos de conexión.
        /// </summary>
        /// <param name="configuration">Datos de conexión</param>
        public static DatabaseProvider Instance(ConnectionStringInfo configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            switch (DatabaseProviderType.Get(configuration.Provider).Code)
            {
                case DatabaseProviderCode.PostgreSQL:
                    return new PostgreSqlDatabaseProvider(configuration);
                default:
                    throw new NotSupportedException(configuration.Provider);
            }
        }
    }
}
