/*
 * Base transport whose members do nothing; subclasses override Read, Write and Dispose, and
 * StreamContext uses only this interface.
 */
namespace Base
{
  public class GenericStream
  {
    /// <summary>
    /// Timeouts are in milliseconds and are read by each transport's constructor, so a change
    /// affects only streams created afterwards.
    /// </summary>
    public static int GeneralReadTimeout = 5000;
    public static int GeneralWriteTimeout = 5000;
    public GenericStream()
    {
    }

    public virtual void Dispose()
    {
    }

    public virtual void Write(byte[] buffer, int offset, int size)
    {
    }

    public virtual int Read(byte[] buffer, int offset, int size)
    {
      return 0;
    }
  }
}
