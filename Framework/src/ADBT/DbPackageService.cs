/*
 * Validates and stores uploaded database version packages, which are zip archives holding
 * manifest.json and the scripts it lists. Register buffers the upload in memory and passes it to
 * Read, which parses and checks the manifest. It then hands the manifest to the package repository
 * and the same bytes to storage, keyed by provider code and version. DbPackageJsonSerializer
 * handles the manifest JSON both here and in DbPackageModel.ToString. ReadScript reopens a stored
 * archive to get one script's text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Renlaza.ADBT.DbPackages.Models;
using Renlaza.ADBT.DbPackages.Repositories;
using Renlaza.ADBT.DbPackages.Services;
using Renlaza.ADBT.Exceptions;

namespace Renlaza.ADBT.Infrastructure.DbPackages.Services
{
    /// <summary>
    /// Serializa el manifiesto de un paquete en JSON.
    /// </summary>
    public static class DbPackageJsonSerializer
    {
        /// <summary>
        /// Dates are handled as UTC, and null members are left out when writing, so a manifest with
        /// no dependency has no "dependency" key.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string Serialize(DbPackageModel model)
        {
            return JsonConvert.SerializeObject(model, Settings);
        }

        public static DbPackageModel Deserialize(string data)
        {
            // Null or empty text returns null instead of throwing; Read treats that as an invalid
            // package.
            return string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<DbPackageModel>(data, Settings);
        }
    }

    /// <summary>
    /// Registra paquetes de versiones de base de datos: un archivo zip con "manifest.json" y los scripts que nombra.
    /// </summary>
    public class DbPackageService : IDbPackageService
    {
        /// <summary>
        /// Nombre del manifiesto dentro del paquete.
        /// </summary>
        public const string ManifestName = "manifest.json";

        private readonly IDbPackageRepository PackageRepository;
        private readonly IDbPackageStorageRepository StorageRepository;

        public DbPackageService(IDbPackageRepository packageRepository, IDbPackageStorageRepository storageRepository)
        {
            PackageRepository = packageRepository;
            StorageRepository = storageRepository;
        }

        /// <summary>
        /// Lee el manifiesto de un paquete y verifica que contenga sus scripts.
        /// </summary>
        /// <param name="package">Contenido del archivo zip</param>
        public static DbPackageModel Read(Stream package)
        {
            DbPackageModel model;
            try
            {
                // leaveOpen is true, so the caller's stream stays usable after the archive is
                // disposed; Register rewinds and stores it afterwards.
                using (var zip = new ZipArchive(package, ZipArchiveMode.Read, true))
                {
                    var manifest = zip.GetEntry(ManifestName);
                    if (manifest == null)
                    {
                        throw new DatabaseToolsException(DatabaseToolsExceptionCode.PackageManifestNotFound);
                    }

                    using (var reader = new StreamReader(manifest.Open()))
                    {
                        model = DbPackageJsonSerializer.Deserialize(reader.ReadToEnd());
                    }

                    // A manifest needs a non-blank version, a release date other than the default,
                    // and at least one script in total. For example, Initial null plus Incremental
                    // with 2 scripts gives 0 + 2 = 2 and passes.
                    if (model == null || string.IsNullOrWhiteSpace(model.Version) || model.ReleaseDate == default(DateTime)
                        || ((model.Initial?.Scripts?.Count ?? 0) + (model.Incremental?.Scripts?.Count ?? 0)) == 0)
                    {
                        throw new DatabaseToolsException(DatabaseToolsExceptionCode.InvalidPackage);
                    }

                    // Every listed path must match an entry name in the archive exactly, or the
                    // package is rejected.
                    var scripts = (model.Initial?.Scripts ?? Enumerable.Empty<string>()).Concat(model.Incremental?.Scripts ?? Enumerable.Empty<string>());
                    if (scripts.Any(x => zip.GetEntry(x) == null))
                    {
                        throw new DatabaseToolsException(DatabaseToolsExceptionCode.PackageScriptNotFound);
                    }
                }
            }
            catch (InvalidDataException)
            {
                throw new DatabaseToolsException(DatabaseToolsExceptionCode.InvalidPackage);
            }
            catch (JsonException)
            {
                throw new DatabaseToolsException(DatabaseToolsExceptionCode.InvalidPackage);
            }

            // Reading Code forces DatabaseProviderType.Get, which throws ArgumentException for a
            // missing or unknown provider name; that becomes ProviderNotSupported.
            try
            {
                var code = model.ProviderType.Code;
            }
            catch (ArgumentException)
            {
                throw new DatabaseToolsException(DatabaseToolsExceptionCode.ProviderNotSupported);
            }

            return model;
        }

        /// <summary>
        /// Lee el texto de un script del paquete.
        /// </summary>
        /// <param name="package">Contenido del archivo zip</param>
        /// <param name="script">Ruta del script dentro del paquete</param>
        public static string ReadScript(Stream package, string script)
        {
            // The stream is left open, so DeployDatabaseCommand can call this once per script on a
            // single buffered copy.
            using (var zip = new ZipArchive(package, ZipArchiveMode.Read, true))
            using (var reader = new StreamReader(zip.GetEntry(script).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        public async Task<DbPackageModel> Register(Stream package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // Buffering reads the upload only once but still allows rewinding: once for validation
            // and once for storage.
            var data = new MemoryStream();
            await package.CopyToAsync(data);
            data.Position = 0;

            var model = Read(data);

            // The manifest is added before the file is stored; if the repository rejects it, for
            // example for a missing dependency, no file is saved.
            await PackageRepository.Add(model);
            // Read has moved the position, so it must be reset or storage would receive a
            // truncated or empty stream.
            data.Position = 0;
            await StorageRepository.Add(data, model.ProviderType.Code, model.Version);

            return model;
        }
    }
}
