using System.Net.Sockets;

namespace QuataTro
{
  /// <summary>
  /// States that are possible in the server's NTP header.  To be read only.
  /// </summary>
  public enum _Stratum
  {
    /// <summary>Unspecified stratum</summary>
    Unspecified,

    /// <summary>Primary server synchronized to radio clock.</summary>
    PrimaryReference,

    /// <summary>Secondary server synchronized to network source.</summary>
    SecondaryReference,

    /// <summary>Reserved</summary>
    Reserved,
  };


  /// <summary>
  /// Warnings of an impending leap second from the packet header, which is not used in this implementation.
  /// </summary>
  public enum _LeapIndicator
  {
    NoWarning,
    LastMinute61,
    LastMinute59,
    Alarm,
  };


  /// <summary>
  /// Modes from the packet header.
  /// </summary>
  public enum _Mode
  {
    SymmetricActive,
    SymmetricPassive,
    Client,
    Server,
    Broadcast,
    Unknown,
  };
}
