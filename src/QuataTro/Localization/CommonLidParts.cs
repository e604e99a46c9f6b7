namespace QuataTro.Localization
{
  /// <summary>
  /// Commonly used Lid parts. Add more if needed.
  /// </summary>
  public static class CommonLidParts
  {
    public const string Caption = ".Caption";
    public const string Description = ".Description";
    public const string Self = "._Self_";
    public const string NewObjectDisplayName = ".Default";
  }
}
