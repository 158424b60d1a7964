/*
 * Answers switch queries over either the process's own arguments or a given array; a switch starts
 * with a slash or dash and matches without regard to case. FindSwitch tests whether a switch is
 * present, and GetSwitchValue returns the text after "name=".
 */
using System;
using System.Linq;

namespace Lib.NetExtension.Misc;

public class CommandLineHelper
{
    private string[] Args { get; }

    public bool FindSwitch(string switchName)
    {
        return Args.Any(x => x.StartsWith("/" + switchName, StringComparison.OrdinalIgnoreCase)
                         || x.StartsWith("-" + switchName, StringComparison.OrdinalIgnoreCase));
    }

    public string GetSwitchValue(string switchName)
    {
        var pair = Args.FirstOrDefault(x => x.StartsWith("/" + switchName + "=", StringComparison.OrdinalIgnoreCase)
                                        || x.StartsWith("-" + switchName + "=", StringComparison.OrdinalIgnoreCase));
        if (pair == null)
        {
            return null;
        }

        // One character is for the slash or dash and one for "=": for "-out=a.txt" and "out", pos
        // is 5 and the result is "a.txt".
        var pos = switchName.Length + 2;

        return pair.Substring(pos, pair.Length - pos);
    }

    public CommandLineHelper()
    {
        Args = Environment.GetCommandLineArgs();
    }

    public CommandLineHelper(string[] args)
    {
        Args = args;
    }
}
