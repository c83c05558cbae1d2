/*
 * Parses the registration-mode command line with CommandLineParser into the static Value, which
 * App and GetDiscountsPageVm read afterwards. GetArgs turns Value back into an argument array.
 */
using CommandLine;
using System.Linq;



namespace Uninstall
{
    public class CommandArgs
    {
        public static CommandArgs Value { get; private set; }

        public static bool TryParseFrom(string[] args)
        {
            try
            {
                // Empty arguments return false without parsing and leave any earlier Value as it
                // was.
                if (!args.Any())
                {
                    return false;
                }
                var parserResult = Parser.Default.ParseArguments<CommandArgs>(args);
                Value = parserResult.Value;
                // When parsing fails, the parser result carries no object, so Value becomes null
                // and false is returned.
                return Value != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty array when nothing was parsed or when formatting throws.
        /// </summary>
        public static string[] GetArgs()
        {
            if (Value == null)
            {
                return new string[0];
            }
            try
            {
                return Parser.Default.FormatCommandLineArgs(Value);
            }
            catch
            {
                return new string[0];
            }
        }

        [Option('p', "productCode", Required = false)]
        public string ProductCode { get; set; }

        [Option('s', "set-uninstallpath", Required = false, HelpText = "设置卸载地址")]
        public bool SetUninstallpath { get; set; }

        [Option('l', "app-location", Required = false)]
        public string AppLocation { get; set; }
    }
}
