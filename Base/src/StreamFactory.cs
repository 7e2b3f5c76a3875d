/*
 * Picks the transport for a connected TcpClient from the first extra argument and wraps it in a
 * StreamContext. A string selects TLS as a client with that name, an X509Certificate2 selects TLS
 * as a server, and no argument selects plaintext. The secure constructors run the TLS handshake,
 * so CreateContext blocks until it completes or fails.
 */
using System;
using System.Linq;
using System.Net.Sockets;

namespace Base
{
  public class StreamFactory
  {
    //setting to true forces an unencrypted connection
    public static bool TestSettingEnforceUnsecureConnection = false;

    public static StreamContext CreateContext(TcpClient tcpClient, params object[] objects)
    {
      GenericStream genericStream = null;

      var networkStream = tcpClient.GetStream();

      // Discarding the arguments routes every connection to the plaintext branch.
      if (TestSettingEnforceUnsecureConnection)
      {
        objects = null;
      }


      if (objects == null || objects.Length == 0 || objects[0] == null)
      {
        genericStream = new UnsecureStream(networkStream);
      }
      else
      {
        string certName = objects[0] as string;
        if (certName != null)//for clients only
        {
          genericStream = new SecureClientStream(networkStream, certName);
        }
        else
        {
          var x509Cert = objects[0] as System.Security.Cryptography.X509Certificates.X509Certificate2;
          if (x509Cert != null)//for servers only
          {
            genericStream = new SecureServerStream(networkStream, x509Cert);
          }
        }
      }

      if (genericStream != null)
      {
        return new StreamContext(genericStream);
      }

      // Reached when objects[0] is neither a string nor an X509Certificate2.
      throw new InvalidOperationException("Can not create object from this parameters.");

    }
  }
}
