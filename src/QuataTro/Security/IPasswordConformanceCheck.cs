using System;
using System.Security;

namespace QuataTro.Security
{
  public interface IPasswordConformanceCheck
  {
    /// <summary>
    /// Check password conformance according to some rules.
    /// </summary>
    /// <param name="aPassword">New password to check.</param>
    /// <param name="aPasswordStrength">Resulting password strength in range [0..5].</param>
    /// <param name="aErrorLId">LId of an error message if the contract failed.</param>
    /// <returns>True, if the password is conform, False if it doesn't comply with the rules.</returns>
    Boolean CheckPasswordConformance(SecureString aPassword, out Double aPasswordStrength, out String aErrorLId);
    
    /// <summary>
    /// If new password is not sufficiently strong, should the option to change it be blocked?
    /// </summary>
    /// <value>True if a weak password is to be reported, otherwise false.</value>
    Boolean ReportTooWeakPassword { get; set; }
    
    /// <summary>
    /// Minimum password length.
    /// </summary>
    Int32 MinimumPasswordLength { get; set; }
    
    /// <summary>
    /// Desired minimum password strength in range [0..5].
    /// </summary>
    Double MinimumPasswordStrength { get; set; }
    
    /// <summary>
    /// List of invalid characters to check for.
    /// </summary>
    String InvalidCharacters { get; set; }
  }
}
