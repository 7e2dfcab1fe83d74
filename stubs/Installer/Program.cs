// Stand-in for Installer.exe, the helper program WifiPowerInstaller runs last on install and
// with "u" on uninstall: it prints that it ran, and in which mode.
using System;

namespace InstallerHelper
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(args.Length > 0 && args[0] == "u" ? "Installer: uninstall" : "Installer: install");
        }
    }
}
