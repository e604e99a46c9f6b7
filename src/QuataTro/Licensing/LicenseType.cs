using System;

namespace QuataTro.Licensing
{
  /// <summary>
  /// Type of license for a license information.
  /// </summary>
  public enum LicenseType
  {
    Product = 0,
    ClientAccess = 1,
    Component = 2,
    Maintenance = 3
  }
}
