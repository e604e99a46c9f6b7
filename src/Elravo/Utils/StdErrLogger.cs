using System;

namespace Elravo.Utils
{
  /// <summary>
  /// Writes each formatted line, with its level, to standard error.
  /// </summary>
  internal class StdErrLogger : ILogger
  {
    public void Attention(string aFormat, params object[] aArgs)
    {
      Console.Error.WriteLine("[Attention] " + string.Format(aFormat, aArgs));
    }

    public void Debug(string aFormat, params object[] aArgs)
    {
      Console.Error.WriteLine("[Debug] " + string.Format(aFormat, aArgs));
    }
  }
}
