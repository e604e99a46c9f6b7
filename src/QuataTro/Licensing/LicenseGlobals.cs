/*
 * Guid values stored as static readonly fields. SteamWrapperTests expects a created manifest to
 * list ElravoDraftSEGuid, XmlExport and XlsxExport in that order, as text from Guid.ToString, with
 * CommercialUse and Subscription after them for the rental app.
 */
using System;

namespace QuataTro.Licensing
{
  /// <summary>
  /// Guids that name the product and component licenses in a license manifest.
  /// </summary>
  public static class LicenseGlobals
  {
    public static readonly Guid ElravoDraftSEGuid = new Guid("8999e465-1455-4bc3-92cb-a224c3a07026");
    public static readonly Guid XmlExport = new Guid("78f4ecee-0d24-480a-bfd0-b6da188fb9e3");
    public static readonly Guid XlsxExport = new Guid("c5cc5bbb-7350-4eec-9131-6ae202543325");
    public static readonly Guid CommercialUse = new Guid("709812f6-f0a9-4377-8a07-d35f432fe5bc");
    public static readonly Guid Subscription = new Guid("11477087-78b7-494d-b50b-eb8dedaae9f8");
    public static readonly Guid AccessExport = new Guid("1484d635-cdc6-4b02-88a6-c6e54d6b85f0");
    public static readonly Guid AccessLibrary = new Guid("f6822c96-edfd-4288-9a7d-49e351996658");
  }
}
