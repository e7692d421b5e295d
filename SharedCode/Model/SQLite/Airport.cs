/*
 * Describes one airport row that SQLite-net stores in the Airports table and that Json.NET
 * serialises under short keys. It covers codes, coordinates, time zone, address, and localised
 * plus default names. Computed properties turn the stored fields into display text: a code, a
 * code-and-name label, a location string and a flag resource name, each choosing a localised field
 * before its Default counterpart. The time zone identifier is stored as text and resolved on
 * demand through the NodaTime TZDB provider. Equality, hashing and the == and != operators all
 * depend on AirportID alone.
 */
using Newtonsoft.Json;
using NodaTime;
using SQLite;
using System;

namespace SharedCode.Model.SQLite
{
    [Table("Airports")]
    public class Airport : IEquatable<Airport>
    {
        #region Properties stored in table

        /// <summary>
        /// Primary key and the sole basis of Equals and GetHashCode.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "aid")]
        public int AirportID { get; set; }

        [MaxLength(4)]
        [JsonProperty(PropertyName = "ic")]
        public string Icao { get; set; }

        [MaxLength(3)]
        [JsonProperty(PropertyName = "ia")]
        public string Iata { get; set; }

        [MaxLength(5)]
        [JsonProperty(PropertyName = "f")]
        public string FsCode { get; set; }

        [JsonProperty(PropertyName = "la")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "lo")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "e")]
        public double Elevation { get; set; }

        [JsonProperty(PropertyName = "a")]
        public bool Active { get; set; }

        /// <summary>
        /// Time zone identifier kept as text; this is the column SQLite stores, and TimeZone is
        /// derived from it on each read.
        /// </summary>
        [MaxLength(50)]
        [JsonProperty(PropertyName = "tz")]
        public string Tz { get; set; }
        
        /// <summary>
        /// Ignore keeps SQLite from mapping a column for this computed value.
        /// </summary>
        [Ignore]
        public DateTimeZone TimeZone
        {
            get
            {
                // Blank identifiers give null without a lookup, and GetZoneOrNull also yields null
                // for an identifier the TZDB source does not know, so callers must handle null.
                if (!string.IsNullOrWhiteSpace(Tz))
                {
                    return DateTimeZoneProviders.Tzdb.GetZoneOrNull(Tz);
                }
                return null;
            }
            // The setter discards any value, so the zone can change only through Tz.
            private set { }
        }

        [MaxLength(50)]
        [JsonProperty(PropertyName = "tza")]
        public string TzAbbreviation { get; set; }

        [MaxLength(50)]
        [JsonProperty(PropertyName = "tzad")]
        public string TzAbbreviationDST { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "s1")]
        public string Street1 { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "s2")]
        public string Street2 { get; set; }

        [MaxLength(20)]
        [JsonProperty(PropertyName = "sc")]
        public string StateCode { get; set; }

        [MaxLength(20)]
        [JsonProperty(PropertyName = "pc")]
        public string PostalCode { get; set; }

        [MaxLength(2)]
        [JsonProperty(PropertyName = "ciso")]
        public string CountryISO { get; set; }

        [MaxLength(3)]
        [JsonProperty(PropertyName = "ciiso")]
        public string CityISO { get; set; }

        [JsonProperty(PropertyName = "fc")]
        public short FsClassification { get; set; }

        [JsonProperty(PropertyName = "lu")]
        public long LastUpdated { get; set; }

        // Names

        [MaxLength(20)]
        [JsonProperty(PropertyName = "wz")]
        public string WeatherZone { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dn")]
        public string DefaultName { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dd")]
        public string DefaultDistrict { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dci")]
        public string DefaultCity { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dr")]
        public string DefaultRegion { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "dc")]
        public string DefaultCountry { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "d")]
        public string District { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "ci")]
        public string City { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "r")]
        public string Region { get; set; }

        [MaxLength(128)]
        [JsonProperty(PropertyName = "c")]
        public string Country { get; set; }

        #endregion

        #region Properties computed from table fields

        /// <summary>
        /// Builds "code - name" text with Iata before Icao and Name before DefaultName. For
        /// example, Icao "EGLL" with no Iata and DefaultName "Heathrow" gives "EGLL - Heathrow".
        /// With neither a code nor a name it returns null.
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

                // Adds the space after the dash only when a code was found, so a name-only result
                // has no leading separator.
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
        /// Returns an empty string, not null, when neither code is set.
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

        /// <summary>
        /// Prefers City, then DefaultCity, and appends the first non-blank of Country,
        /// DefaultCountry, Region and DefaultRegion in parentheses. For example, City "Paris" and
        /// Country "France" give "Paris (France)".
        /// </summary>
        public string Location
        {
            get
            {
                string location = null;

                if (!string.IsNullOrWhiteSpace(City))
                {
                    location = City;
                } else if (!string.IsNullOrWhiteSpace(DefaultCity))
                {
                    location = DefaultCity;
                }

                // Without any city, the same country-then-region chain supplies the whole result;
                // if every one of these fields is blank the result stays null.
                if (!string.IsNullOrWhiteSpace(location))
                {
                    // Add country

                    if (!string.IsNullOrWhiteSpace(Country))
                    {
                        location = $"{location} ({Country})";
                    } else if (!string.IsNullOrWhiteSpace(DefaultCountry))
                    {
                        location = $"{location} ({DefaultCountry})";
                    } else if (!string.IsNullOrWhiteSpace(Region))
                    {
                        location = $"{location} ({Region})";
                    } else if (!string.IsNullOrWhiteSpace(DefaultRegion))
                    {
                        location = $"{location} ({DefaultRegion})";
                    }
                } else
                {
                    // Use the country

                    if (!string.IsNullOrWhiteSpace(Country))
                    {
                        location = Country;
                    }
                    else if (!string.IsNullOrWhiteSpace(DefaultCountry))
                    {
                        location = DefaultCountry;
                    }
                    else if (!string.IsNullOrWhiteSpace(Region))
                    {
                        location = Region;
                    }
                    else if (!string.IsNullOrWhiteSpace(DefaultRegion))
                    {
                        location = DefaultRegion;
                    }
                }

                return location;
            }
        }

        /// <summary>
        /// Lowercases the two-letter ISO code and appends a suffix, so "US" becomes "us_flag".
        /// </summary>
        public string CountryFlag
        {
            get
            {
                return $"{CountryISO.ToLower()}_flag";
            }
        }

        #endregion

        #region Equality comparison

        public override bool Equals(object obj)
        {
            return Equals(obj as Airport);
        }

        public bool Equals(Airport airport)
        {
            if (Object.ReferenceEquals(airport, null))
            {
                return false;
            }

            if (Object.ReferenceEquals(this, airport))
            {
                return true;
            }

            // Objects of differing runtime types are unequal even when they share an ID.
            if (this.GetType() != airport.GetType())
            {
                return false;
            }

            return (AirportID == airport.AirportID);
        }

        public override int GetHashCode()
        {
            // Uses only AirportID, matching Equals; ID 5 gives 327680.
            return AirportID*0x00010000;
        }

        /// <summary>
        /// Both operands null compare equal and a single null compares unequal, so == never calls a
        /// method on a null reference.
        /// </summary>
        public static bool operator ==(Airport lhs, Airport rhs)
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
        /// Negates == so both operators agree for every pair, nulls included.
        /// </summary>
        public static bool operator !=(Airport lhs, Airport rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
