/*
 * Logging contract with two levels, each taking a format string and its arguments.
 */
namespace Elravo.Utils
{
  public interface ILogger
  {
    void Attention(string aFormat, params object[] aArgs);
    void Debug(string aFormat, params object[] aArgs);
  }
}
