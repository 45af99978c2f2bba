using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using ElbeTra;

// Windows are made one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriraLor.Tests;

/// <summary>Builds the window as Program does, with its settings and data in a folder of the test run's own,
/// and reaches the private page methods and fields the window joins.</summary>
internal static class WindowTestKit
{
    /// <summary>A fresh folder for ApplicationData and LocalApplicationData (Mono reads the XDG variables), set
    /// before anything reads <c>Program.Settings</c>.</summary>
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "priralor-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A module initializer runs before any test code, so the variables are in place before the
    /// settings path is first worked out.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnFolders()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
    }

    /// <summary>The window as Program makes it, made on the tests' UI thread.</summary>
    public static MainForm NewWindow() => OnUiThread(() => new MainForm());

    private static Thread? _uiThread;
    private static readonly BlockingCollection<Action> UiWork = StartUiThread();

    private static BlockingCollection<Action> StartUiThread()
    {
        var work = new BlockingCollection<Action>();
        // A background thread, so the run can exit while it still waits for work.
        _uiThread = new Thread(() => { foreach (var job in work.GetConsumingEnumerable()) job(); }) { IsBackground = true };
        // WinForms and the clipboard need a single-threaded apartment.
        _uiThread.SetApartmentState(ApartmentState.STA);
        _uiThread.Start();
        return work;
    }

    /// <summary>Runs a test's body on the one thread every window of the run is made on: Mono's WinForms posts the
    /// windows' await continuations to the thread that made its first synchronization context, and xunit runs tests
    /// on several threads.</summary>
    public static void OnUiThread(Action body)
    {
        // A call already on the UI thread runs inline. Queuing it would deadlock, since that
        // thread would wait on itself.
        if (Thread.CurrentThread == _uiThread)
        {
            body();
            return;
        }
        ExceptionDispatchInfo? failure = null;
        using var done = new ManualResetEventSlim();
        UiWork.Add(() =>
        {
            try { body(); }
            catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
            finally { done.Set(); }
        });
        done.Wait();
        // Rethrown on the test's own thread with its original stack trace.
        failure?.Throw();
    }

    public static T OnUiThread<T>(Func<T> body)
    {
        // Overwritten before it is returned. If the body throws, OnUiThread throws before this
        // value is used.
        T result = default!;
        OnUiThread(() => { result = body(); });
        return result;
    }

    /// <summary>Calls a private member of the window (a page method or helper) and returns what it gives.</summary>
    public static T Call<T>(MainForm form, string method, params object?[] args) =>
        (T)typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(form, args)!;

    /// <summary>A private field or property of the window.</summary>
    public static T Get<T>(MainForm form, string name) =>
        (T)(typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form)
            ?? typeof(MainForm).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form)!);

    /// <summary>Every control under <paramref name="root"/>, depth first.</summary>
    public static IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// First throws when nothing matches, which fails the test.
    /// </summary>
    public static T Find<T>(Control root, Func<T, bool> match) where T : Control => All(root).OfType<T>().First(match);
}
