using System.Collections.Generic;
using Renlaza.Common.Modules;
using Unity;

namespace Renlaza.Common.Infraestructure
{
    /// <summary>
    /// Tarea que ejecuta el <see cref="Worker"/>: cada ejecución tiene su propio contenedor de dependencias.
    /// </summary>
    public abstract class TaskContext
    {
        /// <summary>
        /// Contenedor de dependencias de la ejecución.
        /// </summary>
        protected IUnityContainer Container { get; private set; }

        /// <summary>
        /// Identificador del cliente (tenant) con que se ejecuta la tarea; 0 para la plataforma.
        /// </summary>
        protected int TenantId { get; private set; }

        /// <summary>
        /// Prepara la tarea (registro de dependencias).
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Ejecuta la tarea con sus parámetros.
        /// </summary>
        /// <param name="parameters">Parámetros de la ejecución</param>
        protected abstract void RunTask(Dictionary<string, string> parameters);

        /// <summary>
        /// Ejecuta la tarea en un contenedor nuevo.
        /// </summary>
        /// <param name="parameters">Parámetros de la ejecución</param>
        /// <param name="tenantId">Identificador del cliente</param>
        internal void Run(Dictionary<string, string> parameters, int tenantId)
        {
            // The container is disposed when the run ends, so registrations made in Initialize
            // never reach another run.
            using (var container = new UnityContainer())
            {
                Container = container;
                TenantId = tenantId;
                // Called after Container and TenantId are set, so registration can use both.
                Initialize();
                // Null parameters become an empty dictionary, so RunTask never receives null.
                RunTask(parameters ?? new Dictionary<string, string>());
            }
        }
    }
}
