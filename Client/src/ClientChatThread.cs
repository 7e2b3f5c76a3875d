/*
 * Runs a named background thread that marks the shared client data as logged in and reports a
 * connecting status. Ended is raised from the finally block, so it fires even if a step throws.
 */
using Base;
namespace Client {
    public class ClientChatThread : ClientThreadBase {
        Thread? Thread;
        public ClientChatThread() {
        }
        public void Start() {
            Thread = new Thread(ThreadFunction);
            Thread.Name = "chat";
            Thread.Start();
        }
        void ThreadFunction() {
            try {
                ClientDataBase.Instance.LoggedIn = true;
                UpdateStatus(LD.ConnectingToServer);
            } finally {
                Ended?.Invoke(this);
            }
        }
    }
}
