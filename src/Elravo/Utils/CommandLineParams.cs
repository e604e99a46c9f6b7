using System;

namespace Elravo.Utils
{
  /// <summary>
  /// Switches on the process's command line, written --name or --name=value.
  /// </summary>
  public static class CommandLineParams
  {
    private const string cPrefix = "--";

    public static bool HasSwitch(string aName)
    {
      return FindSwitch(aName) != null;
    }

    /// <summary>
    /// The text after '=' of the first --name=value; aDefault when the switch is missing or has
    /// no value.
    /// </summary>
    public static string GetSwitchValue(string aName, string aDefault)
    {
      string lArg = FindSwitch(aName);
      int lIdx = lArg == null ? -1 : lArg.IndexOf('=');
      return lIdx < 0 ? aDefault : lArg.Substring(lIdx + 1);
    }

    private static string FindSwitch(string aName)
    {
      string[] lArgs = Environment.GetCommandLineArgs();
      // The first element is the program itself.
      for (int i = 1; i < lArgs.Length; i++)
      {
        string lArg = lArgs[i];
        if (lArg == cPrefix + aName || lArg.StartsWith(cPrefix + aName + "=", StringComparison.Ordinal))
          return lArg;
      }
      return null;
    }
  }
}
