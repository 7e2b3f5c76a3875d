/*
 * Login messages: the client sends LoginUpSpark with its intent, user name, hashed password and
 * version, and the server replies with LoginDownSpark, whose LoginState holds one of the five
 * constants below.
 */
namespace Base
{
  public struct LoginDownSpark
  {
    public const byte LoginConfirmed = 1;
    public const byte LoginRejectedBecauseServerIsBusy = 2;
    public const byte LoginRejectedBecauseCredentialsAreWrong = 3;
    public const byte LoginRejectedBecauseUserIsAlreadyLoggedIn = 4;
    public const byte LoginRejectedBecauseClientVersionIsNotSupported = 5;

    public byte LoginState;

    public long UserId;
    public int Score;
  }

  public struct LoginUpSpark
  {
    public const byte Intent_Login = 1;

    public byte Intent;

    public string UserName;
    public string HashedPassword;
    public int ClientVersion;

  }

}
