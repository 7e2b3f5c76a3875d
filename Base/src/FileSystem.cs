using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Base
{
  public class FileSystem
  {
    /// <summary>
    /// How many clients ran on this machine when this one started; names this client's own files.
    /// </summary>
    public static int ContinuousProcessNumber;

    private static string TempClientDir
    {
      get { return Path.Combine(Path.GetTempPath(), "Client"); }
    }

    public static string TempClientLogFile
    {
      get { return Path.Combine(TempClientDir, $"client{ContinuousProcessNumber}.log"); }
    }

    public static string TempClientLayoutFile
    {
      get { return Path.Combine(TempClientDir, $"layout{ContinuousProcessNumber}.xml"); }
    }

    /// <summary>
    /// Absolute path of a page in the html folder beside the running program.
    /// </summary>
    public static string HtmlDirRelative(string fileName)
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", fileName);
    }

    /// <summary>
    /// The client's html folder in the source tree this program was built from.
    /// </summary>
    public static string SourceHtmlDir
    {
      get { return Path.GetFullPath(Path.Combine(SourceFile(), "..", "..", "..", "Client", "html")); }
    }

    private static string SourceFile([CallerFilePath] string path = "")
    {
      return path;
    }

    public static void LeaveExistingDirectory(string directory)
    {
      if (!Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }
    }
  }
}
