using System;
using Newtonsoft.Json;
using SQLite;

namespace SharedCode.Model.SQLite
{
    /// <summary>
    /// Object model representing an item of equipment, i.e. an Aircraft or Airport
    /// </summary>
    [Table("Equipments")]
    public class Equipment
    {
        /// <summary>
        /// Primary key, being the unique unsigned integer identifying this aircraft or airport
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "eid")]
        public int EquipmentID { get; set; }

        /// <summary>
        /// This equipment's ICAO code
        /// </summary>
        [MaxLength(4)]
        [JsonProperty(PropertyName = "ic")]
        public string Icao { get; set; }

        /// <summary>
        /// This equipment's IATA code
        /// </summary>
        [MaxLength(3)]
        [JsonProperty(PropertyName = "ia")]
        public string Iata { get; set; }

        /// <summary>
        /// This equipment's name based on Mode-S API data feeds, if known
        /// </summary>
        [MaxLength(128)]
        [JsonProperty(PropertyName = "dn")]
        public string DefaultName { get; set; }

        /// <summary>
        /// This equipment's user-entered or personally-updated "friendly" name, supercedes DefaultName if DefaultName is null or empty
        /// </summary>
        [MaxLength(128)]
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        /// <summary>
        /// The ID of the associated icon set for this equipment instance
        /// </summary>
        [JsonProperty(PropertyName = "isid")]
        public int IconSetID { get; set; }

        /// <summary>
        /// The name of this aircraft instance's manufacturer - if the specified aircraft type has a registered aircraft type image loaded, will
        /// be the name of the manufacturer associated with that aircraft type image, otherwise will be the manufacturer specified with the
        /// aircraft type data. Will not exceed 128 characters in length
        /// </summary>
        [MaxLength(128)]
        [JsonProperty(PropertyName = "m")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// The full model / variant name of this aircraft type. Must not exceed 50 characters in length.
        /// </summary>
        [MaxLength(50)]
        [JsonProperty(PropertyName = "mo")]
        public string Model { get; set; }

        /// <summary>
        /// Cruise speed of this aircraft, in knots (kts)
        /// </summary>
        [JsonProperty(PropertyName = "csk")]
        public short CruiseSpeed_kts { get; set; }

        /// <summary>
        /// Cruise altitude of this aircraft, in feet (ft)
        /// </summary>
        [JsonProperty(PropertyName = "caf")]
        public int CruiseAltitude_ft { get; set; }

        /// <summary>
        /// Thrust value of this aircraft
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public int Thrust { get; set; }

        /// <summary>
        /// Total surface area of the wing/s, in square metres (sq m)
        /// </summary>
        [JsonProperty(PropertyName = "wa")]
        public float WingArea { get; set; }

        /// <summary>
        /// Maximum span between wings, in metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "ws")]
        public float WingSpan { get; set; }

        /// <summary>
        /// Length-to-width ratio of the wings
        /// </summary>
        [JsonProperty(PropertyName = "war")]
        public float WingAR { get; set; }

        /// <summary>
        /// Number of engines this aircraft has
        /// </summary>
        [JsonProperty(PropertyName = "ne")]
        public byte NumEngines { get; set; }

        /// <summary>
        /// Aircraft's typical use
        /// </summary>
        [MaxLength(50)]
        [JsonProperty(PropertyName = "tu")]
        public string TypicalUse { get; set; }

        /// <summary>
        /// Maximum range of this aircraft type, in kilometres (km)
        /// </summary>
        [JsonProperty(PropertyName = "rk")]
        public int Range_km { get; set; }

        /// <summary>
        /// Type of propulsion for this aircraft, i.e. piston, turbofan, jet
        /// </summary>
        [MaxLength(50)]
        [JsonProperty(PropertyName = "et")]
        public string EngineType { get; set; }

        /// <summary>
        /// Aircraft class, i.e. fighter, airliner, bizjet
        /// </summary>
        [MaxLength(50)]
        [JsonProperty(PropertyName = "at")]
        public string AircraftType { get; set; }

        /// <summary>
        /// UNIX timestamp of when this aircraft descriptor was last updated
        /// </summary>
        [JsonProperty(PropertyName = "lu")]
        public long LastUpdated { get; set; }

        /// <summary>
        /// Maximum take-off weight of the aircraft as supplied to the API, in kilograms (kg) or pounds (lbs)
        /// </summary>
        [JsonProperty(PropertyName = "mtow")]
        public int Mtow_kg { get; set; }

        /// <summary>
        /// Distance required for an average take-off, in metres (m) or feet (ft)
        /// </summary>
        [JsonProperty(PropertyName = "tod")]
        public int TakeOff_Distance_m { get; set; }

        /// <summary>
        /// Indicated airspeed at take-off, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "toias")]
        public short TakeOff_IAS_kts { get; set; }

        /// <summary>
        /// Altitude at which the first climb segment performance metrics are captured for this equipment, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "c1a")]
        public int Climb1_Alt_ft { get; set; }

        /// <summary>
        /// Indicated airspeed during the first climb segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "c1ias")]
        public short Climb1_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Climb (ROC) during the first climb segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "c1roc")]
        public int Climb1_ROC_ftPM { get; set; }

        /// <summary>
        /// Altitude at which the second climb segment performance metrics are captured for this equipment, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "c2a")]
        public int Climb2_Alt_ft { get; set; }

        /// <summary>
        /// Indicated airspeed during the second climb segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "c2ias")]
        public short Climb2_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Climb (ROC) during the second climb segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "c2roc")]
        public int Climb2_ROC_ftPM { get; set; }

        /// <summary>
        /// Altitude at which the third climb segment performance metrics are captured for this equipment, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "c3a")]
        public int Climb3_Alt_ft { get; set; }

        /// <summary>
        /// Indicated airspeed during the third climb segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "c3ias")]
        public short Climb3_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Climb (ROC) during the third climb segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "c3roc")]
        public int Climb3_ROC_ftPM { get; set; }

        /// <summary>
        /// Indicated airspeed during the final climb segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "c4ias")]
        public short Climb4_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Climb (ROC) during the final climb segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "c4roc")]
        public int Climb4_ROC_ftPM { get; set; }

        /// <summary>
        /// True Air Speed (TAS) for this equipment whilst in Cruise, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "crtas")]
        public short Cruise_TAS_kts { get; set; }

        /// <summary>
        /// Mach number (M) for high speed aircraft whilst in Cruise. If included, this value supercedes the <see cref="Cruise_TAS_kts"/> value for speeds above the supersonic transition zone
        /// </summary>
        [JsonProperty(PropertyName = "crmach")]
        public float Cruise_MACH { get; set; }

        /// <summary>
        /// Maximum cruise ceiling/height above local 1013hPa datum for this aircraft type, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "crc")]
        public int Cruise_Ceiling_ft { get; set; }

        /// <summary>
        /// Maximum cruise range for this aircraft type, in nautical miles (nm) or kilometres (km)
        /// </summary>
        [JsonProperty(PropertyName = "crr")]
        public int Cruise_Range_nm { get; set; }

        /// <summary>
        /// First altitude for which descent performance metrics capture commences for this aircraft type, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "d1a")]
        public int Descent1_Alt_ft { get; set; }

        /// <summary>
        /// Indicated airspeed during the first descent segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "d1ias")]
        public short Descent1_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Descent (ROD) during the first descent segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "d1rod")]
        public int Descent1_ROD_ftPM { get; set; }

        /// <summary>
        /// Second altitude for which descent performance metrics capture commences for this aircraft type, in feet (ft) or metres (m)
        /// </summary>
        [JsonProperty(PropertyName = "d2a")]
        public int Descent2_Alt_ft { get; set; }

        /// <summary>
        /// Indicated airspeed during the second descent segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "d2ias")]
        public short Descent2_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Descent (ROD) during the second descent segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "d2rod")]
        public int Descent2_ROD_ftPM { get; set; }

        /// <summary>
        /// Indicated airspeed during the third descent segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "d3ias")]
        public short Descent3_IAS_kts { get; set; }

        /// <summary>
        /// Rate of Descent (ROD) during the third descent segment, in feet per minute (ft/min) or metres per minute (m/min)
        /// </summary>
        [JsonProperty(PropertyName = "d3rod")]
        public int Descent3_ROD_ftPM { get; set; }

        /// <summary>
        /// Indicated airspeed during the final descent segment, in knots (kts) or kilometres per hour (kph)
        /// </summary>
        [JsonProperty(PropertyName = "lias")]
        public short Landing_IAS_kts { get; set; }

        /// <summary>
        /// Distance required for an average landing, in metres (m) or feet (ft)
        /// </summary>
        [JsonProperty(PropertyName = "ld")]
        public int Landing_Distance_m { get; set; }

        /// <summary>
        /// Length of the aircraft, in metres (m) or feet (ft)
        /// </summary>
        [JsonProperty(PropertyName = "l")]
        public float Length_m { get; set; }

        /// <summary>
        /// Height of the aircraft, in metres (m) or feet (ft)
        /// </summary>
        [JsonProperty(PropertyName = "h")]
        public float Height_m { get; set; }

        /// <summary>
        /// Wing position - supercedes ICAO Wake Turbulence Category (WTC)
        /// </summary>
        [MaxLength(255)]
        [JsonProperty(PropertyName = "wp")]
        public string WingPosition { get; set; }

        /// <summary>
        /// Engine position - supercedes ICAO Wake Turbulence Category (WTC)
        /// </summary>
        [MaxLength(255)]
        [JsonProperty(PropertyName = "ep")]
        public string EnginePosition { get; set; }

        /// <summary>
        /// Tail configuration - supercedes ICAO Wake Turbulence Category (WTC)
        /// </summary>
        [MaxLength(255)]
        [JsonProperty(PropertyName = "tc")]
        public string TailConfiguration { get; set; }

        /// <summary>
        /// Aircraft's landing gear configuration for take-off and landing - supercedes ICAO Wake Turbulence Category (WTC)
        /// </summary>
        [MaxLength(255)]
        [JsonProperty(PropertyName = "lg")]
        public string LandingGear { get; set; }

        /// <summary>
        /// Aircraft's powerplant type i.e. piston, jet, turbofan, turboprop, electric etc - supercedes the use of EngineType
        /// </summary>
        [MaxLength(512)]
        [JsonProperty(PropertyName = "pp")]
        public string PowerPlant { get; set; }

        /// <summary>
        /// If an image of this aircraft exists and has been preloaded into the airport database, this will be the matching filename.
        /// The file itself will be in a specific subdirectory based upon the resolution of the image as follows (NOTE - ALL IMAGES ARE IN JPEG FORMAT):
        /// Resolution of the image is 240px x 135px - 160px x 160px (orientation is determined based upon the aspect ratio)
        ///     - ~/Static/aircraft/images/properties/thumb/[filename].jpg
        /// Resolution of the image is 320px x 180px - 800px x 450px (orientation is determined based upon the aspect ratio)
        ///     - ~/Static/aircraft/images/properties/med/[filename].jpg
        /// Resolution of the image is 320px x 180px - 1280px x 720px (use if not using either of the two previous image types)
        ///     - ~/Static/aircraft/images/properties/large/[filename].jpg
        /// </summary>
        [MaxLength(64)]
        [JsonProperty(PropertyName = "ij")]
        public string ImageJpeg { get; set; }

        /// <summary>
        /// If an image of this aircraft exists and has been preloaded into the airport database, this will be the matching filename.
        /// The file itself will be in a specific subdirectory based upon the resolution of the image as follows (NOTE - ALL IMAGES ARE IN JPEG FORMAT):
        /// Resolution of the image is 240px x 135px - 160px x 160px (orientation is determined based upon the aspect ratio)
        ///     - ~/Static/aircraft/drawings/properties/thumb/[filename].jpg
        /// Resolution of the image is 320px x 180px - 800px x 450px (orientation is determined based upon the aspect ratio)
        ///     - ~/Static/aircraft/drawings/properties/med/[filename].jpg
        /// Resolution of the image is 320px x 180px - 1280px x 720px (use if not using either of the two previous image types)
        ///     - ~/Static/aircraft/drawings/properties/large/[filename].jpg
        /// </summary>
        [MaxLength(64)]
        [JsonProperty(PropertyName = "dj")]
        public string DrawingJpeg { get; set; }

        /// <summary>
        /// Compound property built sequentially from not-null:not-empty:not-whitespace <see cref="Manufacturer"/>, <see cref="Name"/> and finally <see cref="DefaultName"/>
        /// </summary>
        public string ManufacturerName
        {
            // Returns the first of Manufacturer, Name and DefaultName that is not null, empty or
            // whitespace. A whitespace-only value counts as missing. The chosen value is returned
            // exactly as stored, without trimming.
            get
            {
                // Stays null when all three sources are blank, so callers must handle a null
                // result.
                string returnName = null;
                // Order gives priority: Manufacturer wins whenever present. For example,
                // Manufacturer "  " with Name "Alpha" yields "Alpha".
                if (!string.IsNullOrWhiteSpace(this.Manufacturer))
                    returnName = this.Manufacturer;
                else if (!string.IsNullOrWhiteSpace(this.Name))
                    returnName = this.Name;
                else if (!string.IsNullOrWhiteSpace(this.DefaultName))
                    returnName = this.DefaultName;

                // Null here means no manufacturer or name of any kind is set.
                return returnName;
            }
        }

        /// <summary>
        /// Compound property built sequentially from not-null:not-empty:not-whitespace <see cref="Model"/>, <see cref="Iata"/> and finally <see cref="Icao"/>.
        /// </summary>
        public string ModelCode
        {
            // Returns the first of Model, Iata and Icao that is not null, empty or whitespace, as
            // stored and untrimmed.
            get
            {
                // Stays null when Model, Iata and Icao are all blank.
                string returnCode = null;
                // Model takes priority over both codes, and Iata over Icao. For example, Model
                // null, Iata "XYZ" and Icao "ABCD" yields "XYZ".
                if (!string.IsNullOrWhiteSpace(this.Model))
                    returnCode = this.Model;
                else if (!string.IsNullOrWhiteSpace(this.Iata))
                    returnCode = this.Iata;
                else if (!string.IsNullOrWhiteSpace(this.Icao))
                    returnCode = this.Icao;

                // Null here means no model or code of any kind is set.
                return returnCode;
            }
        }

        /// <summary>
        /// Compound property built from firstly <see cref="Name"/>, <see cref="DefaultName"/> and thereafter <see cref="Iata"/> and finally <see cref="Icao"/> as supplemental information, such as "SR22 (A03NF)" If only one name is available the <see cref="ModelCode"/> property can be used to retrieve any additional information without repeating the name (such as using "SR22" as the name and "A03NF" for the supplemental info).
        /// </summary>
        public string NameAndCode
        {
            // Picks a display name from Name, then DefaultName, and appends one code in
            // parentheses, preferring Iata over Icao. Name "Alpha" with Iata "XYZ" gives "Alpha
            // (XYZ)". With Iata blank and Icao "ABCD", it gives "Alpha (ABCD)". With no usable
            // name, the bare code is returned without parentheses. When all four values are blank,
            // the result is null.
            get
            {
                // Stays null unless a name or code below is non-blank.
                string returnName = null;
                // Name takes priority over DefaultName; whitespace-only counts as missing.
                if (!string.IsNullOrWhiteSpace(this.Name))
                    returnName = this.Name;
                else if (!string.IsNullOrWhiteSpace(this.DefaultName))
                    returnName = this.DefaultName;

                // returnName is only ever assigned a non-blank value above, so this check amounts
                // to a test for whether any name was found.
                if (!string.IsNullOrWhiteSpace(returnName))
                {
                    // Only one code is ever appended: Icao is used only when Iata is null, empty
                    // or whitespace.
                    if (!string.IsNullOrWhiteSpace(this.Iata))
                        returnName = string.Format("{0} ({1})", returnName, this.Iata);
                    else if (!string.IsNullOrWhiteSpace(this.Icao))
                        returnName = string.Format("{0} ({1})", returnName, this.Icao);
                }
                else if (!string.IsNullOrWhiteSpace(this.Iata))
                    returnName = this.Iata;
                else if (!string.IsNullOrWhiteSpace(this.Icao))
                    returnName = this.Icao;

                // Null only when Name, DefaultName, Iata and Icao are all null, empty or
                // whitespace.
                return returnName;
            }
        }

        /// <summary>
        /// Equality rests on EquipmentID alone, so two records with the same ID but different names
        /// or performance figures compare equal. Changing EquipmentID while an instance sits in a
        /// hashed collection leaves it under its old hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as cast turns null, or any object that is not an Equipment, into null, which the
            // typed overload reports as unequal.
            return this.Equals(obj as Equipment);
        }
        
        /// <summary>
        /// Tests equality of an <see cref="Equipment"/> object
        /// </summary>
        /// <param name="equipment">Object to test</param>
        /// <returns>True if the ids match</returns>
        public bool Equals(Equipment equipment)
        {
            //reference equality check
            if (Object.ReferenceEquals(equipment, null))
                return false;

            // Same-instance shortcut; it also ensures an object always equals itself. After this,
            // the exact runtime types must match, so a derived type never equals a base Equipment
            // that has the same ID.
            if (Object.ReferenceEquals(this, equipment))
                return true;

            // Check if both are the same type
            if (this.GetType() != equipment.GetType())
                return false;

            // same type - check internal reference (id) for equality
            return this.EquipmentID == equipment.EquipmentID;
        }

        /// <summary>
        /// The hash uses only EquipmentID so it stays consistent with Equals; anything added to the
        /// equality test must also be reflected here. The product is taken in the default unchecked
        /// context, so large IDs wrap, and the low 16 bits are always zero. For example, ID 3 gives
        /// 196608, while IDs 1 and 65537 both give 65536 and share a bucket.
        /// </summary>
        public override int GetHashCode()
        {
            // We specified the id to be unique
            return this.EquipmentID * 65536;
        }

        /// <summary>
        /// Null is tested with ReferenceEquals rather than ==, because == here would call this
        /// operator again and recurse without end. Two null operands compare equal, and a null left
        /// operand against a non-null right operand compares unequal.
        /// </summary>
        public static bool operator ==(Equipment lhs, Equipment rhs)
        {
            // Check for null
            if (Object.ReferenceEquals(lhs, null))
                return Object.ReferenceEquals(rhs, null);

            // The left operand is known to be non-null at this point. The compile-time type of rhs
            // selects the Equals(Equipment) overload, which returns false when rhs is null.
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Defined as the negation of == so the two operators can never disagree; any change to
        /// equality belongs in Equals, not here.
        /// </summary>
        public static bool operator !=(Equipment lhs, Equipment rhs)
        {
            return !(lhs == rhs);
        }
    }
}
