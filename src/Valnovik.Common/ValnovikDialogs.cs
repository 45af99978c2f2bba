/*
 * Shows a task dialog with caption, heading, text, icon and one OK button, centred over the owner
 * window when given, otherwise shown without one.
 */
namespace Valnovik.Common;

public static class ValnovikDialogs
{
    /// A message with a heading and one OK button.
    public static void Note(IWin32Window? owner, string caption, string heading, string text, TaskDialogIcon icon)
    {
        var page = new TaskDialogPage { Caption = caption, Heading = heading, Text = text, Icon = icon, Buttons = { new TaskDialogButton("OK", true, true) } };
        if (owner is null) TaskDialog.ShowDialog(page);
        else TaskDialog.ShowDialog(owner, page, TaskDialogStartupLocation.CenterOwner);
    }
}
