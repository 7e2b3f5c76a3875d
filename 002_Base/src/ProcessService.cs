using System.Diagnostics;

namespace Base
{
  public class ProcessService
  {
    /// <summary>
    /// Counts the running processes that carry this process's name, this one included.
    /// </summary>
    public static int GetSameNamedProcessCount()
    {
      return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
    }
  }
}
