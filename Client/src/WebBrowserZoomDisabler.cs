/*
 * Sets ZoomDisabled to 1 under the current user's Internet Explorer Zoom key. CreateSubKey opens
 * the key, or creates it if absent, and the using block closes it.
 */
using Microsoft.Win32;

namespace Client
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/previous-versions/windows/internet-explorer/ie-developer/faq/cc352955(v=vs.85)
    /// </summary>
    public class WebBrowserZoomDisabler
    {
        private const string valueName = "ZoomDisabled";
        private const string keyString = @"SOFTWARE\Microsoft\Internet Explorer\Zoom";

        public static void DisableZoom()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(keyString))
            {
                // An int value is stored as a DWORD.
                key.SetValue(valueName, 1);
            }
        }
    }
}
