// A plain stand-in for the browser engine. On Windows the client's WebBrowser control shows its pages with
// Internet Explorer; Mono has no engine here, and takes this one from mono-webkit.dll beside the program when
// MONO_BROWSER_ENGINE=webkit is set. It reads the page as XHTML into a small DOM (Dom.cs) and shows it plainly
// with WinForms controls in page order: text as labels, inputs as text boxes, an editable element as a
// multi-line box, buttons as buttons. It runs no script and no style sheet; it knows three things of the page's
// script: an onclick that calls window.external.Name(this.id) or Name(...innerText), optionally guarded by a
// className.indexOf('x') test, or General_SwitchPasswordVisibility('id'), and the three General_ functions that
// GeneralJs invokes (Dom.cs).
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the engine that this stand-in never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private static readonly string[] InlineTags = { "SPAN", "BUTTON", "INPUT" };

        private System.Windows.Forms.WebBrowser Host;
        private FlowLayoutPanel Page;
        private Document Doc;
        private readonly Dictionary<Element, Control> Views = new Dictionary<Element, Control>();
        private bool SyncPending;
        private Element PendingScroll;

        public bool Load(IntPtr handle, int width, int height)
        {
            Host = (System.Windows.Forms.WebBrowser)Control.FromHandle(handle);
            Page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            Hook(Page, null);
            Host.Controls.Add(Page);
            return true;
        }

        public bool Initialized => throw new NotSupportedException();
        public IDocument Document => Doc;
        public INavigation Navigation => this;

        /// <summary>
        /// Reads the page file at once and reports the load as finished.
        /// </summary>
        public void Go(string url)
        {
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, ""));
            Doc = new Document(this, new Uri(url).LocalPath, url);
            foreach (Control view in Views.Values)
            {
                view.Dispose();
            }
            Views.Clear();
            Loaded();
            Sync();
        }

        /// <summary>
        /// Mono's WebBrowser reloads on every Show and Hide; the page stays as it is and is reported loaded again.
        /// </summary>
        public void Reload(ReloadOption option)
        {
            if (Doc != null)
            {
                LoadStarted?.Invoke(this, new LoadStartedEventArgs(Doc.Url, ""));
                Loaded();
            }
        }

        private void Loaded()
        {
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(Doc.Url));
            ProgressChanged?.Invoke(this, new Mono.WebBrowser.ProgressChangedEventArgs(1, 1));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(Doc.Url));
        }

        /// <summary>
        /// A change of the DOM: the controls follow it once the current work on the UI thread is done.
        /// </summary>
        internal void Changed()
        {
            if (!SyncPending && Host.IsHandleCreated && !Host.IsDisposed)
            {
                SyncPending = true;
                Host.BeginInvoke((Action)Sync);
            }
        }

        internal Control ViewOf(Element element)
        {
            return element != null && Views.TryGetValue(element, out Control view) ? view : null;
        }

        internal void ScrollTo(Element element)
        {
            PendingScroll = element;
            Changed();
        }

        private void Sync()
        {
            SyncPending = false;
            if (Doc == null || Host.IsDisposed)
            {
                return;
            }
            Page.SuspendLayout();
            Place(Page, (Element)Doc.Body, Host.Width);
            Page.ResumeLayout();
            Control view = ViewOf(PendingScroll);
            if (view?.Parent is ScrollableControl scrollable)
            {
                scrollable.ScrollControlIntoView(view);
            }
            PendingScroll = null;
        }

        /// <summary>
        /// Puts the views of the element's shown children into the panel, in page order.
        /// </summary>
        private void Place(Control panel, Element element, int width)
        {
            Control[] views = element.Nodes.OfType<Element>().Select(e => View(e, width)).ToArray();
            if (!panel.Controls.Cast<Control>().SequenceEqual(views))
            {
                panel.Controls.Clear();
                panel.Controls.AddRange(views);
            }
        }

        private Control View(Element element, int width)
        {
            width = int.TryParse(element.StyleOf("width"), out int styleWidth) ? styleWidth : width;
            if (!Views.TryGetValue(element, out Control view))
            {
                view = Create(element, width);
                Views[element] = view;
                Hook(view, element);
            }
            view.Enabled = !element.Disabled && !element.HasClass("enabled_0");
            if (view is TextBox box)
            {
                string text = box.Multiline ? element.InnerText : element.GetAttribute("value");
                box.PasswordChar = element.GetAttribute("type") == "password" ? '*' : '\0';
                if (box.Text != text)
                {
                    box.Text = text;
                }
            }
            else if (view is FlowLayoutPanel panel)
            {
                List<Element> children = element.Nodes.OfType<Element>().ToList();
                bool row = children.Count > 0 && children.All(e => InlineTags.Contains(e.TagName) || e.StyleOf("display") == "inline-block");
                panel.FlowDirection = row ? FlowDirection.LeftToRight : FlowDirection.TopDown;
                Place(panel, element, width);
            }
            else
            {
                view.Text = element.InnerText;
            }
            return view;
        }

        private Control Create(Element element, int width)
        {
            int.TryParse(element.StyleOf("height"), out int height);
            if (element.TagName == "INPUT")
            {
                return new TextBox { Width = 180, ShortcutsEnabled = Host.WebBrowserShortcutsEnabled };
            }
            if (element.GetAttribute("contenteditable") == "true")
            {
                return new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Size = new Size(width, height), ShortcutsEnabled = Host.WebBrowserShortcutsEnabled };
            }
            if (element.TagName == "BUTTON")
            {
                return new Button { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(28, 24), UseMnemonic = false };
            }
            if (height > 0 || element.HasAttribute("onclick") || !IsText(element))
            {
                return new FlowLayoutPanel
                {
                    WrapContents = false,
                    AutoSize = height == 0,
                    MinimumSize = new Size(element.StyleOf("width") != null ? width : 0, 0),
                    Size = new Size(width, height),
                    AutoScroll = height > 0,
                    BorderStyle = height > 0 ? BorderStyle.FixedSingle : BorderStyle.None
                };
            }
            return new Label { AutoSize = true, MaximumSize = new Size(width, 0), UseMnemonic = false };
        }

        /// <summary>
        /// An element shown as one text: none of its descendants is a control or has an id of its own.
        /// </summary>
        private static bool IsText(Element element)
        {
            return element.Nodes.OfType<Element>().All(e => e.TagName != "INPUT" && e.TagName != "BUTTON"
                && !e.HasAttribute("id") && !e.HasAttribute("onclick") && IsText(e));
        }

        private void Hook(Control view, Element element)
        {
            view.MouseDown += (sender, e) => Doc?.RaiseMouse("down");
            view.MouseMove += (sender, e) => Doc?.RaiseMouse("move");
            view.MouseUp += (sender, e) => Doc?.RaiseMouse("up");
            if (element == null)
            {
                return;
            }
            view.Click += (sender, e) => Click(element);
            view.GotFocus += (sender, e) =>
            {
                Doc.Active = element;
                element.RaiseFocus();
            };
            view.LostFocus += (sender, e) => Doc.Active = null;
            if (view is TextBox box)
            {
                // What the user types is the input's value, or the editable element's text.
                box.TextChanged += (sender, e) =>
                {
                    if (box.Multiline)
                    {
                        element.SetText(box.Text);
                    }
                    else
                    {
                        element.Attributes["value"] = box.Text;
                    }
                };
                // Keys reach the WebBrowser's PreviewKeyDown as they do from IE.
                MethodInfo onPreviewKeyDown = typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                box.PreviewKeyDown += (sender, e) => onPreviewKeyDown.Invoke(Host, new object[] { e });
                box.KeyDown += (sender, e) => e.SuppressKeyPress = e.Control && e.KeyCode == Keys.Enter;
            }
        }

        /// <summary>
        /// Runs the onclick of the element or of its nearest ancestor that has one, as IE would, when it calls
        /// window.external.Name with the id or the text of that element (this) or of the clicked one
        /// (event.srcElement), or switches the named field between password and text as the page's password spy.
        /// </summary>
        private void Click(Element source)
        {
            Element owner = source;
            while (owner != null && !owner.HasAttribute("onclick"))
            {
                owner = owner.ParentElement;
            }
            string onclick = owner?.GetAttribute("onclick") ?? "";
            Match spy = Regex.Match(onclick, @"^General_SwitchPasswordVisibility\('([\w-]+)'\)$");
            if (spy.Success)
            {
                var field = (Element)Doc.GetElementById(spy.Groups[1].Value);
                field.SetAttribute("type", field.GetAttribute("type") == "password" ? "text" : "password");
                return;
            }
            Match call = Regex.Match(onclick, @"window\.external\.(\w+)\((this|event\.srcElement)\.(id|innerText)\)");
            Match guard = Regex.Match(onclick, @"event\.srcElement\.className\.indexOf\('([\w-]+)'\)");
            if (!call.Success || (guard.Success && !source.HasClass(guard.Groups[1].Value)))
            {
                return;
            }
            Element target = call.Groups[2].Value == "this" ? owner : source;
            string argument = call.Groups[3].Value == "id" ? target.GetAttribute("id") : target.InnerText;
            object external = Host.ObjectForScripting;
            try
            {
                external.GetType().GetMethod(call.Groups[1].Value, new[] { typeof(string) }).Invoke(external, new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                // What window.external throws is a script error to IE, which shows it in a dialog.
                Alert?.Invoke(this, new AlertEventArgs { Type = DialogType.Alert, Title = "Script error", Text = ex.InnerException.Message });
            }
        }

        public void Shutdown()
        {
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void FocusIn(FocusOption focus)
        {
        }

        public void FocusOut()
        {
        }

        public void Resize(int width, int height)
        {
        }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        public IWindow Window => throw new NotSupportedException();
        public bool Offline { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public void Render(byte[] data) => throw new NotSupportedException();
        public void Render(string html) => throw new NotSupportedException();
        public void Render(string html, string uri, string contentType) => throw new NotSupportedException();
        public void ExecuteScript(string script) => throw new NotSupportedException();
        public bool CanGoBack => throw new NotSupportedException();
        public bool CanGoForward => throw new NotSupportedException();
        public int HistoryCount => throw new NotSupportedException();
        public bool Back() => throw new NotSupportedException();
        public bool Forward() => throw new NotSupportedException();
        public void Home() => throw new NotSupportedException();
        public void Reload() => throw new NotSupportedException();
        public void Stop() => throw new NotSupportedException();
        public void Go(int index) => throw new NotSupportedException();
        public void Go(int index, bool relative) => throw new NotSupportedException();
        public void Go(string url, LoadFlags flags) => throw new NotSupportedException();
    }
}
