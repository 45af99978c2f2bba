// Stands in for TimeZoneInfo.HasIanaId, TryConvertWindowsIdToIanaId and TryConvertIanaIdToWindowsId
// (.NET 6+), missing from net48: the TimeZoneConverter package holds the mapping. On Mono the ids are IANA ones.
using TimeZoneConverter;

namespace System;

internal static class TimeZoneIana
{
    extension(TimeZoneInfo zone)
    {
        public bool HasIanaId => TZConvert.KnownIanaTimeZoneNames.Contains(zone.Id);
    }

    extension(TimeZoneInfo)
    {
        public static bool TryConvertWindowsIdToIanaId(string windowsId, out string? ianaId) =>
            TZConvert.TryWindowsToIana(windowsId, out ianaId);

        public static bool TryConvertIanaIdToWindowsId(string ianaId, out string? windowsId) =>
            TZConvert.TryIanaToWindows(ianaId, out windowsId);
    }
}
