using System.ComponentModel;
using System.Diagnostics;

namespace Valnovik.Common;

public static class Browser
{
    /// Opens the address in the system's browser; a note where there is none.
    public static void Open(string url, IWin32Window? owner)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            ValnovikDialogs.Note(owner, "Browser", "The browser could not be opened", url + "\n\n" + e.Message, TaskDialogIcon.Warning);
        }
    }
}
