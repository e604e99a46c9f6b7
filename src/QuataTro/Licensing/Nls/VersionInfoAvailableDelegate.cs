using QuataTro.VersionInfo;

namespace QuataTro.Licensing.Nls
{
  /// <summary>
  /// Delegate for available version information.
  /// </summary>
  /// <param name="aVersionInfo">Version information.</param>
  public delegate void VersionInfoAvailableDelegate(VersionInfo.VersionInfo aVersionInfo);
}
