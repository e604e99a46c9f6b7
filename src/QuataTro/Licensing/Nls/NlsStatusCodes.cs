using System;

namespace QuataTro.Licensing.Nls
{
  /// <summary>
  ///     Status codes of the license server connection.
  /// </summary>
  public enum NlsStatusCodes
  {
    #region Nls codes

    /// <summary>
    ///     no error
    /// </summary>
    Ok = 0,

    /// <summary>
    ///     NLS connector is waiting for a response
    /// </summary>
    Busy = 1,

    #endregion

    #region NLS request error codes followed by the error message

    /// <summary>
    ///     info present
    /// </summary>
    InfoPresent = 100,

    /// <summary>
    ///     license server threw an exception
    /// </summary>
    Exception = 200,

    /// <summary>
    ///     license server functionality not implemented
    /// </summary>
    NotImplemented = 201,

    /// <summary>
    ///     request data tampered with
    /// </summary>
    TamperedRequest = 202,

    /// <summary>
    ///     user is not allowed to perform this action
    /// </summary>
    Denied = 203,

    /// <summary>
    ///     an mandatory parameter was missing
    /// </summary>
    MandatoryParameterMissing = 204,

    /// <summary>
    ///     the number formatting is not correct
    /// </summary>
    NotANumber = 205,

    #endregion

    #region NLS license errors

    /// <summary>
    ///     invalid license key
    /// </summary>
    DataNotValid = 300,

    /// <summary>
    ///     unknown license key
    /// </summary>
    UnknownKey = 301,

    /// <summary>
    ///     this license can't be registered because of the SalesChannel property
    /// </summary>
    RegistrationNotAllowed = 302,

    /// <summary>
    ///     maximum number of registrations exceeded
    /// </summary>
    RegistrationCountExceeded = 303,

    /// <summary>
    ///     license is expired
    /// </summary>
    LicenseExpired = 304,

    /// <summary>
    ///     customer account is locked
    /// </summary>
    CustomerLocked = 305,

    /// <summary>
    ///     license is locked
    /// </summary>
    LicenseLocked = 306,

    /// <summary>
    ///     this version of the licensed program is to new for this license
    /// </summary>
    ProgramVersionToNew = 307,

    /// <summary>
    ///     This registration is not registered --> heartbeat lost
    /// </summary>
    Unregistered = 308,
    
    /// <summary>
    /// Wrong sales channel for this license
    /// </summary>
    WrongSalesChannel = 309,

    #endregion

    #region NLS connection error codes

    /// <summary>
    ///     license server unreachable
    /// </summary>
    ServerUnreachable = 400,

    /// <summary>
    ///     internal server error
    /// </summary>
    ServerException = 401,

    /// <summary>
    ///     the operation has timed out
    /// </summary>
    Timeout = 402,

    /// <summary>
    ///     the server is down/unreachable/etc
    /// </summary>
    GatewayError = 403,

    #endregion

    #region External license provider (Steam) errors

    /// <summary>
    /// Steam user is currently not logged in.
    /// </summary>
    SteamLoginRequired = 500,

    /// <summary>
    /// The provided key does not match the currently logged-in Steam user.
    /// </summary>
    SteamWrongAccount = 501,

    #endregion

    #region Custom elravo codes

    /// <summary>
    ///     State can't be resolved
    /// </summary>
    Unknown = -1
    #endregion

    
  }
}
