using System.Diagnostics;
using Base;
using Microsoft.Win32;

namespace Client;

// https://learn.microsoft.com/en-us/previous-versions/windows/internet-explorer/ie-developer/general-info/ee330730(v=vs.85)
public class WebBrowserRegistrator
{
    public const string HKeyLocalMachine = @"HKEY_LOCAL_MACHINE";
    public const string HKeyCurrentUser = @"HKEY_CURRENT_USER";

    /// <summary>
    /// FEATURE_BROWSER_EMULATION registry key under which the browser emulation per application is stored.
    /// This uses the name of the executable itself as the key name.
    /// The expected version is passed to mshtml.
    /// </summary>
    public static void RegisterLatestVersion()
    {
        // The process name has no extension; ".exe" is appended when the registry value is
        // written.
        string appName = Process.GetCurrentProcess().ProcessName;

        // When no version value parses, 0 maps to the default emulation mode 7000.
        int latestIEMajorVersion = GetLatestIEMajorVersion();
        Logger.Log($"LatestAvailableIEVersion: {latestIEMajorVersion}");
        int latestEmulationMode = GetEmulationModeByMajorVersion(latestIEMajorVersion);
        Logger.Log($"LatestAvailableEmulationMode: {latestEmulationMode}");

        SetBrowserEmulationModeForApp(appName, latestEmulationMode);
    }

    /// <summary>
    /// locate the Internet Explorer major version number based on the presence of well known registry entries.
    /// Returns 0 if no version is found.
    /// </summary>
    public static int GetLatestIEMajorVersion()
    {
        const string main = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
        string[] subVersionKeys = new string[] { "svcVersion", "svcUpdateVersion", "Version", "W2kVersion" };
        int majorVersion = 0;
        for (int idx = 0; idx < subVersionKeys.Length; idx++)
        {
            // A missing value falls back to "0", which has no dot and so yields 0; the largest
            // major version across all four values wins.
            int currVersion = ExtractMajorVersion(Convert.ToString(Registry.GetValue(main, subVersionKeys[idx], "0")));
            majorVersion = Math.Max(majorVersion, currVersion);
        }
        return majorVersion;
    }

    private static int ExtractMajorVersion(string fullVersionString)
    {
        int majorVersion = 0;
        int firstDelimiter = fullVersionString.IndexOf('.');
        // A leading dot or a string with no dot gives 0, and so does a failed parse.
        if (firstDelimiter > 0)
        {
            int.TryParse(fullVersionString.Substring(0, firstDelimiter), out majorVersion);
        }
        return majorVersion;
    }

    /// <summary>
    /// Sets the FEATURE_BROWSER_EMULATION sub-key under HKCU or HKLM for our application to the specified emulation mode.
    ///
    /// For the executable processes, under HKCU or HKLM, browser emulation can be controlled per process by creating
    /// a DWORD value whose name is the process name and whose value is the intended emulation mode.
    /// If added, this will take precedence over any browser emulation settings that derive from a browser emulation
    /// setting per zone or per site\domain.
    ///
    /// An example for the VS2010 X64 executable will be "devenv.exe"=dword:00002af8
    ///
    /// If the key is created under HKLM, it applies to all users of the computer.
    /// If the key is created under HKCU, it applies only to the current user and will take precedence over a setting made under HLKM.
    /// </summary>
    private static void SetBrowserEmulationModeForApp(string appName, int emulationMode)
    {
        string appFileName = appName + ".exe";
        // The ".vshost.exe" name covers the process name used when running under the Visual Studio
        // hosting process.
        string appFileName2 = appName + ".vshost.exe";

        // Each write stands alone: an HKLM write without admin rights fails and is logged while
        // the HKCU write still runs.
        SetBrowserEmulationModeForProcess(HKeyLocalMachine, appFileName, emulationMode);
        SetBrowserEmulationModeForProcess(HKeyCurrentUser, appFileName, emulationMode);
        SetBrowserEmulationModeForProcess(HKeyLocalMachine, appFileName2, emulationMode);
        SetBrowserEmulationModeForProcess(HKeyCurrentUser, appFileName2, emulationMode);
    }

    private static bool SetBrowserEmulationModeForProcess(string rootKey, string appName, int emulationMode)
    {
        bool ok = false;
        try
        {
            // Registry.SetValue creates the key path if it is missing and stores the int as a
            // DWORD.
            Registry.SetValue(rootKey + GetEmulationRegistrySubPath(), appName, emulationMode);
            Logger.Log($"The {rootKey} registry key was successfully written for app {appName}.");
            ok = true;
        }
        catch (Exception)
        {
            Logger.Log($"The {rootKey} registry key was not written for app {appName}. This is usually due to missing permissions.");
        }
        return ok;
    }

    private static string GetEmulationRegistrySubPath()
    {
        // The Wow6432Node path is chosen only for a 32-bit process on a 64-bit OS, which reads
        // its settings there.
        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
        {
            return @"\Software\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        }
        else
        {
            return @"\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        }

    }

    private static int GetEmulationModeByMajorVersion(int majorVersion)
    {
        // Versions newer than 11 or older than 7 fall back to 7000, not the newest mode.
        switch (majorVersion)
        {
            case 7:
                {
                    return 7000; //  Webpages containing standards - based !DOCTYPE directives are displayed in IE7 Standards mode. Default value for Internet Explorer 7
                }
            case 8:
                {
                    return 8888; //  -Webpages are displayed in IE8 Standards mode, regardless of the !DOCTYPE directive.
                }
            case 9:
                {
                    return 9999; //  -Webpages are displayed in IE9 mode, regardless of the !DOCTYPE directive.
                }
            case 10:
                {
                    return 10001; //  Webpages containing standards - based !DOCTYPE directives are displayed in IE10 Standards mode
                }
            case 11:
                {
                    return 11001; //  -Webpages are displayed in IE11, Standards mode, regardless of the !DOCTYPE directive
                }
            default:
                {
                    return 7000; //  Webpages containing standards - based !DOCTYPE directives are displayed in IE7 Standards mode. Default value for Internet Explorer 7
                }
        }
    }
}
