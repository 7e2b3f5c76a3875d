/*
 * Holds one user name field, which the empty constructor leaves null.
 */
namespace Client {
    public class ClientChargeData {
        public string UserName;
        public ClientChargeData() {
        }
    }
}
