namespace Base
{
  public class AppState
  {
#if DEBUG
    public static readonly bool IsDebugModue = true;
#else
    public static readonly bool IsDebugModue = false;
#endif
    public static bool IsDeveloperMode;
  }
}
