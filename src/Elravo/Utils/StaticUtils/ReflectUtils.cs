using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elravo.Utils.StaticUtils
{
  public static class ReflectUtils
  {
    /// <summary>
    /// Types of all assemblies loaded in the current AppDomain that declare the attribute
    /// themselves; types of an assembly that cannot all be loaded are taken as far as they load.
    /// </summary>
    public static List<Type> FindTypesWithAttribute(Type aAttributeType)
    {
      List<Type> lResult = new List<Type>();
      foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        Type[] lTypes;
        try
        {
          lTypes = lAssembly.GetTypes();
        }
        catch (ReflectionTypeLoadException lException)
        {
          lTypes = lException.Types.Where(aType => aType != null).ToArray();
        }
        lResult.AddRange(lTypes.Where(aType => aType.IsDefined(aAttributeType, false)));
      }
      return lResult;
    }

    /// <summary>
    /// The properties that count for a type: its public instance properties, inherited ones
    /// included.
    /// </summary>
    public static PropertyInfo[] GetProperties(Type aType)
    {
      return aType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }

    /// <summary>
    /// The property of that name among GetProperties, or null.
    /// </summary>
    public static PropertyInfo GetProperty(Type aType, string aName)
    {
      return GetProperties(aType).FirstOrDefault(aInfo => aInfo.Name == aName);
    }

    public static object FastCreateObject(Type aType)
    {
      return Activator.CreateInstance(aType);
    }
  }
}
