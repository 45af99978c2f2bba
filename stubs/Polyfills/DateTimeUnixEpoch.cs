// Stands in for DateTime.UnixEpoch (.NET Core 2.1+), missing from net48.
namespace System;

internal static class DateTimeUnixEpoch
{
    extension(DateTime)
    {
        public static DateTime UnixEpoch => new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
