using System.Collections.Generic;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Solicitud de ejecución de una tarea registrada.
    /// </summary>
    public class TaskExecuteInfo
    {
        /// <summary>
        /// Identificador de la tarea registrada.
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// Parámetros de la ejecución.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }
}
