using System;
using System.Globalization;
using System.Management;

namespace Renlaza.Common.Extensions
{
    /// <summary>
    /// Lectura de propiedades de objetos WMI.
    /// </summary>
    public static class ManagementObjectExtensions
    {
        /// <summary>
        /// Valor de la propiedad como <typeparamref name="T"/>; el valor por defecto de T si WMI devuelve nulo.
        /// </summary>
        public static T Property<T>(this ManagementObject managementObject, string propertyName)
        {
            var value = managementObject[propertyName];
            if (value == null)
                return default(T);
            // A value already of type T is returned without conversion.
            if (value is T typed)
                return typed;
            // A nullable T converts to its underlying type, so a uint32 read as int? becomes int.
            // The invariant culture makes string values parse the same on any server locale.
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
