/*
 * Sets up file logging, reads command-line settings into shared static state, and then runs the
 * Windows Forms message loop with a LoginForm-based context. Any exception that escapes setup or
 * the loop is logged through ExceptionAnalyzer, and Main then returns.
 */
using Base;
namespace Client {
    static class ClientProgram {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            try {
                Thread.CurrentThread.Name = "main";
                FileSystem.ContinuousProcessNumber = ProcessService.GetSameNamedProcessCount();
                Logger.Instance = Logger.CreateFileLogger(FileSystem.TempClientLogFile, 100);
                Logger.RelativeTimestamp = true;
                Logger.LogThreadName = true;
                Logger.Log($"ClientProgram started at {DateFormatter.TicksToDateString(DateTime.Now.Ticks)}.");
                Logger.Log($"ContinuousProcessNumber: {FileSystem.ContinuousProcessNumber}");
                Logger.Log($"Version: {ClientVersionInfo.Version}");
                Logger.Log($"IsDebugMode: {AppState.IsDebugMode}");
                string cliParameterValue = "";

                CLI.Read(args, "DeveloperMode", out cliParameterValue, "false");
                // TryParse sets the flag to false when the value is not a boolean, so anything
                // other than true leaves developer mode off.
                bool.TryParse(cliParameterValue, out AppState.IsDeveloperMode);                
                Logger.Log($"DeveloperMode: {AppState.IsDeveloperMode}");

                CLI.Read(args, "TargetIP", out cliParameterValue, "");
                // The value ThisHost is replaced by this machine's own IP. An empty value leaves
                // TargetIP empty, which makes DiscoveryMachine search for the server.
                if(cliParameterValue== "ThisHost") {
                    cliParameterValue = BaseLogic.GetHostIPObject().ToString();
                }
                ClientDataBase.TargetIP = cliParameterValue;

                CLI.Read(args, "NetworkTimeout", out cliParameterValue, "5000");
                // Read and write timeouts get the same value. int.Parse throws on a non-numeric
                // value, which the outer catch logs before Main returns without showing a form.
                GenericStream.GeneralReadTimeout = GenericStream.GeneralWriteTimeout = int.Parse(cliParameterValue);
                Logger.Log($"NetworkTimeout: {GenericStream.GeneralReadTimeout}");
                LD.SwitchLanguageToGerman();
                if (AppState.IsDebugMode) {
                    StreamFactory.TestSettingEnforceUnsecureConnection = true; // for tests
                }
                WebBrowserRegistrator.RegisterLatestVersion();
                WebBrowserDragger.DragZoneY = 32;
                ApplicationConfiguration.Initialize();
                DefaultApplicationContext.Instance = DefaultApplicationContext.Create<LoginForm>();
                // Blocks until the application context exits.
                Application.Run(DefaultApplicationContext.Instance);
            } catch (Exception ex) {
                Logger.Log(ExceptionAnalyzer.Analyze(ex).Text);
            }
        }
    }
}
