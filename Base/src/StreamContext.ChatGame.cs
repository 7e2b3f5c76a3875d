/*
 * Serializes chat and game messages into fixed-size records on top of the StreamContext
 * primitives. Each Write fills the write buffer in order, header first, then calls Write() to send
 * it; each Read calls Read() once, parses the same fields in the same order and ends with
 * PostReadCheck. Writer and reader must stay in step field by field. Every action-specific payload
 * is padded to 127 bytes, so a ChatDownSpark for actions 0 to 6 occupies 851 bytes and a
 * ChatUpSpark for actions 0 to 4 occupies 390.
 */
using System.Linq;


namespace Base
{
  public partial class StreamContext
  {
    /// <summary>
    /// Fixed prefix: 4-byte starter, 1-byte tag, 4-byte count, GameMaxUserNames.Length blocks of 64
    /// bytes (384 for the six slots the constructor creates), then 10 + 64 + 256 bytes of message
    /// fields and the action byte, 724 bytes before the payload.
    /// </summary>
    public void Write(ChatDownSpark down)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_Chat);

      WriteInt(down.ActiveUserCount);

      // Every slot is written, including empty ones beyond ActiveUserCount, so the record size
      // does not depend on how many users are active.
      for (int i = 0; i < down.GameMaxUserNames.Length; ++i)
      {
        WriteStringBlock(down.GameMaxUserNames[i], 64);
      }

      // WriteStringBlock stores two bytes per character, so this 10-byte block holds at most five
      // characters, the owner 32 and the text 128; longer values are cut off.
      WriteStringBlock(down.ChatMessage_Timestamp, 10);
      WriteStringBlock(down.ChatMessage_Owner, 64);
      WriteStringBlock(down.ChatMessage_Text, 256);

      WriteByte(down.ServerAction);

      // Each branch fills exactly 127 bytes so all actions share one record length; for example
      // gamestart is 4 + 4 + 4 + 1 + 64 = 77 bytes of fields plus 50 of padding. A value above 6
      // matches no branch and the record ends after the action byte.
      if (down.ServerAction == 0)//chatmode
      {
        WriteSpace(127);
      }
      else if (down.ServerAction == 1)//gamestart
      {
        WriteInt(down.GameStart_PlayerCount);
        WriteInt(down.GameStart_MovingPlayerIndex);
        WriteInt(down.GameStart_Progress);
        WriteByte(down.GameStart_IsThisClientTheImposter);
        WriteStringBlock(down.GameStart_SearchWord, 64); //keywords
        WriteSpace(50);
        Logger.Log($"Write GameStarts data to stream");
      }
      else if (down.ServerAction == 2)//game mode and word was achieved
      {
        WriteInt(down.GameWord_NewProgress);
        WriteInt(down.GameWord_RelatedPlayerIndex);
        WriteStringBlock(down.GameWord_Keyword, 64); //keywords
        WriteSpace(55);
        Logger.Log($"Write GameWord data to stream");
      }
      else if (down.ServerAction == 3)//game mode and charge was achieved
      {
        WriteInt(down.GameCharge_NewProgress);
        WriteInt(down.GameCharge_ChargedPlayerIndex);

        WriteSpace(119);
        Logger.Log($"Write GameCharge data to stream");
      }
      else if (down.ServerAction == 4)//gameend
      {
        WriteInt(down.GameSummary_NewProgress);
        WriteByte(down.GameSummary_EndResult);
        WriteInt(down.GameSummary_Payoff);
        WriteInt(down.GameSummary_Score);
        WriteSpace(114);
        Logger.Log($"Write GameSummary data to stream");
      }
      else if (down.ServerAction == 5)//matchstart
      {
        WriteInt(down.MatchStart_Score);
        // The 4-byte score plus 123 bytes of padding give the same 127-byte payload.
        WriteSpace(117 + 6);
        Logger.Log($"Write MatchStart data to stream");
      }
      else if (down.ServerAction == 6)//technical issue
      {
        WriteInt(down.TechnicalIssue_Code);
        WriteSpace(117 + 6);
        Logger.Log($"Write TechnicalIssue data to stream");
      }

