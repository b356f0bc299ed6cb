/*
 * Stores and reads database version packages for each provider in the multi-tenant context. Each
 * row holds a provider code, a version string, a release date, an optional dependency pointing to
 * another row's Id, and the package serialized as JSON in Data. Add writes that JSON, and Get,
 * GetDetail and List turn it back into DbPackageModel. Every method opens its own context from the
 * factory, and writes go through the base class Create, Update and Delete with the loaded entity.
 * Because Add resolves a named dependency against rows already stored for the same provider,
 * packages must be added after the versions they depend on.
 */
namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    using Renlaza.ADBT.DbPackages.Models;
    using Renlaza.ADBT.DbPackages.Repositories;
    using Renlaza.ADBT.Exceptions;
    using Renlaza.ADBT.Infrastructure.DbPackages.Services;
    using Renlaza.Common.Data;
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Extensions;
    using Renlaza.Common.Util;
    using Renlaza.MultiTenant.Databases;
    using Renlaza.MultiTenant.Databases.Models;
    using Renlaza.MultiTenant.Databases.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Database versions repository
    /// </summary>
    internal class DatabaseVersionsRepository : AsyncRepositoryBase<DatabaseVersionInfo, MultiTenantContext>, IDatabaseVersionExtendRepository, IDbPackageRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseVersionsRepository" /> class.
        /// </summary>
        /// <param name="contextFactory">The context factory.</param>
        public DatabaseVersionsRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        {
        }

        /// <summary>
        /// Adds a database version package model.
        /// </summary>
        /// <param name="model">The database version package model.</param>
        public async Task Add(DbPackageModel model)
        {
            // Failures from the lookups, the serialization, a missing dependency or the save are
            // all passed to ExceptionHandler under the ThrowNew policy.
            try
            {
                // This context is used only for the lookups; the insert or update goes through the
                // base class methods, which receive the entity rather than this context.
                using (var context = CreateContext())
                {
                    // Provider plus Version identify a package, so adding the same pair again
                    // updates the existing row instead of inserting a second one.
                    var version = await context.DatabaseVersion.FirstOrDefaultAsync(x => x.Provider == model.ProviderType.Code && x.Version == model.Version);
                    if (version == null)
                    {
                        // A new row stores the whole model as JSON in Data, which Get and List
                        // read back, with its release date passed through TruncateMilliseconds
                        // before saving.
                        version = new DatabaseVersionInfo()
                        {
                            Data = DbPackageJsonSerializer.Serialize(model),
                            Provider = model.ProviderType.Code,
                            ReleaseDate = model.ReleaseDate.TruncateMilliseconds(),
                            Version = model.Version
                        };
                        // The dependency is named by version string in the model but stored as the
                        // Id of the matching row of the same provider, so a provider's versions
                        // form a chain by Id.
                        if (!string.IsNullOrEmpty(model.Dependency))
                        {
                            var dependency = await context.DatabaseVersion.FirstOrDefaultAsync(x => x.Provider == model.ProviderType.Code && x.Version == model.Dependency);
                            if (dependency != null)
                            {
                                version.Dependecy = dependency.Id;
                            }
                            else
                            {
                                // When the named dependency is not yet stored, the add stops here
                                // and no row is created, e.g. adding 1.1 that depends on 1.0 fails
                                // until 1.0 has been added.
                                throw new DatabaseToolsException(DatabaseToolsExceptionCode.UpdatePackageDependecyNotFound);
                            }
                        }
                        await this.Create(version);
                    }
                    else
                    {
                        // For an existing row only ReleaseDate and Data are replaced; Provider,
                        // Version and the dependency Id keep their stored values.
                        version.ReleaseDate = model.ReleaseDate;
                        version.Data = model.ToString();
                        await this.Update(version);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
        }

        /// <summary>
        /// Gets a database version package model by its provider and version.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="version">The version.</param>
        public async Task<DbPackageModel> Get(DatabaseProviderCode provider, string version)
        {
            // Stays null when no row matches the provider and version.
            DbPackageModel result = null;
            try
            {
                // Reuses GetVersion, which opens its own context, so no context is created here.
                var info = await this.GetVersion(provider, version);
                if (info != null)
                {
                    result = DbPackageJsonSerializer.Deserialize(info.Data);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }

        /// <summary>
        /// Gets a database version by its provider and version.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="version">The version.</param>
        public async Task<DatabaseVersionDetailModel> GetDetail(DatabaseProviderCode provider, string version)
        {
            DatabaseVersionDetailModel result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // The left join to the package table on VersionId still returns a version that
                    // has no package row. SingleOrDefaultAsync throws if the join yields more than
                    // one row for the pair.
                    var info = await context.DatabaseVersion.LeftJoin(context.DatabaseVersionPackage, v => v.Id, p => p.VersionId, (v, p) => new { v, p }).Where(x => x.v.Provider == provider && x.v.Version == version).Select(x => new { x.p.FileName, fileSize = x.p.Size, x.v.Data, x.v.Dependecy, x.v.Id, x.v.Provider, x.v.ReleaseDate, x.v.Version }).SingleOrDefaultAsync();
                    if (info != null)
                    {
                        // Dependency, Incremental and Initial come from the stored JSON, while
                        // DependencyId comes from the row's column.
                        var metadata = DbPackageJsonSerializer.Deserialize(info.Data);
                        // The release date is converted with ToUnixOffset for the detail model,
                        // while the other fields are copied as stored.
                        result = new DatabaseVersionDetailModel
                        {
                            FileName = info.FileName,
                            FileSize = info.fileSize,
                            Id = info.Id,
                            Dependency = metadata.Dependency,
                            DependencyId = info.Dependecy,
                            Incremental = metadata.Incremental,
                            Initial = metadata.Initial,
                            Provider = info.Provider,
                            ReleaseDate = info.ReleaseDate.ToUnixOffset(),
                            Version = info.Version
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }

            return result;
        }

        /// <summary>
        /// Gets a database version by its provider and version.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="version">The version.</param>
        public async Task<DatabaseVersionInfo> GetVersion(DatabaseProviderCode provider, string version)
        {
            DatabaseVersionInfo result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // Returns null when no row matches; SingleOrDefaultAsync throws if more than
                    // one row has the same provider and version.
                    result = await context.DatabaseVersion.SingleOrDefaultAsync(x => x.Provider == provider && x.Version == version);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }

        /// <summary>
        /// Determines whether version has dependencies.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="version">The version.</param>
        public async Task<bool> HasDependencies(DatabaseProviderCode provider, string version)
        {
            bool result = false;
            try
            {
                using (var context = this.CreateContext())
                {
                    // GetVersion uses its own context; the context opened above serves only the
                    // AnyAsync query below.
                    var current = await this.GetVersion(provider, version);
                    if (current != null)
                    {
                        // True when any row of the same provider names this version's Id as its
                        // dependency. For example, if 1.1 depends on 1.0, the call is true for 1.0
                        // and false for 1.1 unless another version depends on it. An unknown
                        // version gives false.
                        result = await context.DatabaseVersion.AnyAsync(x => x.Provider == provider && x.Dependecy == current.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }

        /// <summary>
        /// Gets all versions packages by provider ordered by ascending release date.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        public async Task<List<DbPackageModel>> List(DatabaseProviderCode provider)
        {
            List<DbPackageModel> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // Rows come back oldest first by release date and are deserialized in memory
                    // after loading. A provider with no versions yields an empty list.
                    var data = await context.DatabaseVersion.Where(x => x.Provider == provider).OrderBy(x => x.ReleaseDate).ToListAsync();
                    result = data.Select(x => DbPackageJsonSerializer.Deserialize(x.Data)).ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }

        /// <summary>
        /// Gets all versions packages by provider ordered by ascending release date.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <param name="startDate">The earlier time in UTC.</param>
        /// <param name="endDate">The future time in UTC.</param>
        public async Task<List<DbPackageModel>> List(DatabaseProviderCode provider, DateTime startDate, DateTime endDate)
        {
            List<DbPackageModel> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // The window is open at the start and closed at the end. A package released
                    // exactly at startDate is left out, and one released exactly at endDate is
                    // included, so consecutive windows that share a boundary never return the same
                    // package twice.
                    var data = await context.DatabaseVersion.Where(x => x.Provider == provider && x.ReleaseDate > startDate && x.ReleaseDate <= endDate).OrderBy(x => x.ReleaseDate).ToListAsync();
                    result = data.Select(x => DbPackageJsonSerializer.Deserialize(x.Data)).ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }

        /// <summary>
        /// Removes a database version package by its provider and version.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="version">The version.</param>
        public async Task Remove(DatabaseProviderCode provider, string version)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    // An unknown provider and version pair is a no-op, so removing twice does not
                    // fail.
                    var item = await context.DatabaseVersion.FirstOrDefaultAsync(x => x.Provider == provider && x.Version == version);
                    if (item != null)
                    {
                        // The base class Delete receives the entity loaded from this context; rows
                        // that name this one as their dependency are not checked here.
                        await this.Delete(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
        }

        /// <summary>
        /// Searches the specified search parameters.
        /// </summary>
        /// <param name="search">The search parameters.</param>
        public async Task<ListDataInfo<DatabaseVersionInfo>> Search(BasicSearchInfo search)
        {
            ListDataInfo<DatabaseVersionInfo> result = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // A null or empty search term matches every row. Otherwise a row matches when
                    // the term appears in its Version or in the text of its ReleaseDate. The query
                    // does not filter by provider, so versions of all providers are searched.
                    var query = context.DatabaseVersion.Where(v => string.IsNullOrEmpty(search.Search) || v.Version.Contains(search.Search) || v.ReleaseDate.ToString().Contains(search.Search));
                    // Two queries run on the same filter: Count is the total number of matches
                    // before paging, and Data holds only the page that Paginate selects from the
                    // search parameters.
                    result = new ListDataInfo<DatabaseVersionInfo>
                    {
                        Count = await query.CountAsync(),
                        Data = await query.Paginate(search).ToListAsync()
                    };
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, PolicyType.ThrowNew);
            }
            return result;
        }
    }
}
