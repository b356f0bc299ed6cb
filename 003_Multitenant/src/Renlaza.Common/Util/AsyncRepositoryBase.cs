using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Renlaza.Common.Exceptions;
using Renlaza.Multitenant.Interfaces;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Base para implementar operaciones asincrónicas en Entity Framework (incluye CRUD simple).
    /// </summary>
    /// <typeparam name="TEntityType">Tipo de entidad</typeparam>
    /// <typeparam name="TContextType">Tipo de contexto de datos Entity Framework</typeparam>
    public abstract class AsyncRepositoryBase<TEntityType, TContextType> : IAsyncRepository<TEntityType>
        where TEntityType : class
        where TContextType : DbContextBase
    {
        /// <summary>
        /// Factoría del contexto de datos.
        /// </summary>
        private readonly IDbContextFactory<TContextType> ContextFactory;

        /// <summary>
        /// Crea una instancia de la clase.
        /// </summary>
        /// <param name="contextFactory"></param>
        protected AsyncRepositoryBase(IDbContextFactory<TContextType> contextFactory)
        {
            this.ContextFactory = contextFactory;
        }

        /// <summary>
        /// Retorna un registro apartir de la llave primaria.
        /// </summary>
        /// <param name="keys">Llaves del registro</param>
        /// <returns>Registro encontrado o null al no encontrarlo</returns>
        public virtual async Task<TEntityType> Find(params object[] keys)
        {
            // Stays null when no row matches the keys, and also when the lookup throws and
            // ExceptionHandler.HandleException returns.
            TEntityType returned = null;
            try
            {
                // Each call creates and disposes its own context, so the returned entity is no
                // longer tracked by any context.
                using (var context = this.CreateContext())
                {
                    returned = await context.Set<TEntityType>().FindAsync(keys);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return returned;
        }

        /// <summary>
        /// Genera un contexto de datos.
        /// </summary>
        /// <returns>Instancia del contexto</returns>
        protected virtual TContextType CreateContext()
        {
            return this.ContextFactory.Create();
        }

        /// <summary>
        /// Inserta un registro.
        /// </summary>
        /// <param name="record">Registro a insertar</param>
        /// <returns></returns>
        public virtual async Task Create(TEntityType record)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    // Marking the entry Added makes SaveChangesAsync issue an insert for this
                    // record.
                    context.Entry(record).State = EntityState.Added;
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Inserta una colección de registros.
        /// </summary>
        /// <param name="list">Colección de registros a insertar</param>
        /// <returns></returns>
        public virtual async Task Create(IEnumerable<TEntityType> list)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    // A null or empty list creates no rows and skips SaveChangesAsync. The list is
                    // enumerated by Any and again by AddRange.
                    if (list != null && list.Any())
                    {
                        // Turning off automatic change detection avoids a scan per added entity.
                        // The setting applies only to this short-lived context.
                        context.Configuration.AutoDetectChangesEnabled = false;
                        context.Set<TEntityType>().AddRange(list);
                        await context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Elimina un registro existente.
        /// </summary>
        /// <param name="record">Registro a eliminar</param>
        /// <returns></returns>
        public virtual async Task Delete(TEntityType record)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    context.Entry(record).State = EntityState.Deleted;
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Elimina una colección de registros existentes.
        /// </summary>
        /// <param name="list">Colección de registros a eliminar</param>
        /// <returns></returns>
        public virtual async Task Delete(IEnumerable<TEntityType> list)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    if (list != null && list.Any())
                    {
                        context.Configuration.AutoDetectChangesEnabled = false;
                        // Each item is marked Deleted directly, so the items need not be loaded by
                        // this context first.
                        foreach (var item in list)
                        {
                            context.Entry(item).State = EntityState.Deleted;
                        }
                        await context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Elimina una colección de registros existentes.
        /// </summary>
        /// <param name="query">Colección de registros a eliminar</param>
        /// <param name="context">Contexto actual</param>
        /// <returns></returns>
        public virtual async Task Delete(IEnumerable<TEntityType> query, TContextType context)
        {
            // This overload uses the caller's context and does not dispose it.
            // AutoDetectChangesEnabled remains false on that context afterwards.
            try
            {
                if (query != null && query.Any())
                {
                    context.Configuration.AutoDetectChangesEnabled = false;
                    // RemoveRange expects entities that this same context can track, unlike the
                    // overload above, which sets each entry's state.
                    context.Set<TEntityType>().RemoveRange(query);
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Actualiza un registro.
        /// </summary>
        /// <param name="record">Registro a modificar</param>
        /// <returns></returns>
        public virtual async Task Update(TEntityType record)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    // Modified marks every property as changed, so all mapped columns are written
                    // from the record's current values.
                    context.Entry(record).State = EntityState.Modified;
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Actualiza una colección de registros.
        /// </summary>
        /// <param name="list">Colección de registros a actualizar</param>
        /// <returns></returns>
        public virtual async Task Update(List<TEntityType> list)
        {
            try
            {
                using (var context = this.CreateContext())
                {
                    // A null or empty list writes nothing.
                    if (list != null && list.Any())
                    {
                        context.Configuration.AutoDetectChangesEnabled = false;
                        foreach (var item in list)
                        {
                            context.Entry(item).State = EntityState.Modified;
                        }

                        // Automatic detection is off, so changes are detected once here, before
                        // the save, rather than once per entry.
                        context.ChangeTracker.DetectChanges();
                        await context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
