namespace Valnovik.Common;

/// Right-to-left text: boxes that turn to the direction of what is typed in them.
public static class RtlText
{
    /// The direction of the first letter with one (Hebrew, Arabic, Syriac, Thaana, N'Ko … are right to left).
    public static TextFlow Flow(string? text)
    {
        foreach (char c in text ?? "")
        {
            if (c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF') return TextFlow.RightToLeft;
            if (char.IsLetter(c)) return TextFlow.LeftToRight;
        }
        return TextFlow.Neutral;
    }

    /// Keeps the box right to left while its text is in a right-to-left script.
    public static void Follow(TextBox box)
    {
        void Update()
        {
            var flow = Flow(box.Text);
            if (flow != TextFlow.Neutral) box.RightToLeft = flow == TextFlow.RightToLeft ? RightToLeft.Yes : RightToLeft.No;
        }
        box.TextChanged += (_, _) => Update();
        Update();
    }
}
