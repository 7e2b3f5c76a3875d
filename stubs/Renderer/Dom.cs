// Part of the plain stand-in for the browser engine (see WebBrowser.cs): the page's DOM, as far as the
// client's forms use it through Mono's HtmlDocument and HtmlElement. Members that nothing calls throw.
using System.Collections;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events that the page never raises

namespace Mono.WebKit
{
    public class Document : Element, IDocument
    {
        internal WebBrowser Browser;
        private Element Root;
        private Element ActiveElement;

        /// <summary>
        /// Reads a page written as well-formed XHTML; white space between elements is dropped.
        /// </summary>
        public Document(WebBrowser browser, string fileName, string url) : base(null, "#document")
        {
            Browser = browser;
            Url = url;
            var xml = new XmlDocument();
            // A browser engine repairs loose HTML, but this reads the page as XML. An unclosed tag
            // or a bare ampersand makes Load throw XmlException, and because the DTD is ignored,
            // named entities other than XML's own fail too.
            using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                xml.Load(reader);
            }
            Root = Convert(xml.DocumentElement);
            Body = Find(Root, e => e.TagName == "BODY");
        }

        private Element Convert(XmlElement node)
        {
            var element = new Element(this, node.Name);
            foreach (XmlAttribute attribute in node.Attributes)
            {
                element.Attributes[attribute.Name] = attribute.Value;
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement childElement)
                {
                    element.Insert(Convert(childElement), null);
                }
                else if (child is XmlText)
                {
                    element.Nodes.Add(Regex.Replace(child.Value, "[ \t\r\n]+", " "));
                }
            }
            return element;
        }

        private static Element Find(Element element, Func<Element, bool> match)
        {
            if (match(element))
            {
                return element;
            }
            foreach (Element child in element.Nodes.OfType<Element>())
            {
                Element found = Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IElement Body { get; }
        public string Url { get; }

        /// <summary>
        /// The element whose control has the focus; the body when none has.
        /// </summary>
        public IElement Active
        {
            get { return ActiveElement ?? Body; }
            internal set { ActiveElement = (Element)value; }
        }

        public IElement GetElementById(string id)
        {
            return Find(Root, e => e.GetAttribute("id") == id);
        }

        public IElement CreateElement(string tagName)
        {
            return new Element(this, tagName);
        }

        /// <summary>
        /// Carries out the page's three General_ functions, which GeneralJs calls as
        /// eval ('Name("id",...)'); on the text box that shows the element.
        /// </summary>
        public string InvokeScript(string script)
        {
            // A real engine evaluates any script; here anything else, or an id without a text box
            // view, throws NotSupportedException. For eval
            // ('General_SetTextSelection("note",2,5)'); the groups are the name, "note" and "2,5",
            // so three characters from 2 are selected.
            Match call = Regex.Match(script, @"^eval \('(\w+)\(""([^""]*)""(?:,(.*))?\)'\);$", RegexOptions.Singleline);
            if (call.Success && Browser.ViewOf((Element)GetElementById(call.Groups[2].Value)) is TextBox box)
            {
                string rest = call.Groups[3].Value;
                switch (call.Groups[1].Value)
                {
                    case "General_GetSelectedTextFromElement":
                        return box.SelectedText;
                    case "General_OverwriteSelectedTextOfElement":
                        box.SelectedText = rest.Substring(1, rest.Length - 2);
                        return "";
                    case "General_SetTextSelection":
                        int[] range = rest.Split(',').Select(int.Parse).ToArray();
                        box.Focus();
                        box.Select(range[0], range[1] - range[0]);
                        return "";
                }
            }
            throw new NotSupportedException(script);
        }

        internal void RaiseMouse(string name)
        {
            NodeEventHandler handler = name == "down" ? MouseDown : name == "move" ? MouseMove : MouseUp;
            handler?.Invoke(this, new NodeEventArgs(this));
        }

        public new event NodeEventHandler MouseDown;
        public new event NodeEventHandler MouseMove;
        public new event NodeEventHandler MouseUp;
        public event EventHandler LoadStopped;

        public string ActiveLinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IElementCollection Anchors => throw new NotSupportedException();
        public IElementCollection Applets => throw new NotSupportedException();
        public string Background { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string BackColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string Charset { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string Cookie { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IElement DocumentElement => throw new NotSupportedException();
        public IDocumentType DocType => throw new NotSupportedException();
        public string Domain => throw new NotSupportedException();
        public string ForeColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IElementCollection Forms => throw new NotSupportedException();
        public IElementCollection Images => throw new NotSupportedException();
        public IDOMImplementation Implementation => throw new NotSupportedException();
        public string LinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IElementCollection Links => throw new NotSupportedException();
        public IStylesheetList Stylesheets => throw new NotSupportedException();
        public string Title { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string VisitedLinkColor { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IWindow Window => throw new NotSupportedException();
        public IAttribute CreateAttribute(string name) => throw new NotSupportedException();
        public IElement GetElement(int x, int y) => throw new NotSupportedException();
        public void Write(string text) => throw new NotSupportedException();
    }

    public class Element : IElement
    {
        internal readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Child elements and text, in page order.
        /// </summary>
        internal readonly List<object> Nodes = new List<object>();
        internal Element ParentElement;
        private readonly Document Document;

        public Element(Document document, string tagName)
        {
            Document = document;
            TagName = tagName.ToUpperInvariant();
        }

        public string TagName { get; }
        public IDocument Owner => Document;
        public INode Parent => ParentElement;
        public IElementCollection Children => new ElementCollection(Nodes.OfType<Element>());

        private void Changed()
        {
            Document?.Browser.Changed();
        }

        /// <summary>
        /// IE's className is the attribute class. A missing attribute reads as "".
        /// </summary>
        public string GetAttribute(string name)
        {
            return Attributes.TryGetValue(name == "className" ? "class" : name, out string value) ? value : "";
        }

        public void SetAttribute(string name, string value)
        {
            Attributes[name == "className" ? "class" : name] = value;
            Changed();
        }

        public bool HasAttribute(string name)
        {
            return Attributes.ContainsKey(name);
        }

        internal bool HasClass(string name)
        {
            return GetAttribute("class").Split(' ').Contains(name);
        }

        /// <summary>
        /// The value of an inline style, e.g. "400" for style="width:400px".
        /// </summary>
        internal string StyleOf(string name)
        {
            Match match = Regex.Match(GetAttribute("style"), @"(^|;)\s*" + name + @"\s*:\s*([^;]*?)(px)?\s*(;|$)");
            return match.Success ? match.Groups[2].Value : null;
        }

        public bool Disabled
        {
            get { return HasAttribute("disabled"); }
            set
            {
                if (value)
                {
                    Attributes["disabled"] = "disabled";
                }
                else
                {
                    Attributes.Remove("disabled");
                }
                Changed();
            }
        }

        public string InnerText
        {
            get
            {
                var text = new StringBuilder();
                foreach (object node in Nodes)
                {
                    // A browser's innerText puts line breaks around block elements; here only BR
                    // adds one, so <div>a</div><div>b</div> reads as "ab".
                    text.Append(node is Element element ? (element.TagName == "BR" ? "\n" : element.InnerText) : node);
                }
                return text.ToString();
            }
            set
            {
                SetText(value);
                Changed();
            }
        }

        /// <summary>
        /// Replaces the children with one text; the page's own controls call it as the user types.
        /// </summary>
        internal void SetText(string text)
        {
            Nodes.Clear();
            Nodes.Add(text ?? "");
        }

        /// <summary>
        /// Markup is shown as plain text: a br is a line break, other tags are left out.
        /// </summary>
        public string InnerHTML
        {
            get { return WebUtility.HtmlEncode(InnerText).Replace("\n", "<br>"); }
            // A browser parses the new markup into child elements; this keeps only text. For
            // example, "<b>x</b><br>y" becomes the single text "x\ny", which the getter returns as
            // "x<br>y".
            set { InnerText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(value ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")); }
        }

        /// <summary>
        /// Only "" is supported: it takes the element off the page.
        /// </summary>
        public string OuterHTML
        {
            get => throw new NotSupportedException();
            set
            {
                if (value != "")
                {
                    throw new NotSupportedException();
                }
                ParentElement?.Nodes.Remove(this);
                ParentElement = null;
                Changed();
            }
        }

        internal void Insert(Element child, INode before)
        {
            child.ParentElement?.Nodes.Remove(child);
            // A DOM insertBefore throws when the reference node is not a child; here such a node,
            // like null, appends the new child at the end.
            int index = before == null ? -1 : Nodes.IndexOf(before);
            Nodes.Insert(index < 0 ? Nodes.Count : index, child);
            child.ParentElement = this;
            Changed();
        }

        public IElement AppendChild(IElement child)
        {
            Insert((Element)child, null);
            return child;
        }

        public INode AppendChild(INode child)
        {
            Insert((Element)child, null);
            return child;
        }

        public INode InsertBefore(INode newChild, INode refChild)
        {
            Insert((Element)newChild, refChild);
            return newChild;
        }

        public void ScrollIntoView(bool alignWithTop)
        {
            // alignWithTop is ignored. The scroll waits for the next Sync and only brings the
            // element's control into view within its parent panel.
            Document.Browser.ScrollTo(this);
        }

        internal void RaiseFocus()
        {
            OnFocus?.Invoke(this, new NodeEventArgs(this));
        }

        public event NodeEventHandler OnFocus;
        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;

        public IElementCollection All => throw new NotSupportedException();
        public int ClientWidth => throw new NotSupportedException();
        public int ClientHeight => throw new NotSupportedException();
        public int ScrollHeight => throw new NotSupportedException();
        public int ScrollWidth => throw new NotSupportedException();
        public int ScrollLeft { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int ScrollTop { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int OffsetHeight => throw new NotSupportedException();
        public int OffsetWidth => throw new NotSupportedException();
        public int OffsetLeft => throw new NotSupportedException();
        public int OffsetTop => throw new NotSupportedException();
        public IElement OffsetParent => throw new NotSupportedException();
        public string OuterText { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string Style { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public int TabIndex { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public Stream ContentStream => throw new NotSupportedException();
        public void Blur() => throw new NotSupportedException();
        public void Focus() => throw new NotSupportedException();
        public IElementCollection GetElementsByTagName(string id) => throw new NotSupportedException();
        IAttributeCollection INode.Attributes => throw new NotSupportedException();
        public INodeList ChildNodes => throw new NotSupportedException();
        public INode FirstChild => throw new NotSupportedException();
        public INode LastChild => throw new NotSupportedException();
        public string LocalName => throw new NotSupportedException();
        public INode Next => throw new NotSupportedException();
        public INode Previous => throw new NotSupportedException();
        public NodeType Type => throw new NotSupportedException();
        public string Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public IntPtr AccessibleObject => throw new NotSupportedException();
        public INode ReplaceChild(INode newChild, INode oldChild) => throw new NotSupportedException();
        public INode RemoveChild(INode child) => throw new NotSupportedException();
        public void FireEvent(string eventName) => throw new NotSupportedException();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw new NotSupportedException();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw new NotSupportedException();
        public void AttachEventHandler(string eventName, Delegate handler) => throw new NotSupportedException();
        public void DetachEventHandler(string eventName, Delegate handler) => throw new NotSupportedException();
    }

    /// <summary>
    /// A snapshot of child elements; Mono's HtmlElementCollection copies it at once.
    /// </summary>
    public class ElementCollection : ArrayList, IElementCollection
    {
        public ElementCollection(IEnumerable<Element> elements) : base(elements.ToList())
        {
        }

        IElement IElementCollection.this[int index] { get => (IElement)this[index]; set => throw new NotSupportedException(); }
        INode INodeList.this[int index] { get => (INode)this[index]; set => throw new NotSupportedException(); }
    }
}
