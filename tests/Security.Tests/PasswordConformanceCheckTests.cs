/*
 * Each test compares conformance, strength and LId as one tuple, so a change in the scoring shows
 * up even when the verdict stays the same.
 */
using System.Security;
using QuataTro.Security;
using Xunit;

namespace Security.Tests
{
  public class PasswordConformanceCheckTests
  {
    private static (bool, double, string) Check(IPasswordConformanceCheck aCheck, string aPassword)
    {
      SecureString lPassword = new SecureString();
      foreach (char lChar in aPassword)
        lPassword.AppendChar(lChar);
      double lStrength;
      string lErrorLId;
      bool lResult = aCheck.CheckPasswordConformance(lPassword, out lStrength, out lErrorLId);
      return (lResult, lStrength, lErrorLId);
    }

    [Fact]
    public void StrongPasswordConforms()
    {
      Assert.Equal((true, 5.0, null), Check(new PasswordConformanceCheck(), "Tr0ub4dor&3x"));
    }

    [Fact]
    public void EachRuleRejectsWithItsLId()
    {
      PasswordConformanceCheck lCheck = new PasswordConformanceCheck();
      // Ab1!: 4 of 8 characters give 1 length point and four kinds add 3, so 4.0; length is tested
      // first, so the LId is too short.
      Assert.Equal((false, 4.0, PasswordConformanceCheck.PasswordTooShortLId), Check(lCheck, "Ab1!"));
      Assert.Equal((false, 5.0, PasswordConformanceCheck.PasswordHasInvalidCharacterLId), Check(lCheck, "Pass word1!"));
      // longpassword: 12 characters cap at 2 points and one kind adds none; 2.0 is below the
      // default minimum of 3.0.
      Assert.Equal((false, 2.0, PasswordConformanceCheck.PasswordTooWeakLId), Check(lCheck, "longpassword"));
      lCheck.ReportTooWeakPassword = false;
      Assert.Equal((true, 2.0, null), Check(lCheck, "longpassword"));
    }
  }
}
