/*
 * Forwards selection and text edits on a page element to named JavaScript functions. Each call
 * passes the element's Id so the script can find it, so the element needs an id.
 */
using System.Windows.Forms;

namespace Client
{
    public class GeneralJs
    {

        public static string GetSelectedTextFromElement(HtmlElement element)
        {
            var result = Web.CallJavascript(element.Document, "General_GetSelectedTextFromElement", new string[] { element.Id });
            // A non-string result, including null, becomes empty text.
            return result as string ?? "";
        }

        public static void OverwriteSelectedTextOfElement(HtmlElement element, string text)
        {
            // Null text is sent as an empty string.
            text ??= "";
            Web.CallJavascript(element.Document, "General_OverwriteSelectedTextOfElement", new string[] { element.Id, text });
        }

        public static void SetTextSelection(HtmlElement element, int start, int end)
        {
            Web.CallJavascript(element.Document, "General_SetTextSelection", new object[] { element.Id, start, end });
        }

        /// <summary>
        /// Both helpers below read InnerText.Length, so InnerText must not be null. For "abc",
        /// select-all sends (0,3) and cursor-at-end sends (3,3).
        /// </summary>
        public static void SetTextSelection_SelectAll(HtmlElement element)
        {
            SetTextSelection(element, 0, element.InnerText.Length);
        }

        public static void SetTextSelection_PlaceCursorAtEnd(HtmlElement element)
        {
            SetTextSelection(element, element.InnerText.Length, element.InnerText.Length);
        }
    }
}
