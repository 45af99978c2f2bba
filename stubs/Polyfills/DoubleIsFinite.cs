// Stands in for double.IsFinite (.NET Core 3.0+), missing from net48.
namespace System;

internal static class DoubleIsFinite
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }
}
