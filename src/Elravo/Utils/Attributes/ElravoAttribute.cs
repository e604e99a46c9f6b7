using System;

namespace Elravo.Utils.Attributes
{
  /// <summary>
  /// Base of the library's own attributes.
  /// </summary>
  public abstract class ElravoAttribute : Attribute
  {
  }
}
