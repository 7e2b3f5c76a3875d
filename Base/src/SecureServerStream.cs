/*
 * Server side of TLS: wraps the connection in an SslStream, authenticates with the given
 * certificate during construction, then forwards reads and writes unchanged. The handshake does
 * not request a client certificate but does check revocation.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Base
{
  public class SecureServerStream : GenericStream
  {
    private SslStream SSLStream;

    public SecureServerStream(NetworkStream networkStream, X509Certificate2 serverCert)
    {
      // Passing false means disposing the SslStream also disposes the NetworkStream beneath it.
      SSLStream = new SslStream(networkStream, false);

      // Blocks until the handshake finishes and throws if it fails, so construction fails rather
      // than yielding an unauthenticated stream.
      SSLStream.AuthenticateAsServer(serverCert, false, true);

      SSLStream.ReadTimeout = GenericStream.GeneralReadTimeout;
      // Timeouts are set only after the handshake, so they govern the later Read and Write calls.
      SSLStream.WriteTimeout = GenericStream.GeneralWriteTimeout;
    }


    public override void Dispose()
    {
      SSLStream.Dispose();
    }

    public override void Write(byte[] buffer, int offset, int size)
    {
      SSLStream.Write(buffer, offset, size);
    }

    public override int Read(byte[] buffer, int offset, int size)
    {
      return SSLStream.Read(buffer, offset, size);
    }
  }
}
