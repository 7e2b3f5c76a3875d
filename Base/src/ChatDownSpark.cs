using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Base
{
  /// <summary>
  /// Copies share GameMaxUserNames, since an array is a reference, so filling names through one
  /// copy changes them in all copies.
  /// </summary>
  public struct ChatDownSpark
  {
    //for user names
    public int ActiveUserCount;
    public const int GameMaxPlayerCount = 6;
    public string[] GameMaxUserNames;

    public string ChatMessage_Owner;
    public string ChatMessage_Timestamp;
    public string ChatMessage_Text;

    //select what to do and set relevant members accordingly.
    public byte ServerAction;//0: Chat 1: GameStart 2: GameWord 3: GameCharge 4: GameSummary 5: MatchStart,  6: Technical Issue 

    public int GameStart_PlayerCount;
    public int GameStart_MovingPlayerIndex;
    public int GameStart_Progress;
    public byte GameStart_IsThisClientTheImposter;
    public string GameStart_SearchWord;

    public int GameWord_NewProgress;
    public int GameWord_RelatedPlayerIndex;
    public string GameWord_Keyword;

    public int GameCharge_NewProgress;
    public int GameCharge_ChargedPlayerIndex;

    public int GameSummary_NewProgress;
    public byte GameSummary_EndResult;//0:server wins 1:imposter wins 2:word wins
    public int GameSummary_Payoff;
    public int GameSummary_Score;

    public int MatchStart_Score;

    public int TechnicalIssue_Code;


    /// <summary>
    /// Only an explicit new runs this constructor; default(ChatDownSpark) and array elements leave
    /// GameMaxUserNames and the strings null.
    /// </summary>
    public ChatDownSpark()
    {
      ActiveUserCount = 0;
      GameMaxUserNames = new string[GameMaxPlayerCount];

      ChatMessage_Timestamp = "";
      ChatMessage_Text = "";
      ChatMessage_Owner = "";
      
      
      ServerAction = 0; // chat mode as default.

      GameStart_PlayerCount = 0;
      GameStart_MovingPlayerIndex = 0;
      GameStart_Progress = 0;
      GameStart_IsThisClientTheImposter = 0;
      GameStart_SearchWord = "";

      GameWord_NewProgress = 0;
      GameWord_RelatedPlayerIndex = 0;
      GameWord_Keyword = "";

      GameCharge_NewProgress = 0;
      GameCharge_ChargedPlayerIndex = 0;

      GameSummary_NewProgress = 0;
      GameSummary_EndResult = 0;
      GameSummary_Payoff = 0;
      GameSummary_Score = 0;

      MatchStart_Score = 0;

      TechnicalIssue_Code = 0;
    }

    public IEnumerable<string> GameActiveUserNames
    {
      get
      {
        // Take stops at the array's end, so a count above 6 gives 6 names and a count of 0 or less
        // gives none.
        return GameMaxUserNames.Take(ActiveUserCount);
      }
    }


    public string GetGameActiveUserNames()
    {
      StringBuilder builder = new StringBuilder();
      if(ActiveUserCount>0)
      {
        builder.Append(string.Join(",\u00A0", GameActiveUserNames));
      }
      return builder.ToString();
    }

    public void FillGameMaxUserNames(IEnumerable<string> userNames)
    {
      // Names past the sixth are dropped; with 4 names, slots 4 and 5 become "", so no name from
      // an earlier fill remains.
      IEnumerable<string> passedNames = userNames.Take(GameMaxPlayerCount);

      int i = 0;
      foreach(string name in passedNames)
      {
        GameMaxUserNames[i] = name;
        ++i;
      }

      //fill remaining places with empty strings
      while(i < GameMaxPlayerCount)
      {
        GameMaxUserNames[i] = "";
        ++i;
      }
    }

    /// <summary>
    /// Use this after receiving DownSpark from server that was requested for a chat client. 
    /// If the ChatMessage in this DownSpark is new, return true.
    /// </summary>
    public bool IsChatMessageAvailable
    {
      get
      {
        return ChatMessage_Text != null && ChatMessage_Text.Length>0;
      }
    }
  }
}
