// Stand-in for TextBox.PlaceholderText (.NET Core 3.0+ WinForms, drawn by Windows' edit control), which net48 and Mono lack:
// a grey label inside the box, hidden while the box has text.
using System.Runtime.CompilerServices;

namespace System.Windows.Forms;

public static class TextBoxPlaceholder
{
    private static readonly ConditionalWeakTable<TextBox, Label> Hints = new();

    extension(TextBox box)
    {
        /// <summary>The grey hint shown while the box is empty.</summary>
        public string PlaceholderText
        {
            get => Hints.TryGetValue(box, out Label? hint) ? hint.Text : "";
            set => Hint(box).Text = value;
        }
    }

    private static Label Hint(TextBox box)
    {
        if (Hints.TryGetValue(box, out Label? hint)) return hint;
        hint = new Label { AutoSize = true, ForeColor = SystemColors.GrayText, Location = new Point(1, 1), Cursor = Cursors.IBeam, Visible = box.TextLength == 0 };
        hint.Click += (_, _) => box.Focus();
        box.TextChanged += (_, _) => hint.Visible = box.TextLength == 0;
        box.Controls.Add(hint);
        Hints.Add(box, hint);
        return hint;
    }
}
