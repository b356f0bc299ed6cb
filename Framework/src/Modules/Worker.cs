using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Infraestructure;

namespace Renlaza.Common.Modules
{
    /// <summary>
    /// Ejecuta tareas registradas por su identificador, aparte del proceso que las solicita.
    /// </summary>
    public static class Worker
    {
        private static readonly ConcurrentDictionary<int, Type> Tasks = new ConcurrentDictionary<int, Type>();

        private static readonly ConcurrentDictionary<Task, bool> Running = new ConcurrentDictionary<Task, bool>();

        /// <summary>
        /// Registra el tipo de tarea (derivado de <see cref="TaskContext"/>) de un identificador.
        /// </summary>
        /// <param name="taskId">Identificador de la tarea</param>
        /// <param name="taskType">Tipo de la tarea</param>
        public static void Register(int taskId, Type taskType)
        {
            // Checked at registration so the cast in Execute holds for any registered type.
            if (taskType == null || !typeof(TaskContext).IsAssignableFrom(taskType) || taskType.IsAbstract)
            {
                throw new ArgumentException("The task type must be a concrete TaskContext", nameof(taskType));
            }

            // Registering an existing id replaces its type.
            Tasks[taskId] = taskType;
        }

        /// <summary>
        /// Inicia la tarea registrada con sus parámetros en un hilo aparte y regresa sin esperarla.
        /// </summary>
        /// <param name="task">Tarea y parámetros</param>
        /// <param name="tenantId">Identificador del cliente con que se ejecuta (0: plataforma)</param>
        /// <returns>La ejecución iniciada</returns>
        public static Task Execute(TaskExecuteInfo task, int tenantId)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (!Tasks.TryGetValue(task.TaskId, out var taskType))
            {
                // The message carries the id, for example "TaskNotRegistered:5".
                throw new GeneralException($"TaskNotRegistered:{task.TaskId}");
            }

            // Copied so changes the caller makes after return do not reach the running task.
            var parameters = new Dictionary<string, string>(task.Parameters ?? new Dictionary<string, string>());
            var execution = Task.Factory.StartNew(() =>
            {
                try
                {
                    // A new instance per execution, so concurrent runs of the same task share no
                    // state.
                    var context = (TaskContext)Activator.CreateInstance(taskType);
                    context.Run(parameters, tenantId);
                }
                catch (Exception ex)
                {
                    // Failures are logged inside the task, so the returned Task completes normally
                    // even when the run fails.
                    ExceptionHandler.HandleException(ex, PolicyType.Business, true);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Added before the continuation is attached, so the removal can never run before the
            // add.
            Running[execution] = true;
            execution.ContinueWith(t => Running.TryRemove(t, out _));
            return execution;
        }

        /// <summary>
        /// Espera a que terminen las tareas en ejecución (fin del proceso).
        /// </summary>
        /// <param name="timeout">Tiempo máximo de espera</param>
        public static bool WaitAll(TimeSpan timeout)
        {
            // Snapshot of the tasks running at call time; tasks started later are not awaited.
            // Returns false if the timeout elapses first.
            return Task.WaitAll(new List<Task>(Running.Keys).ToArray(), timeout);
        }
    }
}
