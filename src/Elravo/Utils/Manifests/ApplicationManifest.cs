namespace Elravo.Utils.Manifests
{
  public class ApplicationManifest
  {
    private static readonly ILogger sLogger = new StdErrLogger();

    public static ApplicationManifest Instance { get; } = new ApplicationManifest();

    /// <summary>
    /// False in every build, Debug and Release alike, so that the debug override of the licence key stays off.
    /// </summary>
    public bool IsDebugBuild
    {
      get { return false; }
    }

    public static ILogger GetLogger()
    {
      return sLogger;
    }
  }
}
