namespace Valnovik.Common;

/// Where a product keeps its files for the user running it.
public sealed class AppPaths
{
    private AppPaths(string localDataDir) => LocalDataDir = localDataDir;

    public static AppPaths ForCurrentUser(ProductInfo product) =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product.DisplayName));

    /// Local application data: caches and unpacked files that stay on this machine.
    public string LocalDataDir { get; }
}

public static class FileOps
{
    /// Deletes a folder and everything in it, read-only files included.
    public static void DeleteFolder(string path)
    {
        foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(path, true);
    }
}

/// Unpacking an embedded payload: entries are relative paths with backslashes.
public static class PayloadInstaller
{
    /// A relative path with no root, no drive letter and no <c>..</c> step.
    public static bool IsSafeRelativePath(string relative) =>
        relative.Length > 0 && !relative.StartsWith("\\") && !relative.StartsWith("/") && !relative.Contains(':')
        && relative.Split('\\', '/').All(part => part != "..");

    /// The file the relative path names under <paramref name="root"/>; throws where it would leave the root.
    public static string ResolveInside(string root, string relative)
    {
        string top = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(top, relative.Replace('\\', Path.DirectorySeparatorChar)));
        return full.StartsWith(top, StringComparison.Ordinal) ? full : throw new IOException($"\"{relative}\" leaves the folder it is unpacked into.");
    }
}
