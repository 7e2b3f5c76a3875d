/*
 * Renders a chat log inside a browser page. Each message becomes a div of owner, bracketed
 * timestamp and text, inserted just before a fixed end-zone element and scrolled into view.
 * Clearing removes earlier children until one remains.
 */
using System.Windows.Forms;
using Base;

namespace Client
{
    public class ElemChatHistory : BaseElem
    {
        /// <summary>
        /// The anchor is found by the fixed id chatEndzone, not by the id passed to the
        /// constructor; every new message goes in front of it.
        /// </summary>
        HtmlElement chatEndzone;

        public ElemChatHistory(HtmlDocument doc, string id)
            : base(doc, id)
        {
            this.chatEndzone = Doc.GetElementById("chatEndzone");
        }


        public void InsertChatMessage(string messageTimestamp, string messageOwner, string messageText)
        {
            // Null or empty text adds nothing. Owner and timestamp are not checked, so a null
            // owner shows as just the trailing space and a null timestamp as "[] ".
            if (messageText != null && messageText.Length > 0)
            {
                var chatMessage = Doc.CreateElement("div");
                chatMessage.SetAttribute("className", "chatMessage");

                var owner = Doc.CreateElement("span");
                owner.InnerText = messageOwner + " ";
                chatMessage.AppendChild(owner);

                var timestamp = Doc.CreateElement("span");
                timestamp.InnerText = "[" + messageTimestamp + "] ";
                chatMessage.AppendChild(timestamp);

                var text = Doc.CreateElement("span");
                text.InnerText = messageText;
                chatMessage.AppendChild(text);

                // BeforeBegin makes the message the end zone's previous sibling, so messages stack
                // in arrival order above it. ScrollIntoView(false) aligns the zone's bottom edge
                // with the view.
                chatEndzone.InsertAdjacentElement(HtmlElementInsertionOrientation.BeforeBegin, chatMessage);
                chatEndzone.ScrollIntoView(false);
            }
        }

        public void ClearChatHistory()
        {
            // Late-bound DOM access removes children from the front until only the last child is
            // left. When the end zone sits last inside this element, it is the one kept, so
            // InsertChatMessage keeps its anchor.
            dynamic domElement = elem.DomElement;
            while (domElement.childElementCount > 1)
            {
                domElement.removeChild(domElement.children[0]);
            }
        }
    }
}
