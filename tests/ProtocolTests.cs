/*
 * Checks that each spark type survives a write on one StreamContext and a read on the other, over
 * a real loopback connection. RoundTrip writes, reads and compares every public member strictly.
 * Down builds a ChatDownSpark with every field set, and Expected keeps only the fields that
 * spark's action carries. Other tests cover chat text that is cut to its block, refusal of a spark
 * read as the wrong type, and a TLS pair built by StreamFactory from a certificate and a host
 * name.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Base;

namespace Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// The write and the read run one after the other on the calling thread. The written spark
        /// must therefore fit in the connection's buffers before it is read. Strict equivalence
        /// also fails on members present on only one side.
        /// </summary>
        private static T RoundTrip<T>(StreamContext from, StreamContext to, T spark, Action<StreamContext, T> write, Func<StreamContext, T> read)
        {
            write(from, spark);
            T result = read(to);
            Assert.Equivalent(spark, result, strict: true);
            return result;
        }

        /// <summary>
        /// Every field gets a non-default value, so a field that is dropped or mixed up on the wire
        /// shows as a difference.
        /// </summary>
        private static ChatDownSpark Down(byte action)
        {
            var down = new ChatDownSpark
            {
                ActiveUserCount = 2, ChatMessage_Owner = "AAA", ChatMessage_Timestamp = "12:34", ChatMessage_Text = "Hallo Welt",
                ServerAction = action, GameStart_PlayerCount = 3, GameStart_MovingPlayerIndex = 1, GameStart_Progress = 2,
                GameStart_IsThisClientTheImposter = 1, GameStart_SearchWord = "Lighthouse", GameWord_NewProgress = 4,
                GameWord_RelatedPlayerIndex = 2, GameWord_Keyword = "Tower", GameCharge_NewProgress = 10, GameCharge_ChargedPlayerIndex = 1,
                GameSummary_NewProgress = 12, GameSummary_EndResult = 2, GameSummary_Payoff = 1, GameSummary_Score = 5,
                MatchStart_Score = 7, TechnicalIssue_Code = 1
            };
            down.FillGameMaxUserNames(new[] { "AAA", "BBB" });
            return down;
        }

        /// <summary>
        /// The fields each action carries; the others read back as their defaults.
        /// </summary>
        private static ChatDownSpark Expected(ChatDownSpark down)
        {
            // These common fields are kept for every action. Each case below adds only its own
            // action's fields.
            var expected = new ChatDownSpark
            {
                ActiveUserCount = down.ActiveUserCount, ChatMessage_Owner = down.ChatMessage_Owner,
                ChatMessage_Timestamp = down.ChatMessage_Timestamp, ChatMessage_Text = down.ChatMessage_Text, ServerAction = down.ServerAction
            };
            expected.FillGameMaxUserNames(down.GameMaxUserNames);
            // An action that matches none of these cases expects only the common fields;
            // everything else must read back as its default.
            switch ((SparkServerAction)down.ServerAction)
            {
                case SparkServerAction.ServerGameStart:
                    (expected.GameStart_PlayerCount, expected.GameStart_MovingPlayerIndex, expected.GameStart_Progress) = (down.GameStart_PlayerCount, down.GameStart_MovingPlayerIndex, down.GameStart_Progress);
                    (expected.GameStart_IsThisClientTheImposter, expected.GameStart_SearchWord) = (down.GameStart_IsThisClientTheImposter, down.GameStart_SearchWord);
                    break;
                case SparkServerAction.ServerWord:
                    (expected.GameWord_NewProgress, expected.GameWord_RelatedPlayerIndex, expected.GameWord_Keyword) = (down.GameWord_NewProgress, down.GameWord_RelatedPlayerIndex, down.GameWord_Keyword);
                    break;
                case SparkServerAction.ServerCharge:
                    (expected.GameCharge_NewProgress, expected.GameCharge_ChargedPlayerIndex) = (down.GameCharge_NewProgress, down.GameCharge_ChargedPlayerIndex);
                    break;
                case SparkServerAction.ServerGameSummary:
                    (expected.GameSummary_NewProgress, expected.GameSummary_EndResult) = (down.GameSummary_NewProgress, down.GameSummary_EndResult);
                    (expected.GameSummary_Payoff, expected.GameSummary_Score) = (down.GameSummary_Payoff, down.GameSummary_Score);
                    break;
                case SparkServerAction.ServerMatchStart:
                    expected.MatchStart_Score = down.MatchStart_Score;
                    break;
                case SparkServerAction.TechnicalIssue:
                    expected.TechnicalIssue_Code = down.TechnicalIssue_Code;
                    break;
            }
            return expected;
        }

        [Fact]
        public void EverySpark_ReadsBackEqual_OverLoopback()
        {
            var (server, client) = Loopback.Plain();
            using (server)
            using (client)
            {
                RoundTrip(server, client, new IntentDownSpark(), (c, s) => c.Write(s), c => { c.Read(out IntentDownSpark s); return s; });
                // ClientVersion and the hashed password cross from client to server.
                RoundTrip(client, server, new LoginUpSpark { Intent = LoginUpSpark.Intent_Login, UserName = "AAA", HashedPassword = Encryptor.Instance.Encrypt("1111"), ClientVersion = 109 },
                    (c, s) => c.Write(s), c => { c.Read(out LoginUpSpark s); return s; });
                // 1L << 40 needs more than 32 bits and Score is negative, so the full long and the
                // sign must both survive.
                RoundTrip(server, client, new LoginDownSpark { LoginState = LoginDownSpark.LoginConfirmed, UserId = 1L << 40, Score = -3 },
                    (c, s) => c.Write(s), c => { c.Read(out LoginDownSpark s); return s; });
                // 40000001 is larger than 2^24 (16777216), so it checks that DeltaTicks keeps its
                // high bytes.
                RoundTrip(client, server, new SpeedUpSpark { Number = 5, SparkSize = 1024, IsFinal = 1, DeltaTicks = 40000001, CheckPassed = 1 },
                    (c, s) => c.Write(s), c => { c.Read(out SpeedUpSpark s); return s; });
                RoundTrip(server, client, new SpeedDownSpark { Number = 5, SparkSize = 1024 }, (c, s) => c.Write(s), c => { c.Read(out SpeedDownSpark s); return s; });
                // Covers action values 0 through 6 on one connection, so each read must consume
                // exactly one spark.
                for (byte action = 0; action <= 6; action++)
                {
                    ChatDownSpark down = Down(action);
                    server.Write(down);
                    client.Read(out ChatDownSpark read);
                    Assert.Equivalent(Expected(down), read, strict: true);
                    // Checked on its own: the read spark must carry both names given to
                    // FillGameMaxUserNames.
                    Assert.Equal(new[] { "AAA", "BBB" }, read.GameActiveUserNames);
                }
                // Keyword and user name are non-empty only for the actions 1 and 2 that set them;
                // for every other action they stay empty.
                for (byte action = 0; action <= 4; action++)
                {
                    var up = new ChatUpSpark { ActiveState = (byte)ActiveState.Active, ChatMessage_Text = "Guten Tag", ClientAction = action,
                        ClientWord_KeyWord = action == 1 ? "Tower" : "", ClientCharge_UserName = action == 2 ? "BBB" : "" };
                    RoundTrip(client, server, up, (c, s) => c.Write(s), c => { c.Read(out ChatUpSpark s); return s; });
                }
            }
        }

        [Fact]
        public void ChatText_ReadsBackWhole_OrCutToItsBlock()
        {
            var (server, client) = Loopback.Plain();
            using (server)
            using (client)
            {
                // Empty strings rather than null, so the strict comparison with what reads back
                // holds.
                Func<string, ChatUpSpark> up = text => new ChatUpSpark { ChatMessage_Text = text, ClientWord_KeyWord = "", ClientCharge_UserName = "" };
                // 一 (U+4E00) and Ā (U+0100) have a low byte of 0; a shorter text follows a longer one in the same buffer.
                foreach (string text in new[] { "一二三 Ābc", "a" })
                {
                    // Sending "a" right after the longer text shows that no bytes from the earlier
                    // message leak into the later one.
                    RoundTrip(client, server, up(text), (c, s) => c.Write(s), c => { c.Read(out ChatUpSpark s); return s; });
                }
                // 200 characters do not fit the 256-byte block: the first 128 arrive, and the next message is read in step.
                client.Write(up(new string('x', 200)));
                // The block is 256 bytes at two bytes per character, so 256 / 2 = 128 characters
                // remain of the 200.
                server.Read(out ChatUpSpark cut);
                Assert.Equal(new string('x', 128), cut.ChatMessage_Text);
                // This message reads back whole, which shows the cut read consumed the entire
                // block and not only the part it kept.
                RoundTrip(client, server, up("Guten Tag"), (c, s) => c.Write(s), c => { c.Read(out ChatUpSpark s); return s; });
            }
        }

        [Fact]
        public void WrongHeader_IsRefused()
        {
            var (server, client) = Loopback.Plain();
            using (server)
            using (client)
            {
                server.Write(new LoginDownSpark { LoginState = LoginDownSpark.LoginConfirmed });
                // Reading a spark as another type throws, so mismatched types are caught at the
                // header.
                Assert.Throws<InvalidOperationException>(() => client.Read(out LoginUpSpark up));
                server.Write(new SpeedDownSpark { Number = 1, SparkSize = 1024 });
                Assert.Throws<InvalidOperationException>(() => client.Read(out ChatDownSpark down));
            }
        }

        [Fact]
        public async Task SecureClientStream_TalksToSecureServerStream()
        {
            // The data folder is looked up next to the test binaries.
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            // The test CA is trusted for Mono's current user, as the start command trusts its own.
            Process.Start(new ProcessStartInfo("cert-sync", $"--user {Path.Combine(data, "ca.pem")}") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            // The server certificate is loaded from a PFX file with an empty password.
            var certificate = new X509Certificate2(Path.Combine(data, "server1.pfx"), "");
            var (serverClient, client) = Loopback.Connect();
            // The server-side handshake runs on another task because both ends must handshake at
            // the same time; on one thread, the client's handshake would wait forever.
            Task<StreamContext> server = Task.Run(() => StreamFactory.CreateContext(serverClient, certificate));
            // The name "server1" is what the client checks the server's certificate against.
            using (StreamContext secureClient = StreamFactory.CreateContext(client, "server1"))
            using (StreamContext secureServer = await server)
            {
                // Info names the kind of stream StreamFactory chose for each end.
                Assert.Equal("SecureClientStream", secureClient.Info);
                Assert.Equal("SecureServerStream", secureServer.Info);
                // Only the search word is checked here; the field-by-field checks are done on the
                // plain streams.
                secureServer.Write(Down(1));
                secureClient.Read(out ChatDownSpark down);
                Assert.Equal("Lighthouse", down.GameStart_SearchWord);
            }
        }
    }
}
