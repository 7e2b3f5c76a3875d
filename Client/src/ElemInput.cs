/*
 * Wraps a form input that can take keyboard focus and whose value is read and written through its
 * value attribute.
 */
using System.Windows.Forms;
using Base;

namespace Client
{
    public class ElemInput : BaseElem
    {
        public ElemInput(HtmlDocument doc, string id)
            : base(doc, id)
        {
        }

        public void Focus()
        {
            this.elem.Focus();
        }

        public string Value
        {
            get
            {
                return this.elem.GetAttribute("value");
            }
            set
            {
                this.elem.SetAttribute("value", value);
            }
        }
    }
}
