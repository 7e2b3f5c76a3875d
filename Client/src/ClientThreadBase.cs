/*
 * Gives worker threads an Ended callback and a status text callback, each invoked only when set.
 */
namespace Client {
    public class ClientThreadBase {
        public Action<object>? Ended;
        public Action<string>? StatusUpdated;
        public void UpdateStatus(string text) {
            StatusUpdated?.Invoke(text);
        }
    }
}
