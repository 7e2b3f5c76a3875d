/*
 * Frames the login exchange. Write(IntentDownSpark) and Read(out IntentDownSpark) carry only the
 * 5-byte header. The login messages add length-prefixed strings, so their size varies with the
 * user name and password. Login requests use the GetIntent tag and login replies the SetIntent
 * tag.
 */
namespace Base
{
  public partial class StreamContext
  {
    public void Write(IntentDownSpark down)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_GetIntent);

      Write();
    }

    public bool Read(out IntentDownSpark down)
    {
      down = new();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_GetIntent);

      PostReadCheck();
      return true;
    }

    public void Write(LoginUpSpark up)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_GetIntent);

      WriteByte(up.Intent);
      // WriteString uses BinaryWriter's length prefix followed by UTF-8 bytes, unlike the fixed
      // blocks of the chat records.
      WriteString(up.UserName);
      WriteString(up.HashedPassword);
      WriteInt(up.ClientVersion);

      Write();
    }

    public bool Read(out LoginUpSpark up)
    {
      up = new();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_GetIntent);

      up.Intent = ReadByte();
      up.UserName = ReadString();
      up.HashedPassword = ReadString();
      up.ClientVersion = ReadInt();

      PostReadCheck();
      return true;
    }

    /// <summary>
    /// The reply is 5 + 1 + 8 + 4 = 18 bytes.
    /// </summary>
    public void Write(LoginDownSpark down)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_SetIntent);

      WriteByte(down.LoginState);
      WriteLong(down.UserId);
      WriteInt(down.Score);

      Write();
    }

    public bool Read(out LoginDownSpark down)
    {
      down = new();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_SetIntent);

      down.LoginState = ReadByte();
      down.UserId = ReadLong();
      down.Score = ReadInt();

      PostReadCheck();
      return true;
    }

  }
}
