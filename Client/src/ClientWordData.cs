/*
 * Holds one key word field, which the empty constructor leaves null.
 */
namespace Client {
    public class ClientWordData {
        public string KeyWord;
        public ClientWordData() {
        }
    }
}
