// A plain stand-in for the game server, on Base's own server side of the protocol. It listens on 127.0.0.1 at
// the BasePort of the client's App.config and serves each connection on a thread of its own:
//   login:  IntentDownSpark, LoginUpSpark, LoginDownSpark (the users file holds one "name password" a line);
//   speed:  each SpeedUpSpark is answered with a SpeedDownSpark of the same Number and SparkSize until IsFinal;
//           the connection ends when CheckPassed is 0;
//   chat:   each round writes one ChatDownSpark (the active users, at most one queued chat message, at most one
//           queued action for this player) and reads one ChatUpSpark. ActiveState Inactive ends the session.
// The game, in plain rules:
//   - ClientGameStart with three players or more and no game running starts a game of all players: one of them,
//     at random, is the imposter; the others get a search word from a short list, the imposter none.
//   - Three word rounds: in turn, the moving player sends a keyword (ClientWord); each one goes to all players.
//   - One charge round: in turn, the moving player names another player (ClientCharge).
//   - Then the summary: when more than half of the charges name the imposter, the word wins (2) and every other
//     player gets a payoff of 1; when more than half name one other player, the imposter wins (1) and gets a
//     payoff of one less than the player count; else the server wins (0) and nobody gets anything. The payoff is
//     added to the player's score, which the server keeps while it runs.
//   - ClientMatchStart, while no game runs, sets every score back to 0.
//   - A player who leaves during a game ends it: the others get TechnicalIssue with code 1.
// Arguments: Users=<file> (default users.txt beside this program), Certificate=<pfx> for TLS, Unsecure=true for a
// plain stream (as a Debug client uses), ClientVersion=<n> (default 109).
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Base;

namespace Server
{
    public class Session
    {
        public string Name;
        public long UserId;
        public Queue<ChatDownSpark> Messages = new Queue<ChatDownSpark>();
        public Queue<ChatDownSpark> Actions = new Queue<ChatDownSpark>();
    }

    public class Program
    {
        private static readonly string[] SearchWords = { "Lighthouse", "Volcano", "Bicycle", "Library", "Penguin", "Harbour" };
        private static readonly object SyncObject = new object();
        private static readonly Random Random = new Random();

        private static Dictionary<string, string> Users;
        private static readonly Dictionary<string, int> Scores = new Dictionary<string, int>();
        private static readonly List<Session> Sessions = new List<Session>();
        private static X509Certificate2 Certificate;
        private static int ClientVersion;

        // The running game; Players is null while none runs.
        private static List<Session> Players;
        private static int Imposter;
        private static int MovingPlayer;
        private static int Progress;
        private static List<string> Charges = new List<string>();

