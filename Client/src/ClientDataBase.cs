/*
 * Process-wide client state lives in the static Instance and is shared across threads. Login fills
 * the user name, id, score and stream context, the speed check sets Bitrate, and the chat thread
 * sets LoggedIn. TargetIP is static and is set from the command line.
 */
using Base;
namespace Client {
    public class ClientDataBase {
        public static string? TargetIP;
        public string? UserName { get; set; }
        public long UserId { get; set; }
        public bool LoggedIn { get; set; }
        public double Bitrate { get; set; }
        public StreamContext? StreamContext { get; set; }
        public int Score { get; set; }

        public ClientDataBase() {
        }
        public static ClientDataBase Instance = new ClientDataBase();
    }
}
