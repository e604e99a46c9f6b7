/*
 * Keeps a process-wide registry that numbers types by their position in sInfoCache. Each entry can
 * be found again by its .NET type, by its text identifier, or by the Guid of its TypeIdAttribute.
 * GetIndex registers a type the first time it is seen, the index-based getters read the
 * TypeInfoCache at that position, and GetTypeInfo keeps one TypeInfo per type, identifier and
 * index. Property and attribute details are cached per version: reflection fills the version the
 * live type declares on demand, while any other version must first be supplied from saved data
 * through SetAttributes, SetPropertyTypeInfo and SetPropertyInfoComplete. The nested TypeInfoCache
 * builds and parses the colon-separated identifiers and resolves their assembly segment through a
 * cache keyed by assembly name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Elravo.Utils.Attributes;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;

namespace QuataTro.StaticUtils
{
  public static class TypeInfoManager
  {
    /// <summary>
    /// Returns the entry at an index handed out by GetIndex; an index outside 0..Count-1 throws
    /// from the list indexer.
    /// </summary>
    internal static TypeInfoCache GetTypeInfoCache(int aIndex)
    {
      return sInfoCache[aIndex];
    }

    #region Assembly Cache

    /// <summary>
    /// Maps an assembly's simple name, without version or key, to the loaded assembly;
    /// ParseIdentifier builds it on first use and resolves the assembly segment of an identifier
    /// through it.
    /// </summary>
    private static Dictionary<string, Assembly> sAssemblyCache;

    /// <summary>
    /// Replaces the whole cache with the assemblies loaded in the current AppDomain at this moment,
    /// so assemblies loaded later are not found by ParseIdentifier until this runs again. When two
    /// loaded assemblies share a simple name, the later one in enumeration order wins.
    /// </summary>
    public static void RebuildAssemblyCache()
    {
      sAssemblyCache = new Dictionary<string, Assembly>();

      bool lEntryAssemblyCached = false;
      // GetEntryAssembly can return null, for example when the process was started from unmanaged
      // code, which the null checks below allow for.
      Assembly lEntryAssembly = Assembly.GetEntryAssembly();
      bool lCallingAssemblyCached = false;
      Assembly lCallingAssembly = Assembly.GetCallingAssembly();

      List<Assembly> lUsedAssemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
      foreach (Assembly lAssembly in lUsedAssemblies)
      {
        if (lAssembly == lEntryAssembly)
          lEntryAssemblyCached = true;
        if (lAssembly == lCallingAssembly)
          lCallingAssemblyCached = true;
        sAssemblyCache[lAssembly.GetName().Name] = lAssembly;
      }

      // The entry and calling assemblies are added only when the domain list did not already
      // contain that exact assembly object.
      if (!lEntryAssemblyCached && lEntryAssembly != null)
        sAssemblyCache[lEntryAssembly.GetName().Name] = lEntryAssembly;
      if (!lCallingAssemblyCached && lCallingAssembly != null)
        sAssemblyCache[lCallingAssembly.GetName().Name] = lCallingAssembly;
    }

    #endregion

    /// <summary>
    /// Creates and caches a TypeInfo for every type that ReflectUtils finds carrying
    /// TypeIdAttribute, so later lookups by type, identifier or index hit the caches below.
    /// </summary>
    public static void CollectTypes()
    {
      List<Type> lTypes = ReflectUtils.FindTypesWithAttribute(sTypeIdAttributeType);
      foreach (Type lType in lTypes)
        GetTypeInfo(lType);
    }

    /// <summary>
    /// Checks only that the index lies below the number of registered entries; indexes are dense
    /// from 0, because each new entry takes the current Count.
    /// </summary>
    public static bool ContainsIndex(int aIndex)
    {
      return aIndex < sInfoCache.Count;
    }

    /// <summary>
    /// Returns the existing index for a .NET type or registers it. The new entry gets Count as its
    /// index, so the first type is 0 and the next is 1, and indexes are never reused or removed.
    /// </summary>
    public static int GetIndex(Type aDotNetType)
    {
      int lResult;

      TypeInfoCache lCache;
      if (sDotNetTypeCacheMap.TryGetValue(aDotNetType, out lCache))
        lResult = lCache.Index;
      else
      {
        lResult = sInfoCache.Count;
        TypeInfoCache lNewCache = new TypeInfoCache(aDotNetType, lResult);

        sInfoCache.Add(lNewCache);
        // The entry becomes findable by its generated identifier, by its .NET type and, when its
        // identifier carries a Guid, by that Guid.
        sIdentifierCacheMap[lNewCache.Identifier] = lNewCache;
        sDotNetTypeCacheMap[aDotNetType] = lNewCache;
        if (lNewCache.Id != Guid.Empty)
          sIdCacheMap[lNewCache.Id] = lNewCache;

        // Identifiers listed in PreviousIdentifierAttribute also map to this entry, so data saved
        // under an older name still resolves; a name already taken by another entry keeps its
        // first owner.
        List<string> lPreviousIdentifiers = TypeInfoCache.GetPreviousIdentifiers(aDotNetType);
        foreach (string lPreviousIdentifier in lPreviousIdentifiers)
        {
          if (!sIdentifierCacheMap.ContainsKey(lPreviousIdentifier))
            sIdentifierCacheMap[lPreviousIdentifier] = lNewCache;
        }
      }
      return lResult;
    }

    /// <summary>
    /// Resolves a stored identifier to an index, trying the Guid in its first segment before the
    /// full text, so a type that kept its TypeIdAttribute is found even after its assembly,
    /// namespace or name changed.
    /// </summary>
    public static int GetIndex(string aIdentifier)
    {
      int lResult;
      // TypeInfoCache.GetId throws FormatException when the first segment is neither "0" nor a
      // Guid.
      Guid lId = TypeInfoCache.GetId(aIdentifier);
      TypeInfoCache lCache;
      if (lId != Guid.Empty && sIdCacheMap.TryGetValue(lId, out lCache))
        lResult = lCache.Index;
      else if (sIdentifierCacheMap.TryGetValue(aIdentifier, out lCache))
        lResult = lCache.Index;
      else
      {
        // Unknown identifiers are still registered, even when no loaded type matches, so saved
        // data for a missing type keeps a stable index; DotNetType is then null and most property
        // and attribute getters throw for it.
        lResult = sInfoCache.Count;
        TypeInfoCache lNewCache = new TypeInfoCache(aIdentifier, lResult);

        sInfoCache.Add(lNewCache);
        // Keyed by the identifier as given. When the type resolves, the entry's own Identifier is
        // regenerated from it and may differ, and only the given text is added to this map.
        sIdentifierCacheMap[aIdentifier] = lNewCache;
        // If the resolved type was already registered under another index, the type map now points
        // at this newer entry.
        if (lNewCache.DotNetType != null)
          sDotNetTypeCacheMap[lNewCache.DotNetType] = lNewCache;
        if (lNewCache.Id != Guid.Empty)
          sIdCacheMap[lNewCache.Id] = lNewCache;
      }

      return lResult;
    }

    /// <summary>
    /// Looks up only the Guid map and never registers anything; returns -1 when no registered entry
    /// carries that Guid.
    /// </summary>
    public static int GetIndex(Guid aId)
    {
      TypeInfoCache lCache;
      if (sIdCacheMap.TryGetValue(aId, out lCache))
        return lCache.Index;

      return -1;
    }

    // Getter for type info information of loaded (not serialized) elements
    public static string GetIdentifier(int aIndex) { return sInfoCache[aIndex].Identifier; }
    /// <summary>
    /// Each getter comes as a public overload by index and an internal overload taking the entry
    /// itself, which skips the list lookup.
    /// </summary>
    internal static string GetIdentifier(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.Identifier; }
    /// <summary>
    /// LoadedVersion is the VersionAttribute value of the live type, 1 when it has none, and 0 for
    /// an entry whose identifier did not resolve to a type.
    /// </summary>
    public static int GetLoadedVersion(int aIndex) { return sInfoCache[aIndex].LoadedVersion; }
    internal static int GetLoadedVersion(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.LoadedVersion; }
    /// <summary>
    /// Id is parsed from the first identifier segment on every call; Guid.Empty means the segment
    /// was "0".
    /// </summary>
    public static Guid GetId(int aIndex) { return sInfoCache[aIndex].Id; }
    internal static Guid GetId(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.Id; }
    public static string GetAssembly(int aIndex) { return sInfoCache[aIndex].Assembly; }
    internal static string GetAssembly(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.Assembly; }
    public static string GetNamespace(int aIndex) { return sInfoCache[aIndex].Namespace; }
    internal static string GetNamespace(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.Namespace; }
    public static string GetNestingClass(int aIndex) { return sInfoCache[aIndex].NestingClass; }
    internal static string GetNestingClass(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.NestingClass; }
    /// <summary>
    /// Class returns everything after the fourth separator, including the bracketed generic
    /// arguments.
    /// </summary>
    public static string GetClass(int aIndex) { return sInfoCache[aIndex].Class; }
    internal static string GetClass(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.Class; }
    public static bool IsGeneric(int aIndex) { return sInfoCache[aIndex].IsGeneric; }
    internal static bool IsGeneric(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.IsGeneric; }
    /// <summary>
    /// Each call builds a new list, resolving every top-level argument identifier through
    /// GetTypeInfo.
    /// </summary>
    public static List<TypeInfo> GetGenericArguments(int aIndex) { return sInfoCache[aIndex].GenericArguments; }
    internal static List<TypeInfo> GetGenericArguments(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.GenericArguments; }
    public static Type GetDotNetType(int aIndex) { return sInfoCache[aIndex].DotNetType; }
    internal static Type GetDotNetType(TypeInfoCache aTypeInfoCache) { return aTypeInfoCache.DotNetType; }

    // Getter for type info information of serialized elements
    private static List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];

      // Without a .NET type LoadedVersion stays 0, which ProvidePropertyInfoCache rejects, so this
      // overload fails early with InvalidOperationException instead.
      if (lCache.DotNetType == null)
        throw new InvalidOperationException();

      return GetTypeInfoPropertyInfos(aIndex, lCache.LoadedVersion, lCache);
    }

    /// <summary>
    /// Unlike the overload above, this one has no DotNetType check, so a version reconstructed from
    /// saved data can be read for a type that is no longer loaded.
    /// </summary>
    private static List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      return GetTypeInfoPropertyInfos(aIndex, aVersion, lCache);
    }

    /// <summary>
    /// Returns all property infos for one version from its per-version cache. A cache marked
    /// complete is returned as is. Otherwise the list can only be built by reflection for the
    /// version the live type currently declares; any other version must have been filled by
    /// SetPropertyTypeInfo and marked by SetPropertyInfoComplete beforehand, or this throws
    /// ArgumentException.
    /// </summary>
    private static List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex, int aVersion, TypeInfoCache aCache)
    {
      TypeInfoPropertyInfoCache lCache = aCache.ProvidePropertyInfoCache(aVersion);

      // ToList hands out a new list each time, so callers can change the list without touching the
      // cache.
      if (lCache.IsComplete)
        return lCache.Infos.Values.ToList();
      else
      {
        if (aCache.DotNetType == null)
          throw new ArgumentException("Cannot compute property infos for non-loaded type!", "aIndex");

        // The current version is read from VersionAttribute without inherited attributes and
        // defaults to 1, the same rule TypeInfoCache uses for LoadedVersion.
        var lVersionAttribute = aCache.DotNetType.GetCustomAttributes(sVersionAttributeType, false).FirstOrDefault();
        int lCurrentVersion = lVersionAttribute == null ? 1 : ((VersionAttribute)lVersionAttribute).Version;
        if (aVersion != lCurrentVersion)
          throw new ArgumentException("Cannot compute property infos for non-loaded type version!", "aVersion");

        PropertyInfo[] lProperties = ReflectUtils.GetProperties(aCache.DotNetType);
        // Entries already present, such as those fetched one at a time by GetTypeInfoPropertyInfo,
        // are kept, so any Payload set on them stays.
        foreach (PropertyInfo lInfo in lProperties)
          if (!lCache.Infos.ContainsKey(lInfo.Name))
            lCache.Infos[lInfo.Name] = new TypeInfoPropertyInfo(lInfo);

        lCache.IsComplete = true;
      }
      return lCache.Infos.Values.ToList();
    }

    /// <summary>
    /// Single-property lookup at the loaded version; aThrowOnMissingProperty chooses between
    /// PropertyDoesNotExistException and a null result when the live type has no such property.
    /// </summary>
    private static TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, string aPropertyName, bool aThrowOnMissingProperty)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];

      if (lCache.DotNetType == null)
        throw new InvalidOperationException();

      return GetTypeInfoPropertyInfo(aIndex, aPropertyName, lCache.LoadedVersion, lCache, aThrowOnMissingProperty);
    }

    /// <summary>
    /// Lookup at a given version that always throws on a missing property.
    /// </summary>
    private static TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, string aPropertyName, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      return GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion, lCache, true);
    }

    /// <summary>
    /// Looks the name up in the version's cache first; on a miss it falls back to reflection, which
    /// is allowed only for the live type's current version. For a reconstructed older version, a
    /// name that SetPropertyTypeInfo never stored therefore ends in ArgumentException, not in
    /// PropertyDoesNotExistException or null.
    /// </summary>
    private static TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, string aPropertyName,
      int aVersion, TypeInfoCache aCache, bool aThrowOnMissingProperty)
    {
      TypeInfoPropertyInfoCache lCache = aCache.ProvidePropertyInfoCache(aVersion);
      TypeInfoPropertyInfo lResult;
      if (!lCache.Infos.TryGetValue(aPropertyName, out lResult))
      {
        if (aCache.DotNetType == null)
          throw new ArgumentException("Cannot compute property infos for non-loaded type!", "aIndex");
        var lVersionAttribute = aCache.DotNetType.GetCustomAttributes(sVersionAttributeType, false).FirstOrDefault();
        int lCurrentVersion = lVersionAttribute == null ? 1 : ((VersionAttribute)lVersionAttribute).Version;
        if (aVersion != lCurrentVersion)
          throw new ArgumentException("Cannot compute property infos for non-loaded type version!", "aVersion");

        // ReflectUtils.GetProperty decides which properties count; null here means that helper
        // found none by this name.
        PropertyInfo lDotNetResult = ReflectUtils.GetProperty(aCache.DotNetType, aPropertyName);
        if (lDotNetResult == null)
        {
          // A missing property is not cached, so each later miss repeats the reflection lookup.
          if (aThrowOnMissingProperty)
            throw new PropertyDoesNotExistException(aCache.Identifier, aPropertyName);
        }
        else
        {
          lResult = new TypeInfoPropertyInfo(lDotNetResult);
          lCache.Infos[aPropertyName] = lResult;
        }
      }

      return lResult;
    }

    /// <summary>
    /// Names come from the loaded-version cache, in the order the infos dictionary enumerates them.
    /// </summary>
    public static List<string> GetPropertyNames(int aIndex)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aIndex);
      return lInfos.ConvertAll(aInfo => aInfo.Name);
    }

    internal static List<string> GetPropertyNames(TypeInfoCache aTypeInfoCache)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
      return lInfos.ConvertAll(aInfo => aInfo.Name);
    }

    public static List<string> GetPropertyNames(int aIndex, int aVersion)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aIndex, aVersion);
      return lInfos.ConvertAll(aInfo => aInfo.Name);
    }

    internal static List<string> GetPropertyNames(TypeInfoCache aTypeInfoCache, int aVersion)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
      return lInfos.ConvertAll(aInfo => aInfo.Name);
    }

    public static TypeInfo GetPropertyTypeInfo(int aIndex, string aPropertyName)
    {
      // Throws PropertyDoesNotExistException rather than returning null when the property is
      // absent.
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, true);
      return lInfo.TypeInfo;
    }

    internal static TypeInfo GetPropertyTypeInfo(TypeInfoCache aTypeInfoCache, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName,
        aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
      return lInfo.TypeInfo;
    }

    public static TypeInfo GetPropertyTypeInfo(int aIndex, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
      return lInfo != null ? lInfo.TypeInfo : null;
    }

    internal static TypeInfo GetPropertyTypeInfo(TypeInfoCache aTypeInfoCache, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion, aTypeInfoCache, true);
      return lInfo != null ? lInfo.TypeInfo : null;
    }

    /// <summary>
    /// TypeVersion is the property type's LoadedVersion for properties read by reflection, or the
    /// version recorded in saved data for reconstructed ones.
    /// </summary>
    public static int GetPropertyTypeVersion(int aIndex, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, true);
      return lInfo.TypeVersion;
    }

    internal static int GetPropertyTypeVersion(TypeInfoCache aTypeInfoCache, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aTypeInfoCache.LoadedVersion,
        aTypeInfoCache, true);
      return lInfo.TypeVersion;
    }

    public static int GetPropertyTypeVersion(int aIndex, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
      return lInfo.TypeVersion;
    }

    internal static int GetPropertyTypeVersion(TypeInfoCache aTypeInfoCache, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion, aTypeInfoCache, true);
      return lInfo.TypeVersion;
    }

    public static PropertyInfo GetPropertyInfo(int aIndex, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, true);
      return lInfo.DotNetInfo;
    }

    internal static PropertyInfo GetPropertyInfo(TypeInfoCache aTypeInfoCache, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName,
        aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
      return lInfo.DotNetInfo;
    }

    /// <summary>
    /// Returns false only when the live type lacks the property; an entry without a .NET type still
    /// throws InvalidOperationException, and aResult is left unchanged on false.
    /// </summary>
    public static bool TryGetPropertyInfo(int aIndex, string aPropertyName, ref PropertyInfo aResult)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.DotNetInfo;
      return true;
    }

    internal static bool TryGetPropertyInfo(TypeInfoCache aTypeInfoCache, string aPropertyName, ref PropertyInfo aResult)
    {
      // Goes back through the index rather than using the passed entry, so it reads the same
      // loaded-version cache as the public overload.
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.DotNetInfo;
      return true;
    }

    /// <summary>
    /// For a version rebuilt from saved data the info was created without a PropertyInfo, so this
    /// returns null there.
    /// </summary>
    public static PropertyInfo GetPropertyInfo(int aIndex, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
      return lInfo.DotNetInfo;
    }

    internal static PropertyInfo GetPropertyInfo(TypeInfoCache aTypeInfoCache, string aPropertyName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion,
        aTypeInfoCache, true);
      return lInfo.DotNetInfo;
    }

    /// <summary>
    /// Each element is the reflected PropertyInfo; for loaded-version data these come from
    /// reflection, so none is null.
    /// </summary>
    public static PropertyInfo[] GetPropertyInfos(int aIndex)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aIndex);
      return lInfos.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
    }

    internal static PropertyInfo[] GetPropertyInfos(TypeInfoCache aTypeInfoCache)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
      return lInfos.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
    }

    public static PropertyInfo[] GetPropertyInfos(int aIndex, int aVersion)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aIndex, aVersion);
      return lInfos.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
    }

    internal static PropertyInfo[] GetPropertyInfos(TypeInfoCache aTypeInfoCache, int aVersion)
    {
      List<TypeInfoPropertyInfo> lInfos = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
      return lInfos.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
    }

    /// <summary>
    /// Type-level attributes at the loaded version; requires a resolved .NET type for the same
    /// reason as GetTypeInfoPropertyInfos.
    /// </summary>
    public static List<Attribute> GetAttributes(int aIndex)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];

      if (lCache.DotNetType == null)
        throw new InvalidOperationException();

      return GetAttributes(aIndex, lCache.LoadedVersion, lCache);
    }

    internal static List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache)
    {
      if (aTypeInfoCache.DotNetType == null)
        throw new InvalidOperationException();

      return GetAttributes(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
    }

    public static List<Attribute> GetAttributes(int aIndex, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      return GetAttributes(aIndex, aVersion, lCache);
    }

    internal static List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, int aVersion)
    {
      return GetAttributes(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
    }

    /// <summary>
    /// Returns the attribute list cached for a version. The live version is filled from
    /// GetCustomAttributes(true) on first request; any other version exists only if SetAttributes
    /// stored it, and otherwise this throws ArgumentException. The cached list itself is returned,
    /// so a caller that edits it changes what later calls see.
    /// </summary>
    private static List<Attribute> GetAttributes(int aIndex, int aVersion, TypeInfoCache aCache)
    {
      List<Attribute> lResult;
      if (!aCache.AttributesCaches.TryGetValue(aVersion, out lResult))
      {
        if (aCache.DotNetType == null)
          throw new ArgumentException("Cannot compute attributes list of non-loaded type!", "aIndex");
        var lVersionAttribute = aCache.DotNetType.GetCustomAttributes(sVersionAttributeType, false).FirstOrDefault();
        int lCurrentVersion = lVersionAttribute == null ? 1 : ((VersionAttribute)lVersionAttribute).Version;
        if (aVersion != lCurrentVersion)
          throw new ArgumentException("Cannot compute attributes list of non-loaded type version!", "aVersion");

        lResult = new List<Attribute>(
          aCache.DotNetType.GetCustomAttributes(true).ToList().ConvertAll(aObj => (Attribute)aObj));
        aCache.AttributesCaches[aVersion] = lResult;
      }
      return lResult;
    }

    public static List<Attribute> GetAttributes(int aIndex, Type aAttributeType)
    {
      List<Attribute> lAttributes = GetAttributes(aIndex);
      // IsAssignableFrom keeps attributes of the requested type and of any type derived from it,
      // so asking for a base attribute class also returns its subclasses.
      return lAttributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    internal static List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, Type aAttributeType)
    {
      List<Attribute> lAttributes = GetAttributes(aTypeInfoCache);
      return lAttributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    public static List<Attribute> GetAttributes(int aIndex, Type aAttributeType, int aVersion)
    {
      List<Attribute> lAttributes = GetAttributes(aIndex, aVersion);
      return lAttributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    internal static List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, Type aAttributeType, int aVersion)
    {
      List<Attribute> lAttributes = GetAttributes(aTypeInfoCache, aVersion);
      return lAttributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    /// <summary>
    /// Returns the property's cached attribute list itself, not a copy.
    /// </summary>
    public static List<Attribute> GetPropertyAttributes(int aIndex, string aPropName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, true);
      return lInfo.Attributes;
    }

    internal static List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName,
        aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
      return lInfo.Attributes;
    }

    /// <summary>
    /// OfType is lazy: the filter runs against the cached list each time the result is enumerated.
    /// </summary>
    public static IEnumerable<T> GetPropertyAttributes<T>(int aIndex, string aPropName) where T : ElravoAttribute 
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, true);
      return lInfo.Attributes.OfType<T>();
    }

    internal static IEnumerable<T> GetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, string aPropName) where T : ElravoAttribute
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName,
        aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
      return lInfo.Attributes.OfType<T>();
    }

    /// <summary>
    /// As with TryGetPropertyInfo, false means only that the live type lacks the property.
    /// </summary>
    public static bool TryGetPropertyAttributes(int aIndex, string aPropName, ref List<Attribute> aResult)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.Attributes;
      return true;
    }

    internal static bool TryGetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName, ref List<Attribute> aResult)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.Attributes;
      return true;
    }

    public static List<Attribute> GetPropertyAttributes(int aIndex, string aPropName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
      return lInfo.Attributes;
    }

    internal static List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName, int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache, true);
      return lInfo.Attributes;
    }

    public static IEnumerable<T> GetPropertyAttributes<T>(int aIndex, string aPropName, int aVersion) where T : ElravoAttribute
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
      return lInfo.Attributes.OfType<T>();
    }

    internal static IEnumerable<T> GetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, string aPropName, int aVersion) where T : ElravoAttribute
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache, true);
      return lInfo.Attributes.OfType<T>();
    }

    public static List<Attribute> GetPropertyAttributes(int aIndex, string aPropName, Type aAttributeType)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, true);
      return lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    internal static List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName, Type aAttributeType)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName,
        aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
      return lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    public static bool TryGetPropertyAttributes(int aIndex, string aPropName, Type aAttributeType, 
      ref List<Attribute> aResult)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
      return true;
    }

    internal static bool TryGetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName, Type aAttributeType,
      ref List<Attribute> aResult)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache, false);
      if (lInfo == null)
        return false;

      aResult = lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
      return true;
    }

    /// <summary>
    /// Unlike the other Try overloads, this one asks for an exception and catches only
    /// PropertyDoesNotExistException, so InvalidOperationException for an entry without a .NET type
    /// still reaches the caller.
    /// </summary>
    public static bool TryGetPropertyAttributes<T>(int aIndex, string aPropName,
      ref IEnumerable<T> aResult) where T : ElravoAttribute
    {
      try
      {
        TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, true);
        aResult = lInfo.Attributes.OfType<T>();
        return true;
      }
      catch(PropertyDoesNotExistException)
      {
        return false;
      }
    }
    
    /// <summary>
    /// This overload skips the DotNetType check, so for an unresolved entry version 0 reaches
    /// ProvidePropertyInfoCache and its ArgumentException escapes the catch.
    /// </summary>
    internal static bool TryGetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, string aPropName,
      ref IEnumerable<T> aResult) where T : ElravoAttribute
    {
      try
      {
        TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName,
          aTypeInfoCache.LoadedVersion, aTypeInfoCache, true);
        aResult = lInfo.Attributes.OfType<T>();
        return true;
      }
      catch (PropertyDoesNotExistException)
      {
        return false;
      }
    }

    public static List<Attribute> GetPropertyAttributes(int aIndex, string aPropName, Type aAttributeType, 
      int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
      return lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    internal static List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, string aPropName, Type aAttributeType,
      int aVersion)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache, true);
      return lInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
    }

    #region Setter For On the Fly Type Info Reconstruction of serialized data

    /// <summary>
    /// Stores the type-level attribute list for a saved version that differs from the live one; for
    /// the live version it returns at once, since that list comes from reflection. Each name is
    /// resolved as a type identifier and instantiated with ReflectUtils.FastCreateObject, and names
    /// that do not resolve or fail to create are skipped silently. A second call for the same
    /// version replaces the earlier list.
    /// </summary>
    public static void SetAttributes(int aIndex, List<string> aAttributeNames, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      if (lCache.LoadedVersion == aVersion)
        return;

      List<Attribute> lAttributes = new List<Attribute>();
      // The empty list is cached before it is filled, so even if every name is skipped the version
      // has an entry and GetAttributes stops throwing for it.
      lCache.AttributesCaches[aVersion] = lAttributes;
      foreach (string lAttributeName in aAttributeNames)
      {
        try
        {
          Type lAttributeType = GetTypeInfo(lAttributeName).DotNetType;
          if (lAttributeType != null)
          {
            Attribute lAttributeObject = (Attribute)ReflectUtils.FastCreateObject(lAttributeType);
            if (lAttributeObject != null)
              lAttributes.Add(lAttributeObject);
          }
        }
        catch { }
      }

    }

    /// <summary>
    /// Records one property of a saved version: its name, the identifier and version of its type,
    /// and its attributes, built the same way as in SetAttributes. Nothing is stored for the live
    /// version. Single lookups of stored names work at once, but a full listing of that version
    /// throws until SetPropertyInfoComplete has been called.
    /// </summary>
    public static void SetPropertyTypeInfo(int aIndex, string aPropertyName, string aPropertyTypeIdentifier, int aPropertyTypeVersion,
      List<string> aPropertyAttributeNames, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      if (lCache.LoadedVersion == aVersion)
        return;

      TypeInfoPropertyInfoCache lInfoCache = lCache.ProvidePropertyInfoCache(aVersion);

      List<Attribute> lAttributes = new List<Attribute>();
      foreach (string lAttributeName in aPropertyAttributeNames)
      {
        try
        {
          Type lAttributeType = GetTypeInfo(lAttributeName).DotNetType;
          if (lAttributeType != null)
          {
            Attribute lAttributeObject = (Attribute)ReflectUtils.FastCreateObject(lAttributeType);
            if (lAttributeObject != null)
              lAttributes.Add(lAttributeObject);
          }
        }
        catch { }
      }

      // An existing entry with the same name is replaced, and DotNetInfo stays null on such
      // entries.
      lInfoCache.Infos[aPropertyName] = new TypeInfoPropertyInfo(aPropertyName, aPropertyTypeIdentifier, aPropertyTypeVersion, lAttributes);
    }

    /// <summary>
    /// Marks a saved version's property set as whole, after which GetTypeInfoPropertyInfos returns
    /// exactly the stored entries and never tries reflection for it; call it after the last
    /// SetPropertyTypeInfo for that version.
    /// </summary>
    public static void SetPropertyInfoComplete(int aIndex, int aVersion)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      if (lCache.LoadedVersion == aVersion)
        return;

      TypeInfoPropertyInfoCache lInfoCache = lCache.ProvidePropertyInfoCache(aVersion);
      lInfoCache.IsComplete = true;
    }

    public static bool IsAssignableFrom(int aIndex, TypeInfo aOtherTypeInfo)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      return IsAssignableFrom(lCache, aOtherTypeInfo);
    }

    /// <summary>
    /// Answers whether the live type accepts values of the other type and stores the answer under
    /// the other entry's Index. When the other TypeInfo has no .NET type,
    /// Type.IsAssignableFrom(null) yields false, and that false is cached too.
    /// </summary>
    internal static bool IsAssignableFrom(TypeInfoCache aTypeInfoCache, TypeInfo aOtherTypeInfo)
    {
      Type lDotNetType = aTypeInfoCache.DotNetType;
      if (lDotNetType == null)
        throw new InvalidOperationException();

      bool lResult;
      if (aTypeInfoCache.AssignableFromCache.TryGetValue(aOtherTypeInfo.Index, out lResult))
        return lResult;

      lResult = lDotNetType.IsAssignableFrom(aOtherTypeInfo.DotNetType);
      aTypeInfoCache.AssignableFromCache[aOtherTypeInfo.Index] = lResult;
      return lResult;
    }

    /// <summary>
    /// Payload is an arbitrary object callers attach to an entry; this manager only stores and
    /// returns it.
    /// </summary>
    public static void SetPayload(int aIndex, object aPayload)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      lCache.Payload = aPayload; 
    }

    internal static void SetPayload(TypeInfoCache aTypeInfoCache, object aPayload)
    {
      aTypeInfoCache.Payload = aPayload;
    }

    public static object GetPayload(int aIndex)
    {
      TypeInfoCache lCache = sInfoCache[aIndex];
      return lCache.Payload;
    }

    internal static object GetPayload(TypeInfoCache aTypeInfoCache)
    {
      return aTypeInfoCache.Payload;
    }

    /// <summary>
    /// The property payload lives on the loaded-version TypeInfoPropertyInfo, which a later full
    /// listing keeps; a missing property throws.
    /// </summary>
    public static void SetPropertyPayload(int aIndex, string aPropertyName, object aPayload)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, true);
      lInfo.Payload = aPayload;
    }

    internal static void SetPropertyPayload(TypeInfoCache aTypeInfoCache,
      string aPropertyName, object aPayload)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, true);
      lInfo.Payload = aPayload;
    }

    public static object GetPropertyPayload(int aIndex, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aIndex, aPropertyName, true);
      return lInfo.Payload;
    }

    internal static object GetPropertyPayload(TypeInfoCache aTypeInfoCache, string aPropertyName)
    {
      TypeInfoPropertyInfo lInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, true);
      return lInfo.Payload;
    }

    #endregion

    #region Creation By .NET-Type, NSName, ID

    /// <summary>
    /// Returns the one cached TypeInfo for a .NET type, creating it on first request and adding it
    /// to all three TypeInfo maps, so the identifier and index lookups below find the same object.
    /// </summary>
    public static TypeInfo GetTypeInfo(Type aType)
    {
      TypeInfo lTypeInfo;
      if (!sTypeInfoByType.TryGetValue(aType, out lTypeInfo))
      {
        lTypeInfo = new TypeInfo(aType);
        if (lTypeInfo.DotNetType != null)
          sTypeInfoByType[lTypeInfo.DotNetType] = lTypeInfo;
        // Stored under the TypeInfo's own Identifier; the type-map entry is skipped when the
        // TypeInfo has no .NET type.
        sTypeInfoByIdentifier[lTypeInfo.Identifier] = lTypeInfo;
        sTypeInfoByIndex[lTypeInfo.Index] = lTypeInfo;
      }
      return lTypeInfo;
    }

    /// <summary>
    /// Stored under lTypeInfo.Identifier rather than the argument, so a later call with the same
    /// text hits this map only when the two are equal; otherwise a new TypeInfo is built each time.
    /// </summary>
    public static TypeInfo GetTypeInfo(string aTypeIdentifier)
    {
      TypeInfo lTypeInfo;
      if (!sTypeInfoByIdentifier.TryGetValue(aTypeIdentifier, out lTypeInfo))
      {
        lTypeInfo = new TypeInfo(aTypeIdentifier);
        if (lTypeInfo.DotNetType != null)
          sTypeInfoByType[lTypeInfo.DotNetType] = lTypeInfo;
        sTypeInfoByIdentifier[lTypeInfo.Identifier] = lTypeInfo;
        sTypeInfoByIndex[lTypeInfo.Index] = lTypeInfo;
      }
      return lTypeInfo;
    }

    /// <summary>
    /// Looks up by registry index; on a miss the TypeInfo constructor receives the index as is.
    /// </summary>
    public static TypeInfo GetTypeInfo(int aTypeIndex)
    {
      TypeInfo lTypeInfo;
      if (!sTypeInfoByIndex.TryGetValue(aTypeIndex, out lTypeInfo))
      {
        lTypeInfo = new TypeInfo(aTypeIndex);
        if (lTypeInfo.DotNetType != null)
          sTypeInfoByType[lTypeInfo.DotNetType] = lTypeInfo;
        sTypeInfoByIdentifier[lTypeInfo.Identifier] = lTypeInfo;
        sTypeInfoByIndex[lTypeInfo.Index] = lTypeInfo;
      }
      return lTypeInfo;
    }

    #endregion
    
    private static readonly Type sVersionAttributeType = typeof(VersionAttribute);
    private static readonly Type sTypeIdAttributeType = typeof(TypeIdAttribute);
    /// <summary>
    /// One TypeInfo per type, index and identifier; the GetTypeInfo overloads keep these three maps
    /// in step.
    /// </summary>
    private static readonly Dictionary<Type, TypeInfo> sTypeInfoByType = new Dictionary<Type, TypeInfo>();
    private static readonly Dictionary<int, TypeInfo> sTypeInfoByIndex = new Dictionary<int, TypeInfo>();
    private static readonly Dictionary<string, TypeInfo> sTypeInfoByIdentifier = new Dictionary<string, TypeInfo>();
    /// <summary>
    /// Maps generated identifiers, previous identifiers and identifiers as passed to GetIndex to
    /// their entry.
    /// </summary>
    private static readonly Dictionary<string, TypeInfoCache> sIdentifierCacheMap =
      new Dictionary<string, TypeInfoCache>();
    private static readonly Dictionary<Type, TypeInfoCache> sDotNetTypeCacheMap =
      new Dictionary<Type, TypeInfoCache>();
    /// <summary>
    /// Only entries whose identifier has a Guid in its first segment appear here.
    /// </summary>
    private static readonly Dictionary<Guid, TypeInfoCache> sIdCacheMap =
      new Dictionary<Guid, TypeInfoCache>();
    /// <summary>
    /// Position in this list is the entry's index; entries are only appended.
    /// </summary>
    private static readonly List<TypeInfoCache> sInfoCache = new List<TypeInfoCache>();
    
    /// <summary>
    /// Thrown when a lookup names a property the live .NET type does not have; the Try overloads
    /// turn it into false.
    /// </summary>
    public class PropertyDoesNotExistException : Exception
    {
      public PropertyDoesNotExistException(string aClassIdentifier, string aPropertyName)
        : base(string.Format("Class {0} does not have property {1}!", aClassIdentifier, aPropertyName)) { }
    }

    /// <summary>
    /// Details of one property at one version, either read from a live PropertyInfo or rebuilt from
    /// saved names, in which case DotNetInfo is null.
    /// </summary>
    internal class TypeInfoPropertyInfo
    {
      public TypeInfoPropertyInfo(PropertyInfo aDotNetPropInfo)
      {
        DotNetInfo = aDotNetPropInfo;
        Name = DotNetInfo.Name;
        // Resolving the property type through GetTypeInfo also adds it to the TypeInfo caches, so
        // reading one type's properties pulls each property type in.
        TypeInfo = TypeInfoManager.GetTypeInfo(DotNetInfo.PropertyType);
        // A property read by reflection records the version its type currently declares.
        TypeVersion = TypeInfo.LoadedVersion;

        // Casts each custom attribute object to Attribute; the list belongs to this info and is
        // returned to callers as is.
        Attributes = new List<Attribute>(aDotNetPropInfo.GetCustomAttributes(true).ToList()
          .ConvertAll(aObj => (Attribute)aObj));
      }

      public TypeInfoPropertyInfo(string aPropertyName, string aTypeIdentifier, int aTypeVersion, List<Attribute> aAttributes)
      {
        Name = aPropertyName;
        TypeInfo = TypeInfoManager.GetTypeInfo(aTypeIdentifier);
        TypeVersion = aTypeVersion;
        Attributes = aAttributes;
      }

      public PropertyInfo DotNetInfo { get; private set; }
      public string Name { get; private set; }
      public TypeInfo TypeInfo { get; private set; }
      public int TypeVersion { get; private set; }
      public List<Attribute> Attributes { get; private set; }
      public object Payload { get; set; }
    }

    /// <summary>
    /// Property infos of one type at one version, keyed by property name; IsComplete tells whether
    /// Infos holds the full set or only the names looked up or stored so far.
    /// </summary>
    internal class TypeInfoPropertyInfoCache
    {
      public TypeInfoPropertyInfoCache()
      {
        Infos = new Dictionary<string, TypeInfoPropertyInfo>();
        IsComplete = false;
      }

      public Dictionary<string, TypeInfoPropertyInfo> Infos { get; private set; }
      public bool IsComplete { get; set; }
    }
    
    /// <summary>
    /// Registry entry for one type: its identifier, its live .NET type if one resolved, and
    /// per-version caches of properties, attributes and assignability results.
    /// </summary>
    internal class TypeInfoCache
    {
      /// <summary>
      /// Shared setup for both public constructors; only Index and the caches are set here, so each
      /// caller must set Identifier.
      /// </summary>
      private TypeInfoCache(int aIndex)
      {
        PropertyInfoCaches = new Dictionary<int, TypeInfoPropertyInfoCache>();
        AttributesCaches = new Dictionary<int, List<Attribute>>();
        AssignableFromCache = new Dictionary<int, bool>();
        Index = aIndex;
      }

      public TypeInfoCache(Type aDotNetType, int aIndex)
        : this(aIndex)
      {
        DotNetType = aDotNetType;
        Identifier = GenerateIdentifier(aDotNetType);
        var lAttribute = DotNetType.GetCustomAttributes(sVersionAttributeType, false).FirstOrDefault();
        LoadedVersion = lAttribute == null ? 1 : ((VersionAttribute)lAttribute).Version;
      }

      /// <summary>
      /// Builds an entry from saved text. If the text resolves to a loaded type, Identifier is
      /// regenerated from that type in its current form; otherwise the text is kept, DotNetType
      /// stays null and LoadedVersion stays 0.
      /// </summary>
      public TypeInfoCache(string aIdentifier, int aIndex)
        : this(aIndex)
      {
        Identifier = aIdentifier;
        DotNetType = ParseIdentifier(aIdentifier);
        if (DotNetType != null)
        {
          Identifier = GenerateIdentifier(DotNetType);
          var lAttribute = DotNetType.GetCustomAttributes(sVersionAttributeType, false).FirstOrDefault();
          LoadedVersion = lAttribute == null ? 1 : ((VersionAttribute)lAttribute).Version;
        }
      }

      /// <summary>
      /// Returns the Guid of the type's own TypeIdAttribute, ignoring inherited ones, or Guid.Empty
      /// when there is none.
      /// </summary>
      private static Guid GetId(Type aType)
      {
        var lIdAttributes = aType.GetCustomAttributes(sTypeIdAttributeType, false);
        if (lIdAttributes.Length > 0)
          return ((TypeIdAttribute)lIdAttributes.First()).Id;

        return Guid.Empty;
      }

      /// <summary>
      /// Reads every PreviousIdentifierAttribute declared directly on the type, in the order
      /// GetCustomAttributes returns them.
      /// </summary>
      public static List<string> GetPreviousIdentifiers(Type aType)
      {
        return aType
          .GetCustomAttributes(typeof (PreviousIdentifierAttribute), false)
          .OfType<PreviousIdentifierAttribute>()
          .Select(attr => attr.Identifier)
          .ToList();
      }

      private static string GenerateIdentifier(Type aArg)
      {
        return GenerateIdentifier(aArg, 0);
      }

      /// <summary>
      /// Builds "id:assembly:namespace:nesting:name", writing "0" for a missing Guid. A type C in
      /// namespace N of assembly A without TypeId gives "0:A:N::C"; a generic G`1 over C gives
      /// "0:A:N::G`1[0:A:N::C,0]", where each argument is followed by a comma and the nesting level
      /// so the parser can split only the arguments of its own level.
      /// </summary>
      private static string GenerateIdentifier(Type aArg, int aLevel)
      {
        string lName = aArg.Name;
        Guid lTypeId = GetId(aArg);
        string lId = lTypeId == Guid.Empty ? cEmptyGuidStr : lTypeId.ToString();
        string lNestedClass = string.Empty;
        string lFullName = aArg.FullName;
        // FullName of a generic type also lists its arguments in brackets, so a '+' counts as
        // nesting only when it comes before the first '['.
        int lNestedClassSeparatorIdx = lFullName.IndexOf(cNestedClassSeparator);
        int lBracketOpenIdx = lFullName.IndexOf(cArgsBracketOpen);
        if (lNestedClassSeparatorIdx != -1 && (lBracketOpenIdx == -1 || lNestedClassSeparatorIdx < lBracketOpenIdx))
        {
          // For FullName "N.Outer+Inner" the part before '+' is "N.Outer", and the text after its
          // last '.' gives "Outer"; with no namespace LastIndexOf returns -1 and the whole part is
          // kept.
          lNestedClass = aArg.FullName.Substring(0, lNestedClassSeparatorIdx);
          int lIdx = lNestedClass.LastIndexOf(cNamespacesSeparator);
          lNestedClass = lNestedClass.Substring(lIdx + 1, lNestedClass.Length - lIdx - 1);
        }

        // Name keeps the arity suffix such as "`1", which ParseIdentifier needs to find the open
        // generic type.
        Type[] lArgs = aArg.GetGenericArguments();
        if (lArgs.Length > 0)
        {
          lName += cArgsBracketOpen;
          foreach (var lArg in lArgs)
            lName += GenerateIdentifier(lArg, aLevel + 1) + string.Format("{0}{1}", cArgsSeparator, aLevel);
          lName += cArgsBracketClose;
        }

        // Namespace is null for a type in the global namespace, which string.Format writes as an
        // empty segment.
        return string.Format("{0}{4}{1}{4}{2}{4}{3}{4}{5}", lId, aArg.Assembly.GetName().Name,
          aArg.Namespace, lNestedClass, cSeparator, lName);
      }

      private static Type ParseIdentifier(string aName)
      {
        return ParseIdentifier(aName, 0);
      }

      /// <summary>
      /// Splits off the first four segments in order, so colons inside generic arguments stay in
      /// the name. An assembly missing from sAssemblyCache, a type no longer in its assembly, or
      /// any unresolved type argument yields null rather than an exception.
      /// </summary>
      private static Type ParseIdentifier(string aName, int aLevel)
      {
        string lName = aName;
        // The assembly cache is built here on the first parse only; assemblies loaded later need
        // an explicit RebuildAssemblyCache.
        if (sAssemblyCache == null)
          RebuildAssemblyCache();
        int lIdx = lName.IndexOf(cSeparator);
        string lId = lName.Substring(0, lIdx);
        lName = lName.Substring(lIdx + 1, lName.Length - lIdx - 1);
        if (lId != cEmptyGuidStr)
        {
          // Constructing a Guid throws FormatException for a segment that is neither "0" nor a
          // Guid, so malformed text fails here.
          new Guid(lId);
        }

        lIdx = lName.IndexOf(cSeparator);
        string lAssemblyName = lName.Substring(0, lIdx);
        lName = lName.Substring(lIdx + 1, lName.Length - lIdx - 1);
        lIdx = lName.IndexOf(cSeparator);
        string lNamespace = lName.Substring(0, lIdx);
        lName = lName.Substring(lIdx + 1, lName.Length - lIdx - 1);
        lIdx = lName.IndexOf(cSeparator);
        string lNestedClass = lName.Substring(0, lIdx);
        lName = lName.Substring(lIdx + 1, lName.Length - lIdx - 1);
        int lBracketOpenIdx = lName.IndexOf(cArgsBracketOpen);
        int lBracketCloseIdx = lName.LastIndexOf(cArgsBracketClose);

        Assembly lAssembly;
        if (!sAssemblyCache.TryGetValue(lAssemblyName, out lAssembly))
        {
          return null;
        }

        List<Type> lTypeArgs = new List<Type>();
        if (lBracketOpenIdx >= 0 && lBracketCloseIdx >= 0)
        {
          // Assumes ']' is the last character. For "G`1[0:A:N::C,0]" this takes "0:A:N::C,0",
          // which splits on ",0" into "0:A:N::C" and an empty tail that is skipped.
          string lArgumentString = lName.Substring(lBracketOpenIdx + 1, lName.Length - lBracketOpenIdx - 2);
          string[] lArgs = lArgumentString.Split(new string[] {string.Format("{0}{1}", cArgsSeparator, aLevel)},
            StringSplitOptions.None);
          foreach (string lArg in lArgs)
          {
            if (lArg.Length > 0)
              lTypeArgs.Add(ParseIdentifier(lArg, aLevel + 1));
          }
          lName = lName.Substring(0, lBracketOpenIdx);
        }

        // Nested types are looked up with '+', the form Assembly.GetType expects for them.
        Type lType = 
          string.IsNullOrEmpty(lNestedClass)
            ? lAssembly.GetType(string.Format("{0}.{1}", lNamespace, lName))
            : lAssembly.GetType(string.Format("{0}.{1}{3}{2}", lNamespace, lNestedClass, lName,
              cNestedClassSeparator));
        if (lType == null)
        {
          ApplicationManifest.GetLogger()
            .Attention("Type '{0}' not longer present in assembly '{1}'", lName, lAssembly.FullName);
          return null;
        }
        if (lTypeArgs.Any(aArg => aArg == null))
          return null;

        // Only now is the open generic closed over the resolved arguments.
        if (lTypeArgs.Count > 0)
          lType = lType.MakeGenericType(lTypeArgs.ToArray());

        return lType;
      }

      /// <summary>
      /// Reads only the first segment; an identifier without ':' is parsed whole.
      /// </summary>
      public static Guid GetId(string aIdentifier)
      {
        string[] lNames = aIdentifier.Split(cSeparator);
        string lId = lNames[0];
        if (lId == cEmptyGuidStr)
          return Guid.Empty;
        return new Guid(lId);
      }

      /// <summary>
      /// Returns the property cache for a version, creating it empty on first request. Version 0 is
      /// rejected; it is also the LoadedVersion left on entries whose identifier never resolved to
      /// a type.
      /// </summary>
      internal TypeInfoPropertyInfoCache ProvidePropertyInfoCache(int aVersion)
      {
        if (aVersion == 0)
          throw new ArgumentException();

        TypeInfoPropertyInfoCache lResult;
        if (!PropertyInfoCaches.TryGetValue(aVersion, out lResult))
        {
          lResult = new TypeInfoPropertyInfoCache();
          PropertyInfoCaches[aVersion] = lResult;
        }
        return lResult;
      }

      public int Index { get; private set; }
      public Type DotNetType { get; private set; }
      public int LoadedVersion { get; private set; }
      public string Identifier { get; private set; }
      public object Payload { get; set; }
      /// <summary>
      /// Parsed from Identifier on each access.
      /// </summary>
      public Guid Id { get { return GetId(Identifier); } }

      public string Assembly
      {
        get
        {
          string[] lIdentifiers = Identifier.Split(cSeparator);
          return lIdentifiers[1];
        }
      }

      public string Namespace
      {
        get
        {
          string[] lIdentifiers = Identifier.Split(cSeparator);
          return lIdentifiers[2];
        }
      }

      public string NestingClass
      {
        get
        {
          string[] lIdentifiers = Identifier.Split(cSeparator);
          return lIdentifiers[3];
        }
      }

      /// <summary>
      /// Joins the segments from the fifth on again with ':', since generic argument identifiers
      /// inside the brackets contain the separator themselves; for "0:A:N::G`1[0:A:N::C,0]" this
      /// yields "G`1[0:A:N::C,0]".
      /// </summary>
      public string Class
      {
        get
        {
          string[] lIdentifiers = Identifier.Split(cSeparator);
          string lClass = string.Empty;
          for (int i = 4; i < lIdentifiers.Length; i++)
          {
            if (i > 4)
              lClass += cSeparator;
            lClass += lIdentifiers[i];
          }
          return lClass;
        }
      }

      /// <summary>
      /// True when the identifier contains '[', which GenerateIdentifier writes only around generic
      /// arguments.
      /// </summary>
      public bool IsGeneric { get { return Identifier.Contains(cArgsBracketOpen); } }

      /// <summary>
      /// Splits only on ",0", the level-0 marker, so deeper arguments stay inside their parent's
      /// text. Each argument is parsed at level 1, the level its own markers carry; one that does
      /// not resolve is registered by its text.
      /// </summary>
      public List<TypeInfo> GenericArguments
      {
        get
        {
          string lClass = Class;
          int lBracketOpenIdx = lClass.IndexOf(cArgsBracketOpen);
          int lBracketCloseIdx = lClass.LastIndexOf(cArgsBracketClose);

          List<TypeInfo> lTypeArgs = new List<TypeInfo>();
          if (lBracketOpenIdx >= 0 && lBracketCloseIdx >= 0)
          {
            string lArgumentString = lClass.Substring(lBracketOpenIdx + 1, lClass.Length - lBracketOpenIdx - 2);
            string[] lArgs = lArgumentString.Split(new string[] { string.Format("{0}{1}", cArgsSeparator, 0) }, StringSplitOptions.None);
            foreach(string lArg in lArgs)
            {
              if (lArg.Length > 0)
              {
                Type lArgType = ParseIdentifier(lArg, 1);
                lTypeArgs.Add(lArgType != null ? TypeInfoManager.GetTypeInfo(lArgType) : TypeInfoManager.GetTypeInfo(lArg));
              }
            }
          }

          return lTypeArgs;
        }
      }

      /// <summary>
      /// Keyed by version; the live version is filled by GetAttributes, other versions by
      /// SetAttributes.
      /// </summary>
      public Dictionary<int, List<Attribute>> AttributesCaches { get; private set; }
      /// <summary>
      /// Keyed by the other TypeInfo's Index; stored results are never cleared.
      /// </summary>
      public Dictionary<int, bool> AssignableFromCache { get; private set; }

      private Dictionary<int, TypeInfoPropertyInfoCache> PropertyInfoCaches { get; set; }
      private const char cNamespacesSeparator = '.';
      private const char cSeparator = ':';
      private const char cNestedClassSeparator = '+';
      private const char cArgsSeparator = ',';
      private const char cArgsBracketOpen = '[';
      private const char cArgsBracketClose = ']';
      /// <summary>
      /// Written instead of a Guid when a type has no TypeIdAttribute.
      /// </summary>
      private const string cEmptyGuidStr = "0";
    }
  }
}