        public static void Main(string[] args)
        {
            CLI.Read(args, "Users", out string usersFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt"));
            CLI.Read(args, "Certificate", out string certificateFile, "");
            CLI.Read(args, "Unsecure", out string unsecure, "false");
            CLI.Read(args, "ClientVersion", out string clientVersion, "109");
            Users = File.ReadAllLines(usersFile).Select(l => l.Split(' ')).Where(l => l.Length == 2).ToDictionary(l => l[0], l => l[1]);
            StreamFactory.TestSettingEnforceUnsecureConnection = bool.Parse(unsecure);
            Certificate = certificateFile == "" ? null : new X509Certificate2(certificateFile, "");
            ClientVersion = int.Parse(clientVersion);

            var listener = new TcpListener(IPAddress.Loopback, BaseDataBase.BasePort);
            listener.Start();
            Console.WriteLine($"Listening on 127.0.0.1:{BaseDataBase.BasePort}, {(Certificate == null || StreamFactory.TestSettingEnforceUnsecureConnection ? "plain" : "TLS")}.");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            Session session = null;
            try
            {
                using (StreamContext context = StreamFactory.CreateContext(client, Certificate))
                {
                    session = Login(context);
                    if (session != null && CheckSpeed(context))
                    {
                        Chat(context, session);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{session?.Name}: {ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                if (session != null)
                {
                    Leave(session);
                }
                client.Close();
            }
        }

        private static Session Login(StreamContext context)
        {
            context.Write(new IntentDownSpark());
            context.Read(out LoginUpSpark up);
            var down = new LoginDownSpark();
            Session session = null;
            lock (SyncObject)
            {
                if (up.ClientVersion != ClientVersion)
                {
                    down.LoginState = (byte)LoginState.Client_Version_Is_Not_Supported;
                }
                else if (up.UserName == null || !Users.TryGetValue(up.UserName, out string password) || Encryptor.Instance.Encrypt(password) != up.HashedPassword)
                {
                    down.LoginState = (byte)LoginState.User_Credentials_Are_Wrong;
                }
                else if (Sessions.Any(s => s.Name == up.UserName))
                {
                    down.LoginState = (byte)LoginState.User_Is_Already_Logged_In;
                }
                else if (Sessions.Count >= ChatDownSpark.GameMaxPlayerCount)
                {
                    down.LoginState = (byte)LoginState.Server_Is_Busy;
                }
                else
                {
                    session = new Session { Name = up.UserName, UserId = Users.Keys.ToList().IndexOf(up.UserName) + 1 };
                    Sessions.Add(session);
                    down.LoginState = (byte)LoginState.Logged_In;
                    down.UserId = session.UserId;
                    down.Score = Scores.TryGetValue(up.UserName, out int score) ? score : 0;
                }
            }
            context.Write(down);
            Console.WriteLine($"{up.UserName}: login {(LoginState)down.LoginState}");
            return session;
        }

        private static bool CheckSpeed(StreamContext context)
        {
            SpeedUpSpark up;
            do
            {
                context.Read(out up);
                context.Write(new SpeedDownSpark { Number = up.Number, SparkSize = up.SparkSize });
            }
            while (up.IsFinal == 0);
            return up.CheckPassed != 0;
        }

        private static void Chat(StreamContext context, Session session)
        {
            while (true)
            {
                ChatDownSpark down;
                lock (SyncObject)
                {
                    down = session.Actions.Count > 0 ? session.Actions.Dequeue() : new ChatDownSpark();
                    if (session.Messages.Count > 0)
                    {
                        ChatDownSpark message = session.Messages.Dequeue();
                        down.ChatMessage_Owner = message.ChatMessage_Owner;
                        down.ChatMessage_Timestamp = message.ChatMessage_Timestamp;
                        down.ChatMessage_Text = message.ChatMessage_Text;
                    }
                    down.ActiveUserCount = Sessions.Count;
                    down.FillGameMaxUserNames(Sessions.Select(s => s.Name));
                    if (down.ServerAction == (byte)SparkServerAction.ServerGameStart)
                    {
                        down.FillGameMaxUserNames(Players.Select(s => s.Name));
                    }
                }
                context.Write(down);
                context.Read(out ChatUpSpark up);
                if (up.ActiveState == (byte)ActiveState.Inactive)
                {
                    return;
                }
                lock (SyncObject)
                {
                    Handle(session, up);
                }
            }
        }

        private static void Handle(Session session, ChatUpSpark up)
        {
            if (up.ContainsChatMessage)
            {
                var message = new ChatDownSpark { ChatMessage_Owner = session.Name, ChatMessage_Timestamp = DateTime.Now.ToString("HH:mm"), ChatMessage_Text = up.ChatMessage_Text };
                Sessions.ForEach(s => s.Messages.Enqueue(message));
            }
            bool isMoving = Players != null && Players[MovingPlayer] == session;
            int count = Players?.Count ?? 0;
            if (up.ClientAction == (byte)SparkClientAction.ClientGameStart && Players == null && Sessions.Count >= 3)
            {
                StartGame();
            }
            else if (up.ClientAction == (byte)SparkClientAction.ClientWord && isMoving && Progress < 3 * count)
            {
                Players.ForEach(p => p.Actions.Enqueue(new ChatDownSpark { ServerAction = (byte)SparkServerAction.ServerWord, GameWord_NewProgress = Progress + 1, GameWord_RelatedPlayerIndex = MovingPlayer, GameWord_Keyword = up.ClientWord_KeyWord }));
                Advance();
            }
            else if (up.ClientAction == (byte)SparkClientAction.ClientCharge && isMoving && Progress >= 3 * count && Players.Any(p => p.Name == up.ClientCharge_UserName && p != session))
            {
                Charges.Add(up.ClientCharge_UserName);
                Players.ForEach(p => p.Actions.Enqueue(new ChatDownSpark { ServerAction = (byte)SparkServerAction.ServerCharge, GameCharge_NewProgress = Progress + 1, GameCharge_ChargedPlayerIndex = Players.FindIndex(x => x.Name == up.ClientCharge_UserName) }));
                Advance();
                if (Progress == 4 * count)
                {
                    EndGame();
                }
            }
            else if (up.ClientAction == (byte)SparkClientAction.ClientMatchStart && Players == null)
            {
                Scores.Clear();
                Sessions.ForEach(s => s.Actions.Enqueue(new ChatDownSpark { ServerAction = (byte)SparkServerAction.ServerMatchStart, MatchStart_Score = 0 }));
            }
        }

        private static void StartGame()
        {
            Players = Sessions.ToList();
            Imposter = Random.Next(Players.Count);
            MovingPlayer = 0;
            Progress = 0;
            Charges.Clear();
            string searchWord = SearchWords[Random.Next(SearchWords.Length)];
            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].Actions.Enqueue(new ChatDownSpark
                {
                    ServerAction = (byte)SparkServerAction.ServerGameStart,
                    GameStart_PlayerCount = Players.Count,
                    GameStart_IsThisClientTheImposter = (byte)(i == Imposter ? 1 : 0),
                    GameStart_SearchWord = i == Imposter ? "" : searchWord
                });
            }
            Console.WriteLine($"Game started: {string.Join(", ", Players.Select(p => p.Name))}; imposter {Players[Imposter].Name}; word {searchWord}");
        }

        private static void Advance()
        {
            MovingPlayer = (MovingPlayer + 1) % Players.Count;
            Progress++;
        }

        private static void EndGame()
        {
            var result = Summarize(Players.Select(p => p.Name).ToList(), Imposter, Charges);
            for (int i = 0; i < Players.Count; i++)
            {
                string name = Players[i].Name;
                Scores[name] = (Scores.TryGetValue(name, out int score) ? score : 0) + result.Payoffs[i];
                Players[i].Actions.Enqueue(new ChatDownSpark { ServerAction = (byte)SparkServerAction.ServerGameSummary, GameSummary_NewProgress = Progress, GameSummary_EndResult = result.EndResult, GameSummary_Payoff = result.Payoffs[i], GameSummary_Score = Scores[name] });
            }
            Console.WriteLine($"Game ended: result {result.EndResult}");
            Players = null;
        }

        /// <summary>
        /// The end result (0 server wins, 1 imposter wins, 2 word wins) and each player's payoff.
        /// </summary>
        private static (byte EndResult, int[] Payoffs) Summarize(List<string> players, int imposter, List<string> charges)
        {
            var payoffs = new int[players.Count];
            string mostCharged = charges.GroupBy(c => c).OrderByDescending(g => g.Count()).FirstOrDefault(g => g.Count() * 2 > charges.Count)?.Key;
            if (mostCharged == players[imposter])
            {
                for (int i = 0; i < players.Count; i++)
                {
                    payoffs[i] = i == imposter ? 0 : 1;
                }
                return (2, payoffs);
            }
            if (mostCharged != null)
            {
                payoffs[imposter] = players.Count - 1;
                return (1, payoffs);
            }
            return (0, payoffs);
        }

        private static void Leave(Session session)
        {
            lock (SyncObject)
            {
                Sessions.Remove(session);
                if (Players != null && Players.Contains(session))
                {
                    Players.Where(p => p != session).ToList().ForEach(p => p.Actions.Enqueue(new ChatDownSpark { ServerAction = (byte)SparkServerAction.TechnicalIssue, TechnicalIssue_Code = 1 }));
                    Players = null;
                }
            }
            Console.WriteLine($"{session.Name}: left");
        }
    }
}
