using System;

namespace QuataTro.Licensing
{
  /// <summary>
  /// Composes the texts that a license manifest carries; nothing here checks or accepts a key.
  /// </summary>
  public static class LicenseHelper
  {
    /// <summary>
    /// Binding text that identifies this machine and user.
    /// </summary>
    public static string CreateQueryInfo()
    {
      return string.Format("{0}\\{1}", Environment.MachineName, Environment.UserName);
    }

    public static string CreateSteamSubscriptionKey(UInt64 aSteamId, UInt32 aAppId, int aYears)
    {
      return string.Format("STEAM-SUB-{0:X16}-{1}-{2}Y", aSteamId, aAppId, aYears);
    }
  }
}
