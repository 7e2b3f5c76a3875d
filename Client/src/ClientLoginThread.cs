/*
 * Performs server discovery and then login on a named background thread, reporting each stage
 * through StatusUpdated. The credentials given to Start are kept in fields and handed to the
 * shared LoginMachine only after the shared DiscoveryMachine has produced an address. On success
 * the user name and id are copied into ClientDataBase, whose StreamContext LoginMachine has
 * already set. Ended fires from the finally block on every exit. Succeeded and UserId read the
 * LoginMachine's outputs once the thread has ended.
 */
using Base;
namespace Client {
    public class ClientLoginThread : ClientThreadBase {
        Thread? Thread;
        string? UserName;
        string? Password;
        string? CertName;
        public DiscoveryMachine Discovery { get => DiscoveryMachine.Instance; }
        public LoginMachine Login { get => LoginMachine.Instance; }
        public long UserId { get => Login.Output_UserId; }
        public ClientLoginThread() {
        }
        /// <summary>
        /// The fields are assigned before the thread starts, so ThreadFunction reads the values
        /// given here.
        /// </summary>
        public void Start(string userName, string password, string certName) {
            UserName = userName;
            Password = password;
            CertName = certName;
            Thread = new Thread(ThreadFunction);
            Thread.Name = "login";
            Thread.Start();
        }
        void ThreadFunction() {
            try {
                // Reset clears the inputs, the previous address and the callback, so the callback
                // has to be attached after it, as done below.
                Discovery.Reset();
                Discovery.Input_ServerLanIP = BaseDataBase.ServerLanIP;
                Discovery.Input_DDNSHostname = BaseDataBase.DDNSHostname;
                Discovery.Input_TargetIP = ClientDataBase.TargetIP;
                Discovery.OnProgressChanged = (DiscoveryProgressCode progressCode) => {
                    UpdateStatus(MapDiscoveryProgressCode(progressCode));
                };
                Discovery.TryDiscover();
                UpdateStatus(MapDiscoveryResultCode(Discovery.Output_ResultCode));
                Logger.Log($"Discovery.Output_Succeeded: {Discovery.Output_Succeeded}");
                Logger.Log($"Discovery.Output_TargetIP: {Discovery.Output_TargetIP}");
                // Reset runs whether or not discovery succeeded. It clears any earlier run's user
                // id and result and drops its callback.
                Login.Reset();
                // Login runs only when discovery produced an address.
                if (Discovery.Output_Succeeded) {
                    Login.Input_TargetIP = Discovery.Output_TargetIP;
                    Login.Input_TargetPort = BaseDataBase.BasePort;
                    Login.Input_Intent = (byte)Intent.Play_The_Game;
                    Login.Input_UserName = UserName;
                    Login.Input_Password = Password;
                    Login.Input_CertName = CertName;
                    // Attached after Reset because Reset sets OnProgressChanged to null.
                    Login.OnProgressChanged = (LoginProgressCode progressCode) => {
                        UpdateStatus(MapLoginProgressCode(progressCode));
                    };
                    Login.TryLogin();
                    UpdateStatus(MapLoginResultCode(Login.Output_ResultCode));
                }
                Logger.Log($"Login.Output_LoginSucceeded: {Login.Output_LoginSucceeded}");
                // Without a discovered address this reads Login's state after Reset, which is
                // InternalError.
                if (Login.Output_LoginSucceeded) {
                    ClientDataBase.Instance.UserName = UserName;
                    ClientDataBase.Instance.UserId = UserId;
                    // Only the status text is sent here; this thread does not run the speed check
                    // itself.
                    UpdateStatus(LD.CheckNetworkSpeed);
                }
            } finally {
                Ended?.Invoke(this);
            }
        }
        public bool Succeeded { get => Login.Output_LoginSucceeded; }
        string MapDiscoveryProgressCode(DiscoveryProgressCode progressCode) {
            if (progressCode == DiscoveryProgressCode.StartDiscovery) {
                return LD.StartServerDiscovery;
            } else if (progressCode == DiscoveryProgressCode.EndDiscovery) {
                return LD.EndServerDiscovery;
            }
            return "";
        }
        /// <summary>
        /// Only Succeeded and InternalError have texts; any other code yields an empty status.
        /// </summary>
        string MapDiscoveryResultCode(DiscoveryResultCode resultCode) {
            if (resultCode == DiscoveryResultCode.Succeeded) {
                return LD.DiscoverySucceeded;
            } else if (resultCode == DiscoveryResultCode.InternalError) {
                return LD.FailedToDiscoverServer;
            }
            return "";
        }
        string MapLoginProgressCode(LoginProgressCode progressCode) {
            if (progressCode == LoginProgressCode.StartLogin) {
                return LD.StartLogin;
            } else if (progressCode == LoginProgressCode.EndLogin) {
                return LD.EndLogin;
            }
            return "";
        }
        /// <summary>
        /// Every result code that LoginMachine assigns has a text here; an unlisted value yields an
        /// empty status.
        /// </summary>
        string MapLoginResultCode(LoginResultCode resultCode) {
            if (resultCode == LoginResultCode.ServerIsDown) {
                return LD.ServerIsOffline;
            } else if (resultCode == LoginResultCode.ServerIsBusy) {
                return LD.ServerIsBusy;
            } else if (resultCode == LoginResultCode.UserCredentialsAreWrong) {
                return LD.UserCredentialsAreWrong;
            } else if (resultCode == LoginResultCode.UserIsAlreadyLoggedIn) {
                return LD.UserIsAlreadyLoggedIn;
            } else if (resultCode == LoginResultCode.ClientVersionIsNotSupported) {
                return LD.ClientVersionIsNotSupported;
            } else if (resultCode == LoginResultCode.Succeeded) {
                return LD.LoginSucceeded;
            } else if (resultCode == LoginResultCode.InternalError) {
                return LD.InternalError;
            }
            return "";
        }
    }
}
