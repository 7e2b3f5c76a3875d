/*
 * Wraps an editable chat input whose text and selection are changed through GeneralJs script
 * calls. It adds helpers that clear it, toggle between two command strings and replace text while
 * leaving the cursor at the end.
 */
using System.Windows.Forms;

namespace Client
{
    public class ElemChatInput : BaseElem
    {
        public ElemChatInput(HtmlDocument doc, string id)
            : base(doc, id)
        {
        }

        public void Clear()
        {
            this.elem.InnerText = "";
        }

        public string GetSelectedText()
        {
            return GeneralJs.GetSelectedTextFromElement(this.elem);
        }

        public void OverwriteSelectedText(string text)
        {
            GeneralJs.OverwriteSelectedTextOfElement(this.elem, text);
        }

        public void SwitchCommand()
        {
            // Any text other than an exact >StartGame, including empty text, becomes >StartGame;
            // only >StartGame switches to >StartMatch.
            if (this.elem.InnerText == ">StartGame")
            {
                this.elem.InnerText = ">StartMatch";
            }
            else
            {
                this.elem.InnerText = ">StartGame";
            }
        }

        public void EnterTextAndPlaceCursorAtEnd(string text)
        {
            // Selecting everything first makes the overwrite replace the whole content. The null
            // checks guard the selection helpers, which read InnerText.Length.
            if (this.elem.InnerText != null)
            {
                GeneralJs.SetTextSelection_SelectAll(this.elem);
            }
            GeneralJs.OverwriteSelectedTextOfElement(this.elem, text);
            if (this.elem.InnerText != null)
            {
                GeneralJs.SetTextSelection_PlaceCursorAtEnd(this.elem);
            }
        }

        public void SetTextAndPlaceCursorAtEnd(string text)
        {
            // With no select-all beforehand, the text only replaces the current selection or goes
            // in at the cursor.
            GeneralJs.OverwriteSelectedTextOfElement(this.elem, text);
            if (this.elem.InnerText != null)
            {
                GeneralJs.SetTextSelection_PlaceCursorAtEnd(this.elem);
            }
        }
    }
}
