// Stand-in for Microsoft Edge WebView2 (Microsoft.Web.WebView2.Core and .WinForms), a browser engine that needs Windows and Edge.
// It runs no script: Navigate asks WebResourceRequested for a filtered address and shows the response as text, the scripts
// the program runs are logged, and the page's side (postMessage) is a box and a button that raise WebMessageReceived.
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>The browser control: the page's response, the scripts run, and a box to post messages as the page would.</summary>
    public class WebView2 : Control
    {
        internal readonly TextBox Page = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        internal readonly TextBox Log = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox _message = new() { Dock = DockStyle.Fill, PlaceholderText = "{\"cmd\":\"ready\"}" };

        public WebView2()
        {
            TableLayoutPanel grid = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            foreach (SizeType t in new[] { SizeType.AutoSize, SizeType.Percent, SizeType.AutoSize, SizeType.Percent, SizeType.AutoSize })
                grid.RowStyles.Add(new RowStyle(t, 50));
            void add(Control c, int row) { grid.Controls.Add(c, 0, row); grid.SetColumnSpan(c, 2); }
            add(new Label { Text = "WebView2 stand-in - the page's response (its scripts are not run):", AutoSize = true }, 0);
            add(Page, 1);
            add(new Label { Text = "Scripts the program ran:", AutoSize = true }, 2);
            add(Log, 3);
            Button post = new() { Text = "Post message", AutoSize = true };
            post.Click += (_, _) => CoreWebView2?.PostFromPage(_message.Text);
            grid.Controls.Add(_message, 0, 4);
            grid.Controls.Add(post, 1, 4);
            Controls.Add(grid);
        }

        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }

        public CoreWebView2? CoreWebView2 { get; private set; }

        /// <summary>
        /// Unlike the real control, which starts the browser asynchronously and leaves CoreWebView2
        /// null until the task finishes, this stub sets CoreWebView2 before returning and hands
        /// back an already completed task.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(this, environment ?? new CoreWebView2Environment());
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    using Microsoft.Web.WebView2.WinForms;

    /// <summary>The browser's environment: here the stand-in itself is the runtime, so it is always found.</summary>
    public sealed class CoreWebView2Environment
    {
        /// <summary>
        /// Both folder arguments are ignored here, whereas the real method uses them to find the
        /// runtime and the user data folder, and fails with WebView2RuntimeNotFoundException when
        /// no runtime is found.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null) =>
            Task.FromResult(new CoreWebView2Environment());

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers) =>
            new(content, statusCode, reasonPhrase, headers);
    }

    public sealed class CoreWebView2
    {
        private readonly WebView2 _view;
        private readonly List<Regex> _filters = [];
        private readonly List<string> _scripts = [], _documentScripts = [];
        private string? _source;

        internal CoreWebView2(WebView2 view, CoreWebView2Environment environment) => (_view, Environment) = (view, environment);

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The scripts the program ran with ExecuteScriptAsync, in order.</summary>
        public IReadOnlyList<string> Scripts => _scripts;
        /// <summary>The scripts the program added to run when a document is created.</summary>
        public IReadOnlyList<string> DocumentScripts => _documentScripts;
        /// <summary>The last navigation (request and response shown); done when the page box shows the response.</summary>
        public Task Loading { get; private set; } = Task.CompletedTask;
        /// <summary>What the page box shows.</summary>
        public string PageText => _view.Page.Text;

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
#pragma warning disable CS0067 // a page that opens windows, and a browser process that fails, are not played by the stand-in
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;
#pragma warning restore CS0067

        /// <summary>
        /// Only the address is matched, with each * standing for any run of characters and case
        /// ignored; resourceContext and requestSourceKinds are ignored, unlike the real filter,
        /// which also matches on them.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext, CoreWebView2WebResourceRequestSourceKinds requestSourceKinds) =>
            _filters.Add(new Regex("^" + Regex.Escape(uri).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase));

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            _documentScripts.Add(javaScript);
            AppendLog("on document created: " + javaScript);
            // The script is only recorded and is never run on any document, unlike the real
            // browser.
            return Task.FromResult(_documentScripts.Count.ToString());
        }

        /// <summary>Logs the script; the stand-in runs none, so the result is JSON null.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            _scripts.Add(javaScript);
            AppendLog(javaScript);
            // The real method resolves to the script's result as JSON; this stub always gives
            // "null".
            return Task.FromResult("null");
        }

        public void Navigate(string uri)
        {
            CoreWebView2NavigationStartingEventArgs starting = new(uri);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel) return;
            _source = uri;
            Loading = LoadAsync(uri);
        }

        public void Reload()
        {
            if (_source != null) Navigate(_source);
        }

        /// <summary>What the page's window.chrome.webview.postMessage(json) would raise.</summary>
        public void PostFromPage(string json) => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));

        private async Task LoadAsync(string uri)
        {
            _view.Page.Text = "Loading " + uri;
            if (!_filters.Any(f => f.IsMatch(uri)))
            {
                _view.Page.Text = uri + "\r\n\r\n(no WebResourceRequested filter for this address: the stand-in reaches no network)";
                return;
            }
            CoreWebView2WebResourceRequestedEventArgs e = new(new CoreWebView2WebResourceRequest(uri));
            WebResourceRequested?.Invoke(this, e);
            if (e.Deferral != null) await e.Deferral.Completed;
            CoreWebView2WebResourceResponse? r = e.Response;
            if (r == null) { _view.Page.Text = uri + "\r\n\r\n(no response)"; return; }
            // The body is always read as UTF-8, whatever charset the response headers name.
            string body = new StreamReader(r.Content, Encoding.UTF8).ReadToEnd();
            _view.Page.Text = $"{uri}\r\n{r.StatusCode} {r.ReasonPhrase}\r\n{r.Headers.Replace("\r\n", "\n").Replace("\n", "\r\n")}\r\n\r\n{body.Replace("\r\n", "\n").Replace("\n", "\r\n")}";
        }

        private void AppendLog(string line) => _view.Log.AppendText(line + "\r\n");
    }

    /// <summary>The browser's settings (kept, not acted on by the stand-in).</summary>
    public sealed class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool IsGeneralAutofillEnabled { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; } = true;
    }

    public sealed class CoreWebView2WebResourceRequest(string uri)
    {
        public string Uri { get; } = uri;
    }

    public sealed class CoreWebView2WebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
    {
        public Stream Content { get; } = content;
        public int StatusCode { get; } = statusCode;
        public string ReasonPhrase { get; } = reasonPhrase;
        public string Headers { get; } = headers;
    }

    public sealed class CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request) : EventArgs
    {
        internal CoreWebView2Deferral? Deferral;

        public CoreWebView2WebResourceRequest Request { get; } = request;
        public CoreWebView2WebResourceResponse? Response { get; set; }

        public CoreWebView2Deferral GetDeferral() => Deferral ??= new CoreWebView2Deferral();
    }

    /// <summary>Holds the response back until Complete is called.</summary>
    public sealed class CoreWebView2Deferral
    {
        private readonly TaskCompletionSource<bool> _done = new();

        internal Task Completed => _done.Task;

        public void Complete() => _done.TrySetResult(true);
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson) : EventArgs
    {
        public string WebMessageAsJson { get; } = webMessageAsJson;
    }

    public sealed class CoreWebView2NavigationStartingEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Cancel { get; set; }
    }

    public sealed class CoreWebView2NewWindowRequestedEventArgs(string uri) : EventArgs
    {
        public string Uri { get; } = uri;
        public bool Handled { get; set; }
    }

    public sealed class CoreWebView2ProcessFailedEventArgs : EventArgs { }

    public enum CoreWebView2WebResourceContext { All }

    [Flags]
    public enum CoreWebView2WebResourceRequestSourceKinds { None = 0, Document = 1, SharedWorker = 2, ServiceWorker = 4, All = -1 }

    /// <summary>Thrown on Windows when the Edge WebView2 runtime is not installed; the stand-in is always there.</summary>
    public sealed class WebView2RuntimeNotFoundException(string message) : Exception(message);
}
