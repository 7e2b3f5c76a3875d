using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Base
{
  /// <summary>
  /// One-way hash of a password: SHA-256 as lower-case hex.
  /// </summary>
  public class Encryptor
  {
    public static Encryptor Instance = new Encryptor();

    public string Encrypt(string text)
    {
      using (SHA256 sha = SHA256.Create())
      {
        return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
      }
    }
  }
}
