using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Renlaza.ADBT.DbDeployment.Factories;
using Renlaza.ADBT.DbPackages.Models;
using Renlaza.ADBT.DbPackages.Repositories;
using Renlaza.ADBT.Exceptions;
using Renlaza.ADBT.Infrastructure.DbPackages.Services;
using Renlaza.ADBT.Services;
using Renlaza.Common.Data;
using Renlaza.Common.Exceptions;

namespace Renlaza.ADBT.DbDeployment.Commands
{
    /// <summary>
    /// Lleva la base de datos de un cliente a una versión con los paquetes registrados: en una base de datos sin
    /// versión, los scripts iniciales del último paquete (hasta la versión objetivo) que los tenga; después, en orden
    /// de liberación, los scripts incrementales de cada paquete posterior a la versión en que está hasta la objetivo.
    /// Cada paquete se aplica en una transacción que registra la versión alcanzada.
    /// </summary>
    public static class DeployDatabaseCommand
    {
        public class Handler : IAsyncRequestHandler<Request, string>
        {
            private readonly IDbClientFactory DbClientFactory;
            private readonly IDbPackageRepository PackageRepository;
            private readonly IDbPackageStorageRepository StorageRepository;

            public Handler(IDbClientFactory dbClientFactory, IDbPackageRepository packageRepository, IDbPackageStorageRepository storageRepository)
            {
                DbClientFactory = dbClientFactory;
                PackageRepository = packageRepository;
                StorageRepository = storageRepository;
            }

            /// <summary>
            /// Despliega la base de datos y regresa la versión alcanzada.
            /// </summary>
            public async Task<string> Handle(Request message)
            {
                string result = null;

                try
                {
                    if (string.IsNullOrEmpty(message?.ConnectionString))
                    {
                        throw new ArgumentException("ConnectionString is required", nameof(message));
                    }

                    var packages = await PackageRepository.List(message.Provider) ?? new List<DbPackageModel>();
                    var target = packages.FindIndex(x => x.Version == message.TargetVersion);
                    if (target < 0)
                    {
                        throw new DatabaseToolsException(DatabaseToolsExceptionCode.VersionNotFound);
                    }

                    var client = DbClientFactory.Create(message.ConnectionString, message.Schema);
                    result = client.GetVersion();

                    var steps = new List<KeyValuePair<DbPackageModel, List<string>>>();
                    int start;
                    if (string.IsNullOrEmpty(result))
                    {
                        start = packages.FindLastIndex(target, x => x.Initial?.Scripts?.Count > 0);
                        if (start < 0)
                        {
                            throw new DatabaseToolsException(DatabaseToolsExceptionCode.PackageScriptNotFound);
                        }
                        steps.Add(new KeyValuePair<DbPackageModel, List<string>>(packages[start], packages[start].Initial.Scripts));
                    }
                    else
                    {
                        start = packages.FindIndex(x => x.Version == result);
                        if (start < 0)
                        {
                            throw new DatabaseToolsException(DatabaseToolsExceptionCode.VersionNotFound);
                        }
                        if (start > target)
                        {
                            throw new DatabaseToolsException(DatabaseToolsExceptionCode.DowngradeNotSupported);
                        }
                    }

                    steps.AddRange(packages.Skip(start + 1).Take(target - start)
                        .Select(x => new KeyValuePair<DbPackageModel, List<string>>(x, x.Incremental?.Scripts ?? new List<string>())));

                    foreach (var step in steps)
                    {
                        var scripts = await ReadScripts(message.Provider, step.Key.Version, step.Value);
                        message.LoggerService?.Information($"Database {message.Schema}: {result ?? "(none)"} -> {step.Key.Version} ({scripts.Count} scripts)");
                        client.Deploy(step.Key.Version, scripts);
                        result = step.Key.Version;
                    }
                }
                catch (Exception ex)
                {
                    message?.LoggerService?.Error(ex);
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }

            /// <summary>
            /// Lee el texto de los scripts de un paquete guardado.
            /// </summary>
            private async Task<List<string>> ReadScripts(DatabaseProviderCode provider, string version, List<string> names)
            {
                var package = await StorageRepository.Get(provider, version);
                if (package?.Stream == null)
                {
                    throw new DatabaseToolsException(DatabaseToolsExceptionCode.PackageManifestNotFound);
                }

                using (var data = new MemoryStream())
                {
                    await package.Stream.CopyToAsync(data);
                    return names.Select(x => DbPackageService.ReadScript(data, x)).ToList();
                }
            }
        }

        public class Request : IRequest<string>
        {
            /// <summary>
            /// Cadena de conexión a la base de datos del cliente.
            /// </summary>
            public string ConnectionString { get; set; }

            /// <summary>
            /// Esquema del cliente, donde se crean sus objetos y se registra su versión.
            /// </summary>
            public string Schema { get; set; }

            /// <summary>
            /// Versión a la que se lleva la base de datos.
            /// </summary>
            public string TargetVersion { get; set; }

            /// <summary>
            /// Proveedor de la base de datos.
            /// </summary>
            public DatabaseProviderCode Provider { get; set; } = DatabaseProviderCode.PostgreSQL;

            /// <summary>
            /// Bitácora del despliegue.
            /// </summary>
            public ILoggerService LoggerService { get; set; }
        }
    }
}
