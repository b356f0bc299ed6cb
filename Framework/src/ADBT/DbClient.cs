using System;
using System.Collections.Generic;
using Npgsql;
using Renlaza.ADBT.Exceptions;
using Renlaza.Common.Data;

namespace Renlaza.ADBT.DbDeployment.Factories
{
    /// <summary>
    /// Cliente de la base de datos de un cliente (tenant).
    /// </summary>
    public interface IDbClient
    {
        /// <summary>
        /// Versión en la que está la base de datos; nula si no tiene ninguna instalada.
        /// </summary>
        string GetVersion();

        /// <summary>
        /// Ejecuta los scripts de una versión en una transacción y registra la versión alcanzada.
        /// </summary>
        /// <param name="version">Versión que instalan los scripts</param>
        /// <param name="scripts">Texto de los scripts, en orden de ejecución</param>
        void Deploy(string version, IEnumerable<string> scripts);
    }

    /// <summary>
    /// Crea clientes de bases de datos.
    /// </summary>
    public interface IDbClientFactory
    {
        /// <summary>
        /// Crea el cliente de una base de datos.
        /// </summary>
        /// <param name="connectionString">Cadena de conexión</param>
        /// <param name="schema">Esquema de los objetos de la base de datos</param>
        IDbClient Create(string connectionString, string schema);
    }

    /// <summary>
    /// Fábrica de clientes PostgreSQL.
    /// </summary>
    public class DbClientFactory : IDbClientFactory
    {
        public IDbClient Create(string connectionString, string schema)
        {
            return new PostgreSqlDbClient(connectionString, schema);
        }
    }

    /// <summary>
    /// Cliente PostgreSQL: la versión instalada se guarda en la tabla "ADBT_VERSION" ("VERSION", "APPLIED_DATE")
    /// del esquema de la base de datos (o de "public").
    /// </summary>
    public class PostgreSqlDbClient : IDbClient
    {
        /// <summary>
        /// Tabla de versiones instaladas.
        /// </summary>
        public const string VersionTable = "ADBT_VERSION";

        public PostgreSqlDbClient(string connectionString, string schema)
        {
            ConnectionString = connectionString;
            Schema = string.IsNullOrEmpty(schema) ? "public" : schema;
        }

        public string ConnectionString { get; }

        public string Schema { get; }

        public string GetVersion()
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT n.nspname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
                        "WHERE c.relname = @table AND n.nspname IN (@schema, 'public') ORDER BY n.nspname = @schema DESC LIMIT 1";
                    command.Parameters.AddWithValue("table", VersionTable);
                    command.Parameters.AddWithValue("schema", Schema);
                    var schema = command.ExecuteScalar() as string;
                    if (schema == null)
                    {
                        return null;
                    }

                    command.Parameters.Clear();
                    command.CommandText = $"SELECT \"VERSION\" FROM \"{schema.Replace("\"", "\"\"")}\".\"{VersionTable}\" ORDER BY \"APPLIED_DATE\" DESC LIMIT 1";
                    return command.ExecuteScalar() as string;
                }
            }
        }

        public void Deploy(string version, IEnumerable<string> scripts)
        {
            var schema = "\"" + Schema.Replace("\"", "\"\"") + "\"";
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandTimeout = 0;
                    command.CommandText = $"CREATE SCHEMA IF NOT EXISTS {schema}; SET LOCAL search_path TO {schema}, public; " +
                        $"CREATE TABLE IF NOT EXISTS {schema}.\"{VersionTable}\" (\"VERSION\" varchar(60) NOT NULL, \"APPLIED_DATE\" timestamp NOT NULL)";
                    command.ExecuteNonQuery();

                    foreach (var script in scripts)
                    {
                        command.CommandText = script;
                        command.ExecuteNonQuery();
                    }

                    command.CommandText = $"INSERT INTO {schema}.\"{VersionTable}\" (\"VERSION\", \"APPLIED_DATE\") VALUES (@version, clock_timestamp())";
                    command.Parameters.AddWithValue("version", version);
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }
    }
}
