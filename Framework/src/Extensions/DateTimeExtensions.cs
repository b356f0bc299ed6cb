using System;

namespace Renlaza.Common.Extensions
{
    /// <summary>
    /// Conversión de fechas.
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Quita los milisegundos de la fecha.
        /// </summary>
        public static DateTime TruncateMilliseconds(this DateTime value)
        {
            return new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerSecond), value.Kind);
        }

        /// <summary>
        /// Milisegundos desde 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixOffset(this DateTime value)
        {
            var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return (long)(utc - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Milisegundos desde 1970-01-01 UTC; nulo si la fecha es nula.
        /// </summary>
        public static long? ToUnixOffset(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToUnixOffset() : (long?)null;
        }

        /// <summary>
        /// Fecha UTC a partir de milisegundos desde 1970-01-01 UTC.
        /// </summary>
        public static DateTime FromUnixOffset(this long value)
        {
            return Epoch.AddMilliseconds(value);
        }

        /// <summary>
        /// Fecha UTC a partir de milisegundos desde 1970-01-01 UTC; nula si el valor es nulo.
        /// </summary>
        public static DateTime? FromUnixOffset(this long? value)
        {
            return value.HasValue ? value.Value.FromUnixOffset() : (DateTime?)null;
        }
    }
}
