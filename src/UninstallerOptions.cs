/*
 * Command-line options; --uninstall-app names one extension id to uninstall directly.
 */
using CommandLine;

namespace RenraRen
{
    internal class UninstallerOptions
    {
        [Option("uninstall-app", Required = false, HelpText = "dedicate extension id to un-install.")]
        public string ExtensionId { get; set; }
    }
}
