using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using NodaTime.TimeZones;

namespace SharedCode.Utilities {
    /// <summary>
    /// IANA timezones to Windows timezones.
    /// Conversion for zones which aren't supported are put in CatchFailedIanaConversions.
    /// </summary>
    public class TimeZoneMapper {
        /// <summary>
        /// Converts an IANA time zone id to the matching Windows Time zone info.
        /// </summary>
        public static TimeZoneInfo IanaToWindows (string ianaZoneId) {
            // Custom zones are checked first so an id with a hand-built zone never reaches the
            // generic mapping, even if that mapping later starts resolving it.
            TimeZoneInfo windowsTimeZoneInfo = CatchFailedIanaConversions(ianaZoneId);
            if (windowsTimeZoneInfo != null) {
                return windowsTimeZoneInfo;
            }

            string windowsZoneId = IanaIdToWindowsId(ianaZoneId);

            // Null when no Windows id was found; FindSystemTimeZoneById is only called with a real
            // id, so unmapped zones return null instead of throwing.
            if (windowsZoneId != null) {
                windowsTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(windowsZoneId);
            }

            return windowsTimeZoneInfo;
        }

        /// <summary>
        /// Returns null for any id not listed here, which tells the caller to fall back to the
        /// generic mapping. Each branch either reuses a neighbouring zone or builds a fixed-offset
        /// zone.
        /// </summary>
        private static TimeZoneInfo CatchFailedIanaConversions (string ianaZoneId) {
            TimeZoneInfo windowsTimeZoneInfo = null;
            // Mapping failed for IANA Asia/Famagusta, using Asia/Nicosia info.
            if (ianaZoneId == "Asia/Famagusta") {
                // Reuses Nicosia's adjustment rules so daylight saving follows the same
                // transitions, while the custom zone keeps its own Famagusta names.
                TimeZoneInfo _asiaNicosiaZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("Asia/Nicosia"));

                string standardName = $"(GMT+02:00) Asia/Famagusta";
                string daylightName = "Famagusta Time";
                string dstDaylightName = "Famagusta Dst Time";
                TimeSpan offset = new TimeSpan(2, 0, 0);
                // The first argument is the id of the custom zone, so the id is "Famagusta Time",
                // not the IANA id.
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName, dstDaylightName, _asiaNicosiaZoneInfo.GetAdjustmentRules());
            }
            // Mapping failed for IANA Asia/Atyrau, using Asia/Aqtobe info.
            if (ianaZoneId == "Asia/Atyrau") {
                // Returned as the Aqtobe system zone itself, so its Id and display name are
                // Aqtobe's, not Atyrau's.
                windowsTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("Asia/Aqtobe"));
            }
            // Mapping failed for IANA Europe/Saratov, using a custom time zone without daylight saving.
            if (ianaZoneId == "Europe/Saratov") {
                string standardName = $"(GMT+04:00) Europe/Saratov";
                string daylightName = "Saratov Time";
                TimeSpan offset = new TimeSpan(4, 0, 0);
                // No adjustment rules are passed, so this zone stays at +4:00 all year.
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName);
            }
            // Mapping failed for IANA Pacific/Marquesas, using a custom time zone without daylight saving.
            if (ianaZoneId == "Pacific/Marquesas") {
                string standardName = $"(GMT-09:30) Pacific/Marquesas";
                string daylightName = "Marquesas Time";
                // Both parts must be negative: new TimeSpan(-9, 30, 0) would give -8:30, not
                // -9:30.
                TimeSpan offset = new TimeSpan(-9, -30, 0);
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName);
            }
            // Mapping failed for IANA Asia/Gaza, using Asia/Jerusalem info.
            if (ianaZoneId == "Asia/Gaza") {
                TimeZoneInfo _asiaJerusalemZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("Asia/Jerusalem"));

                string standardName = $"(GMT+2:00) Asia/Gaza";
                string daylightName = "Gaza Time";
                string dstDaylightName = "Gaza Dst Time";
                TimeSpan offset = new TimeSpan(2, 0, 0);
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName, dstDaylightName, _asiaJerusalemZoneInfo.GetAdjustmentRules());
            }
            // Mapping failed for IANA Pacific/Chatham, using Pacific/Auckland info.
            if (ianaZoneId == "Pacific/Chatham") {
                TimeZoneInfo _pacificAucklandZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("Pacific/Auckland"));

                string standardName = $"(GMT+12:45) Pacific/Chatham";
                string daylightName = "Chatham Time";
                string dstDaylightName = "Chatham Dst Time";
                TimeSpan offset = new TimeSpan(12, 45, 0);
                // Auckland's rules shift Chatham by the same daylight saving hour, on the same
                // dates, on top of its +12:45 base.
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName, dstDaylightName, _pacificAucklandZoneInfo.GetAdjustmentRules());
            }
            // Mapping failed for IANA Pacific/Gambier, using a custom time zone without daylight saving.
            if (ianaZoneId == "Pacific/Gambier") {
                string standardName = $"(GMT-09:00) Pacific/Gambier";
                string daylightName = "Gambier Time";
                TimeSpan offset = new TimeSpan(-9, 0, 0);
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName);
            }
            // Mapping failed for IANA America/Adak, using America/Nome info.
            if (ianaZoneId == "America/Adak") {
                TimeZoneInfo _americaNomeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("America/Nome"));

                string standardName = $"(GMT-10:00) America/Adak";
                string daylightName = "Adak Time";
                string dstDaylightName = "Adak Dst Time";
                TimeSpan offset = new TimeSpan(-10, 0, 0);
                // Nome's rules supply the daylight saving dates; the base offset here is -10:00,
                // so summer time is -9:00.
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName, dstDaylightName, _americaNomeZoneInfo.GetAdjustmentRules());
            }
            // Mapping failed for IANA America/Miquelon, using America/New_York info.
            if (ianaZoneId == "America/Miquelon") {
                TimeZoneInfo _americaNewYorkZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(IanaIdToWindowsId("America/New_York"));

                string standardName = $"(GMT-3:00) America/Miquelon";
                string daylightName = "Miquelon Time";
                string dstDaylightName = "Miquelon Dst Time";
                TimeSpan offset = new TimeSpan(-3, 0, 0);
                // New York's rules supply the transition dates, applied to a -3:00 base, so summer
                // time is -2:00.
                windowsTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(daylightName, offset, standardName, daylightName, dstDaylightName, _americaNewYorkZoneInfo.GetAdjustmentRules());
            }

            return windowsTimeZoneInfo;
        }

        /// <summary>
        /// Returns null when no Windows zone lists any alias or canonical form of the id among its
        /// tzdb ids.
        /// </summary>
        private static string IanaIdToWindowsId (string ianaZoneId) {
            // Handle known non-matching Etc ids.
            if (new[] { "Etc/UTC", "Etc/UCT", "Etc/GMT" }.Contains(ianaZoneId, StringComparer.Ordinal)) {
                // These ids are matched by exact, case-sensitive comparison and map straight to
                // "UTC".
                return "UTC";
            }

            var tzdbDateTimeZoneSource = TzdbDateTimeZoneSource.Default;

            // Invert map: IANA links to canonical Zone.tab name
            var regionNames = tzdbDateTimeZoneSource.CanonicalIdMap
                .Where(x => x.Value.Equals(ianaZoneId, StringComparison.Ordinal))
                .Select(x => x.Key);
            // All candidates: aliases and canonical name
            IEnumerable<string> possibleZones = tzdbDateTimeZoneSource.CanonicalIdMap.ContainsKey(ianaZoneId) ?
                regionNames.Concat(new[] { tzdbDateTimeZoneSource.CanonicalIdMap[ianaZoneId], ianaZoneId }) :
                regionNames;

            // Every tzdb id of each map entry is compared, so a zone listed after another one in
            // its entry, such as America/Nome, is found too.
            var mapZone = tzdbDateTimeZoneSource.WindowsMapping.MapZones.FirstOrDefault(mz => mz.TzdbIds.Any(id => possibleZones.Contains(id)));
            if (mapZone == null) {
                return null;
            }
            return mapZone.WindowsId;
        }
    }
}
