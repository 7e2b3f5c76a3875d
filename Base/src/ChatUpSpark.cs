namespace Base
{
  public struct ChatUpSpark
  {
    public byte ActiveState;
    public string ChatMessage_Text;

    public byte ClientAction;//0: chat mode, 1: word action mode, 2:charge action mode, 3:gameStart - ready to start
    public string ClientWord_KeyWord;
    public string ClientCharge_UserName;

    /// <summary>
    /// Sets both strings to "" so a constructed spark never holds null. A default(ChatUpSpark)
    /// skips this constructor and leaves them null.
    /// </summary>
    public ChatUpSpark()
    {
      ActiveState = 0;
      ChatMessage_Text = "";
      ClientAction = 0;

      ClientWord_KeyWord = "";
      ClientCharge_UserName = "";
    }

    /// <summary>
    /// Returns true if this UpSpark carries a chat message.
    /// </summary>
    public bool ContainsChatMessage
    {
      get
      {
        // The null test covers instances made with default, where the constructor did not run.
        return ChatMessage_Text != null && ChatMessage_Text.Length>0;
      }
    }
  }
}
