/*
 * Describes one airline row that SQLite-net stores in the Airlines table and that Json.NET reads
 * and writes under short property keys. Two read-only properties build display text from the
 * stored codes and names, preferring Iata over Icao and Name over DefaultName. Identity rests on
 * AirlineID alone: Equals, GetHashCode and the == and != operators all compare it or derive from
 * it. Two instances with the same ID but different fields therefore count as equal.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace SharedCode.Model.SQLite
{
    [Table("Airlines")]
    public class Airline : IEquatable<Airline>
    {
        /// <summary>
        /// Primary key of the table and the only field used for equality and hashing.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "aid")]
        public int AirlineID { get; set; }

        [MaxLength(3)]
        [JsonProperty(PropertyName = "ic")]
        public string Icao { get; set; }

        [MaxLength(2)]
        [JsonProperty(PropertyName = "ia")]
        public string Iata { get; set; }

        [MaxLength(3)]
        [JsonProperty(PropertyName = "f")]
        public string FsCode { get; set; }

        [JsonProperty(PropertyName = "a")]
        public bool Active { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dn")]
        public string DefaultName { get; set; }

        [MaxLength(16)]
        [JsonProperty(PropertyName = "lp")]
        public string LogoPng { get; set; }

        [MaxLength(16)]
        [JsonProperty(PropertyName = "ls")]
        public string LogoSvg { get; set; }

        [JsonProperty(PropertyName = "lu")]
        public long LastUpdated { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        /// <summary>
        /// Joins the preferred code and name, e.g. Iata "BA" and Name "British Airways" give "BA -
        /// British Airways". With no code only the name is returned, with no name the code keeps
        /// its trailing " - ", and with neither the result is null.
        /// </summary>
        public string NameAndCode
        {
            get
            {
                string nameAndCode = null;

                if (!string.IsNullOrWhiteSpace(Iata))
                {
                    nameAndCode = $"{Iata} -";
                }
                else if (!string.IsNullOrWhiteSpace(Icao))
                {
                    nameAndCode = $"{Icao} -";
                }

                if (!string.IsNullOrWhiteSpace(nameAndCode))
                {
                    nameAndCode = $"{nameAndCode} ";
                }

                if (!string.IsNullOrWhiteSpace(Name))
                {
                    nameAndCode = $"{nameAndCode}{Name}";
                }
                else if (!string.IsNullOrWhiteSpace(DefaultName))
                {
                    nameAndCode = $"{nameAndCode}{DefaultName}";
                }

                return nameAndCode;
            }
        }

        /// <summary>
        /// Uses the same code preference as NameAndCode, but yields an empty string rather than
        /// null when neither code is set.
        /// </summary>
        public string Code
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Iata))
                {
                    return Iata;
                }
                else if (!string.IsNullOrWhiteSpace(Icao))
                {
                    return Icao;
                }

                return "";
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Airline);
        }

        public bool Equals(Airline airline)
        {
            if (Object.ReferenceEquals(airline, null))
            {
                return false;
            }

            if (Object.ReferenceEquals(this, airline))
            {
                return true;
            }

            // Instances of different runtime types never compare equal, even with matching IDs.
            if (this.GetType() != airline.GetType())
            {
                return false;
            }

            return (AirlineID == airline.AirlineID);
        }

        public override int GetHashCode()
        {
            // Depends only on AirlineID, so airlines that are equal also hash alike; ID 3 gives
            // 196608.
            return AirlineID * 0x00010000;
        }

        public static bool operator ==(Airline lhs, Airline rhs)
        {
            // Check for null on left side
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }

            return lhs.Equals(rhs); // Equals handles case of null on right side.
        }

        /// <summary>
        /// Defined through == so both operators agree for every pair, including null operands.
        /// </summary>
        public static bool operator !=(Airline lhs, Airline rhs)
        {
            return !(lhs == rhs);
        }
    }
}
