namespace QuataTro.IDs
{
  /// <summary>
  /// Describes the usage of an instance.
  /// </summary>
  public enum InstanceType
  {
    Temporary = 0,
    Permanent = 1,
    SessionData = 2,
    Fixed = 3,
    Count = 4,
    // used to check, if the flags are within their range.
    HighestValue= 0xFF
  }
}
