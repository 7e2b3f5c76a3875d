/*
 * Byte enums for the login handshake and the chat messages. LoginState and Intent take their
 * values from the login spark constants, so a received byte equal to one of those constants casts
 * straight to the matching member. SparkServerAction has no member for 0, the plain chat value,
 * and its codes do not line up with SparkClientAction's (ClientWord is 1, ServerWord is 2).
 */
namespace Base
{
  public enum LoginState : byte
  {
    Logged_In = LoginDownSpark.LoginConfirmed,
    Server_Is_Busy = LoginDownSpark.LoginRejectedBecauseServerIsBusy,
    User_Credentials_Are_Wrong = LoginDownSpark.LoginRejectedBecauseCredentialsAreWrong,
    User_Is_Already_Logged_In = LoginDownSpark.LoginRejectedBecauseUserIsAlreadyLoggedIn,
    Client_Version_Is_Not_Supported = LoginDownSpark.LoginRejectedBecauseClientVersionIsNotSupported
  }

  public enum Intent : byte
  {
    Play_The_Game = LoginUpSpark.Intent_Login
  }

  /// <summary>
  /// ChatUpSpark.ClientAction
  /// </summary>
  public enum SparkClientAction : byte
  {
    None = 0,
    ClientWord = 1,
    ClientCharge = 2,
    ClientGameStart = 3,
    ClientMatchStart = 4
  }

  /// <summary>
  /// ChatDownSpark.ServerAction; 0 is plain chat.
  /// </summary>
  public enum SparkServerAction : byte
  {
    ServerGameStart = 1,
    ServerWord = 2,
    ServerCharge = 3,
    ServerGameSummary = 4,
    ServerMatchStart = 5,
    TechnicalIssue = 6
  }

  /// <summary>
  /// ChatUpSpark.ActiveState
  /// </summary>
  public enum ActiveState : byte
  {
    Inactive = 0,
    Active = 1
  }
}
