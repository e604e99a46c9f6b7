/*
 * Runs three demonstrations in turn and prints their results to the console. The first is
 * TypeInfoManager lookups of the sample types below, by type, identifier, Guid, old identifier and
 * index, including restored details of an older version. The second is SteamWrapper queries,
 * skipped unless IsSteamVersion is true. The third is PasswordConformanceCheck verdicts for sample
 * passwords. The sample types carry TypeId, Version and PreviousIdentifier, so that each lookup
 * path has something to find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Elravo.Steam;
using Elravo.Utils.Attributes;
using Elravo.Utils.Manifests;
using QuataTro.Security;
using QuataTro.StaticUtils;

namespace Security.Example
{
  /// <summary>
  /// Fixed Guid, loaded version 2 and one earlier identifier; the lookups in ShowTypeInfoManager
  /// resolve all three back to this type's entry.
  /// </summary>
  [TypeId(Drawing.Id)]
  [Version(2)]
  [PreviousIdentifier(Drawing.OldIdentifier)]
  public class Drawing
  {
    /// <summary>
    /// Both TypeIdAttribute and the Guid lookup below parse this with new Guid, so text that is not
    /// a Guid throws.
    /// </summary>
    public const string Id = "5b0c7a51-93a4-4e8e-a0f4-2f1f4c3d6e01";
    /// <summary>
    /// Same five colon-separated parts as an identifier: id, assembly, namespace, nesting class
    /// (empty here) and class.
    /// </summary>
    public const string OldIdentifier = "0:OldDrawings:Old.Namespace::Drawing";

    [Obsolete]
    public string Title { get; set; }
    public Sheet Sheet { get; set; }
  }

  [TypeId("0d6f3e2a-7c41-4b8a-9e25-6a1d8c0b4f12")]
  public class Sheet
  {
    public double Width { get; set; }
  }

  /// <summary>
  /// Declares nothing; it serves only the assignability check.
  /// </summary>
  public class SpecialSheet : Sheet
  {
  }

  public static class Program
  {
    public static void Main()
    {
      ShowTypeInfoManager();
      ShowSteamWrapper();
      ShowPasswordConformanceCheck();
    }

    private static void ShowTypeInfoManager()
    {
      Console.WriteLine("== TypeInfoManager");
      // TypeInfoManagerTests also makes these two calls, in this order, before its first lookup.
      TypeInfoManager.RebuildAssemblyCache();
      TypeInfoManager.CollectTypes();

      TypeInfo lDrawing = TypeInfoManager.GetTypeInfo(typeof(Drawing));
      Console.WriteLine("by type:                {0} (index {1}, version {2})", lDrawing.Identifier, lDrawing.Index, lDrawing.LoadedVersion);
      Console.WriteLine("by identifier:          index {0}", TypeInfoManager.GetTypeInfo(lDrawing.Identifier).Index);
      Console.WriteLine("by Guid:                index {0}", TypeInfoManager.GetIndex(new Guid(Drawing.Id)));
      // Resolves through the PreviousIdentifier attribute to the same index as the current
      // identifier.
      Console.WriteLine("by previous identifier: index {0}", TypeInfoManager.GetIndex(Drawing.OldIdentifier));
      Console.WriteLine("by index:               {0}", TypeInfoManager.GetTypeInfo(lDrawing.Index).DotNetType);
      Console.WriteLine("parts: id {0}, assembly {1}, namespace {2}, nesting '{3}', class {4}, generic {5}",
        lDrawing.Id, lDrawing.Assembly, lDrawing.Namespace, lDrawing.NestingClass, lDrawing.Class, lDrawing.IsGeneric);
      TypeInfo lList = TypeInfoManager.GetTypeInfo(typeof(List<Sheet>));
      Console.WriteLine("generic {0}: arguments {1}", lList.Class, string.Join(", ", lList.GenericArguments.Select(aArg => aArg.Class)));

      foreach (string lName in lDrawing.GetPropertyNames())
        Console.WriteLine("property {0}: type {1}, version {2}, attributes [{3}]", lName, lDrawing.GetPropertyTypeInfo(lName).Class,
          lDrawing.GetPropertyTypeVersion(lName), string.Join(", ", lDrawing.GetPropertyAttributes(lName).Select(aAttr => aAttr.GetType().Name)));
      Console.WriteLine("attributes: [{0}]", string.Join(", ", lDrawing.GetAttributes().Select(aAttr => aAttr.GetType().Name)));

      // Details of version 1, as a caller restores them from saved data.
      string lStringIdentifier = TypeInfoManager.GetTypeInfo(typeof(string)).Identifier;
      // Attributes of a saved version must be stored before GetAttributes(1) is asked; until then
      // it throws ArgumentException.
      TypeInfoManager.SetAttributes(lDrawing.Index, new List<string> { TypeInfoManager.GetTypeInfo(typeof(SerializableAttribute)).Identifier }, 1);
      // Identifiers, not types, are passed for the property's type and its attributes, as saved
      // data holds them.
      TypeInfoManager.SetPropertyTypeInfo(lDrawing.Index, "Name", lStringIdentifier, 1,
        new List<string> { TypeInfoManager.GetTypeInfo(typeof(ObsoleteAttribute)).Identifier }, 1);
      // Without this, GetPropertyNames(1) below throws ArgumentException; the property set of
      // version 1 is listed only once it is marked complete.
      TypeInfoManager.SetPropertyInfoComplete(lDrawing.Index, 1);
      Console.WriteLine("version 1: properties [{0}], Name is {1} with [{2}], attributes [{3}]",
        string.Join(", ", lDrawing.GetPropertyNames(1)), lDrawing.GetPropertyTypeInfo("Name", 1).Class,
        string.Join(", ", lDrawing.GetPropertyAttributes("Name", 1).Select(aAttr => aAttr.GetType().Name)),
        string.Join(", ", lDrawing.GetAttributes(1).Select(aAttr => aAttr.GetType().Name)));

      TypeInfo lSheet = TypeInfoManager.GetTypeInfo(typeof(Sheet));
      TypeInfo lSpecialSheet = TypeInfoManager.GetTypeInfo(typeof(SpecialSheet));
      // Same direction as Type.IsAssignableFrom: true, then false.
      Console.WriteLine("Sheet is assignable from SpecialSheet: {0}, the other way round: {1}",
        lSheet.IsAssignableFrom(lSpecialSheet), lSpecialSheet.IsAssignableFrom(lSheet));

      lDrawing.SetPayload("drawing payload");
      lDrawing.SetPropertyPayload("Title", 42);
      // Payloads are stored on the entry, for the type and per property name, and read back
      // unchanged: drawing payload, then Title 42.
      Console.WriteLine("payloads: {0}, Title {1}", lDrawing.GetPayload(), lDrawing.GetPropertyPayload("Title"));

      try
      {
        // A name the live type does not have throws; TryGetPropertyInfo is the form that returns
        // false instead.
        lDrawing.GetPropertyTypeInfo("Missing");
      }
      catch (TypeInfoManager.PropertyDoesNotExistException lException)
      {
        Console.WriteLine("PropertyDoesNotExistException: {0}", lException.Message);
      }
    }

    private static void ShowSteamWrapper()
    {
      Console.WriteLine("== SteamWrapper");
      Console.WriteLine("IsSteamVersion: {0}", SteamWrapper.IsSteamVersion());
      // Without a Steam version nothing below runs, so Initialize and Shutdown are never called.
      if (!SteamWrapper.IsSteamVersion())
        return;

      Console.WriteLine("Initialize: {0}", SteamWrapper.Initialize());
      Console.WriteLine("user: {0}, Steam id {1}, app id {2}", SteamWrapper.GetUserName(), SteamWrapper.GetSteamId(), SteamWrapper.GetAppId());
      Console.WriteLine("OwnsApplication({0}): {1}", SteamWrapper.AppId, SteamWrapper.OwnsApplication(SteamWrapper.AppId));
      Console.WriteLine("OwnsDlc({0}): {1}", SteamWrapper.ElravoDraftCommercialUseAppId,
        SteamWrapper.OwnsDlc(SteamWrapper.ElravoDraftCommercialUseAppId));
      // GetDlcCount is asked again on each pass; GetDlcInfo returns false for an index past the
      // last entry.
      for (int i = 0; i < SteamWrapper.GetDlcCount(); i++)
      {
        UInt32 lAppId;
        Boolean lInstalled, lOwned;
        String lName;
        SteamWrapper.GetDlcInfo(i, out lAppId, out lInstalled, out lOwned, out lName);
        Console.WriteLine("DLC {0}: {1} '{2}', installed {3}, owned {4}", i, lAppId, lName, lInstalled, lOwned);
      }
      Console.WriteLine("GetAppIdList: {0}", SteamWrapper.GetAppIdList());
      Console.WriteLine("GetAppIds: {0}", string.Join(",", SteamWrapper.GetAppIds()));
      Console.WriteLine("IsRentalVersion: {0}, license key available: {1}", SteamWrapper.IsRentalVersion(), SteamWrapper.LicenseKeyAvailable);
      LicenseManifest lManifest = SteamWrapper.CreateManifest();
      // CreateManifest may return null, which is printed rather than dereferenced.
      Console.WriteLine("CreateManifest: {0}", lManifest == null ? "null" : lManifest.Document.ToString());
      SteamWrapper.Shutdown();
      Console.WriteLine("Shutdown: initialized {0}", SteamWrapper.IsInitialized);
    }

    private static void ShowPasswordConformanceCheck()
    {
      Console.WriteLine("== PasswordConformanceCheck");
      PasswordConformanceCheck lCheck = new PasswordConformanceCheck();
      // Expected with the defaults: the first conforms at strength 5. Ab1! is too short at 4: 1
      // length point for 4 of 8 characters, plus 3 for four kinds. Pass word1! has an invalid
      // character at 5. longpassword is too weak at 2, because 12 characters cap at 2 points and
      // one kind adds none.
      foreach (string lPassword in new[] { "Tr0ub4dor&3x", "Ab1!", "Pass word1!", "longpassword" })
        Check(lCheck, lPassword);
      // With the weak check off, longpassword conforms while its strength stays 2.
      lCheck.ReportTooWeakPassword = false;
      Check(lCheck, "longpassword");
    }

    private static void Check(IPasswordConformanceCheck aCheck, string aPassword)
    {
      // The plain text is copied into a SecureString a character at a time, since
      // CheckPasswordConformance takes only a SecureString.
      SecureString lPassword = new SecureString();
      foreach (char lChar in aPassword)
        lPassword.AppendChar(lChar);
      double lStrength;
      string lErrorLId;
      bool lResult = aCheck.CheckPasswordConformance(lPassword, out lStrength, out lErrorLId);
      // A conforming password has a null LId, printed as the word null.
      Console.WriteLine("'{0}' (ReportTooWeakPassword {1}): strength {2:0.##}, conform {3}, LId {4}",
        aPassword, aCheck.ReportTooWeakPassword, lStrength, lResult, lErrorLId ?? "null");
    }
  }
}
