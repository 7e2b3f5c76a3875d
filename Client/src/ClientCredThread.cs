/*
 * Runs the shared CredMachine's check on a named background thread and turns its progress and
 * result codes into status texts sent through StatusUpdated. The progress callback is attached
 * before TryCheck, so any progress the machine reports during the check is forwarded. The final
 * result text is sent after TryCheck returns. Ended fires from the finally block whether or not
 * the check throws, and Succeeded reads the machine's result afterwards.
 */
using Base;
namespace Client {
    public class ClientCredThread : ClientThreadBase {
        Thread? Thread;
        public CredMachine Machine { get => CredMachine.Instance; }
        public ClientCredThread() {
        }
        public void Start() {
            Thread = new Thread(ThreadFunction);
            Thread.Name = "cred";
            Thread.Start();
        }
        void ThreadFunction() {
            try {
                UpdateStatus(LD.StartValidateInput);
                Machine.OnProgressChanged = (CredProgressCode progressCode) => {
                    UpdateStatus(MapCredProgressCode(progressCode));
                };
                Machine.TryCheck();
                UpdateStatus(MapCredResultCode(Machine.Output_ResultCode));
            } finally {
                Ended?.Invoke(this);
            }
        }
        public bool Succeeded { get => Machine.Output_ResultCode == CredResultCode.Succeeded; }
        string MapCredProgressCode(CredProgressCode progressCode) {
            if (progressCode == CredProgressCode.Start) {
                return LD.StartValidateInput;
            } else if (progressCode == CredProgressCode.End) {
                return LD.EndValidateInput;
            }
            // Codes other than Start and End map to an empty string, which is still passed to
            // UpdateStatus.
            return "";
        }
        string MapCredResultCode(CredResultCode resultCode) {
            if (resultCode == CredResultCode.Succeeded) {
                return LD.InputValidationSucceeded;
            } else if (resultCode == CredResultCode.InternalError) {
                return LD.InputValidationFailedDueToInternalError;
            } else if (resultCode == CredResultCode.UserNameInvalid) {
                return LD.UserNameIsInvalid;
            } else if (resultCode == CredResultCode.PasswordInvalid) {
                return LD.PasswordIsInvalid;
            }
            return "";
        }
    }
}
