using System;

namespace Elravo.Utils.Attributes
{
  /// <summary>
  /// A TypeInfoManager identifier the type was saved under before; one attribute per old name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum,
    AllowMultiple = true, Inherited = false)]
  public class PreviousIdentifierAttribute : ElravoAttribute
  {
    public PreviousIdentifierAttribute(string aIdentifier)
    {
      Identifier = aIdentifier;
    }

    public string Identifier { get; private set; }
  }
}
