using System;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Frecuencia de una programación.
    /// </summary>
    public enum FrecuencyType
    {
        Once = 0,
        Minute = 1,
        Hourly = 2,
        Daily = 3,
        Weekly = 4,
        Monthly = 5
    }

    /// <summary>
    /// Días de la semana de una programación.
    /// </summary>
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// Meses del año de una programación.
    /// </summary>
    [Flags]
    public enum MonthsOfYear
    {
        None = 0,
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048
    }

    /// <summary>
    /// Días ordinales (primero, segundo, ..., último) de una programación.
    /// </summary>
    [Flags]
    public enum OrdinalDays
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16
    }

    /// <summary>
    /// Días del mes de una programación: índices 1 a 31, y 32 para el último día del mes.
    /// </summary>
    public class DayOfMonth
    {
        private readonly bool[] Days = new bool[33];

        public bool this[int day]
        {
            get { return day >= 0 && day < Days.Length && Days[day]; }
            set
            {
                if (day >= 0 && day < Days.Length)
                {
                    Days[day] = value;
                }
            }
        }
    }

    /// <summary>
    /// Programación de la ejecución de una tarea.
    /// </summary>
    public class ScheduleInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Tarea que se ejecuta.
        /// </summary>
        public int TaskId { get; set; }

        public ApplicationCode ApplicationId { get; set; }

        public FrecuencyType FrecuencyTypeValue { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? LastExecutionDate { get; set; }

        public int MaximumDelay { get; set; }

        public int RecurseEvery { get; set; }

        public DaysOfWeek DaysOfWeek { get; set; }

        public MonthsOfYear Months { get; set; }

        public OrdinalDays OrdinalDays { get; set; }

        public DayOfMonth Days { get; set; } = new DayOfMonth();

        /// <summary>
        /// Días del mes tal como se guardan: el bit i es el día i.
        /// </summary>
        internal long DaysValue
        {
            get
            {
                long value = 0;
                for (var i = 0; i <= 32; i++)
                {
                    value |= Days != null && Days[i] ? 1L << i : 0;
                }
                return value;
            }
            set
            {
                Days = new DayOfMonth();
                for (var i = 0; i <= 32; i++)
                {
                    Days[i] = (value & (1L << i)) != 0;
                }
            }
        }
    }
}
