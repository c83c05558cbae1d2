/*
 * Parses --uninstall <code> and --app-location with CommandLineParser into the static Value.
 * TryParse succeeds only with a non-empty code, but it stores Value either way, and App uses that
 * for the app-location fallback.
 */
using CommandLine;
using System.Linq;



namespace Uninstall
{
    public class UninstallCommand
    {
        public static UninstallCommand Value { get; private set; }

        public static bool TryParse(string[] args)
        {
            try
            {
                if (!args.Any())
                {
                    return false;
                }
                var parserResult = Parser.Default.ParseArguments<UninstallCommand>(args);
                Value = parserResult.Value;
                // For example, "-l C:\x" alone sets Value but returns false.
                return (parserResult.Value != null && !string.IsNullOrEmpty(parserResult.Value.UnstallProcuctCode));
            }
            catch
            {
                return false;
            }
        }

        [Option('u', "uninstall", Required = false)]
        public string UnstallProcuctCode { get; set; }

        [Option('l', "app-location", Required = false)]
        public string AppLocation { get; set; }
    }
}
