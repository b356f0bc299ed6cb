using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Conjunto de propiedades con nombre guardado como texto ("Nombre=Valor;...").
    /// </summary>
    public class ObjectInfo
    {
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Propiedades en forma de texto.
        /// </summary>
        public string Properties
        {
            get { return string.Join(";", Values.Select(x => x.Key + "=" + x.Value)); }
            set
            {
                Values.Clear();
                foreach (var pair in (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var index = pair.IndexOf('=');
                    if (index > 0)
                    {
                        Values[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Obtiene el valor de una propiedad; el valor por defecto del tipo si no existe.
        /// </summary>
        /// <typeparam name="T">Tipo del valor</typeparam>
        /// <param name="name">Nombre de la propiedad</param>
        public T GetProperty<T>(string name)
        {
            if (!Values.TryGetValue(name, out var value) || string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Asigna el valor de una propiedad.
        /// </summary>
        /// <param name="name">Nombre de la propiedad</param>
        /// <param name="value">Valor</param>
        public void SetProperty(string name, object value)
        {
            Values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
