/*
 * Mirrors a DayOfMonth as named boolean properties for data contract serialization and converts in
 * both directions by reflection. Each property name, minus the prefix Number, is parsed to an
 * integer and used as the DayOfMonth index. So Number2 maps to index 2, and Number32 maps to index
 * 32, which is serialized as last.
 */
#region Usings

using System;
using System.Runtime.Serialization;
using Renlaza.Common.Entities;
#endregion

using Renlaza.Common.Extensions;

namespace Renlaza.MultiTenant.Entities
{
    [DataContract]
    public class DayOfMonthTemp
    {
        #region Public Members
        [DataMember(Name = "1")]
        public bool Number1 { get; set; }

        [DataMember(Name = "2")]
        public bool Number2 { get; set; }

        [DataMember(Name = "last")]
        public bool Number32 { get; set; }

        /// <summary>
        /// A null input yields an instance with every property false, not null.
        /// </summary>
        public static DayOfMonthTemp Convert(DayOfMonth dayOfMonth)
        {
            var dayOfMonthTemp = new DayOfMonthTemp();

            if (dayOfMonth != null)
            {
                var type = typeof (DayOfMonthTemp);

                foreach (var info in type.GetProperties())
                {
                    var name = info.Name;

                    var numberString = name.Replace("Number", "");
                    type.GetProperty(name).SetValue(
                        dayOfMonthTemp, dayOfMonth[numberString.Parse(0)]);
                }
            }
            
            return dayOfMonthTemp;
        }

        public DayOfMonth Convert()
        {
            var dayOfMonth = new DayOfMonth();

            foreach (var info in GetType().GetProperties())
            {
                var name = info.Name;
                // The cast assumes every public property of this type is a bool.
                var value = (bool) GetType().GetProperty(name).GetValue(this, null);

                var numberString = name.Replace("Number", "");
                dayOfMonth[numberString.Parse(0)] = value;
            }

            return dayOfMonth;
        }
        #endregion
    }
}
