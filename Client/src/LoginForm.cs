/*
 * Runs the login window: a borderless form hosting a WebBrowser page whose elements are wrapped by
 * id, with button clicks and drag ends arriving through OnButtonClick and OnDragEnds. Pressing
 * login disables the inputs and starts a chain of workers (credential check, server login, speed
 * check), each started from AnyThreadEnded once the previous one succeeds. A passed speed check
 * marks the client logged in and switches to ChatForm, while a failure at any step re-enables the
 * inputs. Status text from the workers goes through one shared callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Base;
using Base.General;

namespace Client
{
    /// <summary>
    /// ComDefaultInterface makes IGeneralJavaScript the default interface that COM clients see on
    /// this form.
    /// </summary>
    [ComDefaultInterface(typeof(IGeneralJavaScript))]
    public class LoginForm : Form, IDraggableByWebBrowser, IGeneralJavaScript
    {
        private WebBrowser web;
        private ElemInput inputUsername;
        private ElemInput inputPassword;
        private ElemText labelStatus;
        private ElemButton buttonReload;
        private ElemButton buttonMinimize;
        private ElemButton buttonClose;
        private ElemButton buttonLogin;
        private ElemButton buttonSpy;
        private ElemText labelTitle;
        private ElemText labelUsername;
        private ElemText labelPassword;
        private ElemText tipSpy;
        private ElemText tipLogin;
        private ElemButton buttonSpeedCheck;
        private ElemButton buttonReport;
        private ElemText log;
        private ElemText testgrid;
        private ElemText labelVersion;
        /// <summary>
        /// These workers are created once in InitializeCustom and reused for every login attempt;
        /// their Ended and StatusUpdated callbacks are assigned again on each attempt.
        /// </summary>
        private ClientCredThread CredThread;
        private ClientSpeedThread SpeedThread;
        private ClientLoginThread LoginThread;
        private ClientChatThread ChatThread;
        private IContainer components;


        public LoginForm()
        {
            InitializeComponent();
            InitializeCustom();
        }

        /// <summary>
        /// Drag state exposed for IDraggableByWebBrowser.
        /// </summary>
        public bool Dragging { get; set; }
        public int MouseDragX { get; set; }
        public int MouseDragY { get; set; }
        public WebBrowser WebControl { get { return this.web; } }
        public HtmlDocument Doc { get { return this.web.Document; } }

        private void InitializeCustom()
        {
            // The browser is created first because InitWebControls reads Doc. Layout loading and
            // the developer-mode credentials come after the wrappers exist, since SetUserName and
            // SetPassword write to them.
            this.web = WebBrowserFactory.Create(this, FileSystem.HtmlDirRelative("login.htm"));

            WebBrowserDragger.EnableDrag(this);
            WebBrowserZoomDisabler.DisableZoom();
            InitWebControls();
            LayoutManager.InitLayout(FileSystem.TempClientLayoutFile, this);
            if (AppState.IsDeveloperMode)
            {
                TestEnvironmentCreator.SetupForm(this);
            }


            this.CredThread = new ClientCredThread();
            this.LoginThread = new ClientLoginThread();
            this.SpeedThread = new ClientSpeedThread();
            this.ChatThread = new ClientChatThread();
        }

        /// <summary>
        /// Each wrapper looks up its element by id in the current document, so this must run again
        /// whenever the page is reloaded.
        /// </summary>
        private void InitWebControls()
        {
            this.inputUsername = new ElemInput(this.Doc, "inputUsername");
            this.inputPassword = new ElemInput(this.Doc, "inputPassword");

            this.labelStatus = new ElemText(this.Doc, "labelStatus");
            this.buttonReload = new ElemButton(this.Doc, "buttonReload");
            this.buttonMinimize = new ElemButton(this.Doc, "buttonMinimize");
            this.buttonClose = new ElemButton(this.Doc, "buttonClose");
            this.buttonLogin = new ElemButton(this.Doc, "buttonLogin");
            this.buttonSpy = new ElemButton(this.Doc, "buttonSpy");
            this.labelTitle = new ElemText(this.Doc, "labelTitle");
            this.labelUsername = new ElemText(this.Doc, "labelUsername");
            this.labelPassword = new ElemText(this.Doc, "labelPassword");
            this.tipSpy = new ElemText(this.Doc, "tipSpy");
            this.tipLogin = new ElemText(this.Doc, "tipLogin");
            this.buttonSpeedCheck = new ElemButton(this.Doc, "buttonSpeedCheck");
            this.buttonReport = new ElemButton(this.Doc, "buttonReport");
            this.log = new ElemText(this.Doc, "log");
            this.testgrid = new ElemText(this.Doc, "testgrid");
            this.labelVersion = new ElemText(this.Doc, "labelVersion");

            // These four elements are taken out of the page; the remaining wrappers stay in use.
            this.buttonReload.Remove();
            this.log.Remove();
            this.testgrid.Remove();
            this.buttonSpeedCheck.Remove();

            this.labelTitle.Text = LD.Login;
            this.labelUsername.Text = LD.Username;
            this.labelPassword.Text = LD.Password;
            this.tipSpy.Text = LD.HideOrShowPassword;
            this.tipLogin.Text = LD.LoginToServerViaSSL;
            this.labelStatus.Text = $"{LD.Status}: {LD.PleaseEnterUsernameAndPassword}";

            this.buttonLogin.FirstChildText = LD.LoginNow;


            this.labelVersion.Text = "v" + ClientVersionInfo.Version;
        }

        public void OnDragEnds()
        {
            // Persists the new window bounds after every drag, so the next start opens where the
            // window was left.
            LayoutManager.SaveBounds(FileSystem.TempClientLayoutFile, this);
        }

        public void OnButtonClick(string elementId)
        {
            // Ids are compared one by one; an id matching none of the buttons does nothing.
            if (elementId == this.buttonReload.Id)
            {
                // Loads login.htm from the source HTML directory rather than the relative path
                // used at creation. It then rebuilds the wrappers, because the old ones were made
                // from the previous document.
                WebBrowserFactory.LoadContent(this.web, new Uri(Path.Combine(FileSystem.SourceHtmlDir, "login.htm")));
                InitWebControls();
            }
            else if (elementId == this.buttonMinimize.Id)
            {
                this.WindowState = FormWindowState.Minimized;
            }
            else if (elementId == this.buttonClose.Id)
            {
                DefaultApplicationContext.Instance.CloseDown();
            }
            else if (elementId == this.buttonLogin.Id)
            { 
                this.Login();
            }
            else if (elementId == this.buttonReport.Id)
            {
                MailTransmitter.PrepareReportMail("reports@support.example", "Imposter.Logfile");
            }
        }

        public void FocusUserName()
        {
            ControlChanger.Change(this, this.inputUsername.Focus);
        }

        public void FocusPassword()
        {
            ControlChanger.Change(this, this.inputPassword.Focus);
        }

        public void SetUserName(string userName)
        {
            // TestEnvironmentCreator also calls this setter and SetPassword during startup; both
            // go through ControlChanger.Change, as the other status and enable changes do.
            ControlChanger.Change(this, (c) => this.inputUsername.Value = userName);
        }

        public string GetUserName()
        {
            return this.inputUsername.Value;
        }

        public void SetPassword(string password)
        {
            ControlChanger.Change(this, (c) => this.inputPassword.Value = password);
        }

        public string GetPassword()
        {
            return this.inputPassword.Value;
        }

        private void SetStatus(string statusText)
        {
            this.labelStatus.Text = $"{LD.Status}: {statusText}";
        }

        /// <summary>
        /// The 500 ms sleep runs on the calling thread after the update call returns. It holds back
        /// that caller so successive statuses from it stay visible about half a second each;
        /// passing false skips the pause.
        /// </summary>
        public void SetStatusThreadsafe(string statusText, bool allowReadAlong = true)
        {
            ControlChanger.Change(this, (c) => this.SetStatus(statusText));

            if (allowReadAlong)
            {
                Thread.Sleep(500);
            }
        }

        private void EnableInputControlsThreadsafe(bool enabled)
        {
            ControlChanger.Change(this, (c) => this.EnableInputControls(enabled));
        }

        /// <summary>
        /// Toggles both inputs and every button together, so nothing can be clicked while a login
        /// chain runs.
        /// </summary>
        private void EnableInputControls(bool enabled)
        {
            this.inputUsername.SetEnabled(enabled);
            this.inputPassword.SetEnabled(enabled);
            this.buttonLogin.SetEnabled(enabled);
            this.buttonReload.SetEnabled(enabled);
            this.buttonMinimize.SetEnabled(enabled);
            this.buttonClose.SetEnabled(enabled);
            this.buttonSpy.SetEnabled(enabled);
            this.buttonReport.SetEnabled(enabled);
        }

        private void Login()
        {
            // Inputs are disabled first, and AnyThreadEnded turns them back on only after a
            // failure.
            this.EnableInputControlsThreadsafe(false);

            // Plain assignment replaces any callback from an earlier attempt, so repeated logins
            // do not stack handlers.
            this.CredThread.Ended = this.AnyThreadEnded;
            this.LoginThread.Ended = this.AnyThreadEnded;
            this.SpeedThread.Ended = this.AnyThreadEnded;
            this.ChatThread.Ended = this.AnyThreadEnded;

            this.CredThread.StatusUpdated = this.AnyThreadStatusUpdated;
            this.LoginThread.StatusUpdated =  this.AnyThreadStatusUpdated;
            this.SpeedThread.StatusUpdated = this.AnyThreadStatusUpdated;
            this.ChatThread.StatusUpdated = this.AnyThreadStatusUpdated;

            // The credential machine is reset, then given this attempt's username and password,
            // and only then is its thread started. The later steps of the chain start from
            // AnyThreadEnded.
            this.CredThread.Machine.Reset();
            this.CredThread.Machine.Input_UserName = this.GetUserName();
            this.CredThread.Machine.Input_Password = this.GetPassword();
            this.CredThread.Start();
        }

        /// <summary>
        /// Dispatches by reference on which worker ended. A worker matching none of the branches,
        /// such as ChatThread, leaves the form as it is.
        /// </summary>
        private void AnyThreadEnded(object thread)
        {
            if (thread == this.CredThread)
            {
                if (this.CredThread.Succeeded)
                {
                    // Username and password are read from the inputs again, which are still
                    // disabled and so unchanged; the server name is fixed as server1.
                    this.LoginThread.Start(this.GetUserName(), this.GetPassword(), "server1");
                    return;
                }
                else
                {
                    this.EnableInputControlsThreadsafe(true);
                    // Focus goes to the field the result code names; any other failure code only
                    // re-enables the inputs.
                    if (this.CredThread.Machine.Output_ResultCode == CredResultCode.UserNameInvalid)
                    {
                        this.FocusUserName();
                    }
                    else if (this.CredThread.Machine.Output_ResultCode == CredResultCode.PasswordInvalid)
                    { 
                        this.FocusPassword();
                    }
                    return;
                }
            }
            else if (thread == this.LoginThread)
            {
                if (this.LoginThread.Succeeded)
                {
                    this.SpeedThread.Start();
                    return;
                }
                else
                {
                    this.EnableInputControlsThreadsafe(true);
                    return;
                }
            }
            else if (thread == this.SpeedThread)
            {
                if (this.SpeedThread.SpeedCheckPassed)
                {
                    // Only a passed speed check sets LoggedIn and replaces this form with
                    // ChatForm.
                    ClientDataBase.Instance.LoggedIn = true;
                    DefaultApplicationContext.Instance.SwitchForm<ChatForm>();
                    return;
                }
                else
                {
                    this.EnableInputControlsThreadsafe(true);
                    return;
                }

            }
        }


        private void AnyThreadStatusUpdated(string text)
        {
            // Uses the default allowReadAlong, so every worker status update pauses the reporting
            // thread for 500 ms.
            this.SetStatusThreadsafe(text);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container only on explicit disposal; the base call runs in
            // both cases.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a borderless 640x448 client area with the form icon from resources. With no
        /// title bar, moving the window depends on the drag support enabled in InitializeCustom.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 448);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "LoginForm";
            this.Text = "Login";
            this.ResumeLayout(false);
        }
    }
}
