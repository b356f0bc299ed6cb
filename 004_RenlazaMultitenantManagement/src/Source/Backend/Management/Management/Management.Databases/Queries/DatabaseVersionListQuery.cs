namespace Renlaza.MultiTenant.Databases.Queries
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Util;
    using Renlaza.MultiTenant.Databases.Repositories;
    using MediatR;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la consulta para obtener la lista de versiones disponibles para actualizar
    /// </summary>
    public static class DatabaseVersionListQuery
    {
        /// <summary>
        /// Manejador del comando DatabaseVersionListQuery
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Repositorio versiones de base de datos
            /// </summary>
            private readonly IDatabaseVersionExtendRepository VersionRepository;

            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="versionRepository">Repositorio que obtiene información de versiones de base de datos</param>
            public Handler(IDatabaseVersionExtendRepository versionRepository)
            {
                VersionRepository = versionRepository;
            }

            /// <summary>
            /// Manejador del comando para obtener la lista de bases de datos
            /// </summary>
            /// <param name="message">Request para obtener la lista de versiones de base de datos</param>
            public async Task<Response> Handle(Request message)
            {
                // Stays null when the exception handler returns instead of rethrowing, so callers
                // must handle a null response.
                Response result = null;
                try
                {
                    // Validation runs before the repository call, so a request that fails
                    // validation never reaches the search.
                    Validator.Validate(message);
                    var list = await VersionRepository.Search(message);
                    // Count is copied from the repository result as it is, not recomputed from
                    // Data. A null Data list throws here and goes to the exception handler.
                    result = new Response
                    {
                        Count = list.Count,
                        Data = list.Data.Select(x => ResponseInfo.Convert(x)).ToList()
                    };
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }

                return result;
            }
        }

        /// <summary>
        /// Request que define la consulta de copias de bases de datos
        /// </summary>
        public class Request : BasicSearchInfo, IRequest<Response>
        {
        }

        /// <summary>
        /// Respuesta de la información de copias de base de datos
        /// </summary>
        public class Response : ListDataInfo<ResponseInfo>
        {
        }

        /// <summary>
        /// Información de búsqueda de copia de base de datos
        /// </summary>
        [DataContract]
        public class ResponseInfo
        {
            /// <summary>
            /// Obtiene o establece el identificador de la versión de la base de datos
            /// </summary>
            [DataMember(Name = "id")]
            public int Id { get; set; }

            /// <summary>
            /// Obtiene o establece el motor de la versión
            /// </summary>
            [DataMember(Name = "provider")]
            public Common.Data.DatabaseProviderCode Provider { get; set; }

            /// <summary>
            /// Obtiene o establece la fecha de lanzamiento de la versión
            /// </summary>
            [DataMember(Name = "releaseDate")]
            public DateTime ReleaseDate { get; set; }

            /// <summary>
            /// Obtiene o establece la versión
            /// </summary>
            [DataMember(Name = "version")]
            public string Version { get; set; }

            /// <summary>
            /// Convierte un base de datos en información a el request de búsqueda
            /// </summary>
            /// <param name="version">Versión a convertir</param>
            public static ResponseInfo Convert(DatabaseVersionInfo version)
            {
                // A null version gives a null entry, so Data can hold null items while Count is
                // unchanged.
                ResponseInfo response = null;
                if (version != null)
                {
                    response = new ResponseInfo
                    {
                        Id = version.Id,
                        Provider = version.Provider,
                        ReleaseDate = version.ReleaseDate,
                        Version = version.Version
                    };
                }

                return response;
            }
        }
    }
}
