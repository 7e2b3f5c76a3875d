using System.Configuration;
using System.Linq;

namespace Base
{
  public class BaseDataBase
  {
    /// <summary>
    /// Settings from the program's App.config appSettings.
    /// </summary>
    public static string ServerLanIP => ConfigurationManager.AppSettings["ServerLanIP"];
    public static string DDNSHostname => ConfigurationManager.AppSettings["DDNSHostname"];
    public static int BasePort => int.Parse(ConfigurationManager.AppSettings["BasePort"]);

    /// <summary>
    /// 3 to 32 letters, digits, '_' or '-', so a name fits the 64-byte name blocks of the protocol.
    /// </summary>
    public static bool IsUserNameValid(string userName)
    {
      if (string.IsNullOrEmpty(userName) || userName.Length < 3 || userName.Length > 32)
      {
        return false;
      }
      return userName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-');
    }

    /// <summary>
    /// 4 to 64 characters without white space.
    /// </summary>
    public static bool IsUserPasswordValid(string password)
    {
      if (string.IsNullOrEmpty(password) || password.Length < 4 || password.Length > 64)
      {
        return false;
      }
      return !password.Any(char.IsWhiteSpace);
    }
  }
}
