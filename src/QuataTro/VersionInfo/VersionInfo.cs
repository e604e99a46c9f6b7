namespace QuataTro.VersionInfo
{
  /// <summary>
  /// Version information handed on by VersionInfoAvailableDelegate.
  /// </summary>
  public class VersionInfo
  {
  }
}
