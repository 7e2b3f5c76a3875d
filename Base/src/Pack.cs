namespace Base
{
  /// <summary>
  /// The Starter is NOT a start character but a magic number that tells the
  /// server that the byte stream is in the correct format.
  /// </summary>
  public class Pack
  {
    public const uint Starter = 0x8421ebd7;
    /// <summary>
    /// Every packet opens with Starter followed by one of these tag bytes. The readers pass both as
    /// the expected values before reading the body.
    /// </summary>
    public const byte Starter_GetIntent = 0x01;
    public const byte Starter_SetIntent = 0x02;
    public const byte Starter_Chat = 0x03;
    public const byte Starter_Speed = 0x04;
  }
}
