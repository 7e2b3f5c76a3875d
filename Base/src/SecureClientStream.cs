using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Base
{
  public class SecureClientStream : GenericStream
  {
    private SslStream SSLStream;

    public SecureClientStream(NetworkStream networkStream, string certName)
    {
      SSLStream = CreateSslStream(networkStream, certName);
      // Authenticate the client with the server's certificate using the certificate's common name as certName
      SSLStream.AuthenticateAsClient(certName); // Ensure certName matches the CN in server's certificate

      SSLStream.ReadTimeout = GenericStream.GeneralReadTimeout;
      SSLStream.WriteTimeout = GenericStream.GeneralWriteTimeout;
    }

    private SslStream CreateSslStream(NetworkStream networkStream, string certName)
    {
      SslStream sslStream = new SslStream(
          networkStream,
          false,
          new RemoteCertificateValidationCallback(ValidateServerCertificate), // Validation callback for server certificate
          null);

      return sslStream;
    }

    private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
    {
      // Return true if no SSL errors are present
      if (policyErrors == SslPolicyErrors.None)
      {
        return true;
      }

      Logger.Log($"Certificate error: {policyErrors}");

      // Abort if there are any certificate errors
      return false;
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
