/*
 * Wraps a QmlDocument as a license manifest; the document is set once, at construction.
 */
using Elravo.Utils.Qml;

namespace Elravo.Utils.Manifests
{
  public class LicenseManifest
  {
    public LicenseManifest(QmlDocument aDocument)
    {
      Document = aDocument;
    }

    public QmlDocument Document { get; private set; }
  }
}
