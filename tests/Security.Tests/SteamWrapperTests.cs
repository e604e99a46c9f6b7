/*
 * Each test writes the settings file with an app id, a user, a Steam id and two DLC entries. It
 * then initializes SteamWrapper, checks its answers and the XML of the created manifest, and shuts
 * down again. SteamWrapper is static and the file sits in the working directory, so the tests
 * share both. Each test ends with Shutdown, even after a failed Initialize.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elravo.Steam;
using Elravo.Utils.Manifests;
using QuataTro.Licensing;
using Xunit;

namespace Security.Tests
{
  /// <summary>
  /// Runs SteamWrapper against the stand-in from stubs/, which reads steam_settings.txt from the
  /// working directory.
  /// </summary>
  public class SteamWrapperTests
  {
    private static void WriteSettings(uint aAppId)
    {
      // One key=value per line; a dlc value holds an app id, an installed flag and a name, so
      // 230790,1,Commercial Use reads back as installed but not owned.
      File.WriteAllText("steam_settings.txt", "appid=" + aAppId + "\nuser=Test User\nsteamid=255\n" +
        "dlc=230790,1,Commercial Use\ndlc=388602,0,Access\n");
    }

    private static XElement CreateManifest()
    {
      // Parsed back into an XElement so the tests can query elements; a null manifest would throw
      // here.
      LicenseManifest lManifest = SteamWrapper.CreateManifest();
      return XElement.Parse(lManifest.Document.ToString());
    }

    private static string[] LicenseGuids(XElement aManifest)
    {
      // Guids in document order, taken from each License's Name element.
      return aManifest.Descendants("License").Select(aLicense => aLicense.Element("Name").Attribute("Guid").Value).ToArray();
    }

    [Fact]
    public void UserWhoOwnsNothingGetsTheBaseManifest()
    {
      WriteSettings(SteamWrapper.ElravoDraftOtpAppId);
      Assert.True(SteamWrapper.Initialize());
      Assert.Equal((uint)SteamWrapper.ElravoDraftOtpAppId, SteamWrapper.GetAppId());
      Assert.Equal("Test User", SteamWrapper.GetUserName());
      Assert.Equal(255, SteamWrapper.GetSteamId());
      // When the user owns nothing, the application reports Invalid and the DLC listed as
      // installed is still not owned, so no license key is available.
      Assert.Equal(SteamWrapper.ELicenseResult.Invalid, SteamWrapper.OwnsApplication(SteamWrapper.AppId));
      Assert.False(SteamWrapper.OwnsDlc(230790));
      Assert.False(SteamWrapper.LicenseKeyAvailable);

      uint lAppId;
      bool lInstalled, lOwned;
      string lName;
      Assert.Equal(2, SteamWrapper.GetDlcCount());
      Assert.True(SteamWrapper.GetDlcInfo(0, out lAppId, out lInstalled, out lOwned, out lName));
      Assert.Equal((230790u, true, false, "Commercial Use"), (lAppId, lInstalled, lOwned, lName));
      // Index 2 equals the count, so the call returns false.
      Assert.False(SteamWrapper.GetDlcInfo(2, out lAppId, out lInstalled, out lOwned, out lName));
      Assert.Equal("230780", SteamWrapper.GetAppIdList());
      Assert.Equal(new[] { 230780u }, SteamWrapper.GetAppIds());
      Assert.False(SteamWrapper.IsRentalVersion());
      Assert.False(SteamWrapper.IsSteamVersion());

      XElement lManifest = CreateManifest();
      Assert.Equal("SteamStore", lManifest.Descendants("SalesChannel").Single().Attribute("Value").Value);
      // Steam id 255 written as 16 upper-case hex digits after SUA-.
      Assert.Equal("SUA-00000000000000FF", lManifest.Descendants("CustNo").Single().Attribute("Value").Value);
      // The edition stands on its own line after a CR LF.
      Assert.Equal("Test User\r\n(Steam Edition)", lManifest.Descendants("Licensee").Single().Element("Name").Attribute("Value").Value);
      Assert.Equal(LicenseHelper.CreateQueryInfo(), lManifest.Descendants("BindingKey").Single().Attribute("Value").Value);
      Assert.Equal(new[] { LicenseGlobals.ElravoDraftSEGuid, LicenseGlobals.XmlExport, LicenseGlobals.XlsxExport }.Select(aGuid => aGuid.ToString()),
        LicenseGuids(lManifest));

      SteamWrapper.Shutdown();
      Assert.False(SteamWrapper.IsInitialized);
    }

    [Fact]
    public void RentalVersionAddsCommercialUseAndSubscription()
    {
      WriteSettings(SteamWrapper.ElravoDraftRentalAppId);
      Assert.True(SteamWrapper.Initialize());
      Assert.True(SteamWrapper.IsRentalVersion());

      XElement lManifest = CreateManifest();
      Assert.Equal("Test User\r\n(Steam Subscription-Edition)", lManifest.Descendants("Licensee").Single().Element("Name").Attribute("Value").Value);
      // The rental app keeps the three base licenses and adds these two after them.
      Assert.Equal(new[] { LicenseGlobals.CommercialUse, LicenseGlobals.Subscription }.Select(aGuid => aGuid.ToString()),
        LicenseGuids(lManifest).Skip(3));
      SteamWrapper.Shutdown();
    }

    [Fact]
    public void OtherAppIdIsNotAccepted()
    {
      WriteSettings(12345);
      // App id 12345 makes Initialize return false; Shutdown is called anyway.
      Assert.False(SteamWrapper.Initialize());
      SteamWrapper.Shutdown();
    }
  }
}
