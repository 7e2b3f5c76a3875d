/*
 * Drives the real LoginForm on a live display. Each test shows a form, then runs the WinForms
 * message loop through PumpUntil until a condition holds or 30 seconds pass. It finds controls by
 * walking the control tree with Views and checks text boxes, buttons, labels and the form's
 * getters. The tests rely on the order Views returns: the first TextBox is the user name and the
 * second is the password. The developer-mode test switches a process-wide flag and restores it in
 * a finally block.
 */
using System.Drawing;
using System.Windows.Forms;
using Base;
using Client;

namespace Tests
{
    /// <summary>
    /// The real forms, through Mono's WebBrowser and the renderer stand-in; they need DISPLAY.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test, ahead
        /// of any form being created.
        /// </summary>
        public FormTests()
        {
            // Set here so it is already in place when a test first creates a LoginForm and its
            // browser control.
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            // libgdiplus opens and closes a display as it starts, and WinForms opens its own right after: Xvfb
            // now and then drops a connection that follows a closed one at once, and WinForms cannot start then.
            // Starting libgdiplus first, a moment before, keeps the two apart.
            new Bitmap(1, 1).Dispose();
            Thread.Sleep(200);
        }

        /// <summary>
        /// Depth-first collection: a control's direct children of type T come first, then each
        /// child's subtree in Controls order. Indexes such as boxes[0] and boxes[1] depend on this
        /// order.
        /// </summary>
        private static List<T> Views<T>(Control control) where T : Control
        {
            var views = control.Controls.OfType<T>().ToList();
            foreach (Control child in control.Controls)
            {
                views.AddRange(Views<T>(child));
            }
            return views;
        }

        /// <summary>
        /// Ends without failing when the 30 seconds run out, so a timeout shows up as a failed
        /// assert after the call. Each round handles pending messages and then sleeps 20 ms, about
        /// 1500 rounds at most.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Login_WithNoServerListening_EndsOfflineWithInputsEnabled()
        {
            ClientDataBase.TargetIP = "127.0.0.1";
            using (var form = new LoginForm())
            {
                form.Show();
                // The lookup is repeated because the button may not yet be present right after
                // Show.
                PumpUntil(() => Views<Button>(form).Any(b => b.Text == LD.LoginNow));
                List<TextBox> boxes = Views<TextBox>(form);
                boxes[0].Text = "AAA";
                boxes[1].Text = "1111";
                Assert.Equal(("AAA", "1111"), (form.GetUserName(), form.GetPassword()));
                Assert.Equal('*', boxes[1].PasswordChar);

                Views<Button>(form).Single(b => b.Text == LD.LoginNow).PerformClick();
                // Waiting for the inputs to turn disabled first shows that the attempt has
                // started. Without it, the later wait could succeed on the state from before the
                // click.
                PumpUntil(() => !boxes[0].Enabled);
                Assert.False(boxes[1].Enabled);
                string offline = $"{LD.Status}: {LD.ServerIsOffline}";
                // Both conditions are needed: the offline label can appear before the inputs are
                // enabled again.
                PumpUntil(() => Views<Label>(form).Any(l => l.Text == offline) && boxes[0].Enabled);
                Assert.Contains(Views<Label>(form), l => l.Text == offline);
                Assert.True(boxes[0].Enabled && boxes[1].Enabled);
            }
        }

        [Fact]
        public void PasswordSpy_ShowsAndHidesThePassword()
        {
            using (var form = new LoginForm())
            {
                form.Show();
                PumpUntil(() => Views<Button>(form).Any(b => b.Text == "\u25C9"));
                TextBox password = Views<TextBox>(form)[1];
                password.Text = "1111";
                Button spy = Views<Button>(form).Single(b => b.Text == "\u25C9");
                spy.PerformClick();
                // A PasswordChar of '\0' means no masking, so the text is shown plainly.
                PumpUntil(() => password.PasswordChar == '\0');
                Assert.Equal('\0', password.PasswordChar);
                spy.PerformClick();
                PumpUntil(() => password.PasswordChar == '*');
                // A second click restores the mask and leaves the typed password untouched.
                Assert.Equal(('*', "1111"), (password.PasswordChar, form.GetPassword()));
            }
        }

        [Fact]
        public void DeveloperMode_FillsTheLoginFormWithTheTestUser()
        {
            AppState.IsDeveloperMode = true;
            try
            {
                using (var form = new LoginForm())
                {
                    // The form is never shown here, so the test values must be filled in while the
                    // form is being constructed.
                    Assert.Equal(("AAA", "1111"), (form.GetUserName(), form.GetPassword()));
                }
            }
            finally
            {
                // Resets the process-wide flag even when an assert fails, so later tests start
                // with it off.
                AppState.IsDeveloperMode = false;
            }
            using (var form = new LoginForm())
            {
                Assert.Equal(("", ""), (form.GetUserName(), form.GetPassword()));
            }
        }
    }
}
