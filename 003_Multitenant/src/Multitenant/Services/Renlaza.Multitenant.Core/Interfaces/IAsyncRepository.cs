using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Interfaces
{
    /// <summary>
    /// Define los métodos del repositorio
    /// </summary>
    /// <typeparam name="TEntityType"></typeparam>
    public interface IAsyncRepository<TEntityType> where TEntityType : class
    {
        /// <summary>
        /// Inserta el regitro de forma asíncora
        /// </summary>
        /// <param name="record">Registro a insertar</param>
        /// <returns></returns>
        Task Create(TEntityType record);

        /// <summary>
        /// Inserta un conjunto de registros
        /// </summary>
        /// <param name="list">Registro a insertar</param>
        /// <returns></returns>
        Task Create(IEnumerable<TEntityType> list);

        /// <summary>
        /// Borra el registro de forma asíncora
        /// </summary>
        /// <param name="record">Registro</param>
        /// <returns></returns>
        Task Delete(TEntityType record);

        /// <summary>
        /// Borra un conjunto de registros
        /// </summary>
        /// <param name="list">Registros a borrar</param>
        /// <returns></returns>
        Task Delete(IEnumerable<TEntityType> list);

        /// <summary>
        /// Encuentra el registro por sus llaves
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        Task<TEntityType> Find(params object[] keys);

        /// <summary>
        /// Actualiza registro por medio de las llaves de búsqueda
        /// </summary>
        /// <param name="record">Registro de actualización</param>
        /// <returns></returns>
        Task Update(TEntityType record);

        /// <summary>
        /// Actualiza un conjunto de registros
        /// </summary>
        /// <param name="list">Registros a actualizar</param>
        /// <returns></returns>
        Task Update(List<TEntityType> list);
    }
}
