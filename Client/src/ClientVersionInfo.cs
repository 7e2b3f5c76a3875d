/*
 * Holds the client version number that login sends to the server.
 */
namespace Client {
    public class ClientVersionInfo {
        public static int Version = 109;
    }
}
