using Valnovik.Common;

namespace PriraLor.Core;

/// <summary>How a note's text reads.</summary>
public static class NoteText
{
    /// <summary>True when the first letter with a direction is of a right-to-left script (Hebrew, Arabic …).</summary>
    public static bool IsRightToLeft(string? text) => RtlText.Flow(text) == TextFlow.RightToLeft;
}
