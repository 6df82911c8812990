using System.Collections.Generic;
using System.Linq;
using ZalraTix.CommandLine.Interface;

namespace ZalraTix.CommandLine
{
    /// <summary>
    /// Reads options written as -X or /X, the letter matched in either case; an option's value is
    /// the argument after it unless that argument is itself an option.
    /// </summary>
    public class CommandLineParser : ICommandLineParser
    {
        private readonly string[] _args;

        public CommandLineParser(string[] args)
        {
            _args = args ?? new string[0];
        }

        public string AllCommandLineArguments => string.Join(" ", _args);

        /// <summary>
        /// An absent option gives false and a null value; an option without a value gives true and
        /// an empty string.
        /// </summary>
        public bool IsOption(char optionChar, out string optionValue)
        {
            for (var i = 0; i < _args.Length; i++)
            {
                if (!IsAnyOption(_args[i]) || char.ToUpperInvariant(_args[i][1]) != char.ToUpperInvariant(optionChar))
                {
                    continue;
                }

                optionValue = i + 1 < _args.Length && !IsAnyOption(_args[i + 1]) ? _args[i + 1] : "";
                return true;
            }

            optionValue = null;
            return false;
        }

        /// <summary>
        /// Splits the option's value at commas into key=value pairs; a pair without "=" gets an
        /// empty value.
        /// </summary>
        public bool IsOptionWithSubOptions(char optionChar, out Dictionary<string, string> optionKeyValueMap)
        {
            string optionValue;
            if (!IsOption(optionChar, out optionValue))
            {
                optionKeyValueMap = null;
                return false;
            }

            optionKeyValueMap = optionValue
                .Split(',')
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Split(new[] {'='}, 2))
                .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : "");
            return true;
        }

        private static bool IsAnyOption(string argument)
        {
            return argument != null && argument.Length == 2 && (argument[0] == '-' || argument[0] == '/');
        }
    }
}
