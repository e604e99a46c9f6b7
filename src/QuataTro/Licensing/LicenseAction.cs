namespace QuataTro.Licensing
{
  /// <summary>
  /// Actions to perform on a registration.
  /// </summary>
  public enum LicenseAction
  {
    /// <summary>
    /// Activates a new (or deactivated) registration.
    /// </summary>
    Activate,

    /// <summary>
    /// Refresh connection data (ip, mac address) of a running registration.
    /// </summary>
    Refresh,

    /// <summary>
    /// De-activate a running registration.
    /// </summary>
    Deactivate,
  }
}
