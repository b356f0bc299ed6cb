using System;
using System.ComponentModel;
using System.Configuration;
using Unity;

namespace Renlaza.Common.Infraestructure
{
    /// <summary>
    /// Contexto de la aplicación en ejecución.
    /// </summary>
    public class ApplicationContext
    {
        /// <summary>
        /// Contexto actual.
        /// </summary>
        public static ApplicationContext Instance { get; set; } = new ConfigurationInstance();
    }

    /// <summary>
    /// Contexto de una aplicación con contenedor de dependencias y parámetros.
    /// </summary>
    public class ApplicationInstance : ApplicationContext
    {
        /// <summary>
        /// Contenedor de dependencias de la aplicación.
        /// </summary>
        public IUnityContainer ApplicationContainer { get; } = new UnityContainer();

        /// <summary>
        /// Parámetros globales (appSettings del archivo de configuración del programa).
        /// </summary>
        public SettingsCollection GlobalSettings { get; } = new SettingsCollection();
    }

    /// <summary>
    /// Contexto de la aplicación de configuración.
    /// </summary>
    public class ConfigurationInstance : ApplicationInstance
    {
    }

    /// <summary>
    /// Parámetros con nombre leídos de la configuración del programa.
    /// </summary>
    public class SettingsCollection
    {
        /// <summary>
        /// Obtiene el valor de un parámetro convertido al tipo indicado; el valor por defecto si no existe.
        /// </summary>
        /// <typeparam name="T">Tipo del valor</typeparam>
        /// <param name="name">Nombre del parámetro</param>
        public T GetValue<T>(string name)
        {
            var value = ConfigurationManager.AppSettings[name];
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
