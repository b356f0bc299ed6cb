namespace Renlaza.MultiTenant.Databases.Queries
{
    using Renlaza.Common.Exceptions;
    using Renlaza.MultiTenant.Databases.Models;
    using Renlaza.MultiTenant.Databases.Repositories;
    using MediatR;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Obtiene el detalle de la versión
    /// </summary>
    public static class GetDatabaseVersionDetailQuery
    {
        /// <summary>
        /// Manejador del comando GetDatabaseVersionDetailQuery
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, DatabaseVersionDetailModel>
        {
            /// <summary>
            /// Repositorio versiones de base de datos
            /// </summary>
            private readonly IDatabaseVersionExtendRepository VersionRepository;

            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="versionRepository">Repositorio de versiones de base de datos</param>
            public Handler(IDatabaseVersionExtendRepository versionRepository)
            {
                VersionRepository = versionRepository;
            }

            /// <summary>
            /// Manejador del comando para obtener el detalle de la versión
            /// </summary>
            /// <param name="message">Request con la información de la versión</param>
            public async Task<DatabaseVersionDetailModel> Handle(Request message)
            {
                // Null when the repository finds no detail, or when the exception handler returns
                // instead of rethrowing.
                DatabaseVersionDetailModel result = null;
                try
                {
                    // Provider and Version are passed as received. No validation runs first, so a
                    // null or empty version reaches the repository.
                    result = await VersionRepository.GetDetail(message.Provider, message.Version);
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }

                return result;
            }
        }

        /// <summary>
        /// Request que define la obtención del detalle de la versión
        /// </summary>
        [DataContract]
        public class Request : IRequest<DatabaseVersionDetailModel>
        {
            /// <summary>
            /// Obtiene o establece el proveedor de base de datos
            /// </summary>
            [DataMember(Name = "provider")]
            public Common.Data.DatabaseProviderCode Provider { get; set; }

            /// <summary>
            /// Obtiene o establece la versión de base de datos
            /// </summary>
            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
    }
}
