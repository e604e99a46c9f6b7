using System.Xml.Linq;

namespace Elravo.Utils.Qml
{
  /// <summary>
  /// One element of a QmlDocument.
  /// </summary>
  public class QmlElementNode
  {
    public QmlElementNode(string aName)
    {
      Element = new XElement(aName);
    }

    public QmlElementNode(string aName, string aAttribute, string aValue)
      : this(aName)
    {
      Element.SetAttributeValue(aAttribute, aValue);
    }

    internal XElement Element { get; private set; }

    public void AddNode(QmlElementNode aNode)
    {
      Element.Add(aNode.Element);
    }

    /// <summary>
    /// Text "name=value" becomes the child element &lt;name Value="value"/&gt;; other text is added
    /// as it is.
    /// </summary>
    public void AddSmartText(string aText)
    {
      int lIdx = aText.IndexOf('=');
      if (lIdx > 0)
        AddNode(new QmlElementNode(aText.Substring(0, lIdx), "Value", aText.Substring(lIdx + 1)));
      else
        Element.Add(aText);
    }

    public override string ToString()
    {
      return Element.ToString();
    }
  }
}
