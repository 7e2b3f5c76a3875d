/*
 * Resolves this machine's host name through DNS and returns the first IPv4 address in the result;
 * if there is none, First throws InvalidOperationException.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Base
{
  public class BaseLogic
  {
    /// <summary>
    /// This host's IPv4 address.
    /// </summary>
    public static IPAddress GetHostIPObject()
    {
      return Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
    }
  }
}
