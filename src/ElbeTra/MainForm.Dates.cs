using PriraLor.Core;

namespace ElbeTra;

/// <summary>What the Dates and Time tabs share: the weekend picker and the way a span is written.</summary>
internal sealed partial class MainForm
{
    /// <summary>Raised when a weekend picker changes the saved preset.</summary>
    private event Action? WeekendChanged;

    /// <summary>A picker of the weekend presets, showing and saving the settings' preset; every picker follows a change.</summary>
    private ComboBox WeekendBox()
    {
        var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
        foreach (var preset in WeekendRule.Presets) box.Items.Add(preset.Name);
        int Saved() => Math.Max(0, WeekendRule.Presets.ToList().FindIndex(p => p.Id == _s.Weekend));
        box.SelectedIndex = Saved();
        box.SelectedIndexChanged += (_, _) =>
        {
            if (WeekendRule.Presets[box.SelectedIndex].Id == _s.Weekend) return;
            _s.Weekend = WeekendRule.Presets[box.SelectedIndex].Id;
            WeekendChanged?.Invoke();
        };
        WeekendChanged += () => box.SelectedIndex = Saved();
        return box;
    }

    /// <summary>A span as days, hours, minutes and seconds.</summary>
    private static string Describe(TimeSpan span) => DateMath.Dhms((long)Math.Round(span.TotalSeconds));
}
