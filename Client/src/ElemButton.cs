/*
 * BaseElem wraps one HtmlElement, looked up by id once at construction; its properties read and
 * write that live element, and Remove, SetEnabled and IsActiveElement pass it to the Web helpers.
 * Text sets plain InnerText, while Html sets markup that the page parses, so values inserted
 * through Html must be encoded first. If the id is absent, GetElementById returns null and member
 * access then throws. ElemButton adds access to the text of the first child element.
 */
using Base;
using System.Windows.Forms;

namespace Client
{
    public class BaseElem
    {
        protected HtmlDocument doc;
        protected HtmlElement elem;

        public BaseElem(HtmlDocument doc, string id)
        {
            this.doc = doc;
            this.elem = doc.GetElementById(id);
        }

        public HtmlDocument Doc => this.doc;
        public HtmlElement Element => this.elem;

        public string Id
        {
            get { return this.elem.Id; }
            set { this.elem.Id = value; }
        }

        public string Text
        {
            get { return this.elem.InnerText; }
            set { this.elem.InnerText = value; }
        }

        public string Html
        {
            get { return this.elem.InnerHtml; }
            set { this.elem.InnerHtml = value; }
        }

        public void Remove()
        {
            Web.ElementRemove(this.elem);
        }

        public void SetEnabled(bool enabled)
        {
            Web.ElementSetEnabled(this.elem, enabled);
        }

        public bool IsActiveElement => Web.IsActiveElement(this.elem);
    }

    public class ElemButton : BaseElem
    {
        public ElemButton(HtmlDocument doc, string id) : base(doc, id)
        { }

        public string FirstChildText
        {
            get { return this.elem.Children[0].InnerText; }
            set { this.elem.Children[0].InnerText = value; }
        }
    }
}
