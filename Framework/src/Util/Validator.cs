using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Validaciones de parámetros de entrada; un valor inválido lanza <see cref="ArgumentException"/>.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Valida que el valor no sea nulo.
        /// </summary>
        public static void NotNull(object value, string name)
        {
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Convierte el texto al tipo indicado.
        /// </summary>
        public static T Parse<T>(string value, string name)
        {
            NotNull(value, name);
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Invalid value '{value}'", name, ex);
            }
        }

        /// <summary>
        /// Convierte el texto (nombre o número) a un miembro definido de la enumeración.
        /// </summary>
        public static T ParseEnum<T>(string value, string name) where T : struct
        {
            NotNull(value, name);
            if (!Enum.TryParse(value, true, out T result) || !Enum.IsDefined(typeof(T), result))
            {
                throw new ArgumentException($"Invalid value '{value}'", name);
            }
            return result;
        }

        /// <summary>
        /// Valida el objeto con sus atributos de validación.
        /// </summary>
        public static void Validate(object value)
        {
            NotNull(value, "request");
            var results = new List<ValidationResult>();
            if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(value, new ValidationContext(value), results, true))
            {
                throw new ArgumentException(string.Join(" ", results.Select(x => x.ErrorMessage)));
            }
        }
    }
}
