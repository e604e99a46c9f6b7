namespace Elravo.Utils.Qml
{
  /// <summary>
  /// A tree of QmlElementNodes under one root, written out as XML by ToString.
  /// </summary>
  public class QmlDocument
  {
    public QmlDocument(string aRootName, string aAttribute, string aValue)
    {
      DocumentElement = new QmlElementNode(aRootName, aAttribute, aValue);
    }

    public QmlElementNode DocumentElement { get; private set; }

    public override string ToString()
    {
      return DocumentElement.ToString();
    }
  }
}
