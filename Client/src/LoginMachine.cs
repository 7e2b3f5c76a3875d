/*
 * Connects to the server over TCP, wraps the socket in a stream context, and runs a three-message
 * exchange. It reads the server's intent message, sends the intent, user name, encrypted password
 * and client version, and then reads the login state. That state becomes a LoginResultCode. On
 * success the user id is kept, and the open context and score are stored in ClientDataBase for the
 * speed check. Callers fill the Input fields after Reset and call TryLogin, which brackets the
 * attempt with StartLogin and EndLogin progress. A single shared Instance is used.
 */
using System.Net.Sockets;
using Base;
namespace Client {
    public class LoginMachine {
        public LoginResultCode Output_ResultCode;
        public LoginProgressCode Output_ProgressCode;

        public Action<LoginProgressCode>? OnProgressChanged;

        public byte Input_Intent;
        public string? Input_TargetIP;
        public int Input_TargetPort;
        public string? Input_CertName;
        public string? Input_UserName;
        public string? Input_Password;

        public long Output_UserId;

        /// <summary>
        /// True only for Succeeded, so any path that does not reach a Logged_In reply reads false.
        /// </summary>
        public bool Output_LoginSucceeded { get => Output_ResultCode == LoginResultCode.Succeeded; }

        public LoginMachine() {
            Reset();
        }
        /// <summary>
        /// Reset also drops the progress callback, so callers must attach OnProgressChanged after
        /// calling it.
        /// </summary>
        public void Reset() {
            Input_Intent = 0;
            Input_TargetIP = null;
            Input_TargetPort = 0;
            Input_CertName = null;
            Input_UserName = null;
            Input_Password = null;

            Output_UserId = 0;
            Output_ResultCode = LoginResultCode.InternalError;
            Output_ProgressCode = LoginProgressCode.EndLogin;
            OnProgressChanged = null;
        }
        void SetProgress(LoginProgressCode progressCode) {
            Output_ProgressCode = progressCode;
            OnProgressChanged?.Invoke(Output_ProgressCode);
        }
        public void TryLogin() {
            Logger.Log("Start TryLogin");
            Logger.Log($"Input_Intent: {Input_Intent}");
            Logger.Log($"Input_TargetIP: {Input_TargetIP}");
            Logger.Log($"Input_TargetPort: {Input_TargetPort}");
            Logger.Log($"Input_CertName: {Input_CertName}");
            Logger.Log($"Input_UserName: {Input_UserName}");
            Logger.Log($"Input_Password: Is not logged for security reasons.");

            SetProgress(LoginProgressCode.StartLogin);
            try {
                Login();
            } catch (Exception ex) {
                // Only exceptions that escape Login's own catch blocks reach here. A socket error
                // then means ServerIsDown, and anything else means InternalError.
                AnalyzeResult analyzeResult = ExceptionAnalyzer.Analyze(ex);
                Logger.Log(analyzeResult.Text);
                if (analyzeResult.IsSocketError) {
                    Output_ResultCode = LoginResultCode.ServerIsDown;
                } else {
                    Output_ResultCode = LoginResultCode.InternalError;
                }
            }
            SetProgress(LoginProgressCode.EndLogin);
        }
        void Login() {
            // Starting from InternalError means every early exit and every unrecognized reply
            // state ends with that code.
            Output_ResultCode = LoginResultCode.InternalError;
            Output_UserId = 0;
            TcpClient? client = null;
            try {
                client = new TcpClient(Input_TargetIP, Input_TargetPort);
            } catch (Exception ex) {
                AnalyzeResult analyzeResult = ExceptionAnalyzer.Analyze(ex);
                // A time-out and a refused connection both map to ServerIsDown; other connect
                // failures keep InternalError.
                if (analyzeResult.SocketErrorCode == (int)SocketError.TimedOut) {
                    Output_ResultCode = LoginResultCode.ServerIsDown;
                    Logger.Log($"Login ResultCode is {Enum.GetName(typeof(LoginResultCode), Output_ResultCode)}. SocketErrorCode is {analyzeResult.SocketErrorCode}.");
                } else if (analyzeResult.SocketErrorCode == (int)SocketError.ConnectionRefused) {
                    Output_ResultCode = LoginResultCode.ServerIsDown;
                    Logger.Log($"Login ResultCode is {Enum.GetName(typeof(LoginResultCode), Output_ResultCode)}. SocketErrorCode is {analyzeResult.SocketErrorCode}.");
                } else {
                    Logger.Log(analyzeResult.Text);
                }
            }
            // A null client means the connect failed, and the result code set above stands.
            if (client != null) {
                StreamContext? streamContext = null;
                try {
                    // The connected client and Input_CertName go to StreamFactory. The resulting
                    // context is disposed in the finally block below on every path.
                    streamContext = StreamFactory.CreateContext(client, Input_CertName);
                    Logger.Log($"StreamInfo: {streamContext.Info}");
                    Logger.Log($"Client.LocalEndPoint: {client.Client.LocalEndPoint} // The IP should be the local hostname. The port is randomly selected.");
                    Logger.Log($"Client.RemoteEndPoint: {client.Client.RemoteEndPoint} // IP and port should match the target data.");
                    // The server sends first. This message is read before the client sends its
                    // login data, and its contents are not used here.
                    streamContext.Read(out IntentDownSpark intentDownSpark);
                    // The password passes through Encryptor before it is sent; the plain value
                    // stays only in Input_Password.
                    LoginUpSpark loginUpSpark = new LoginUpSpark {
                        Intent = Input_Intent,
                        UserName = Input_UserName,
                        HashedPassword = Encryptor.Instance.Encrypt(Input_Password),
                        ClientVersion = ClientVersionInfo.Version
                    };
                    streamContext.Write(loginUpSpark);
                    streamContext.Read(out LoginDownSpark loginDownSpark);
                    // A login state not matched by any branch below keeps InternalError and leaves
                    // PreventDisposal untouched.
                    if(loginDownSpark.LoginState==(byte)LoginState.Logged_In) {
                        Output_UserId = loginDownSpark.UserId;
                        Output_ResultCode = LoginResultCode.Succeeded;
                        // ClientSpeedThread later reads this context from ClientDataBase.
                        ClientDataBase.Instance.StreamContext = streamContext;
                        ClientDataBase.Instance.Score = loginDownSpark.Score;
                        streamContext.PreventDisposal = true;
                    }
                    else if (loginDownSpark.LoginState == (byte)LoginState.Server_Is_Busy) {
                        Output_ResultCode = LoginResultCode.ServerIsBusy;
                        streamContext.PreventDisposal = false;
                    }
                    else if (loginDownSpark.LoginState == (byte)LoginState.User_Credentials_Are_Wrong) {
                        Output_ResultCode = LoginResultCode.UserCredentialsAreWrong;
                        streamContext.PreventDisposal = false;
                    }
                    else if (loginDownSpark.LoginState == (byte)LoginState.User_Is_Already_Logged_In) {
                        Output_ResultCode = LoginResultCode.UserIsAlreadyLoggedIn;
                        streamContext.PreventDisposal = false;
                    }
                    else if (loginDownSpark.LoginState == (byte)LoginState.Client_Version_Is_Not_Supported) {
                        Output_ResultCode = LoginResultCode.ClientVersionIsNotSupported;
                        streamContext.PreventDisposal = false;
                    }
                } catch (Exception ex) {
                    AnalyzeResult analyzeResult = ExceptionAnalyzer.Analyze(ex);
                    // Only a timeout is singled out, and it also maps to InternalError. Every
                    // failure in the exchange therefore ends with that code, and none is rethrown
                    // to TryLogin.
                    if (analyzeResult.SocketErrorCode == (int)SocketError.TimedOut) {
                        Output_ResultCode = LoginResultCode.InternalError;
                        Logger.Log($"Login ResultCode is {Enum.GetName(typeof(LoginResultCode), Output_ResultCode)}.");
                    }
                    Logger.Log(analyzeResult.Text);
                } finally {
                    // PreventDisposal is true when Dispose is called here only on the Logged_In
                    // path; afterwards the flag is cleared on every path.
                    streamContext?.Dispose();
                    if(streamContext!=null) {
                        streamContext.PreventDisposal = false;
                    }
                    Logger.Log("Close stream context.");
                }
            }
            Logger.Log($"LoginSucceeded: {Output_LoginSucceeded}");
        }
        public static LoginMachine Instance = new LoginMachine();
    }
}
