/*
 * Hosts the chat page in a WebBrowser and binds its HTML elements to Elem wrappers, while a
 * background user thread runs a loop: wait Tau ms, read one ChatDownSpark from the stream context,
 * then write one ChatUpSpark. UI handlers and that thread share the pending chat text,
 * ClientAction and the keyword and charge data under SyncObject; handlers fill these values and
 * Write sends and resets them. Read turns each server action into ClientGameData changes and hands
 * every UI update to ControlChanger. Logout sets RequestLogout, so the next Write reports Inactive
 * and the loop ends; it then joins the thread and switches to LoginForm.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Client
{
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IChatJavaScript))]
    public partial class ChatForm : Form, IDraggableByWebBrowser, IDraggable, IChatJavaScript
    {
        /// <summary>
        /// Game state is rebuilt from server actions in Read and queried by
        /// PutChatMessageIntoThread to accept or reject keyword and charge input.
        /// </summary>
        private ClientGameData ClientGameData = new ClientGameData();
        /// <summary>
        /// Keeps the accepted keyword until Write copies it into the upstream packet for a
        /// ClientWord action.
        /// </summary>
        private ClientWordData ClientWordData = new ClientWordData();
        /// <summary>
        /// Keeps the accused user name until Write copies it into the upstream packet for a
        /// ClientCharge action.
        /// </summary>
        private ClientChargeData ClientChargeData = new ClientChargeData();

        /// <summary>
        /// Static, so one lock covers every ChatForm instance; it keeps ClientAction and
        /// ChatMessageTextToSend consistent between the UI handlers and Write.
        /// </summary>
        private static object SyncObject = new object();

        /// <summary>
        /// Started in InitializeCustom; LogoutTask joins it and then clears it.
        /// </summary>
        private Thread UserThread;
        /// <summary>
        /// One-shot pending action: PutChatMessageIntoThread sets it, and the next Write sends it
        /// once and sets it back to None.
        /// </summary>
        public byte ClientAction = (byte)SparkClientAction.None;
        /// <summary>
        /// Set by LogoutTask. Write then reports Inactive, and the loop stops right after that
        /// Write.
        /// </summary>
        private bool RequestLogout;
        /// <summary>
        /// An empty string means no message is waiting; Write sends the text and empties it.
        /// </summary>
        public string ChatMessageTextToSend = "";
        /// <summary>
        /// Set to true when the thread starts; the close buttons clear it so the loop ends at its
        /// next check.
        /// </summary>
        private bool KeepChatThreadAlive;

        /// <summary>
        /// Milliseconds the user thread sleeps before each read/write cycle, so at most about four
        /// cycles run per second.
        /// </summary>
        public const int Tau = 250;
        /// <summary>
        /// Milliseconds the ClosingForm status stays visible before the form is replaced.
        /// </summary>
        private const int SleepTime = 500;

        private WebBrowser web;

        /// <summary>
        /// These wrappers are bound by element id in InitWebControls and must be bound again
        /// whenever the document is reloaded.
        /// </summary>
        private ElemButton reload;
        private ElemButton mini;
        private ElemButton close;

        private ElemText labelUser;
        private ElemButton buttonLogout;
        private ElemChatHistory chatHistory;
        private ElemText labelStatus;
        private ElemChatInput chatInput;
        private ElemPlayerList playerList;
        private ElemButton buttonSend;
        private ElemText labelUserInfo;
        private ElemButton buttonCloseApp;
        private ElemButton buttonKeyword;
        private ElemButton buttonCharge;
        private ElemButton buttonDeleteInput;
        private ElemText labelGuide;
        private ElemText labelRole;
        private ElemText labelTitle;
        private ElemButton buttonCommand;
        private ElemText labelScore;
        private ElemText labelOnline;
        private ElemButton buttonReport;
        private ElemText log;
        private ElemText testgrid;

        public ChatForm()
        {
            InitializeComponent();
            InitializeCustom();
        }

        /// <summary>
        /// Drag state required by IDraggable.
        /// </summary>
        public bool Dragging { get; set; }
        public int MouseDragX { get; set; }
        public int MouseDragY { get; set; }

        /// <summary>
        /// The IDraggable bounds members are explicit implementations that forward to the form's
        /// own bounds, so dragging moves the window itself.
        /// </summary>
        int IDraggable.Left
        {
            get => base.Left;
            set => base.Left = value;
        }

        int IDraggable.Top
        {
            get => base.Top;
            set => base.Top = value;
        }

        int IDraggable.Width
        {
            get => base.Width;
            set => base.Width = value;
        }

        int IDraggable.Height
        {
            get => base.Height;
            set => base.Height = value;
        }

        Point IDraggable.Location
        {
            get => base.Location;
            set => base.Location = value;
        }

        public WebBrowser WebControl => this.web;
        /// <summary>
        /// Always the browser's current document, so after a reload it refers to the new page.
        /// </summary>
        private HtmlDocument Doc => this.web.Document;

        /// <summary>
        /// The order matters: the browser must exist before InitWebControls can look up elements,
        /// and the thread starts last because Read writes to those elements.
        /// </summary>
        private void InitializeCustom()
        {
            this.web = WebBrowserFactory.Create(this, FileSystem.HtmlDirRelative("chat.htm"));

            WebBrowserDragger.EnableDrag(this);
            WebBrowserZoomDisabler.DisableZoom();
            InitWebControls();

            LayoutManager.InitLayout(FileSystem.TempClientLayoutFile, this);

            // ClientDataBase.Instance.StreamContext is read when the thread begins running, not
            // when the Thread object is created.
            UserThread = new Thread(() => ThreadFunction(ClientDataBase.Instance.StreamContext));
            UserThread.Name = "user" + ClientDataBase.Instance.UserId.ToString();
            UserThread.Start();

            this.web.PreviewKeyDown += Web_PreviewKeyDown;
        }

        /// <summary>
        /// Looks up every element by id, removes four of them from the page and fills the labels
        /// with localized text. The user name is HTML-encoded where it is inserted as markup, but
        /// not in labelUser, because Text sets plain InnerText.
        /// </summary>
        private void InitWebControls()
        {
            this.reload = new ElemButton(Doc, "buttonReload");
            this.mini = new ElemButton(Doc, "buttonMinimize");
            this.close = new ElemButton(Doc, "buttonClose");

            this.labelUser = new ElemText(Doc, "labelUser");
            this.buttonLogout = new ElemButton(Doc, "buttonLogout");
            this.chatHistory = new ElemChatHistory(Doc, "chatHistory");
            this.labelStatus = new ElemText(Doc, "labelStatus");
            this.chatInput = new ElemChatInput(Doc, "inputChat");
            this.buttonSend = new ElemButton(Doc, "buttonSend");
            this.labelUserInfo = new ElemText(Doc, "labelUserInfo");
            this.buttonCloseApp = new ElemButton(Doc, "buttonCloseApp");
            this.buttonKeyword = new ElemButton(Doc, "buttonKeyword");
            this.buttonCharge = new ElemButton(Doc, "buttonCharge");
            this.buttonDeleteInput = new ElemButton(Doc, "buttonDeleteInput");
            this.labelGuide = new ElemText(Doc, "labelGuide");
            this.playerList = new ElemPlayerList(Doc, "playerList");
            this.labelRole = new ElemText(Doc, "labelRole");
            this.labelTitle = new ElemText(Doc, "labelTitle");
            this.buttonCommand = new ElemButton(Doc, "buttonCommand");
            this.labelScore = new ElemText(Doc, "labelScore");
            this.labelOnline = new ElemText(Doc, "labelOnline");
            this.buttonReport = new ElemButton(Doc, "buttonReport");
            this.log = new ElemText(Doc, "log");
            this.testgrid = new ElemText(Doc, "testgrid");

            // The removed elements keep their wrappers, so OnButtonClick can still compare against
            // their ids.
            this.reload.Remove();
            this.log.Remove();
            this.buttonCommand.Remove();
            this.testgrid.Remove();

            this.labelTitle.Text = LD.Imposter;
            this.labelUser.Text = ClientDataBase.Instance.UserName ?? "";
            this.labelUserInfo.Html = $"{LD.User}:&nbsp;{WebUtility.HtmlEncode(ClientDataBase.Instance.UserName)}<br>ID:&nbsp;{ClientDataBase.Instance.UserId}";

            // Creates slots for the maximum player count before any game starts; UpdatePlayerSlots
            // fills them on game start.
            this.playerList.InitPlayerSlots(ChatDownSpark.GameMaxPlayerCount);

            this.labelRole.Html = $"{LD.Role}:&nbsp;{LD.YouHaveNoRoleYet}<br><br>{LD.Keyword}: {LD.YouHaveNoKeywordYet}";
            this.labelScore.Html = $"{LD.Score}:&nbsp;{ClientDataBase.Instance.Score}";
            this.buttonSend.Text = LD.Send;
            this.labelStatus.Text = LD.Status + ": " + LD.Fine;
            this.buttonLogout.Text = LD.LogoutNow;
            this.buttonCloseApp.Text = LD.CloseApp;
            this.labelGuide.Text = LD.GameHasNotStarted;

            // The handler is added to the element of the current document, so every reload
            // subscribes it again on the new element.
            this.chatInput.Element.GotFocus += ChatInput_GotFocus;
        }

        /// <summary>
        /// Receives the id of the clicked page element and compares it against each wrapper's id;
        /// an id that matches no wrapper does nothing.
        /// </summary>
        public void OnButtonClick(string elementId)
        {
            if (elementId == reload.Id)
            {
                // Loads the page from the source HTML directory and then binds the wrappers again,
                // because the old HtmlElement references belong to the previous document.
                WebBrowserFactory.LoadContent(this.web, new Uri(Path.Combine(FileSystem.SourceHtmlDir, "chat.htm")));
                InitWebControls();
            }
            else if (elementId == mini.Id)
            {
                WindowState = FormWindowState.Minimized;
            }
            else if (elementId == close.Id || elementId == buttonCloseApp.Id)
            {
                // The flag is cleared first so the user thread stops at its next loop check while
                // the main form closes.
                this.KeepChatThreadAlive = false;
                DefaultApplicationContext.Instance.CloseDown();
            }
            else if (elementId == buttonLogout.Id)
            {
                Logout();
            }
            else if (elementId == buttonSend.Id)
            {
                PutChatMessageIntoThread();
            }
            else if (elementId == buttonKeyword.Id)
            {
                // Prefills the exact prefix that PutChatMessageIntoThread recognizes as a keyword
                // entry.
                chatInput.EnterTextAndPlaceCursorAtEnd(LD.MyKeywordIs + " ");
            }
            else if (elementId == buttonCharge.Id)
            {
                chatInput.EnterTextAndPlaceCursorAtEnd(LD.MyChargeIs + " ");
            }
            else if (elementId == buttonDeleteInput.Id)
            {
                chatInput.Clear();
            }
            else if (elementId == buttonCommand.Id)
            {
                chatInput.SwitchCommand();
            }
            else if (elementId == this.buttonReport.Id)
            {
                Base.General.MailTransmitter.PrepareReportMail("logs@support.example", "Imposter.Logfile");
            }
        }

        /// <summary>
        /// Saves the window bounds to the layout file that InitializeCustom restores on the next
        /// start.
        /// </summary>
        public void OnDragEnds()
        {
            LayoutManager.SaveBounds(FileSystem.TempClientLayoutFile, this);
        }

        private void ChatInput_GotFocus(object sender, HtmlElementEventArgs e)
        {
            this.labelStatus.Text = "";
        }

        /// <summary>
        /// Handles Ctrl+C, Ctrl+V and Ctrl+Enter only while the chat input has focus; any other key
        /// passes through untouched. If the clipboard cannot be read, the input stays unchanged.
        /// </summary>
        private void Web_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if ((e.KeyValue == (int)Keys.C) && e.Control)
            {
                if (this.chatInput.IsActiveElement)
                {
                    StableClipboard.TrySetText(this.chatInput.GetSelectedText());
                }
            }
            else if ((e.KeyValue == (int)Keys.V) && e.Control)
            {
                if (this.chatInput.IsActiveElement && StableClipboard.TryGetText(out string clipboardText))
                {
                    this.chatInput.OverwriteSelectedText(clipboardText);
                }
            }
            else if ((e.KeyValue == (int)Keys.Enter) && e.Control)
            {
                if (this.chatInput.IsActiveElement)
                {
                    PutChatMessageIntoThread();
                }
            }
        }

        /// <summary>
        /// Sorts the trimmed input in this order: "&gt;" commands, keyword entries, charge entries,
        /// and plain chat text. Null or empty input is ignored. The input is cleared only when the
        /// entry is accepted, so a rejected entry stays in place for editing.
        /// </summary>
        private void PutChatMessageIntoThread()
        {
            lock (SyncObject)
            {
                string text = chatInput.Text?.Trim();

                if (text != null && text.Length > 0)
                {
                    // Only the three exact commands are recognized; any other text starting with
                    // ">" is neither sent nor cleared.
                    if (text.StartsWith(">"))
                    {
                        if (text == ">StartGame")
                        {
                            ClientAction = (byte)SparkClientAction.ClientGameStart;
                            chatInput.Clear();
                        }
                        else if (text == ">StartMatch")
                        {

                            ClientAction = (byte)SparkClientAction.ClientMatchStart;
                            chatInput.Clear();
                        }
                        else if (text == ">Clear")
                        {
                            this.chatHistory.ClearChatHistory();
                            chatInput.Clear();
                        }
                    }
                    else if (text.Contains(LD.MyKeywordIs))
                    {
                        string status = "";

                        if (!this.ClientGameData.IsMovingPlayer(ClientDataBase.Instance.UserName))
                        {
                            status = $"{LD.ForbiddenAction} {LD.ItsNotYourMove}";
                        }
                        else if (!this.ClientGameData.IsWordPhase())
                        {
                            status = $"{LD.ForbiddenAction} {LD.ItsNotAllowedToEnterKeyword}";
                        }
                        else if (text.StartsWith(LD.MyKeywordIs))
                        {
                            // Example: prefix + "  apple" becomes "apple" after the prefix is cut
                            // off and the rest is trimmed.
                            text = text.Substring(LD.MyKeywordIs.Length).Trim();

                            if (this.ClientGameData.IsValidKeyWord(text))
                            {
                                this.ClientWordData.KeyWord = text;
                                ClientAction = (byte)SparkClientAction.ClientWord;
                                status = $"{LD.OK} {LD.KeywordWasLoggedIn}";
                                chatInput.Clear();
                            }
                            else
                            {
                                status = $"{LD.ForbiddenAction} {LD.ThisIsNotAValidKeyword}";
                            }
                        }
                        else
                        {
                            status = $"{LD.ForbiddenAction} {LD.ThisIsNotAValidKeyword}";
                        }

                        this.labelStatus.Text = status;
                    }
                    else if (text.Contains(LD.MyChargeIs))
                    {
                        string status = "";

                        if (!this.ClientGameData.IsMovingPlayer(ClientDataBase.Instance.UserName))
                        {
                            status = $"{LD.ForbiddenAction} {LD.ItsNotYourMove}";
                        }
                        else if (!this.ClientGameData.IsChargePhase())
                        {
                            status = $"{LD.ForbiddenAction} {LD.ItsNotAllowedToEnterCharge}";
                        }
                        else if (text.StartsWith(LD.MyChargeIs))
                        {
                            text = text.Substring(LD.MyChargeIs.Length).Trim();

                            if (this.ClientGameData.IsGamePlayer(text))
                            {
                                // The user is a game player but cannot accuse themselves, so this
                                // case gets its own status.
                                if (text == ClientDataBase.Instance.UserName)
                                {
                                    status = $"{LD.ForbiddenAction} {LD.YouCannotChargeYourself}";
                                }
                                else
                                {
                                    this.ClientChargeData.UserName = text;
                                    ClientAction = (byte)SparkClientAction.ClientCharge;
                                    status = LD.ChargeWasLoggedIn;
                                    chatInput.Clear();
                                }
                            }
                            else
                            {
                                status = $"{LD.ForbiddenAction} {LD.ThisIsNotAValidCharge}";
                            }
                        }
                        else
                        {
                            status = $"{LD.ForbiddenAction} {LD.ThisIsNotAValidCharge}";
                        }

                        this.labelStatus.Text = status;
                    }
                    else
                    {
                        // Overwrites any earlier message that Write has not yet sent.
                        this.ChatMessageTextToSend = text;
                        chatInput.Clear();
                    }
                }
            }
        }

        public void OnPlayerClicked(string playerName)
        {
            this.chatInput.SetTextAndPlaceCursorAtEnd(playerName);
        }

        /// <summary>
        /// Toggles only the window buttons, not the chat input or the game buttons.
        /// </summary>
        private void EnableInputControls(bool enabled)
        {
            reload.SetEnabled(enabled);
            mini.SetEnabled(enabled);
            close.SetEnabled(enabled);
        }

        /// <summary>
        /// Runs on the user thread until the loop is cleared, logout is requested, or an exception
        /// is thrown. A connection reset is logged with a fixed text, and any other error with the
        /// analyzer's text. In both cases the online label is rewritten without user names.
        /// </summary>
        private void ThreadFunction(StreamContext streamContext)
        {
            try
            {
                Logger.Log("Begin UserThreadFunction.");
                this.KeepChatThreadAlive = true;

                while (this.KeepChatThreadAlive)
                {
                    Thread.Sleep(Tau);

                    this.Read(streamContext);
                    this.Write(streamContext);

                    // Checked after Write, so the packet with the Inactive state is sent before
                    // the loop exits.
                    if (RequestLogout)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var result = ExceptionAnalyzer.Analyze(ex);

                if (result.SocketErrorCode == (int)SocketError.ConnectionReset)
                {
                    Logger.Log("The UserThread ended due to an accepted IOException. Possible cause: The server app may has been closed.");
                }
                else
                {
                    Logger.Log(result.Text);
                }

                ControlChanger.Change(this, c =>
                {
                    labelOnline.Html = $"{LD.ActiveUsers}:<br><br>{LD.Bitrate}:&nbsp;{ClientDataBase.Instance.Bitrate:F2} MBit/s";
                });
            }
            finally
            {
                // The context is disposed here whichever way the loop ended, so LogoutTask's Join
                // returns only after the stream is released.
                streamContext.Dispose();
                streamContext.PreventDisposal = false;
                Logger.Log("End UserThreadFunction");
            }
        }

        /// <summary>
        /// Handles one downstream packet per cycle. The online label is refreshed on every packet.
        /// Game state changes on the user thread, and each UI change goes through ControlChanger,
        /// which uses Invoke from this thread and so waits for the UI thread.
        /// </summary>
        private void Read(StreamContext streamContext)
        {
            streamContext.Read(out ChatDownSpark down);

            ControlChanger.Change(this, c =>
            {
                labelOnline.Html = $"{LD.ActiveUsers}:&nbsp;{WebUtility.HtmlEncode(down.GetGameActiveUserNames())}<br><br>{LD.Bitrate}:&nbsp;{ClientDataBase.Instance.Bitrate:F2} MBit/s";
            });

            if (down.IsChatMessageAvailable)
            {
                ControlChanger.Change(this, c =>
                {
                    chatHistory.InsertChatMessage(down.ChatMessage_Timestamp, down.ChatMessage_Owner, down.ChatMessage_Text);
                });
            }

            if (down.ServerAction == (byte)SparkServerAction.ServerGameStart)
            {
                // The reset comes first so keywords and names from a previous game don't carry
                // over; IsStarted is set last, once the state is complete.
                this.ClientGameData.Reset();
                this.ClientGameData.PlayerCount = down.GameStart_PlayerCount;
                this.ClientGameData.MovingPlayerIndex = down.GameStart_MovingPlayerIndex;
                this.ClientGameData.Progress = down.GameStart_Progress;
                this.ClientGameData.IsThisClientTheImposter = down.GameStart_IsThisClientTheImposter;
                this.ClientGameData.SearchWord = down.GameStart_SearchWord;
                this.ClientGameData.MaxPlayerNames.AddRange(down.GameMaxUserNames);
                this.ClientGameData.InitPlayerKeyWords();
                this.ClientGameData.IsStarted = true;

                ControlChanger.Change(this, c =>
                {
                    playerList.UpdatePlayerSlots(this.ClientGameData.PlayerCount, this.ClientGameData.MaxPlayerNames);
                });

                this.UpdateBriefingSubmenu();
                this.UpdateGuideText();
                this.UpdateMovingPlayer();
            }
            else if (down.ServerAction == (byte)SparkServerAction.ServerWord)
            {
                // The keyword is stored before the moving player switches.
                this.ClientGameData.StoreKeyWord(down.GameWord_Keyword);
                this.ClientGameData.SwitchMovingPlayer();
                this.ClientGameData.Progress = down.GameWord_NewProgress;
                this.UpdateGuideText();
                this.UpdateMovingPlayer();
            }
            else if (down.ServerAction == (byte)SparkServerAction.ServerCharge)
            {
                this.ClientGameData.SwitchMovingPlayer();
                this.ClientGameData.Progress = down.GameCharge_NewProgress;
                this.UpdateGuideText();
                this.UpdateMovingPlayer();
            }
            else if (down.ServerAction == (byte)SparkServerAction.ServerGameSummary)
            {
                this.ClientGameData.EndResult = down.GameSummary_EndResult;
                this.ClientGameData.Payoff = down.GameSummary_Payoff;
                // Clearing IsStarted makes UpdateMovingPlayer remove the marker.
                this.ClientGameData.IsStarted = false;
                this.ClientGameData.Progress = down.GameSummary_NewProgress;
                ClientDataBase.Instance.Score = down.GameSummary_Score;

                this.UpdateGuideText();
                this.UpdateMovingPlayer();

                ControlChanger.Change(this, c =>
                {
                    labelScore.Html = $"{LD.Score}: {ClientDataBase.Instance.Score}";
                });
            }
            else if (down.ServerAction == (byte)SparkServerAction.ServerMatchStart)
            {
                ClientDataBase.Instance.Score = down.MatchStart_Score;

                ControlChanger.Change(this, c =>
                {
                    labelScore.Html = $"{LD.Score}: {ClientDataBase.Instance.Score}";
                });
            }
            else if (down.ServerAction == (byte)SparkServerAction.TechnicalIssue)
            {
                this.ClientGameData.Reset();
                // A code of 0 counts as no issue and any larger value as an issue; for example, 3
                // sets the flag, which makes UpdateBriefingSubmenu clear the role label.
                this.ClientGameData.TechnicalIssueOccurred = down.TechnicalIssue_Code > 0;

                ControlChanger.Change(this, c =>
                {
                    playerList.UpdatePlayerSlots(this.ClientGameData.PlayerCount, this.ClientGameData.MaxPlayerNames);
                });

                this.UpdateBriefingSubmenu();
                this.UpdateGuideText();
                this.UpdateMovingPlayer();
            }
        }

        /// <summary>
        /// Builds one upstream packet per cycle even when nothing is waiting, so the active state
        /// is sent every time. The lock only covers taking the pending values; the network write
        /// happens outside it, so UI handlers are not blocked by I/O.
        /// </summary>
        private void Write(StreamContext streamContext)
        {
            ChatUpSpark chatUpstream = new ChatUpSpark();

            lock (SyncObject)
            {
                chatUpstream.ActiveState = this.RequestLogout ? (byte)ActiveState.Inactive : (byte)ActiveState.Active;

                if (this.ChatMessageTextToSend.Length > 0)
                {
                    chatUpstream.ChatMessage_Text = this.ChatMessageTextToSend;
                    this.ChatMessageTextToSend = "";
                }
                else
                {
                    chatUpstream.ChatMessage_Text = "";
                }

                // Every action branch sends ClientAction once and then resets it to None, so each
                // one is sent exactly once.
                if (this.ClientAction == (byte)SparkClientAction.None)
                {
                    chatUpstream.ClientAction = (byte)SparkClientAction.None;
                    ClientAction = (byte)SparkClientAction.None;
                }
                else if (ClientAction == (byte)SparkClientAction.ClientWord)
                {
                    chatUpstream.ClientAction = ClientAction;
                    chatUpstream.ClientWord_KeyWord = this.ClientWordData.KeyWord;

                    Logger.Log("chatUpstream.ClientWord_Word: " + chatUpstream.ClientWord_KeyWord);
                    ClientAction = (byte)SparkClientAction.None;
                }
                else if (ClientAction == (byte)SparkClientAction.ClientCharge)
                {
                    chatUpstream.ClientAction = ClientAction;
                    chatUpstream.ClientCharge_UserName = this.ClientChargeData.UserName;

                    Logger.Log("chatUpstream.ClientCharge_UserName: " + chatUpstream.ClientCharge_UserName);
                    ClientAction = (byte)SparkClientAction.None;
                }
                else if (ClientAction == (byte)SparkClientAction.ClientGameStart)
                {
                    chatUpstream.ClientAction = ClientAction;

                    Logger.Log("chatUpstream.ClientGameStart");
                    ClientAction = (byte)SparkClientAction.None;
                }
                else if (ClientAction == (byte)SparkClientAction.ClientMatchStart)
                {
                    chatUpstream.ClientAction = ClientAction;

                    Logger.Log("chatUpstream.ClientMatchStart");
                    ClientAction = (byte)SparkClientAction.None;
                }
            }

            streamContext.Write(chatUpstream);
        }

        /// <summary>
        /// Shows the role and search word; the imposter sees the Imposter label instead of the
        /// search word. After a technical issue the label is emptied.
        /// </summary>
        private void UpdateBriefingSubmenu()
        {
            ControlChanger.Change(this, c =>
            {
                if (!ClientGameData.TechnicalIssueOccurred)
                {
                    string role = this.ClientGameData.IsImposter ? LD.YouAreTheImposter : LD.YouAreNotTheImposter;
                    string keyword = this.ClientGameData.IsImposter ? LD.Imposter : this.ClientGameData.SearchWord;
                    labelRole.Html = $"{LD.Role}:&nbsp;{role}<br><br>{LD.Keyword}:&nbsp;{WebUtility.HtmlEncode(keyword)}";
                }
                else
                {
                    labelRole.Html = "";
                }
            });
        }

        private void UpdateGuideText()
        {
            // The text is computed on the user thread, and only the assignment runs on the UI
            // thread.
            string guideText = this.ClientGameData.GetGuideText();

            ControlChanger.Change(this, c =>
            {
                labelGuide.Text = guideText;
            });
        }

        private void UpdateMovingPlayer()
        {
            if (this.ClientGameData.IsStarted)
            {
                ControlChanger.Change(this, c =>
                {
                    playerList.SetMovingPlayerMarker(this.ClientGameData.MovingPlayerIndex);
                });
            }
            else
            {
                ControlChanger.Change(this, c =>
                {
                    // -1 removes the marker while no game is running.
                    playerList.SetMovingPlayerMarker(-1);
                });
            }
        }

        /// <summary>
        /// The async void wrapper lets the click handler return at once. LogoutTask runs on a pool
        /// thread because a Join on the UI thread would block it while the user thread may be
        /// waiting in Invoke for that same thread.
        /// </summary>
        private async void Logout() { await LogoutTask(); }
        private Task LogoutTask()
        {
            return Task.Run(() =>
            {
                ControlChanger.Change(this, c =>
                {
                    SetStatus(LD.LoggingOut);
                    EnableInputControls(false);
                });

                RequestLogout = true;

                ControlChanger.Change(this, c =>
                {
                    SetStatus(LD.WaitForUserThread);
                    EnableInputControls(false);
                });

                // Waits until the user thread has sent its Inactive packet, left the loop and
                // disposed the stream.
                UserThread.Join();
                UserThread = null;

                // Clears the shared session so that a new login begins without a stream.
                ClientDataBase.Instance.StreamContext = null;
                ClientDataBase.Instance.LoggedIn = false;

                ControlChanger.Change(this, c =>
                {
                    SetStatus(LD.ClosingForm);
                });

                Thread.Sleep(ChatForm.SleepTime);

                // SwitchForm moves onto the main form's UI thread itself, so it can be called from
                // this pool thread.
                DefaultApplicationContext.Instance.SwitchForm<LoginForm>();
            });
        }

        /// <summary>
        /// Writes to a page element, so it is only called inside ControlChanger lambdas; example:
        /// "Status: " + LD.LoggingOut.
        /// </summary>
        private void SetStatus(string statusText)
        {
            labelStatus.Text = LD.Status + ": " + statusText;
        }
    }
}
