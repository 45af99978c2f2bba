/*
 * Finds the folder that holds the web content and caches it after the first lookup of Web. It uses
 * the program's own folder when that ships web/index.html; otherwise it uses a per-version folder
 * under local data, into which the embedded payload.zip is unpacked once.
 */
using System.IO.Compression;
using Valnovik.Common;

namespace ElbeTra;

/// <summary>Where the web content lives: beside the program, or unpacked once per version from the embedded payload.</summary>
internal static class Runtime
{
    public static readonly AppPaths Paths = AppPaths.ForCurrentUser(Program.Product);

    private static string? _root;

    public static string Web => Path.Combine(_root ??= FindRoot(), "web");

    private static string FindRoot()
    {
        string baseDir = AppContext.BaseDirectory;
        if (File.Exists(Path.Combine(baseDir, "web", "index.html"))) return baseDir;

        string run = Path.Combine(Paths.LocalDataDir, "run-" + Program.Product.Version);
        string marker = Path.Combine(run, "unpacked.txt");
        // The marker is written only after every entry is extracted, so an interrupted unpack
        // leaves no marker and is redone into a cleared folder on the next start.
        if (File.Exists(marker)) return run;

        using var payload = typeof(Runtime).Assembly.GetManifestResourceStream("payload.zip");
        // Without an embedded payload, the program folder is returned even though it lacks the
        // content.
        if (payload == null) return baseDir;

        if (Directory.Exists(run)) FileOps.DeleteFolder(run);
        Directory.CreateDirectory(run);
        using (var zip = new ZipArchive(payload, ZipArchiveMode.Read))
        {
            foreach (var entry in zip.Entries)
            {
                string relative = entry.FullName.Replace('/', '\\');
                // Entries rejected by IsSafeRelativePath are skipped, and so are folder entries,
                // whose names end in a separator.
                if (!PayloadInstaller.IsSafeRelativePath(relative) || relative.EndsWith('\\')) continue;
                string target = PayloadInstaller.ResolveInside(run, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                entry.ExtractToFile(target, true);
            }
        }
        File.WriteAllText(marker, Program.Product.Version);
        return run;
    }
}
