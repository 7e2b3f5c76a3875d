/*
 * Checks a user name and password against BaseDataBase's format rules and reports the start and
 * end of the check through OnProgressChanged. A caller sets Input_UserName and Input_Password,
 * calls TryCheck, then reads Output_ResultCode and Output_Succeeded. All of this state sits on
 * fields of the shared Instance.
 */
using Base;
namespace Client {
    public class CredMachine {
        public CredResultCode Output_ResultCode;
        public CredProgressCode Output_ProgressCode;

        public Action<CredProgressCode>? OnProgressChanged;

        public string? Input_UserName;
        public string? Input_Password;

        public bool Output_Succeeded;

        public CredMachine() {
            Reset();
        }
        public void Reset() {
            Input_UserName = null;
            Input_Password = null;
            Output_Succeeded = false;
            // Reset also drops the progress handler, so a subscriber must attach again after each
            // Reset. It leaves both Output codes as they were.
            OnProgressChanged = null;
        }
        void SetProgress(CredProgressCode progressCode) {
            Output_ProgressCode = progressCode;
            OnProgressChanged?.Invoke(Output_ProgressCode);
        }
        /// <summary>
        /// Output_Succeeded is cleared here and set to true only when both checks pass.
        /// </summary>
        public void TryCheck() {
            Output_Succeeded = false;
            // InternalError stays the result only when Check throws before it sets a code.
            Output_ResultCode = CredResultCode.InternalError;
            SetProgress(CredProgressCode.Start);
            try {
                Check();
            } catch (Exception ex) {
                // The exception is logged and swallowed, and End is still reported below, so
                // listeners see Start and End in every case.
                Logger.Log(ExceptionAnalyzer.Analyze(ex).Text);
            }
            SetProgress(CredProgressCode.End);
        }
        void Check() {
            // The name is checked first, so with name "ab" and an empty password the result is
            // UserNameInvalid, not PasswordInvalid.
            if (!BaseDataBase.IsUserNameValid(Input_UserName)) {
                Output_ResultCode = CredResultCode.UserNameInvalid;
                return;
            }
            if (!BaseDataBase.IsUserPasswordValid(Input_Password)) {
                Output_ResultCode = CredResultCode.PasswordInvalid;
                return;
            }
            Output_ResultCode = CredResultCode.Succeeded;
            Output_Succeeded = true;
        }
        public static CredMachine Instance = new CredMachine();
    }
}
