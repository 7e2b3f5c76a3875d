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
    /// A process that ends while it is being counted is not counted.
    /// </summary>
    public static int GetSameNamedProcessCount()
    {
      string name = Process.GetCurrentProcess().ProcessName;
      return Process.GetProcesses().Count(p => IsNamed(p, name));
    }

    private static bool IsNamed(Process process, string name)
    {
      try
      {
        return process.ProcessName == name || (process.ProcessName.StartsWith("mono") && RunsProgram(process.Id, name));
      }
      catch (InvalidOperationException)
      {
        return false;
      }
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
