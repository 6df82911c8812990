/*
 * Looks up single-character switches, telling whether each is present and giving its value or a
 * map of its sub-options.
 */
using System.Collections.Generic;

namespace ZalraTix.CommandLine.Interface
{
    public interface ICommandLineParser
    {
        bool IsOption(char optionChar, out string optionValue);

        bool IsOptionWithSubOptions(char optionChar, out Dictionary<string, string> optionKeyValueMap);

        string AllCommandLineArguments { get; }
    }
}
