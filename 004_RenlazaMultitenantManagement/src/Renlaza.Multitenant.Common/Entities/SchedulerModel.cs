/*
 * Converts a ScheduleInfo to and from a serializable form. Dates become Unix offsets through
 * ToUnixOffset and FromUnixOffset, and the per-day flags in schedule.Days are packed into the int
 * bit mask Days. Both directions use the same mapping: bit n stands for day n for n from 1 to 31,
 * and bit 0 stands for day 32.
 */
#region Usings

using System.Runtime.Serialization;
using Renlaza.Common.Entities;
using Renlaza.Common.Extensions;
#endregion

namespace Renlaza.MultiTenant.Entities
{
    [DataContract]
    public class SchedulerModel
    {
        #region Public Members
        /// <summary>
        /// Bit mask of selected days. Bit 31 is the sign bit, so a mask with day 31 set is
        /// negative.
        /// </summary>
        [DataMember(Name = "cardinalDays")]
        public int Days { get; set; }

        [DataMember(Name = "daysOfWeek")]
        public DaysOfWeek DaysOfWeek { get; set; }

        [DataMember(Name = "endDate")]
        public long? EndDate { get; set; }

        [DataMember(Name = "executeNow")]
        public bool ExecuteNow { get; set; }

        [DataMember(Name = "frecuencyType")]
        public FrecuencyType FrecuencyType { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "lastSynchronization")]
        public long? LastSynchronizationDate { get; set; }

        [DataMember(Name = "maxDelay")]
        public int? MaximumDelay { get; set; }

        [DataMember(Name = "monthsOfYear")]
        public MonthsOfYear Months { get; set; }

        [DataMember(Name = "ordinalDays")]
        public OrdinalDays OrdinalDays { get; set; }

        [DataMember(Name = "recurseEvery")]
        public int RecurseEvery { get; set; }

        [DataMember(Name = "startDate")]
        public long StartDate { get; set; }

        /// <summary>
        /// Returns null for a null schedule. Otherwise it copies the fields one to one and then
        /// builds the Days mask day by day.
        /// </summary>
        public static SchedulerModel Convert(ScheduleInfo schedule)
        {
            SchedulerModel schedulerModel = null;

            if (schedule != null)
            {
                schedulerModel = new SchedulerModel
                {
                    DaysOfWeek = schedule.DaysOfWeek,
                    EndDate = schedule.EndDate.ToUnixOffset(),
                    FrecuencyType = schedule.FrecuencyTypeValue,
                    Id = schedule.Id,
                    LastSynchronizationDate = schedule.LastExecutionDate.ToUnixOffset(),
                    MaximumDelay = schedule.MaximumDelay,
                    Months = schedule.Months,
                    OrdinalDays = schedule.OrdinalDays,
                    RecurseEvery = schedule.RecurseEvery,
                    StartDate = schedule.StartDate.ToUnixOffset()
                };

                // Se convierte los dias de Cardinal a entero
                for (var i = 0; i < 32; i++)
                {
                    // Index 0 is remapped to day 32. In C#, 1 << 32 on an int shifts by 32 mod 32,
                    // which is 0, so day 32 lands in bit 0. For example, days 1 and 32 set give
                    // Days = 2 | 1 = 3.
                    var day = i != 0 ? i : 32;

                    if (schedule.Days[day])
                    {
                        schedulerModel.Days |= 1 << day;
                    }
                    else
                    {
                        schedulerModel.Days &= ~(1 << day);
                    }
                }
            }

            return schedulerModel;
        }

        /// <summary>
        /// ApplicationId is fixed to None and a null MaximumDelay becomes 0. Id and
        /// LastSynchronizationDate are not set on the result.
        /// </summary>
        public ScheduleInfo Convert()
        {
            var schedule = new ScheduleInfo
            {
                ApplicationId = ApplicationCode.None,
                DaysOfWeek = DaysOfWeek,
                FrecuencyTypeValue = FrecuencyType,
                EndDate = EndDate.FromUnixOffset(),
                MaximumDelay = MaximumDelay ?? 0,
                Months = Months,
                OrdinalDays = OrdinalDays,
                RecurseEvery = RecurseEvery,
                StartDate = StartDate.FromUnixOffset()
            };

            // Se convierte los dias de Entero a Cardinal
            for (var i = 0; i < 32; i++)
            {
                var day = i != 0 ? i : 32;

                // Tests bit i, which matches the bits written above: Days = 3 turns on day 1 (bit
                // 1) and day 32 (bit 0).
                var value = (Days & (1 << i)) != 0;

                schedule.Days[day] = value;
            }
            return schedule;
        }
        #endregion
    }
}
