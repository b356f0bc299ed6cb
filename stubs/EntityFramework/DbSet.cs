// Stand-in for Entity Framework 6 (System.Data.Entity): DbSet and the asynchronous query extensions,
// handed on to Entity Framework Core 3.1 (synchronously: EF Core's asynchronous paths fail on Mono).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Core = Microsoft.EntityFrameworkCore;

namespace System.Data.Entity
{
    /// <summary>EF6 set of entities of one type, queried through EF Core.</summary>
    public class DbSet<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly Func<Core.DbContext> Context;

        internal DbSet(Func<Core.DbContext> context)
        {
            Context = context;
        }

        private Core.DbSet<TEntity> Inner => Context().Set<TEntity>();

        public Type ElementType => typeof(TEntity);

        public Expression Expression => ((IQueryable)Inner).Expression;

        public IQueryProvider Provider => ((IQueryable)Inner).Provider;

        public TEntity Add(TEntity entity)
        {
            Inner.Add(entity);
            return entity;
        }

        public IEnumerable<TEntity> AddRange(IEnumerable<TEntity> entities)
        {
            Inner.AddRange(entities);
            return entities;
        }

        public TEntity Remove(TEntity entity)
        {
            Inner.Remove(entity);
            return entity;
        }

        public IEnumerable<TEntity> RemoveRange(IEnumerable<TEntity> entities)
        {
            var list = entities.ToList();
            Inner.RemoveRange(list);
            return list;
        }

        public Task<TEntity> FindAsync(params object[] keyValues)
        {
            // Runs the lookup synchronously and returns an already finished task, unlike Entity
            // Framework 6, whose FindAsync queries asynchronously.
            return Task.FromResult(Inner.Find(keyValues));
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return ((IEnumerable<TEntity>)Inner).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>EF6 asynchronous query extensions, run synchronously.</summary>
    public static class QueryableExtensions
    {
        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
        {
            // Like each method below, runs the query synchronously on the calling thread and hands
            // back a finished task; Entity Framework 6 runs these asynchronously and throws for a
            // source that is not an Entity Framework asynchronous query.
            return Task.FromResult(source.ToList());
        }

        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source)
        {
            return Task.FromResult(source.FirstOrDefault());
        }

        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        {
            return Task.FromResult(source.FirstOrDefault(predicate));
        }

        public static Task<TSource> SingleOrDefaultAsync<TSource>(this IQueryable<TSource> source)
        {
            return Task.FromResult(source.SingleOrDefault());
        }

        public static Task<TSource> SingleOrDefaultAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        {
            return Task.FromResult(source.SingleOrDefault(predicate));
        }

        public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source)
        {
            return Task.FromResult(source.Count());
        }

        public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        {
            return Task.FromResult(source.Any(predicate));
        }
    }
}
