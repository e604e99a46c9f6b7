using System;

namespace Elravo.Utils.Attributes
{
  /// <summary>
  /// Version of a type's layout; TypeInfoManager reads it, without inherited attributes, as the
  /// type's loaded version.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum,
    AllowMultiple = false, Inherited = false)]
  public class VersionAttribute : ElravoAttribute
  {
    public VersionAttribute(int aVersion)
    {
      Version = aVersion;
    }

    public int Version { get; private set; }
  }
}
