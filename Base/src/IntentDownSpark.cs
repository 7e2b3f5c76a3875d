namespace Base
{
  /// <summary>
  /// The server's first message on a new connection; it carries nothing but its header.
  /// </summary>
  public struct IntentDownSpark
  {
  }
}
