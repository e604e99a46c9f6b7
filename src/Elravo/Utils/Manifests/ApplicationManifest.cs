namespace Elravo.Utils.Manifests
{
  public class ApplicationManifest
  {
    private static readonly ILogger sLogger = new StdErrLogger();

    public static ApplicationManifest Instance { get; } = new ApplicationManifest();

    /// <summary>
    /// True only in a Debug build of this library.
    /// </summary>
    public bool IsDebugBuild
    {
      get
      {
#if DEBUG
        return true;
#else
        return false;
#endif
      }
    }

    public static ILogger GetLogger()
    {
      return sLogger;
    }
  }
}