      Write();
    }


    /// <summary>
    /// Mirrors Write(ChatDownSpark) field for field; starting from a fresh ChatDownSpark gives a
    /// six-slot name array and zeroed fields for the branches not taken. It throws when the starter
    /// or tag does not match or PostReadCheck fails, and otherwise returns true.
    /// </summary>
    public bool Read(out ChatDownSpark down)
    {
      down = new ChatDownSpark();

      Read();
      // The expected-value overloads throw on a record that is not a chat message, before any
      // field is parsed.
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_Chat);

      // The count is taken as sent; GameActiveUserNames later takes that many names from the
      // slots.
      down.ActiveUserCount = ReadInt();
      for (int i = 0; i < down.GameMaxUserNames.Length; ++i)
      {
        down.GameMaxUserNames[i] = ReadStringBlock(64);
      }

      down.ChatMessage_Timestamp = ReadStringBlock(10);
      down.ChatMessage_Owner = ReadStringBlock(64);
      down.ChatMessage_Text = ReadStringBlock(256);

      down.ServerAction = ReadByte();

      if (down.ServerAction == 0)//chatmode
      {
        ReadSpace(127);
      }
      else if (down.ServerAction == 1)//gamestart
      {
        down.GameStart_PlayerCount = ReadInt();
        down.GameStart_MovingPlayerIndex = ReadInt();
        down.GameStart_Progress = ReadInt();
        down.GameStart_IsThisClientTheImposter = ReadByte();
        down.GameStart_SearchWord = ReadStringBlock(64);//keywords
        ReadSpace(50);
        Logger.Log($"Read GameStarts data from stream");
      }
      else if (down.ServerAction == 2)//game mode and word was achieved
      {
        down.GameWord_NewProgress = ReadInt();
        down.GameWord_RelatedPlayerIndex = ReadInt();
        down.GameWord_Keyword = ReadStringBlock(64);//keywords
        ReadSpace(55);
        Logger.Log($"Read GameWord data from stream. NewProgress={down.GameWord_NewProgress} LastPlayerIndex={down.GameWord_RelatedPlayerIndex} LastPlayerKeyword={down.GameWord_Keyword}");
      }
      else if (down.ServerAction == 3)//game mode and charge was achieved
      {
        down.GameCharge_NewProgress = ReadInt();
        down.GameCharge_ChargedPlayerIndex = ReadInt();

        ReadSpace(119);
        Logger.Log($"Read GameCharge data from stream");
      }
      else if (down.ServerAction == 4)//gameend
      {
        down.GameSummary_NewProgress = ReadInt();
        down.GameSummary_EndResult = ReadByte();
        down.GameSummary_Payoff = ReadInt();
        down.GameSummary_Score = ReadInt();
        ReadSpace(114);
        Logger.Log($"Read GameSummary data from stream");
      }
      else if (down.ServerAction == 5)//matchstart
      {
        down.MatchStart_Score = ReadInt();
        ReadSpace(117 + 6);
        Logger.Log($"Read MatchStart data from stream");
      }
      else if (down.ServerAction == 6)//technical issue
      {
        down.TechnicalIssue_Code = ReadInt();
        ReadSpace(117 + 6);
        Logger.Log($"Read TechnicalIssue data from stream");
      }

      // Passes only if the single Read() call delivered exactly this record, 851 bytes for a known
      // action.
      PostReadCheck();
      return true;
    }



    /// <summary>
    /// Up record: 4-byte starter, chat tag, ActiveState byte, 256-byte text block and ClientAction
    /// byte, 263 bytes, then a 127-byte payload, 390 bytes in total.
    /// </summary>
    public void Write(ChatUpSpark up)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_Chat);

      WriteByte(up.ActiveState);
      WriteStringBlock(up.ChatMessage_Text, 256);

      WriteByte(up.ClientAction);

      if (up.ClientAction == 0)//chat
      {
        WriteSpace(127);
      }
      else if (up.ClientAction == 1)//word
      {
        // 64 bytes of keyword (up to 32 characters) plus 63 of padding keep the payload at 127
        // bytes.
        WriteStringBlock(up.ClientWord_KeyWord, 64); //keywords
        WriteSpace(48 + 15);
        Logger.Log("Write ClientWord data to stream. Word=" + up.ClientWord_KeyWord);
      }
      else if (up.ClientAction == 2)//charge
      {
        WriteStringBlock(up.ClientCharge_UserName, 64); //keywords
        WriteSpace(48 + 15);
        Logger.Log("Write ClientCharge data to stream. Charge=" + up.ClientCharge_UserName);
      }
      else if (up.ClientAction == 3)//ready to start
      {
        WriteSpace(127);
        Logger.Log($"Write ClientGameStart data to stream.");
      }
      else if (up.ClientAction == 4)
      {
        WriteSpace(127);
        Logger.Log($"Write ClientMatchStart data to stream.");
      }

      Write();
    }

    /// <summary>
    /// Reads one record in the layout of Write(ChatUpSpark); fields belonging to other actions keep
    /// the constructor's empty strings.
    /// </summary>
    public bool Read(out ChatUpSpark up)
    {
      up = new ChatUpSpark();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_Chat);

      up.ActiveState = ReadByte();
      up.ChatMessage_Text = ReadStringBlock(256);

      up.ClientAction = ReadByte();

      if (up.ClientAction == 0)//chat
      {
        ReadSpace(127);
      }
      else if (up.ClientAction == 1)//word
      {
        up.ClientWord_KeyWord = ReadStringBlock(64); //keywords
        ReadSpace(48 + 15);
        Logger.Log($"Read ClientWord data from stream");
      }
      else if (up.ClientAction == 2)//charge
      {
        up.ClientCharge_UserName = ReadStringBlock(64); //keywords
        ReadSpace(48 + 15);
        Logger.Log($"Read ClientCharge data from stream");
      }
      else if (up.ClientAction == 3)//ready to start
      {
        ReadSpace(127);
        Logger.Log($"Read ClientGameStart data from stream");
      }
      else if (up.ClientAction == 4)
      {
        ReadSpace(127);
        Logger.Log($"Read ClientMatchStart data from stream");
      }

      PostReadCheck();
      return true;
    }

  }
}
