namespace QuataTro.Licensing.Nls
{
  public static class NlsConnector
  {
    /// <summary>
    /// Major version of this library's assembly.
    /// </summary>
    public static readonly string MajorVersion = typeof(NlsConnector).Assembly.GetName().Version.Major.ToString();
  }
}
