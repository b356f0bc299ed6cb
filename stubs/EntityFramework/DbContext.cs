// Stand-in for Entity Framework 6 (System.Data.Entity): the members this project calls, handed on to
// Entity Framework Core 3.1 with Npgsql. No EF6 provider for a database that runs here is served.
// EF Core's asynchronous paths fail on Mono, so the asynchronous members run EF Core's synchronous ones.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Core = Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace System.Data.Entity
{
    /// <summary>EF6 entity states, with EF6's values.</summary>
    public enum EntityState
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }

    /// <summary>EF6 database initializer (this project sets none).</summary>
    public interface IDatabaseInitializer<in TContext> where TContext : DbContext
    {
    }

    /// <summary>EF6 <c>Database</c>: tables are created by the schema file, so no initializer runs.</summary>
    public static class Database
    {
        /// <summary>
        /// The strategy is ignored and nothing is stored, unlike EF6, where SetInitializer
        /// registers the initializer that runs the first time a context of that type is used.
        /// </summary>
        public static void SetInitializer<TContext>(IDatabaseInitializer<TContext> strategy) where TContext : DbContext
        {
        }
    }

    /// <summary>EF6 context configuration.</summary>
    public class DbContextConfiguration
    {
        private readonly Func<Core.DbContext> GetInner;

        internal DbContextConfiguration(Func<Core.DbContext> inner)
        {
            GetInner = inner;
        }

        private Core.DbContext Inner => GetInner();

        public bool AutoDetectChangesEnabled
        {
            get { return Inner.ChangeTracker.AutoDetectChangesEnabled; }
            set { Inner.ChangeTracker.AutoDetectChangesEnabled = value; }
        }
    }

    /// <summary>EF6 change tracker.</summary>
    public class DbChangeTracker
    {
        private readonly Func<Core.DbContext> GetInner;

        internal DbChangeTracker(Func<Core.DbContext> inner)
        {
            GetInner = inner;
        }

        private Core.DbContext Inner => GetInner();

        public void DetectChanges()
        {
            Inner.ChangeTracker.DetectChanges();
        }
    }

    /// <summary>EF6 entry of a tracked entity.</summary>
    public class DbEntityEntry<TEntity> where TEntity : class
    {
        private readonly Core.ChangeTracking.EntityEntry<TEntity> Inner;

        internal DbEntityEntry(Core.ChangeTracking.EntityEntry<TEntity> inner)
        {
            Inner = inner;
        }

        /// <summary>
        /// Only a setter is offered, unlike EF6, where State can also be read; any value other than
        /// Detached, Unchanged, Added or Deleted, such as 3 or 16, becomes Modified here.
        /// </summary>
        public EntityState State
        {
            set
            {
                switch (value)
                {
                    case EntityState.Detached: Inner.State = Core.EntityState.Detached; break;
                    case EntityState.Unchanged: Inner.State = Core.EntityState.Unchanged; break;
                    case EntityState.Added: Inner.State = Core.EntityState.Added; break;
                    case EntityState.Deleted: Inner.State = Core.EntityState.Deleted; break;
                    default: Inner.State = Core.EntityState.Modified; break;
                }
            }
        }
    }

    /// <summary>
    /// EF6 <c>DbContext</c> over an EF Core context on the given connection. The model comes from
    /// <see cref="OnModelCreating"/> (the mappers) and the context's DbSet properties; it is kept per
    /// context type and mapping (a schema gives another model).
    /// </summary>
    public class DbContext : IDisposable
    {
        private readonly Lazy<CoreContext> LazyInner;

        protected DbContext(DbConnection existingConnection, bool contextOwnsConnection)
        {
            var entityTypes = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .ToList();
            LazyInner = new Lazy<CoreContext>(() =>
            {
                // As in EF6, the model is built on first use, once the derived context is constructed.
                var modelBuilder = new DbModelBuilder();
                OnModelCreating(modelBuilder);
                var options = new Core.DbContextOptionsBuilder()
                    .UseNpgsql(existingConnection)
                    .ReplaceService<IModelCacheKeyFactory, ModelKeyFactory>()
                    .Options;
                return new CoreContext(options, existingConnection, GetType().FullName + "|" + modelBuilder.Key, mb =>
                {
                    foreach (var property in entityTypes)
                    {
                        mb.Entity(property.PropertyType.GetGenericArguments()[0]);
                    }
                    modelBuilder.Apply(mb);
                }, contextOwnsConnection);
            });
            Configuration = new DbContextConfiguration(() => Inner);
            ChangeTracker = new DbChangeTracker(() => Inner);
            foreach (var property in entityTypes.Where(p => p.CanWrite))
            {
                Func<Core.DbContext> inner = () => Inner;
                property.SetValue(this, Activator.CreateInstance(property.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { inner }, null));
            }
        }

        private CoreContext Inner => LazyInner.Value;

        public DbContextConfiguration Configuration { get; }

        public DbChangeTracker ChangeTracker { get; }

        /// <summary>
        /// Each call wraps the context in a new set, unlike EF6, which returns the same DbSet
        /// instance for a given entity type on one context.
        /// </summary>
        public DbSet<TEntity> Set<TEntity>() where TEntity : class
        {
            return new DbSet<TEntity>(() => Inner);
        }

        public DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class
        {
            return new DbEntityEntry<TEntity>(Inner.Entry(entity));
        }

        public virtual int SaveChanges()
        {
            return Inner.SaveChanges();
        }

        /// <summary>
        /// SaveChanges runs before Task.FromResult, so a failed save throws from this call itself
        /// instead of coming back as a faulted task, as it does from EF6's asynchronous save.
        /// </summary>
        public virtual Task<int> SaveChangesAsync()
        {
            return Task.FromResult(SaveChanges());
        }

        protected virtual void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (LazyInner.IsValueCreated)
            {
                Inner.Dispose();
            }
        }

        private sealed class CoreContext : Core.DbContext
        {
            private readonly Action<Core.ModelBuilder> Build;

            private readonly DbConnection Connection;

            private readonly bool OwnsConnection;

            public CoreContext(Core.DbContextOptions options, DbConnection connection, string modelKey, Action<Core.ModelBuilder> build, bool ownsConnection)
                : base(options)
            {
                ModelKey = modelKey;
                Build = build;
                Connection = connection;
                OwnsConnection = ownsConnection;
            }

            public string ModelKey { get; }

            protected override void OnModelCreating(Core.ModelBuilder modelBuilder)
            {
                Build(modelBuilder);
            }

            public override void Dispose()
            {
                base.Dispose();
                if (OwnsConnection)
                {
                    Connection.Dispose();
                }
            }
        }

        private sealed class ModelKeyFactory : IModelCacheKeyFactory
        {
            public object Create(Core.DbContext context)
            {
                return ((CoreContext)context).ModelKey;
            }
        }
    }
}

namespace System.Data.Entity.Infrastructure
{
    /// <summary>EF6 context factory.</summary>
    public interface IDbContextFactory<out TContext> where TContext : DbContext
    {
        TContext Create();
    }
}
