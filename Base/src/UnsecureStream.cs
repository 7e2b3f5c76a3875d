/*
 * Plain TCP transport: forwards reads and writes straight to the NetworkStream with the shared
 * timeouts applied, so bytes travel unencrypted.
 */
namespace Base
{
  public class UnsecureStream: GenericStream
  {
    private System.Net.Sockets.NetworkStream Stream;

    public UnsecureStream(System.Net.Sockets.NetworkStream networkStream)
    {
      Stream = networkStream;
      // Timeouts are in milliseconds; a read or write that exceeds them throws an IOException.
      Stream.ReadTimeout = GenericStream.GeneralReadTimeout;
      Stream.WriteTimeout = GenericStream.GeneralWriteTimeout;
    }

    public override void Dispose()
    {
      Stream.Dispose();
    }

    public override void Write(byte[] buffer, int offset, int size)
    {
      Stream.Write(buffer, offset, size);
    }

    public override int Read(byte[] buffer, int offset, int size)
    {
      return Stream.Read(buffer, offset, size);
    }
  }
}
