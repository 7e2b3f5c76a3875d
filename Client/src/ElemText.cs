/*
 * Wraps a page element by id with no behavior beyond BaseElem.
 */
using System.Windows.Forms;

namespace Client
{
    public class ElemText : BaseElem
    {
        public ElemText(HtmlDocument doc, string id)
            : base(doc, id)
        {
        }
    }
}
