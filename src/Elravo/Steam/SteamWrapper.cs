/*
 * Wraps a native Steam helper library: Initialize starts the Steam session, reads the running app
 * id, accepts only the non-commercial or subscription app id, caches the DLC count and tries to
 * obtain a license key, keeping all of it in static properties. Later calls read that cached
 * state: GetAppIds and GetAppIdList walk DlcCount entries through GetDlcInfo and keep the owned
 * ones, and CreateManifest turns the owned ids, LicenseKey, the Steam user name and Steam id into
 * a QML license document wrapped in a LicenseManifest. Initialize must therefore run before those,
 * and Shutdown closes the native session only when initialization succeeded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;

namespace Elravo.Steam
{
  public static class SteamWrapper
  {
    /// <summary>
    /// Steam App ID of elravo:draft (Non-Commercial Version).
    /// </summary>
    public const Int32 ElravoDraftOtpAppId = 230780;

    /// <summary>
    /// Steam App ID of elravo:draft (Commercial Version).
    /// </summary>
    public const Int32 ElravoDraftCommercialUseAppId = 230790;

    /// <summary>
    /// Steam App ID of "Upgrade to elravo:draft 2.x" DLC.
    /// </summary>
    public const Int32 ElravoDraftUpgradeToV2AppId = 230791;

    /// <summary>
    /// Steam App ID of 'Annual License ELRAVO-DRAFT-X-Subscription'
    /// </summary>
    public const Int32 ElravoDraftRentalAppId = 388600;

    #region Native Helper Dll Imports

    /// <summary>
    /// Every import below binds to this native library with the Cdecl convention; the library is
    /// resolved when a method is first called, so a missing file shows up then as an exception.
    /// </summary>
    private const string HelperDLL = "SteamHelper.dll";

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool NvSteam_Initialize(UInt32 aAppId = 0);

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern void NvSteam_Shutdown();

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern Int64 NvSteam_UserGetId();

    /// <summary>
    /// Returns the number of bytes written into the caller's buffer, which GetUserName then decodes
    /// as UTF-8.
    /// </summary>
    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 NvSteam_UserGetName([Out] byte[] aNameBuffer, Int32 aBufferLength);

    /// <summary>
    /// Checks if a given steam AppId is owned by the current user.
    /// </summary>
    /// <param name="aAppId"></param>
    /// <param name="aTimeOutMs"></param>
    /// <returns>Returns 0 if unlicensed.
    /// Returns 1 if licensed.
    /// Returns -1 if it took too long to get a response from Steam.</returns>
    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NvSteam_UserHasLicense(UInt32 aAppId, int aTimeOutMs);

    /// <summary>
    /// No capacity is passed; GetLicenseKey supplies a 64-byte buffer and treats a returned 0 as no
    /// key.
    /// </summary>
    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NvSteam_CopyLicenseKey([Out] byte[] aKeyBuffer);

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool NvSteam_UserHasDLC(UInt32 aAppId);

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 NvSteam_GetDlcCount();

    /// <summary>
    /// aBufferLength goes in as the buffer capacity and is read back by GetDlcInfo as the name's
    /// byte length.
    /// </summary>
    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool NvSteam_GetDlcInfo(Int32 aIndex, out UInt32 aAppId, out bool aInstalled, out bool aOwned, [Out] byte[] aNameBuffer, ref Int32 aBufferLength);

    [DllImport(HelperDLL, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    private static extern UInt32 NvSteam_GetAppId();
    #endregion

    /// <summary>
    /// Set only by Initialize through GetLicenseKey; null when no key was found, and left unset
    /// when the license check timed out.
    /// </summary>
    public static String LicenseKey { get; private set; }
    public static Boolean LicenseKeyAvailable { get; private set; }
    public static UInt32 AppId { get; private set; }
    /// <summary>
    /// Cached by Initialize and used as the loop bound in GetAppIds and GetAppIdList; stays 0 until
    /// Initialize passes the app id check.
    /// </summary>
    public static Int32 DlcCount { get; private set; }

    public static Boolean IsInitialized { get; private set; }

    public static Boolean Initialize()
    {
      // The native call gets its default app id 0; the cached state below is filled only when it
      // succeeds.
      IsInitialized = NvSteam_Initialize();
      if (IsInitialized)
      {
        AppId = GetAppId();

        // Any other app id, including the commercial one, ends here with false while IsInitialized
        // stays true and DlcCount and LicenseKey are not filled.
        if (AppId != ElravoDraftOtpAppId &&
          AppId != ElravoDraftRentalAppId)
        {
          return false;
        }

        DlcCount = GetDlcCount();

        // Waits up to 4000 ms; the result follows ELicenseResult: 1 valid, 0 invalid, -1 timeout.
        int result = NvSteam_UserHasLicense(AppId, 4000);

        // In debug builds the forcelkey switch makes the check count as Valid.
        if (ApplicationManifest.Instance.IsDebugBuild && CommandLineParams.HasSwitch("forcelkey"))
          result = (int)ELicenseResult.Valid;

        LicenseKeyAvailable = false;

        // Both 0 and 1 pass this test, so a key is fetched even for an unlicensed user; only a
        // timeout (-1) skips it and leaves LicenseKeyAvailable false.
        if (result >= 0)
        {
          LicenseKey = GetLicenseKey();
          LicenseKeyAvailable = (LicenseKey != null);
        }
        // if result == false, this means we don't have a valid license for the SE (and all DLCs). Don't react to that.
      }
      return IsInitialized;
    }

    public static void Shutdown()
    {
      // do not run shutdown, if the initialization wasn't successfull.
      if (!IsInitialized)
        return;

      NvSteam_Shutdown();
      // Cleared so a second Shutdown call does nothing.
      IsInitialized = false;
    }

    public static Int64 GetSteamId()
    {
      return NvSteam_UserGetId();
    }

    public static String GetUserName()
    {
      Byte[] buffer = new Byte[128];
      // Only the returned byte count is decoded; the 128-byte buffer bounds the name.
      Int32 length = NvSteam_UserGetName(buffer, buffer.Length);
      return Encoding.UTF8.GetString(buffer, 0, length);
    }

    public static ELicenseResult OwnsApplication(UInt32 aAppId)
    {
      // The raw int is cast directly, so a value outside -1..1 becomes an unnamed enum value.
      return (ELicenseResult)NvSteam_UserHasLicense(aAppId, 4000);
    }

    private static String GetLicenseKey()
    {
      // Key sources are tried in order: a debug forcelkey value, a key built for the subscription,
      // then the key copied from Steam.
      if (ApplicationManifest.Instance.IsDebugBuild)
      {
        String forceKey = CommandLineParams.GetSwitchValue("forcelkey", null);
        if (String.IsNullOrEmpty(forceKey) == false)
          return forceKey;
      }

      // With the rent switch on the subscription app id, the key is built from the Steam id and
      // app id instead of being read from Steam.
      if (CommandLineParams.HasSwitch("rent") &&
        AppId == ElravoDraftRentalAppId)
      {
        String sepLK = LicenseHelper.CreateSteamSubscriptionKey((UInt64)GetSteamId(), AppId, 3);
        return sepLK;
      }

      Byte[] buffer = new Byte[64];
      Int32 length = NvSteam_CopyLicenseKey(buffer);
      if (length != 0)
      {
        return Encoding.UTF8.GetString(buffer, 0, length);
      }
      return null;
    }

    // ReSharper disable InconsistentNaming
    public static Boolean OwnsDlc(UInt32 aAppId)
    {
      return NvSteam_UserHasDLC(aAppId);
    }

    public static Int32 GetDlcCount()
    {
      return NvSteam_GetDlcCount();
    }

    public static Boolean GetDlcInfo(Int32 aIndex, out UInt32 aAppId, out Boolean aInstalled, out Boolean aOwned, out String aName)
    {
      Byte[] buffer = new Byte[1024];
      Int32 bufferSize = buffer.Length;
      Boolean result = NvSteam_GetDlcInfo(aIndex, out aAppId, out aInstalled, out aOwned, buffer, ref bufferSize);
      // bufferSize now holds the length the native call reported, so only that many bytes are
      // decoded.
      aName = Encoding.UTF8.GetString(buffer, 0, bufferSize);
      return result;
    }

    public static UInt32 GetAppId()
    {
      return NvSteam_GetAppId();
    }

    public static String GetAppIdList()
    {
      // Produces the running app id followed by owned DLC ids, comma-separated; e.g. AppId 388600
      // with owned DLC 388602 gives "388600,388602".
      StringBuilder builder = new StringBuilder(50);
      builder.Append(AppId);

      ILogger logger = ApplicationManifest.GetLogger();

      for (Int32 i = 0; i < DlcCount; i++)
      {
        UInt32 currentAppId;
        Boolean installed;
        Boolean owned;
        String name;
        if (GetDlcInfo(i, out currentAppId, out installed, out owned, out name))
        {
          // Placeholders are numbered out of argument order: {3} is the name and {4} is the owned
          // flag.
          logger.Debug("Idx: {0}, Aid: {1}, Installed: {2}, owned={4}, Name='{3}'", i, currentAppId, installed, name, owned);
          if (owned)
            builder.Append(",").Append(currentAppId);
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// List of AppIds that will be used for assembling the license key to be passed to elravo.draft
    /// </summary>
    public static List<UInt32> GetAppIds()
    {
      // The running app id always leads the list; DLC entries whose info call fails or that are
      // not owned are skipped.
      List<UInt32> result = new List<UInt32> { AppId };
      for (Int32 i = 0; i < DlcCount; i++)
      {
        UInt32 currentAppId;
        Boolean installed;
        Boolean owned;
        String name;
        if (GetDlcInfo(i, out currentAppId, out installed, out owned, out name))
        {
          if (owned)
            result.Add(currentAppId);
        }
      }
      return result;
    }

    // ReSharper restore InconsistentNaming

    public static Boolean IsSteamVersion()
    {
      // Depends only on the command line, not on whether Initialize ran.
      return CommandLineParams.HasSwitch(SteamCmdSwitch);
    }

    private static QmlElementNode CreateLic(Guid aGuid, string aType)
    {
      // Builds a License element with a Type child carrying aType and a Name child carrying the
      // guid as a string.
      QmlElementNode node = new QmlElementNode("License");
      node.AddNode(new QmlElementNode("Type", "Value", aType));

      node.AddNode(new QmlElementNode("Name", "Guid", aGuid.ToString()));
      return node;
    }

    private const string SteamCmdSwitch = "steam";

    public static LicenseManifest CreateManifest()
    {
      List<UInt32> appIds = GetAppIds();
      Boolean isRentalVersion = appIds.Contains(SteamWrapper.ElravoDraftRentalAppId);
      // With NLS major version 2, no manifest is made unless the upgrade DLC or the subscription
      // id is among the owned ids, so callers must handle null.
      if (NlsConnector.MajorVersion == "2" && appIds.Contains(ElravoDraftUpgradeToV2AppId) == false && !isRentalVersion)
        return null;

      QmlDocument doc = new QmlDocument("TalmeviaLicenseFile", "Version", "1");

      QmlElementNode content = new QmlElementNode("Content");
      doc.DocumentElement.AddNode(content);

      QmlElementNode global = new QmlElementNode("Global");
      QmlElementNode licensee = new QmlElementNode("Licensee");
      QmlElementNode licenses = new QmlElementNode("Licenses");
      content.AddNode(global);
      content.AddNode(licensee);
      content.AddNode(licenses);

      // LicenseKey is written as it stands, so Initialize must have filled it first.
      global.AddNode(new QmlElementNode("Key", "Value", LicenseKey));
      global.AddNode(new QmlElementNode("BindingKey", "Value", LicenseHelper.CreateQueryInfo()));

      QmlElementNode properties = new QmlElementNode("Properties");
      properties.AddSmartText("SalesChannel=SteamStore");

      global.AddNode(properties);

      // The user name is followed by CRLF and "(Steam Subscription-Edition)" for the subscription,
      // otherwise "(Steam Edition)".
      licensee.AddNode(new QmlElementNode("Name", "Value", GetUserName() + "\r\n(Steam " + (isRentalVersion ? "Subscription-" : String.Empty) + "Edition)"));
      // The 64-bit Steam id is written as 16 uppercase hex digits, zero-padded; e.g. 255 becomes
      // SUA-00000000000000FF.
      licensee.AddNode(new QmlElementNode("CustNo", "Value", String.Format("SUA-{0:X16}", GetSteamId())));

      //////////////////////////////////////////////////////////////////////////
      licenses.AddNode(CreateLic(LicenseGlobals.ElravoDraftSEGuid, "Product"));
      // The product and both export components are added to every manifest that gets past the
      // version check.
      licenses.AddNode(CreateLic(LicenseGlobals.XmlExport, "Component"));
      licenses.AddNode(CreateLic(LicenseGlobals.XlsxExport, "Component"));

      // Commercial use comes either from owning the commercial app id or from the subscription.
      if (appIds.Contains(ElravoDraftCommercialUseAppId) || isRentalVersion)
        licenses.AddNode(CreateLic(LicenseGlobals.CommercialUse, "Component"));

      if (isRentalVersion)
      {
        licenses.AddNode(CreateLic(LicenseGlobals.Subscription, "Component"));
        // These two components depend on owning this DLC id, and are checked only for the
        // subscription.
        if (appIds.Contains(388602u))
        {
          licenses.AddNode(CreateLic(LicenseGlobals.AccessExport, "Component"));
          licenses.AddNode(CreateLic(LicenseGlobals.AccessLibrary, "Component"));
        }
      }

      LicenseManifest manifest = new LicenseManifest(doc);
      return manifest;
    }

    public static Boolean IsRentalVersion()
    {
      // Queries the native library on each call rather than reading the cached AppId.
      return GetAppId() == ElravoDraftRentalAppId;
    }

    /// <summary>
    /// Mirrors the documented return values of NvSteam_UserHasLicense.
    /// </summary>
    public enum ELicenseResult
    {
      Invalid = 0,
      Valid = 1,
      Timeout = -1
    }
  }
}
