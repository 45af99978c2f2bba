/*
 * Builds three parts of the main window: editable grid blocks for tables kept in notes, percentage
 * tools whose results update as they are typed, and the Teller, a web app hosted in WebView2.
 * Table blocks report edits through NoteChanged and copy themselves to the clipboard as
 * tab-separated text plus HTML. The Teller starts on Load: StartTellerAsync prepares the WebView2
 * environment, answers requests for the internal address from the bundled folder through ReadWeb,
 * injects window.TELLER_HOST and then navigates. The page talks back through web messages handled
 * by OnTellerMessage, and scripts sent to it wait in _tellerPending until it reports ready. A
 * global hotkey, registered when the window handle is created, brings the window forward and hands
 * the clipboard to the Teller.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Valnovik.Common;
using PriraLor.Core;
using Microsoft.Web.WebView2.Core;

namespace ElbeTra;

internal sealed partial class MainForm : Form
    {
        /// <summary>Tables kept in a note, rendered as grids.</summary>
        private Control TableBlock(List<List<string>> cells)
        {
            // The panel holds the toolbar and the grid at a fixed height of 160; it is what gets
            // added to and removed from the note.
            Panel panel = new() { Height = 160, Margin = new Padding(0, 6, 0, 6) };
            DataGridView grid = new()
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                ColumnHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells,
                Font = Mid,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                BorderStyle = BorderStyle.FixedSingle,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText,
                BackgroundColor = SystemColors.Window,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
            };
            grid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            // The column count is the length of the longest row, but at least one, so rows of 2, 4
            // and 3 cells give 4 columns.
            int width = Math.Max(1, cells.Max(r => r.Count));
            for (int i = 0; i < width; i++)
                grid.Columns.Add($"c{i}", "");
            foreach (List<string> row in cells)
                grid.Rows.Add(Enumerable.Range(0, width).Select(i => (object)(i < row.Count ? row[i] : "")).ToArray());

            // Type anywhere, or press E, to change a cell
            grid.CellValueChanged += (_, _) => NoteChanged();
            grid.RowHeightChanged += (_, _) => NoteChanged();
            grid.KeyDown += (_, e) =>
            {
                // E opens the current cell for editing with its text selected; the key press is
                // suppressed so no letter is typed into the cell.
                if (e.KeyCode == Keys.E && grid.CurrentCell != null)
                {
                    grid.BeginEdit(true);
                    e.Handled = e.SuppressKeyPress = true;
                }
            };

            ToolStrip bar = new() { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top, RenderMode = ToolStripRenderMode.System };
            // The new row's values are null; GridCells reads nulls back as empty strings.
            Button(bar, "+ Row", "Add a row below", () => { grid.Rows.Add(new object[width]); NoteChanged(); });
            Button(bar, "+ Column", "Add a column to the right", () => { grid.Columns.Add($"c{grid.Columns.Count}", ""); NoteChanged(); });
            // At least one row is always kept, and the row removed is the current one.
            Button(bar, "− Row", "Remove this row", () => { if (grid.CurrentRow != null && grid.Rows.Count > 1) { grid.Rows.Remove(grid.CurrentRow); NoteChanged(); } });
            // At least one column is always kept; the column removed is the one holding the
            // current cell.
            Button(bar, "− Column", "Remove this column", () => { if (grid.CurrentCell != null && grid.Columns.Count > 1) { grid.Columns.RemoveAt(grid.CurrentCell.ColumnIndex); NoteChanged(); } });
            // With no current cell the sort uses the first column; the first row stays in place as
            // a header.
            Button(bar, "Sort A→Z", "Sort the rows under the first by this column (numbers by value)", () => SortGrid(grid, grid.CurrentCell?.ColumnIndex ?? 0, false));
            Button(bar, "Sort Z→A", "Sort the rows under the first by this column, the other way", () => SortGrid(grid, grid.CurrentCell?.ColumnIndex ?? 0, true));
            Button(bar, "Copy table", "Copy as a table for Word, PowerPoint or Excel", () => CopyTable(GridCells(grid), null));
            // Nothing happens without a block container or unless the user answers Yes; the panel
            // is removed from the note and then disposed.
            Button(bar, "Delete table", "Remove this table from the note", () => { if (_blocks == null || MessageBox.Show(this, "Remove this table from the note?", Program.Product.DisplayName, MessageBoxButtons.YesNo) != DialogResult.Yes) return; _blocks.Controls.Remove(panel); panel.Dispose(); NoteChanged(); });

            panel.Controls.Add(grid);
            panel.Controls.Add(bar);
            // The panel carries its grid in Tag, so code that holds only the panel can reach the
            // cells.
            panel.Tag = grid;
            // Deferred to HandleCreated, so SquareTableCorner runs only once the grid has a window
            // handle.
            grid.HandleCreated += (_, _) => SquareTableCorner(grid);
            return panel;
        }

        private static List<List<string>> GridCells(DataGridView g)
        {
            // Each value is taken as a string, otherwise through ToString, otherwise empty; with
            // AllowUserToAddRows off there is no blank placeholder row to read.
            return g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string ?? c.Value?.ToString() ?? "").ToList()).ToList();
        }

        private static void SortGrid(DataGridView grid, int column, bool descending)
        {
            var cells = GridCells(grid);
            // Fewer than three rows means a header and at most one body row, so there is nothing
            // to reorder.
            if (cells.Count < 3) return;
            // Row 0 is treated as the header and left out; only the body is handed to
            // NoteTables.Sort.
            var body = NoteTables.Sort(cells.Skip(1).ToList(), column, descending);
            // Sorted values are written back starting at grid row 1, clipped to the grid's
            // columns; each assignment raises CellValueChanged, which marks the note changed.
            for (int r = 0; r < body.Count; r++)
                for (int c = 0; c < body[r].Count && c < grid.Columns.Count; c++)
                    grid.Rows[r + 1].Cells[c].Value = body[r][c];
        }

        /// <summary>Tables for the formulas - a word document, Excel and PowerPoint all paste them as tables.</summary>
        private static void CopyTable(IReadOnlyList<IReadOnlyList<string>> cells, string? caption = null)
        {
            DataObject data = new();
            // Plain text is rows joined by CRLF and cells by tabs, so [["a","b"],["1","2"]]
            // becomes "a\tb\r\n1\t2".
            data.SetText(string.Join("\r\n", cells.Select(r => string.Join("\t", r))));
            // The HTML format is what rich targets paste as a real table, with the caption when
            // one is given.
            data.SetData(DataFormats.Html, NoteTables.HtmlClipboard(cells, caption));
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// Returns null when Num.Parse cannot read the text.
        /// </summary>
        private static Dec? N(string s) => Num.Parse(s);

        /// <summary>
        /// Splits on commas, semicolons and plus signs, drops empty pieces and any piece Num.Parse
        /// rejects, so "1,2;x+3" gives 1, 2 and 3 when "x" does not parse.
        /// </summary>
        private static List<Dec> List(string s) => s.Split(new[] { ',', ';', '+' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Num.Parse(x)).Where(x => x != null).Select(x => x!.Value).ToList();

        /// <summary>Percentages, with the little and unusual formulas hidden behind their own panels.</summary>
        private Control BuildPercent()
        {
            // The left pane keeps its width when the window resizes; it lists the tools, and the
            // right pane shows the chosen one.
            SplitContainer split = new() { SplitterDistance = 220, FixedPanel = FixedPanel.Panel1 };
            ListBox tools = new() { Dock = DockStyle.Fill, Font = Mid, IntegralHeight = false };
            foreach (PercentTool tool in PercentTools) tools.Items.Add(tool.Title);
            split.Panel1.Controls.Add(tools);
            Panel host = new() { Dock = DockStyle.Fill };
            split.Panel2.Controls.Add(host);
            tools.SelectedIndexChanged += (_, _) =>
            {
                // The chosen tool is stored in settings so the same one is shown next time.
                _s.PercentTool = tools.SelectedIndex;
                // The old page is removed and disposed before the new one is built; ToList copies
                // the collection so removing does not disturb the loop.
                foreach (Control c in host.Controls.Cast<Control>().ToList()) { host.Controls.Remove(c); c.Dispose(); }
                // SelectedIndex is -1 when nothing is selected, which falls back to the first
                // tool.
                Control page = PercentPage(PercentTools[Math.Max(0, tools.SelectedIndex)]);
                page.Dock = DockStyle.Fill;
                host.Controls.Add(page);
            };
            // A stored index out of range is clamped into it; setting SelectedIndex raises the
            // handler above, which builds the first page.
            tools.SelectedIndex = Math.Clamp(_s.PercentTool, 0, PercentTools.Length - 1);
            return split;
        }

        /// <summary>One percent, or a less common one - its inputs and a result that updates as they are typed.</summary>
        private Control PercentPage(PercentTool tool)
        {
            // One number box per field, 160 wide, prefilled with the field's default.
            TextBox[] boxes = tool.Fields.Select(f => NumberBox(f.Default, 160)).ToArray();
            // The hint comes first, with an empty label, and wraps at 560 pixels.
            List<(string, Control)> rows = new() { ("", new Label { Text = tool.Hint, AutoSize = true, ForeColor = ValnovikTheme.SubtleText, MaximumSize = new Size(560, 0) }) };
            ComboBox? choice = null;
            // The drop-down only appears for tools that offer choices, and starts at the first
            // one.
            if (tool.Choices != null)
            {
                choice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 280 };
                choice.Items.AddRange(tool.Choices);
                choice.SelectedIndex = 0;
                rows.Add(("", choice));
            }
            for (int i = 0; i < boxes.Length; i++)
                rows.Add((tool.Fields[i].Label, boxes[i]));
            TableLayoutPanel form = Form(rows.ToArray());

            Label results = Results(tool.Title);
            void refresh()
            {
                // Compute receives the box texts in field order and the choice index, or 0 without
                // a choice; a null result shows the prompt instead of a summary.
                string? text = tool.Compute([.. boxes.Select(b => b.Text)], choice?.SelectedIndex ?? 0) is { } found ? ResultRow.Summary(found) : null;
                results.Text = text ?? Prompt(tool.Title);
            }
            foreach (TextBox b in boxes) b.TextChanged += (_, _) => refresh();
            if (choice != null) choice.SelectedIndexChanged += (_, _) => refresh();
            // One refresh up front, so the defaults show a result before anything is typed.
            refresh();

            return Stack(form, results);
        }

        // ------------------------------------------------------------------ the Teller

        /// <summary>The Teller is the real product, bundled - the web app over WebView2, with the Windows halves (shortcut and clipboard) reached through the app's platform objects.</summary>
        private Control BuildTeller()
        {
            Panel host = new() { Dock = DockStyle.Fill };
            // The background matches the theme so the view does not flash a different colour
            // before the page draws.
            _teller.DefaultBackgroundColor = ValnovikTheme.IsDark ? Color.FromArgb(23, 23, 23) : Color.FromArgb(241, 243, 246);
            host.Controls.Add(_teller);

            HandleCreated += (_, _) =>
            {
                // The flags are MOD_NOREPEAT, MOD_CONTROL and MOD_ALT with virtual key 0x54, the
                // letter T; _shortcut stays null when registration fails, and it is registered
                // again whenever the handle is recreated.
                _shortcut = RegisterHotKey(Handle, HotKeyId, 0x4000 | 0x0002 | 0x0001, 0x54) ? "Ctrl+Alt+T" : null; // the teller's own shortcut
            };
            // The hotkey belongs to the handle, so it is released when the handle is destroyed.
            HandleDestroyed += (_, _) => UnregisterHotKey(Handle, HotKeyId);
            // The Teller is only started once the form loads.
            Load += async (_, _) => await StartTellerAsync();
            return host;
        }

        private async Task StartTellerAsync()
        {
            string web;
            try
            {
                // WebView2 keeps its user data in its own folder under the local data directory,
                // created first.
                string dataDir = Path.Combine(Runtime.Paths.LocalDataDir, "WebView2");
                Directory.CreateDirectory(dataDir);
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, dataDir);
                await _teller.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex) when (ex is WebView2RuntimeNotFoundException or COMException or IOException or UnauthorizedAccessException)
            {
                // Without WebView2 the user is told why and the Teller stays blank; the rest of
                // the window keeps working.
                ValnovikDialogs.Note(this, Program.Product.DisplayName,
                    "The Calculator needs Microsoft Edge WebView2",
                    "Windows 10 and 11 normally have it. Install the free WebView2 Runtime from Microsoft (search for \"WebView2 Runtime\"), then open PriraLor Boost again. The other tabs, the Classic calculator included, work without it.\n\n" + ex.Message,
                    TaskDialogIcon.Warning);
                return;
            }
            // Reading Runtime.Web yields the folder of the bundled web files and may fail with
            // file errors, reported below.
            try { web = Runtime.Web; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                ValnovikDialogs.Note(this, Program.Product.DisplayName, "The Calculator's files could not be unpacked", ex.Message, TaskDialogIcon.Warning);
                return;
            }
            CoreWebView2 c = _teller.CoreWebView2;
            // Developer tools, the status bar, browser shortcut keys, zooming and autofill are all
            // turned off.
            c.Settings.AreDevToolsEnabled = false;
            c.Settings.IsStatusBarEnabled = false;
            c.Settings.AreBrowserAcceleratorKeysEnabled = false;
            c.Settings.IsZoomControlEnabled = false;
            c.Settings.IsGeneralAutofillEnabled = false;
            c.Settings.IsPasswordAutosaveEnabled = false;

            // Everything at an internal address is served from the bundled folder
            c.AddWebResourceRequestedFilter("https://app.khcalboost/*", CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
            // The handler is async, so a deferral keeps the request open until a response is set;
            // finally completes it even if reading throws.
            c.WebResourceRequested += async (_, e) =>
            {
                CoreWebView2Deferral deferral = e.GetDeferral();
                try
                {
                    // Only the path of the request is used; any query string is ignored.
                    string path = new Uri(e.Request.Uri).AbsolutePath;
                    (byte[]? bytes, string mime) = await Task.Run(() => ReadWeb(web, path));
                    // Missing files or paths outside the folder get a plain-text 404; found files
                    // are sent uncached with COOP and COEP headers, which together make the page
                    // cross-origin isolated.
                    e.Response = bytes == null
                        ? c.Environment.CreateWebResourceResponse(new MemoryStream(Encoding.UTF8.GetBytes("Not found")), 404, "Not found", "Content-Type: text/plain; charset=utf-8")
                        : c.Environment.CreateWebResourceResponse(new MemoryStream(bytes), 200, "OK",
                            "Content-Type: " + mime + "\nCache-Control: no-cache\nCross-Origin-Opener-Policy: same-origin\nCross-Origin-Embedder-Policy: require-corp");
                }
                finally
                {
                    deferral.Complete();
                }
            };

            // Shared data between the Teller's own window and the platform objects
            await c.AddScriptToExecuteOnDocumentCreatedAsync("window.TELLER_HOST = " + TellerHostJson() + ";");

            c.WebMessageReceived += OnTellerMessage;
            // After a browser process failure the page is reloaded, and messages queue again until
            // it reports ready.
            c.ProcessFailed += (_, _) => { _tellerReady = false; c.Reload(); };
            // Pages that open new windows have them opened in the system browser instead.
            c.NewWindowRequested += (_, e) => { e.Handled = true; Browser.Open(e.Uri, this); };
            c.NavigationStarting += (_, e) =>
            {
                // Any navigation away from the internal address is cancelled and opened in the
                // system browser.
                if (!e.Uri.StartsWith("https://app.khcalboost/", StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    Browser.Open(e.Uri, this);
                }
            };
            c.Navigate("https://app.khcalboost/index.html");
        }

        private static (byte[]? bytes, string mime) ReadWeb(string web, string path)
        {
            // Escapes such as %20 are decoded and leading slashes dropped; a bare "/" serves
            // index.html.
            string rel = Uri.UnescapeDataString(path).TrimStart('/');
            if (rel.Length == 0) rel = "index.html";
            // The root always ends with exactly one separator, so the prefix check cannot match a
            // sibling folder whose name merely starts the same.
            string root = Path.GetFullPath(web).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar)));
            // The full path is resolved before the check, so "/../x.txt" lands outside the root
            // and is treated as not found.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(full)) return (null, "");
            // The content type comes from WebTypes by extension, otherwise
            // application/octet-stream.
            return (File.ReadAllBytes(full), WebTypes.TryGetValue(Path.GetExtension(full), out string? t) ? t : "application/octet-stream");
        }

        /// <summary>Settings and platform details handed to the Teller before it starts.</summary>
        private string TellerHostJson()
        {
            JsonObject settings = new();
            // Saved Teller settings are passed through as string pairs.
            foreach (var (key, value) in _s.Teller) settings[key] = value;
            return new JsonObject
            {
                ["platform"] = "windows",
                ["brand"] = "priralor",
                ["appName"] = Program.Product.DisplayName,
                ["version"] = Program.Product.Version,
                ["shortcut"] = _shortcut,
                ["settings"] = settings,
            }.ToJsonString();
        }

        private void OnTellerMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            JsonObject? msg;
            // Malformed JSON is ignored; a message that is not a JSON object leaves cmd empty, so
            // no case matches.
            try { msg = JsonNode.Parse(e.WebMessageAsJson) as JsonObject; }
            catch (Exception) { return; }
            string cmd = msg?["cmd"]?.GetValue<string>() ?? "";
            switch (cmd)
            {
                case "ready":
                    // On ready, queued scripts run in the order they were queued, then the queue
                    // is cleared.
                    _tellerReady = true;
                    foreach (string js in _tellerPending) _teller.CoreWebView2.ExecuteScriptAsync(js);
                    _tellerPending.Clear();
                    break;
                case "set":
                    {
                        string key = msg?["key"]?.GetValue<string>() ?? "";
                        string value = msg?["value"]?.GetValue<string>() ?? "";
                        if (key.Length > 0)
                        {
                            // An empty value deletes the key instead of storing it, and settings
                            // are saved after every change.
                            if (value.Length == 0) _s.Teller.Remove(key);
                            else _s.Teller[key] = value;
                            Save();
                        }
                        break;
                    }
                case "copy":
                    // Clipboard.SetText rejects an empty string, so empty text is copied as a
                    // single space.
                    try { Clipboard.SetText(msg?["text"]?.GetValue<string>() is { Length: > 0 } copied ? copied : " "); }
                    catch (ExternalException) { /* the clipboard was busy */ }
                    break;
                case "paste":
                    DeliverClipboard();
                    break;
                case "readText":
                    // The page asks for the clipboard's text and gets the answer back
                    int id = msg?["id"]?.GetValue<int>() ?? 0;
                    // The answer is empty when there is no text or the clipboard is busy; the id
                    // is sent back so the page can match the answer to its request.
                    string text = "";
                    try { if (Clipboard.ContainsText()) text = Clipboard.GetText(); }
                    catch (ExternalException) { }
                    // The text is JSON-encoded so quotes and line breaks form a valid script
                    // string literal.
                    _teller.CoreWebView2.ExecuteScriptAsync($"window.tellerText({id}, {JsonValue.Create(text)!.ToJsonString()})");
                    break;
                case "open":
                    string url = msg?["url"]?.GetValue<string>() ?? "";
                    // Only https links are opened; anything else is ignored.
                    if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) Browser.Open(url, this);
                    break;
            }
        }

        private void SendToTeller(JsonObject msg)
        {
            // The call is guarded, so a page without tellerReceive ignores the message instead of
            // raising a script error.
            string js = "window.tellerReceive && window.tellerReceive(" + msg.ToJsonString() + ")";
            // Before the page reports ready, scripts are kept in _tellerPending and run when ready
            // arrives.
            if (_tellerReady) _teller.CoreWebView2.ExecuteScriptAsync(js);
            else _tellerPending.Add(js);
        }

        /// <summary>What is on the clipboard, given to the Teller - text, a picture or picture files.</summary>
        private void DeliverClipboard()
        {
            try
            {
                // Text wins over everything else, but whitespace-only text falls through to the
                // picture checks.
                if (Clipboard.ContainsText() && !string.IsNullOrWhiteSpace(Clipboard.GetText()))
                {
                    SendToTeller(new JsonObject { ["text"] = Clipboard.GetText() });
                    return;
                }
                if (Clipboard.ContainsImage())
                {
                    using Image? img = Clipboard.GetImage();
                    if (img != null)
                    {
                        SendToTeller(new JsonObject { ["image"] = DataUrl(img) });
                        return;
                    }
                }
                // Only files whose lowercased extension is in Program.PictureTypes are passed on.
                if (Clipboard.ContainsFileDropList())
                {
                    string[] files = Clipboard.GetFileDropList().Cast<string>()
                        .Where(f => Program.PictureTypes.Contains(Path.GetExtension(f).ToLowerInvariant())).ToArray();
                    if (files.Length != 0) { SendPictures(files); return; }
                }
            }
            catch (ExternalException) { }
            // Reached when nothing usable was found or the clipboard was busy, so the page still
            // gets an answer.
            SendToTeller(new JsonObject { ["empty"] = true });
        }

        /// <summary>Pictures sent to the Teller, as many as come with one copy.</summary>
        private void SendPictures(IEnumerable<string> files)
        {
            JsonArray pictures = new();
            // Files that fail to load as images are skipped; nothing is sent when none load.
            foreach (string f in files)
            {
                try
                {
                    using Image img = Image.FromFile(f);
                    pictures.Add(DataUrl(img));
                }
                catch (Exception) { }
            }
            if (pictures.Count > 0) SendToTeller(new JsonObject { ["pictures"] = pictures });
        }

        private static string DataUrl(Image img)
        {
            using MemoryStream ms = new();
            // Every picture is re-encoded as PNG and returned as a base64 data URL.
            img.Save(ms, ImageFormat.Png);
            return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
        }

        protected override void WndProc(ref Message m)
        {
            // Only the hotkey with this window's id is handled: the window is restored, shown and
            // brought to the front, the first tab is selected and the clipboard is delivered.
            if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == HotKeyId)
            {
                if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                Show();
                Activate();
                SetForegroundWindow(Handle);
                _tabs.SelectedIndex = 0;
                DeliverClipboard();
                return;
            }
            // All other messages go to the normal form handling.
            base.WndProc(ref m);
        }
    }
