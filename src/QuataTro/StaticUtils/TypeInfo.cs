/*
 * Gives one TypeInfoManager entry an object face: a constructor turns a Type, identifier or index
 * into the entry's TypeInfoCache. Every member hands that cache to the matching static
 * TypeInfoManager method, so nothing is computed or stored here and results show what the manager
 * holds at the time of the call. Overloads with aVersion read the details stored for that saved
 * version; the others read the live type. Equals is not overridden, so two handles compare equal
 * only when they are one object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Elravo.Utils.Attributes;

namespace QuataTro.StaticUtils
{
  /// <summary>
  /// Handle on one TypeInfoManager entry; every member forwards to the manager with that entry.
  /// </summary>
  public class TypeInfo
  {
    /// <summary>
    /// Set once; every member except Index passes it on to TypeInfoManager.
    /// </summary>
    private readonly TypeInfoManager.TypeInfoCache mCache;

    public TypeInfo(Type aDotNetType) : this(TypeInfoManager.GetIndex(aDotNetType)) { }

    /// <summary>
    /// TypeInfoManager.GetIndex throws FormatException for an identifier such as nonsense:A:N::C,
    /// so this constructor does too.
    /// </summary>
    public TypeInfo(string aIdentifier) : this(TypeInfoManager.GetIndex(aIdentifier)) { }

    public TypeInfo(int aIndex)
    {
      mCache = TypeInfoManager.GetTypeInfoCache(aIndex);
    }

    public int Index { get { return mCache.Index; } }
    /// <summary>
    /// Colon-separated Guid, assembly, namespace, nesting class and class; for the test type Part
    /// the nesting part is empty, so it ends in ::Part.
    /// </summary>
    public string Identifier { get { return TypeInfoManager.GetIdentifier(mCache); } }
    /// <summary>
    /// Zero for an identifier whose type could not be found, as the tests expect.
    /// </summary>
    public int LoadedVersion { get { return TypeInfoManager.GetLoadedVersion(mCache); } }
    public Guid Id { get { return TypeInfoManager.GetId(mCache); } }
    public string Assembly { get { return TypeInfoManager.GetAssembly(mCache); } }
    public string Namespace { get { return TypeInfoManager.GetNamespace(mCache); } }
    public string NestingClass { get { return TypeInfoManager.GetNestingClass(mCache); } }
    public string Class { get { return TypeInfoManager.GetClass(mCache); } }
    public bool IsGeneric { get { return TypeInfoManager.IsGeneric(mCache); } }
    /// <summary>
    /// One handle per type argument, in order; an argument that is itself generic, such as
    /// List&lt;Holder.Inner&gt;, is its own entry.
    /// </summary>
    public List<TypeInfo> GenericArguments { get { return TypeInfoManager.GetGenericArguments(mCache); } }
    /// <summary>
    /// Null when the identifier's type cannot be resolved.
    /// </summary>
    public Type DotNetType { get { return TypeInfoManager.GetDotNetType(mCache); } }

    public List<string> GetPropertyNames() { return TypeInfoManager.GetPropertyNames(mCache); }
    /// <summary>
    /// Throws ArgumentException until SetPropertyInfoComplete has been called for that version.
    /// </summary>
    public List<string> GetPropertyNames(int aVersion) { return TypeInfoManager.GetPropertyNames(mCache, aVersion); }
    /// <summary>
    /// Throws TypeInfoManager.PropertyDoesNotExistException for a name the live type lacks; the
    /// versioned overload throws ArgumentException for a name not stored for that version.
    /// </summary>
    public TypeInfo GetPropertyTypeInfo(string aPropertyName) { return TypeInfoManager.GetPropertyTypeInfo(mCache, aPropertyName); }
    public TypeInfo GetPropertyTypeInfo(string aPropertyName, int aVersion) { return TypeInfoManager.GetPropertyTypeInfo(mCache, aPropertyName, aVersion); }
    public int GetPropertyTypeVersion(string aPropertyName) { return TypeInfoManager.GetPropertyTypeVersion(mCache, aPropertyName); }
    public int GetPropertyTypeVersion(string aPropertyName, int aVersion) { return TypeInfoManager.GetPropertyTypeVersion(mCache, aPropertyName, aVersion); }
    public PropertyInfo GetPropertyInfo(string aPropertyName) { return TypeInfoManager.GetPropertyInfo(mCache, aPropertyName); }
    /// <summary>
    /// Null for a property that exists only in the saved version.
    /// </summary>
    public PropertyInfo GetPropertyInfo(string aPropertyName, int aVersion) { return TypeInfoManager.GetPropertyInfo(mCache, aPropertyName, aVersion); }
    /// <summary>
    /// Returns false for a missing name; on success aResult is set to the property.
    /// </summary>
    public bool TryGetPropertyInfo(string aPropertyName, ref PropertyInfo aResult) { return TypeInfoManager.TryGetPropertyInfo(mCache, aPropertyName, ref aResult); }
    public PropertyInfo[] GetPropertyInfos() { return TypeInfoManager.GetPropertyInfos(mCache); }
    public PropertyInfo[] GetPropertyInfos(int aVersion) { return TypeInfoManager.GetPropertyInfos(mCache, aVersion); }

    public List<Attribute> GetAttributes() { return TypeInfoManager.GetAttributes(mCache); }
    /// <summary>
    /// Throws ArgumentException until SetAttributes has stored that version; for the loaded version
    /// the attributes come from reflection, and SetAttributes does not replace them.
    /// </summary>
    public List<Attribute> GetAttributes(int aVersion) { return TypeInfoManager.GetAttributes(mCache, aVersion); }
    /// <summary>
    /// Subclasses of aAttributeType count too: filtering Part by ElravoAttribute finds all three of
    /// its attributes.
    /// </summary>
    public List<Attribute> GetAttributes(Type aAttributeType) { return TypeInfoManager.GetAttributes(mCache, aAttributeType); }
    public List<Attribute> GetAttributes(Type aAttributeType, int aVersion) { return TypeInfoManager.GetAttributes(mCache, aAttributeType, aVersion); }

    public List<Attribute> GetPropertyAttributes(string aPropName) { return TypeInfoManager.GetPropertyAttributes(mCache, aPropName); }
    public IEnumerable<T> GetPropertyAttributes<T>(string aPropName) where T : ElravoAttribute { return TypeInfoManager.GetPropertyAttributes<T>(mCache, aPropName); }
    public List<Attribute> GetPropertyAttributes(string aPropName, int aVersion) { return TypeInfoManager.GetPropertyAttributes(mCache, aPropName, aVersion); }
    public IEnumerable<T> GetPropertyAttributes<T>(string aPropName, int aVersion) where T : ElravoAttribute { return TypeInfoManager.GetPropertyAttributes<T>(mCache, aPropName, aVersion); }
    public List<Attribute> GetPropertyAttributes(string aPropName, Type aAttributeType) { return TypeInfoManager.GetPropertyAttributes(mCache, aPropName, aAttributeType); }
    public List<Attribute> GetPropertyAttributes(string aPropName, Type aAttributeType, int aVersion) { return TypeInfoManager.GetPropertyAttributes(mCache, aPropName, aAttributeType, aVersion); }
    public bool TryGetPropertyAttributes(string aPropName, ref List<Attribute> aResult) { return TypeInfoManager.TryGetPropertyAttributes(mCache, aPropName, ref aResult); }
    public bool TryGetPropertyAttributes(string aPropName, Type aAttributeType, ref List<Attribute> aResult) { return TypeInfoManager.TryGetPropertyAttributes(mCache, aPropName, aAttributeType, ref aResult); }
    public bool TryGetPropertyAttributes<T>(string aPropName, ref IEnumerable<T> aResult) where T : ElravoAttribute { return TypeInfoManager.TryGetPropertyAttributes<T>(mCache, aPropName, ref aResult); }

    /// <summary>
    /// Same direction as Type.IsAssignableFrom: the object entry is assignable from Part, not the
    /// other way round.
    /// </summary>
    public bool IsAssignableFrom(TypeInfo aOtherTypeInfo) { return TypeInfoManager.IsAssignableFrom(mCache, aOtherTypeInfo); }
    /// <summary>
    /// The payload belongs to the entry, so any handle of it, and TypeInfoManager.GetPayload with
    /// its index, return it.
    /// </summary>
    public void SetPayload(object aPayload) { TypeInfoManager.SetPayload(mCache, aPayload); }
    public object GetPayload() { return TypeInfoManager.GetPayload(mCache); }
    public void SetPropertyPayload(string aPropertyName, object aPayload) { TypeInfoManager.SetPropertyPayload(mCache, aPropertyName, aPayload); }
    public object GetPropertyPayload(string aPropertyName) { return TypeInfoManager.GetPropertyPayload(mCache, aPropertyName); }
  }
}
