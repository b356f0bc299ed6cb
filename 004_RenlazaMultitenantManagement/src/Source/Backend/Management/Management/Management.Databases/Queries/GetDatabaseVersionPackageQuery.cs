namespace Renlaza.MultiTenant.Databases.Queries
{
    using Renlaza.Common.Exceptions;
    using Renlaza.MultiTenant.Databases.Repositories;
    using MediatR;
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la consulta para obtener la consulta para descargar la copia de la base de datos
    /// </summary>
    public static class GetDatabaseVersionPackageQuery
    {
        /// <summary>
        /// Manejador del comando GetDatabaseVersionPackageQuery
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Repositorio de paquetes de base de datos
            /// </summary>
            private readonly IDatabasePackageExtendRepository PackagesRepository;

            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="scriptRepository">Repositorio de scripts de base de datos</param>
            public Handler(IDatabasePackageExtendRepository scriptRepository)
            {
                PackagesRepository = scriptRepository;
            }

            /// <summary>
            /// Manejador del comando para obtener la lista de bases de datos
            /// </summary>
            /// <param name="message">Request para obtener el archivo para descargar</param>
            public async Task<Response> Handle(Request message)
            {
                // Null means either no package for that provider and version, or a failure the
                // exception handler did not rethrow.
                Response result = null;
                try
                {
                    // This two-argument Get comes from the base storage repository, not the
                    // Get(int) declared on the extended interface.
                    var package = await PackagesRepository.Get(message.Provider, message.Version);
                    // A missing package is not an error; the caller gets null and must treat it as
                    // not found.
                    if (package != null)
                    {
                        // The package stream reference is handed on without copying, so whoever
                        // consumes the response must read and dispose it.
                        result = new Response
                        {
                            FileName = package.FileName,
                            Size = package.Size,
                            Stream = package.Stream
                        };
                    }
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }

                return result;
            }
        }

        /// <summary>
        /// Request para obtener la copia de la base de datos
        /// </summary>
        [DataContract]
        public class Request : IRequest<Response>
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


        /// <summary>
        /// Response con la información de descarga de la copia de base de datos
        /// </summary>
        [DataContract]
        public class Response
        {
            /// <summary>
            /// Obtiene o establece el nombre del archivo a descargar
            /// </summary>
            [DataMember(Name = "fileName")]
            public string FileName { get; set; }

            /// <summary>
            /// Obtiene o establece el tamaño del archivo
            /// </summary>
            [DataMember(Name = "size")]
            public long Size { get; set; }

            /// <summary>
            /// Obtiene o establece el stream para descargar el archivo
            /// </summary>
            [DataMember(Name = "stream")]
            public Stream Stream { get; set; }
        }
    }
}
