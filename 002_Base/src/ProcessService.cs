using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Base
{
  public class ProcessService
  {
    /// <summary>
    /// Counts the running processes that carry this process's name, this one included. Under Mono the other
    /// processes that run the same program are named after the runtime; their command line names the program.
    /// </summary>
    public static int GetSameNamedProcessCount()
    {
      string name = Process.GetCurrentProcess().ProcessName;
      return Process.GetProcesses().Count(p => p.ProcessName == name || (p.ProcessName.StartsWith("mono") && RunsProgram(p.Id, name)));
    }

    private static bool RunsProgram(int processId, string name)
    {
      try
      {
        return File.ReadAllText($"/proc/{processId}/cmdline").Split('\0').Any(arg => Path.GetFileName(arg) == name + ".exe");
      }
      catch (IOException)
      {
        return false;
      }
    }
  }
}
