using System;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using Npgsql;
using Renlaza.Common.Util;

namespace Renlaza.Common.Infraestructure
{
    /// <summary>
    /// Factoría de contextos de datos sobre la conexión de la cadena "Renlaza" y el esquema del parámetro
    /// "DatabaseSchema" de la configuración del programa.
    /// </summary>
    /// <typeparam name="TContext">Tipo de contexto (constructor con conexión y esquema)</typeparam>
    public class DbContextFactory<TContext> : IDbContextFactory<TContext> where TContext : DbContextBase
    {
        /// <summary>
        /// Nombre de la cadena de conexión.
        /// </summary>
        public const string ConnectionName = "Renlaza";

        /// <summary>
        /// Nombre del parámetro con el esquema.
        /// </summary>
        public const string SchemaSetting = "DatabaseSchema";

        /// <summary>
        /// Crea un contexto con su propia conexión.
        /// </summary>
        public TContext Create()
        {
            var connectionString = ConfigurationManager.ConnectionStrings[ConnectionName]?.ConnectionString;
            var schema = ConfigurationManager.AppSettings[SchemaSetting];
            return (TContext)Activator.CreateInstance(typeof(TContext), new NpgsqlConnection(connectionString), schema);
        }
    }
}
