/*
 * Status codes for login, credential checks and discovery. Each area has a start and end progress
 * marker and a result enum.
 */
namespace Client;

public enum LoginProgressCode
{
    StartLogin,
    EndLogin
}

public enum LoginResultCode
{
    /// <summary>
    /// Succeeded is value 0 in each result enum, so a default-initialized result reads as success.
    /// </summary>
    Succeeded,
    ServerIsDown,
    ServerIsBusy,
    InternalError,
    UserCredentialsAreWrong,
    UserIsAlreadyLoggedIn,
    ClientVersionIsNotSupported
}

public enum CredProgressCode
{
    Start,
    End
}

public enum CredResultCode
{
    Succeeded,
    InternalError,
    UserNameInvalid,
    PasswordInvalid
}

public enum DiscoveryProgressCode
{
    StartDiscovery,
    EndDiscovery
}

public enum DiscoveryResultCode
{
    Succeeded,
    InternalError
}
