/*
 * Runs the client's login and speed-check threads against a separate server process started
 * through mono. They run in the order a client uses them: log in, check the speed, then read the
 * first chat spark from the same stored stream. RunAndWait attaches the Ended callback before
 * starting a thread and allows it 30 seconds to finish. The server process is killed in a finally
 * block, so it ends even when an assert fails.
 */
using System.Diagnostics;
using Base;
using Client;

namespace Tests
{
    public class ServerChainTests
    {
        /// <summary>
        /// Ended is set before start() so that a thread ending at once still signals the event.
        /// </summary>
        private static void RunAndWait(ClientThreadBase thread, Action start)
        {
            var ended = new ManualResetEventSlim();
            thread.Ended = t => ended.Set();
            start();
            Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void ClientChain_LogsInAndPassesTheSpeedCheck_AgainstTheServerStandIn()
        {
            // The server stand-in, plain as a Debug client uses it, at the BasePort of the client's settings.
            var start = new ProcessStartInfo("mono", "Server.exe Unsecure=true")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true
            };
            using (Process server = Process.Start(start))
            {
                try
                {
                    // Reading the first output line blocks until the server reports it is
                    // listening, so the client does not connect too early.
                    Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
                    ClientDataBase.TargetIP = "127.0.0.1";
                    var statuses = new List<string>();
                    var login = new ClientLoginThread { StatusUpdated = statuses.Add };
                    // Login must finish first: it sets the user data and the stream that the speed
                    // check and the chat read below use.
                    RunAndWait(login, () => login.Start("BBB", "2222", null));
                    Assert.True(login.Succeeded);
                    // The server is expected to assign UserId 2 to the user "BBB".
                    Assert.Equal(("BBB", 2L), (ClientDataBase.Instance.UserName, ClientDataBase.Instance.UserId));
                    // The last status shows the login thread handed over to the network-speed
                    // step.
                    Assert.Equal(LD.CheckNetworkSpeed, statuses.Last());

                    var speed = new ClientSpeedThread();
                    RunAndWait(speed, speed.Start);
                    Assert.True(speed.SpeedCheckPassed);
                    // A positive Bitrate shows that the speed thread stored its measurement in the
                    // client's shared data.
                    Assert.True(ClientDataBase.Instance.Bitrate > 0);

                    // The stream stays open for the chat: the server writes the first ChatDownSpark.
                    ClientDataBase.Instance.StreamContext.Read(out ChatDownSpark down);
                    Assert.Equal(new[] { "BBB" }, down.GameActiveUserNames);
                    // The test disposes the stream itself, since the chat reader that would
                    // normally use it is not running.
                    ClientDataBase.Instance.StreamContext.Dispose();
                }
                finally
                {
                    // Kill, then WaitForExit, so the process has ended before the Process object
                    // is disposed.
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }
    }
}
