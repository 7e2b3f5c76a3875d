/*
 * Reads and writes clipboard text, turning any clipboard exception into a false result instead of
 * letting it propagate.
 */
using System.Windows.Forms;

namespace Client
{
    public static class StableClipboard
    {
        public static bool TryGetText(out string text)
        {
            text = null;
            try
            {
                text = System.Windows.Forms.Clipboard.GetText();
            }
            catch
            {
                // GetText threw before assigning, so text is still null here and becomes empty.
                if (text == null)
                {
                    text = "";
                }
            }
            // Returns true only for non-empty text; after a failure the out value is empty.
            return text != null && text.Length > 0;
        }

        public static bool TrySetText(string text)
        {
            var success = false;
            try
            {
                // Null text returns false without touching the clipboard.
                if (text != null)
                {
                    System.Windows.Forms.Clipboard.SetText(text);
                    success = true;
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }
    }
}
