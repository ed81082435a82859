/// <summary>
/// Exposes three debug switches as static read-only properties, each hard-wired to return false.
/// </summary>
public class BelririxDebug
{
  public static bool ShowDebugMenuMode {
    get {
      return false;
    }
  }

  public static bool IgnoreStoryDateMode {
    get {
      return false;
    }
  }

  public static bool TutorialSkipMode {
    get {
      return false;
    }
  }
}
