using System;
using System.Runtime.InteropServices;
using System.Security;

namespace QuataTro.Security
{
  /// <summary>
  /// Rates a password by its length and the kinds of characters it mixes (lower case, upper case,
  /// digits, others): up to 2 points for length and one point for each kind beyond the first, 5 at most.
  /// </summary>
  public class PasswordConformanceCheck : IPasswordConformanceCheck
  {
    public const string PasswordTooShortLId = "QuataTro.Security.PasswordTooShort";
    public const string PasswordHasInvalidCharacterLId = "QuataTro.Security.PasswordHasInvalidCharacter";
    public const string PasswordTooWeakLId = "QuataTro.Security.PasswordTooWeak";

    /// <summary>
    /// Length at which a password earns the full 2 length points.
    /// </summary>
    private const int cFullLengthPoints = 8;

    public Boolean ReportTooWeakPassword { get; set; } = true;
    public Int32 MinimumPasswordLength { get; set; } = 8;
    public Double MinimumPasswordStrength { get; set; } = 3.0;
    public String InvalidCharacters { get; set; } = " \t\r\n";

    public Boolean CheckPasswordConformance(SecureString aPassword, out Double aPasswordStrength, out String aErrorLId)
    {
      int lLength = aPassword.Length;
      bool lLower = false, lUpper = false, lDigit = false, lOther = false, lInvalid = false;
      // The characters are read one by one from unmanaged memory, which is zeroed again at once,
      // so no managed string of the password is made.
      IntPtr lBuffer = Marshal.SecureStringToGlobalAllocUnicode(aPassword);
      try
      {
        for (int i = 0; i < lLength; i++)
        {
          char lChar = (char)Marshal.ReadInt16(lBuffer, i * 2);
          lLower |= char.IsLower(lChar);
          lUpper |= char.IsUpper(lChar);
          lDigit |= char.IsDigit(lChar);
          lOther |= !char.IsLetterOrDigit(lChar);
          lInvalid |= InvalidCharacters != null && InvalidCharacters.IndexOf(lChar) >= 0;
        }
      }
      finally
      {
        Marshal.ZeroFreeGlobalAllocUnicode(lBuffer);
      }

      int lKinds = (lLower ? 1 : 0) + (lUpper ? 1 : 0) + (lDigit ? 1 : 0) + (lOther ? 1 : 0);
      aPasswordStrength = 2.0 * Math.Min(lLength, cFullLengthPoints) / cFullLengthPoints + Math.Max(0, lKinds - 1);

      if (lLength < MinimumPasswordLength)
        aErrorLId = PasswordTooShortLId;
      else if (lInvalid)
        aErrorLId = PasswordHasInvalidCharacterLId;
      else if (ReportTooWeakPassword && aPasswordStrength < MinimumPasswordStrength)
        aErrorLId = PasswordTooWeakLId;
      else
        aErrorLId = null;
      return aErrorLId == null;
    }
  }
}
