// Stand-in for System.Windows.Forms.TaskDialog (.NET 5+ WinForms, over Windows' comctl32 task dialog), which net48 and Mono lack:
// a plain WinForms dialog with the heading in bold, the text and one button per TaskDialogButton.
using System.Collections.ObjectModel;

namespace System.Windows.Forms;

/// <summary>Shows a task dialog page and returns the button pressed.</summary>
public static class TaskDialog
{
    /// <summary>Owned by <paramref name="owner"/>, which may not be null.</summary>
    public static TaskDialogButton ShowDialog(IWin32Window owner, TaskDialogPage page, TaskDialogStartupLocation startupLocation = TaskDialogStartupLocation.CenterOwner) =>
        Show(owner ?? throw new ArgumentNullException(nameof(owner)), page, startupLocation);

    /// <summary>With no owner of its own.</summary>
    public static TaskDialogButton ShowDialog(TaskDialogPage page, TaskDialogStartupLocation startupLocation = TaskDialogStartupLocation.CenterOwner) =>
        Show(null, page, startupLocation);

    private static TaskDialogButton Show(IWin32Window? owner, TaskDialogPage page, TaskDialogStartupLocation startupLocation)
    {
        TaskDialogButton? picked = null;
        using Form form = new()
        {
            Text = page.Caption,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ShowInTaskbar = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(12),
            StartPosition = startupLocation == TaskDialogStartupLocation.CenterOwner && owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen,
        };
        TableLayoutPanel grid = new() { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
        if (page.Icon != null)
            grid.Controls.Add(new PictureBox { Image = page.Icon.Icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 12, 0) }, 0, 0);
        Label heading = new() { Text = page.Heading, UseMnemonic = false, AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(0, 0, 0, 8) };
        heading.Font = new Font(heading.Font.FontFamily, heading.Font.Size * 1.25f, FontStyle.Bold);
        grid.Controls.Add(heading, 1, 0);
        grid.Controls.Add(new Label { Text = page.Text, UseMnemonic = false, AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(0, 0, 0, 12) }, 1, 1);
        FlowLayoutPanel buttons = new() { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
        foreach (TaskDialogButton b in page.Buttons.Reverse())
        {
            Button button = new() { Text = b.Text, Enabled = b.Enabled, AutoSize = true, MinimumSize = new Size(80, 0) };
            button.Click += (_, _) =>
            {
                if (!b.AllowCloseDialog) return;
                picked = b;
                form.Close();
            };
            buttons.Controls.Add(button);
            if (b == TaskDialogButton.Cancel) form.CancelButton = button;
        }
        grid.Controls.Add(buttons, 0, 2);
        grid.SetColumnSpan(buttons, 2);
        form.Controls.Add(grid);
        form.ShowDialog(owner);
        return picked ?? TaskDialogButton.Cancel;
    }
}

/// <summary>What a task dialog shows.</summary>
public sealed class TaskDialogPage
{
    public string? Caption { get; set; }
    public string? Heading { get; set; }
    public string? Text { get; set; }
    public TaskDialogIcon? Icon { get; set; }
    public TaskDialogButtonCollection Buttons { get; } = new();
}

public sealed class TaskDialogButtonCollection : Collection<TaskDialogButton> { }

/// <summary>A button of a task dialog; the dialog returns the one pressed (Cancel when it is closed otherwise).</summary>
public sealed class TaskDialogButton(string text, bool enabled = true, bool allowCloseDialog = true)
{
    public static TaskDialogButton Cancel { get; } = new("Cancel");

    public string Text { get; set; } = text;
    public bool Enabled { get; set; } = enabled;
    public bool AllowCloseDialog { get; set; } = allowCloseDialog;
}

/// <summary>The icon shown beside the heading.</summary>
public sealed class TaskDialogIcon
{
    private TaskDialogIcon(Icon icon) => Icon = icon;

    internal Icon Icon { get; }

    public static TaskDialogIcon Information { get; } = new(SystemIcons.Information);
    public static TaskDialogIcon Warning { get; } = new(SystemIcons.Warning);
}

public enum TaskDialogStartupLocation { CenterScreen, CenterOwner }
