/*
 * Creates a WebBrowser sized to the parent form's bounds, exposing the form to page script and
 * turning off drops, shortcuts, context menu and scrollbars. It loads the page synchronously
 * before adding the control to the form. LoadContent hides the control, navigates, and pumps
 * messages every 25 ms until the document is complete and has a body, then shows it.
 */
namespace Client
{
    public class WebBrowserFactory
    {
        public static WebBrowser Create(Form parentForm, string htmlFileName)
        {
            var web = new WebBrowser
            {
                Name = "webBrowser",
                TabIndex = 0,
                TabStop = false,
                AllowWebBrowserDrop = false,
                WebBrowserShortcutsEnabled = false,
                IsWebBrowserContextMenuEnabled = false,
                ScrollBarsEnabled = false,
                Bounds = parentForm.Bounds,
                ObjectForScripting = parentForm
            };
            // The file name must form an absolute URI, or the Uri constructor throws.
            LoadContent(web, new Uri(htmlFileName));

            parentForm.Controls.Add(web);

            return web;
        }

        public static void LoadContent(WebBrowser web, Uri url)
        {
            web.Hide();
            web.Navigate(url);
            while(web.ReadyState != WebBrowserReadyState.Complete)
            {
                // Navigation progresses on this UI thread only while messages are pumped, so
                // without DoEvents the loop would not end.
                Application.DoEvents();
                Thread.Sleep(25);
            }
            while (web.Document.Body == null)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            web.Show();
        }

        public static void ReloadContent(WebBrowser web)
        {
            // Navigates again to the current Url through the same blocking load.
            LoadContent(web, web.Url);
        }
    }
}
