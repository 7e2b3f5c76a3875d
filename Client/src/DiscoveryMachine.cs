/*
 * Finds the server address to connect to. A preset target IP is used as is. Otherwise a one-hop
 * ping checks whether the server's LAN address answers, and failing that the DDNS hostname is
 * resolved to its first IPv4 address. Callers set the Input fields after Reset and call
 * TryDiscover, which reports start and end through OnProgressChanged and leaves the address in
 * Output_TargetIP. A single shared Instance is used.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Base;
namespace Client {
    public class DiscoveryMachine {
        public DiscoveryResultCode Output_ResultCode;
        public DiscoveryProgressCode Output_ProgressCode;

        public Action<DiscoveryProgressCode>? OnProgressChanged;

        public string Input_TargetIP;
        public string Input_ServerLanIP;
        public string Input_DDNSHostname;

        public string Output_TargetIP;

        public DiscoveryMachine() {
            Reset();
        }
        /// <summary>
        /// Output_ResultCode and Output_ProgressCode are left as they are; TryDiscover sets the
        /// result code itself.
        /// </summary>
        public void Reset() {
            Input_TargetIP = "";
            Input_ServerLanIP = "";
            Input_DDNSHostname = "";

            Output_TargetIP = "";

            OnProgressChanged = null;
        }
        public void TryDiscover() {
            Logger.Log("Start TryDiscover");
            Logger.Log("Input_TargetIP: " + Input_TargetIP);
            Logger.Log("Input_ServerLanIP: " + Input_ServerLanIP);
            Logger.Log("Input_DDNSHostname: " + Input_DDNSHostname);

            // Cleared first so that a failed or throwing search leaves Output_Succeeded false.
            Output_TargetIP = "";
            Output_ResultCode = DiscoveryResultCode.InternalError;
            SetProgress(DiscoveryProgressCode.StartDiscovery);
            try {
                //If IP is entered, don't start the search.
                if (string.IsNullOrEmpty(Input_TargetIP)) {
                    Output_TargetIP = Discover();
                } else {
                    Output_TargetIP = Input_TargetIP;
                }
            } catch (Exception ex) {
                // Errors such as a failed DNS lookup are logged and swallowed, so EndDiscovery is
                // still reported.
                Logger.Log(ExceptionAnalyzer.Analyze(ex).Text);
            }
            SetProgress(DiscoveryProgressCode.EndDiscovery);
        }
        /// <summary>
        /// Depends only on Output_TargetIP, not on Output_ResultCode. A preset target IP gives true
        /// while the result code stays InternalError, because only Discover sets Succeeded.
        /// </summary>
        public bool Output_Succeeded { get => !string.IsNullOrEmpty(Output_TargetIP); }
        void SetProgress(DiscoveryProgressCode progressCode) {
            Output_ProgressCode = progressCode;
            OnProgressChanged?.Invoke(Output_ProgressCode);
        }
        string Discover() {
            string targetIP = "";
            //First check if the program is running in the same network as the server.
            //In this case, using the LAN IP is the best approach, because the DDNSHostname IP might use hairpin routing towards the server, slowing down the application to nearly unusable levels.
            using Ping ping = new Ping();
            byte[] buffer = new byte[32];
            // A time-to-live of 1 keeps the echo from crossing a router, so only a server on the
            // local segment can answer within the 500 ms wait.
            PingOptions pingOptions = new PingOptions(1, true);
            PingReply? reply = ping.Send(Input_ServerLanIP, 500, buffer, pingOptions);
            if (reply != null && reply.Status == IPStatus.Success) {
                targetIP = Input_ServerLanIP;
                Logger.Log("Found the server in the LAN. The client can use the router's LAN IP to connect.");
                Output_ResultCode = DiscoveryResultCode.Succeeded;
            } else {//Now check the DDNS.
                Logger.Log("DDNSHostname: " + Input_DDNSHostname);
                IPHostEntry? entry = Dns.GetHostEntry(Input_DDNSHostname);
                // Only IPv4 addresses are taken. A hostname with only IPv6 addresses falls through
                // to the unresolved branch.
                IPAddress? ddnsHostIP = entry?.AddressList?.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
                if (ddnsHostIP != null) {
                    Logger.Log($"DDNSHostIP: {ddnsHostIP}");
                    targetIP = ddnsHostIP.ToString();
                    Output_ResultCode = DiscoveryResultCode.Succeeded;
                } else {
                    Logger.Log($"DDNSHostIP: Unresolved");
                    targetIP = "";
                }
            }
            return targetIP;
        }
        public static DiscoveryMachine Instance = new DiscoveryMachine();
    }
}
