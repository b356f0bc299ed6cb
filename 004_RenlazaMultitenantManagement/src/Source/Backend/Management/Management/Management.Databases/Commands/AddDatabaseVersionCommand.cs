namespace Renlaza.MultiTenant.Databases.Commands
{
    using Renlaza.ADBT.DbPackages.Services;
    using Renlaza.Common.Exceptions;
    using MediatR;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Comando para agregar una versión de base de datos
    /// </summary>
    public static class AddDatabaseVersionCommand
    {
        /// <summary>
        /// Manejador del comando AddDatabaseVersionCommand
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            /// <summary>
            /// Instancia que administra el servicio de versiones de base de datos
            /// </summary>
            private readonly IDbPackageService DatabaseService;

            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="databaseVersionService">Servicio de versiones de base de datos</param>
            public Handler(IDbPackageService databaseVersionService)
            {
                DatabaseService = databaseVersionService;
            }

            /// <summary>
            /// Manejador del comando que carga una versión de base de datos
            /// </summary>
            /// <param name="message">Request con la información de la versión de base de datos</param>
            public async Task<bool> Handle(Request message)
            {
                // Stays false when the service returns null, or when the exception handler returns
                // instead of rethrowing. Only a non-null registration result gives true.
                bool result = false;
                try
                {
                    // Only the stream is registered; FileName is not read here. This handler does
                    // not dispose the stream.
                    var response = await DatabaseService.Register(message.File);
                    result = response != null;
                }
                catch (Exception exception)
                {
                    CommandExceptionHandler.Handle(message, exception);
                }

                return result;
            }
        }

        /// <summary>
        /// Request que define el comando AddDatabaseVersionCommand 
        /// </summary>
        public class Request : IRequest<bool>
        {
            /// <summary>
            /// Obtiene o establece el archivo paquete que se va agregar
            /// </summary>
            public Stream File { get; set; }

            /// <summary>
            /// Obtiene o establece el nombre del archivo cargado
            /// </summary>
            public string FileName { get; set; }
        }
    }
}
