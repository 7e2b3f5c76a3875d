/*
 * Drives the client's login, credential and discovery machines and the browser emulation registry
 * setup. Each login test listens on a free loopback port. A peer task plays the server side of the
 * exchange: it sends IntentDownSpark, reads LoginUpSpark and answers with LoginDownSpark. This
 * lets the test check the result code, the spark the client sent, and the score stored in
 * ClientDataBase.Instance. The credential tests check the result and the Start/End progress
 * sequence. The registry test writes under the current user's hive.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Base;
using Client;
using Microsoft.Win32;

namespace Tests
{
    public class ClientMachineTests
    {
        /// <summary>
        /// Each LoginState has its own result code; the unknown value 9 must give InternalError.
        /// </summary>
        [Theory]
        [InlineData(LoginState.Logged_In, LoginResultCode.Succeeded)]
        [InlineData(LoginState.Server_Is_Busy, LoginResultCode.ServerIsBusy)]
        [InlineData(LoginState.User_Credentials_Are_Wrong, LoginResultCode.UserCredentialsAreWrong)]
        [InlineData(LoginState.User_Is_Already_Logged_In, LoginResultCode.UserIsAlreadyLoggedIn)]
        [InlineData(LoginState.Client_Version_Is_Not_Supported, LoginResultCode.ClientVersionIsNotSupported)]
        [InlineData((LoginState)9, LoginResultCode.InternalError)]
        public async Task TryLogin_GivesTheResultOfEachLoginState(LoginState state, LoginResultCode expected)
        {
            // Port 0 lets the system pick a free port, which the login reads back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A peer that speaks the server side of the login.
            Task<LoginUpSpark> peer = Task.Run(() =>
            {
                // The peer returns the spark it read, so the test can compare what the client
                // actually sent.
                using (StreamContext context = StreamFactory.CreateContext(listener.AcceptTcpClient()))
                {
                    context.Write(new IntentDownSpark());
                    context.Read(out LoginUpSpark up);
                    // UserId 42 and Score 7 are marker values. The test expects 42 only on success
                    // and 0 for every other state, and the score 7 only on success.
                    context.Write(new LoginDownSpark { LoginState = (byte)state, UserId = 42, Score = 7 });
                    return up;
                }
            });
            var login = new LoginMachine
            {
                Input_TargetIP = "127.0.0.1", Input_TargetPort = ((IPEndPoint)listener.LocalEndpoint).Port,
                Input_Intent = (byte)Intent.Play_The_Game, Input_UserName = "AAA", Input_Password = "1111"
            };
            login.TryLogin();
            // TryLogin returns only after the exchange is done. Stopping the listener at that
            // point closes no connection that was already accepted.
            listener.Stop();

            Assert.Equal(expected, login.Output_ResultCode);
            Assert.Equal(expected == LoginResultCode.Succeeded ? 42 : 0, login.Output_UserId);
            LoginUpSpark sent = await peer;
            // The client sends the password hashed with the same Encryptor and its own
            // ClientVersionInfo.Version. The intent it sends is Intent_Login, even though
            // Input_Intent is Play_The_Game.
            Assert.Equal(("AAA", Encryptor.Instance.Encrypt("1111"), ClientVersionInfo.Version, LoginUpSpark.Intent_Login), (sent.UserName, sent.HashedPassword, sent.ClientVersion, sent.Intent));
            if (expected == LoginResultCode.Succeeded)
            {
                Assert.Equal(7, ClientDataBase.Instance.Score);
                // On success the client keeps the open stream in the shared ClientDataBase
                // instance, so the test disposes it to close the connection it made.
                ClientDataBase.Instance.StreamContext.Dispose();
            }
        }

        [Fact]
        public void TryLogin_WithoutListener_IsServerIsDown()
        {
            // No listener is started on this port, so the connection fails and the result is
            // ServerIsDown. Progress still reports StartLogin and then EndLogin.
            var login = new LoginMachine { Input_TargetIP = "127.0.0.1", Input_TargetPort = Loopback.FreePort(), Input_UserName = "AAA", Input_Password = "1111" };
            var progress = new List<LoginProgressCode>();
            login.OnProgressChanged = progress.Add;
            login.TryLogin();
            Assert.Equal(LoginResultCode.ServerIsDown, login.Output_ResultCode);
            Assert.Equal(new[] { LoginProgressCode.StartLogin, LoginProgressCode.EndLogin }, progress.ToArray());
        }

        /// <summary>
        /// By these cases, a name needs 3 to 32 characters and no space, and a password needs four
        /// characters and no space. "DDD" passes, so the check uses only the rules and not a user
        /// list. The null/null case fails on the name, which shows the name is checked first.
        /// </summary>
        [Theory]
        [InlineData("AAA", "1111", CredResultCode.Succeeded)]
        [InlineData("DDD", "4444", CredResultCode.Succeeded)]
        [InlineData("", "1111", CredResultCode.UserNameInvalid)]
        [InlineData("AB", "1111", CredResultCode.UserNameInvalid)]
        [InlineData("A A", "1111", CredResultCode.UserNameInvalid)]
        [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567", "1111", CredResultCode.UserNameInvalid)]
        [InlineData(null, null, CredResultCode.UserNameInvalid)]
        [InlineData("AAA", "111", CredResultCode.PasswordInvalid)]
        [InlineData("AAA", "11 11", CredResultCode.PasswordInvalid)]
        [InlineData("AAA", "", CredResultCode.PasswordInvalid)]
        public void TryCheck_ValidatesNameBeforePassword(string? userName, string? password, CredResultCode expected)
        {
            var cred = new CredMachine { Input_UserName = userName, Input_Password = password };
            var progress = new List<CredProgressCode>();
            cred.OnProgressChanged = progress.Add;
            cred.TryCheck();
            Assert.Equal(expected, cred.Output_ResultCode);
            Assert.Equal(expected == CredResultCode.Succeeded, cred.Output_Succeeded);
            // The progress sequence is Start then End whether the check passes or fails.
            Assert.Equal(new[] { CredProgressCode.Start, CredProgressCode.End }, progress.ToArray());
        }

        [Fact]
        public void TryDiscover_TakesTheGivenTarget()
        {
            // When a target IP is given, it becomes the output as it stands.
            var discovery = new DiscoveryMachine { Input_TargetIP = "127.0.0.1", Input_ServerLanIP = "", Input_DDNSHostname = "" };
            discovery.TryDiscover();
            Assert.True(discovery.Output_Succeeded);
            Assert.Equal("127.0.0.1", discovery.Output_TargetIP);
        }

        [Fact]
        public void TryDiscover_FindsTheServerInTheLan()
        {
            // With no target IP, discovery is expected to end on the LAN IP given here.
            var discovery = new DiscoveryMachine { Input_ServerLanIP = "127.0.0.1", Input_DDNSHostname = "localhost" };
            discovery.TryDiscover();
            Assert.Equal(DiscoveryResultCode.Succeeded, discovery.Output_ResultCode);
            Assert.Equal("127.0.0.1", discovery.Output_TargetIP);
        }

        [Fact]
        public void RegisterLatestVersion_WritesTheEmulationModeWhereThis64BitProcessReadsIt()
        {
            const string path = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            string app = Process.GetCurrentProcess().ProcessName + ".exe";
            // Removes any earlier value first, so the assertion sees only what
            // RegisterLatestVersion writes. The ?. skips the delete when the key does not exist,
            // and passing false keeps DeleteValue from throwing when the value is absent.
            Registry.CurrentUser.OpenSubKey(path, true)?.DeleteValue(app, false);
            WebBrowserRegistrator.RegisterLatestVersion();
            // The test depends on running as a 64-bit process, and this line asserts it.
            Assert.True(Environment.Is64BitProcess);
            Assert.Equal(7000, Registry.GetValue(@"HKEY_CURRENT_USER\" + path, app, null));
        }
    }
}
