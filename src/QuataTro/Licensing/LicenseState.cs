namespace QuataTro.Licensing
{
  /// <summary>
  /// Current state of the software license.
  /// </summary>
  public enum LicenseState
  {
    Licensed = 0,
    Unlicensed = 1,
    LicenseExpired = 2,
    LicenseAboutToExpire = 3,
    LicenseInGracePeriod = 4,
    LicenseNeedsVerification = 5,
  }
}
