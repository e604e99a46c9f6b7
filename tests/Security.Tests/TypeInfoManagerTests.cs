/*
 * Checks TypeInfoManager through Part, which carries all three of the library's attributes, and
 * Holder.Inner, a nested class. The tests cover lookup by each kind of key, identifiers of nested
 * and generic types, saved-version details, error cases and payloads. Only the first test rebuilds
 * the cache and collects types. All tests share the one static TypeInfoManager, which holds the
 * payloads and saved details set here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elravo.Utils.Attributes;
using QuataTro.StaticUtils;
using Xunit;
using TypeInfo = QuataTro.StaticUtils.TypeInfo;

namespace Security.Tests
{
  /// <summary>
  /// Three ElravoAttributes, the count GetAttributes(typeof(ElravoAttribute)) is expected to
  /// return.
  /// </summary>
  [TypeId(Id)]
  [Version(3)]
  [PreviousIdentifier(OldIdentifier)]
  public class Part
  {
    public const string Id = "a3d1f0c2-5e6b-4c7d-8e9f-0a1b2c3d4e5f";
    /// <summary>
    /// Resolves to Part's entry like the current identifier; its first part is 0 rather than a
    /// Guid.
    /// </summary>
    public const string OldIdentifier = "0:OldParts:Old::Part";

    [Obsolete]
    public string Name { get; set; }
    public Holder.Inner Inner { get; set; }
  }

  public class Holder
  {
    public class Inner { }
  }

  public class TypeInfoManagerTests
  {
    [Fact]
    public void RegisteredTypeIsFoundByEveryKeyAndDescribed()
    {
      TypeInfoManager.RebuildAssemblyCache();
      TypeInfoManager.CollectTypes();
      TypeInfo lInfo = TypeInfoManager.GetTypeInfo(typeof(Part));

      // Guid, assembly, namespace, empty nesting class and class, joined by colons.
      Assert.Equal(Part.Id + ":Security.Tests:Security.Tests::Part", lInfo.Identifier);
      // Assert.Same: the manager returns the same TypeInfo object for the identifier and for the
      // index of one entry.
      Assert.Same(lInfo, TypeInfoManager.GetTypeInfo(lInfo.Identifier));
      Assert.Same(lInfo, TypeInfoManager.GetTypeInfo(lInfo.Index));
      Assert.Equal(lInfo.Index, TypeInfoManager.GetIndex(new Guid(Part.Id)));
      Assert.Equal(lInfo.Index, TypeInfoManager.GetIndex(Part.OldIdentifier));
      Assert.Equal(3, lInfo.LoadedVersion);
      Assert.Equal(new[] { "Inner", "Name" }, lInfo.GetPropertyNames().OrderBy(aName => aName));
      Assert.Equal(typeof(string), lInfo.GetPropertyTypeInfo("Name").DotNetType);
      Assert.IsType<ObsoleteAttribute>(Assert.Single(lInfo.GetPropertyAttributes("Name")));
      Assert.Equal(3, lInfo.GetAttributes(typeof(ElravoAttribute)).Count);
    }

    [Fact]
    public void NestedAndGenericIdentifiersResolveBackToTheirTypes()
    {
      TypeInfo lNested = TypeInfoManager.GetTypeInfo(typeof(Holder.Inner));
      Assert.Equal("Holder", lNested.NestingClass);
      TypeInfo lGeneric = TypeInfoManager.GetTypeInfo(typeof(Dictionary<string, Holder.Inner>));
      Assert.True(lGeneric.IsGeneric);
      Assert.Equal(new[] { typeof(string), typeof(Holder.Inner) }, lGeneric.GenericArguments.Select(aArg => aArg.DotNetType));
      TypeInfo lNestedGeneric = TypeInfoManager.GetTypeInfo(typeof(Dictionary<string, List<Holder.Inner>>));
      Assert.Equal(typeof(List<Holder.Inner>), lNestedGeneric.GenericArguments[1].DotNetType);

      // After the assembly cache is rebuilt, the generic identifier still resolves to the same
      // index and the same closed type.
      TypeInfoManager.RebuildAssemblyCache();
      Assert.Equal(lGeneric.Index, TypeInfoManager.GetIndex(lGeneric.Identifier));
      Assert.Equal(typeof(Dictionary<string, Holder.Inner>), TypeInfoManager.GetDotNetType(TypeInfoManager.GetIndex(lGeneric.Identifier)));
    }

    [Fact]
    public void SavedVersionIsListedOnlyOnceMarkedComplete()
    {
      TypeInfo lInfo = TypeInfoManager.GetTypeInfo(typeof(Part));
      string lString = TypeInfoManager.GetTypeInfo(typeof(string)).Identifier;
      string lObsolete = TypeInfoManager.GetTypeInfo(typeof(ObsoleteAttribute)).Identifier;

      // Stores, for version 1, a Title property that Part does not have; the attribute identifier
      // 0:Gone:Gone::Attr names no loadable type and is left out, leaving only Obsolete.
      TypeInfoManager.SetPropertyTypeInfo(lInfo.Index, "Title", lString, 1, new List<string> { lObsolete, "0:Gone:Gone::Attr" }, 1);
      // The names of version 1 are withheld until it is marked complete, though single properties
      // can already be read.
      Assert.Throws<ArgumentException>(() => lInfo.GetPropertyNames(1));
      Assert.Equal(typeof(string), lInfo.GetPropertyTypeInfo("Title", 1).DotNetType);
      // Title exists only in the saved version, so there is no PropertyInfo.
      Assert.Null(lInfo.GetPropertyInfo("Title", 1));
      Assert.IsType<ObsoleteAttribute>(Assert.Single(lInfo.GetPropertyAttributes("Title", 1)));
      // A name not stored for a saved version throws ArgumentException, unlike the live case.
      Assert.Throws<ArgumentException>(() => lInfo.GetPropertyTypeInfo("Other", 1));
      TypeInfoManager.SetPropertyInfoComplete(lInfo.Index, 1);
      Assert.Equal(new[] { "Title" }, lInfo.GetPropertyNames(1));

      Assert.Throws<ArgumentException>(() => lInfo.GetAttributes(1));
      TypeInfoManager.SetAttributes(lInfo.Index, new List<string> { lObsolete }, 1);
      Assert.IsType<ObsoleteAttribute>(Assert.Single(lInfo.GetAttributes(1)));

      // Details of the live version come from reflection and are not replaced.
      TypeInfoManager.SetAttributes(lInfo.Index, new List<string>(), 3);
      Assert.Equal(3, lInfo.GetAttributes(3).Count);
    }

    [Fact]
    public void MissingPropertiesAndTypesFailAsDocumented()
    {
      TypeInfo lInfo = TypeInfoManager.GetTypeInfo(typeof(Part));
      Assert.Throws<TypeInfoManager.PropertyDoesNotExistException>(() => lInfo.GetPropertyTypeInfo("Missing"));
      PropertyInfo lProperty = null;
      Assert.False(lInfo.TryGetPropertyInfo("Missing", ref lProperty));
      IEnumerable<VersionAttribute> lAttributes = null;
      Assert.False(TypeInfoManager.TryGetPropertyAttributes(lInfo.Index, "Missing", ref lAttributes));
      Assert.True(lInfo.TryGetPropertyInfo("Name", ref lProperty));
      Assert.Equal("Name", lProperty.Name);

      // An identifier whose assembly is not found still gets an entry, with no type, version 0 and
      // no property list.
      TypeInfo lUnknown = TypeInfoManager.GetTypeInfo("0:NoSuchAssembly:Nowhere::Thing");
      Assert.Null(lUnknown.DotNetType);
      Assert.Equal(0, lUnknown.LoadedVersion);
      Assert.Throws<InvalidOperationException>(() => TypeInfoManager.GetPropertyNames(lUnknown.Index));
      // nonsense is not a Guid and throws, whereas the 0 above is accepted.
      Assert.Throws<FormatException>(() => TypeInfoManager.GetIndex("nonsense:A:N::C"));
      Assert.Equal(-1, TypeInfoManager.GetIndex(Guid.NewGuid()));
    }

    [Fact]
    public void AssignabilityAndPayloadsAreKeptPerEntry()
    {
      TypeInfo lObject = TypeInfoManager.GetTypeInfo(typeof(object));
      TypeInfo lPart = TypeInfoManager.GetTypeInfo(typeof(Part));
      Assert.True(lObject.IsAssignableFrom(lPart));
      Assert.False(lPart.IsAssignableFrom(lObject));

      lPart.SetPayload("entry");
      lPart.SetPropertyPayload("Name", 7);
      // Read through the index, which shows the payload is stored on the entry, not on the handle.
      Assert.Equal("entry", TypeInfoManager.GetPayload(lPart.Index));
      Assert.Equal(7, TypeInfoManager.GetPropertyPayload(lPart.Index, "Name"));
    }
  }
}
