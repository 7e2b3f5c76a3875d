namespace Base
{
  /// <summary>
  /// Reads command-line arguments of the form name=value.
  /// </summary>
  public class CLI
  {
    public static void Read(string[] args, string name, out string value, string defaultValue)
    {
      value = defaultValue;
      foreach (string arg in args)
      {
        if (arg.StartsWith(name + "="))
        {
          value = arg.Substring(name.Length + 1);
        }
      }
    }
  }
}
