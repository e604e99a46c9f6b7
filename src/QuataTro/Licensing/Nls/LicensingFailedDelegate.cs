namespace QuataTro.Licensing.Nls
{
  /// <summary>
  /// Delegate for registration errors.
  /// </summary>
  /// <param name="aStatusCode">Original NLS status code.</param>
  /// <param name="aMessage">Readable explanation.</param>
  public delegate void LicensingFailedDelegate(NlsStatusCodes aStatusCode, string aMessage);
}
