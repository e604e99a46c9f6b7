using System;

namespace Elravo.Utils.Attributes
{
  /// <summary>
  /// Fixed Guid of a type, so that TypeInfoManager finds it again after its assembly, namespace or
  /// name changed.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum,
    AllowMultiple = false, Inherited = false)]
  public class TypeIdAttribute : ElravoAttribute
  {
    public TypeIdAttribute(string aId)
    {
      Id = new Guid(aId);
    }

    public Guid Id { get; private set; }
  }
}
