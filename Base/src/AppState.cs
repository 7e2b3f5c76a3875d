namespace Base
{
  public class AppState
  {
#if DEBUG
    public static readonly bool IsDebugMode = true;
#else
    public static readonly bool IsDebugMode = false;
#endif
    public static bool IsDeveloperMode;
  }
}
