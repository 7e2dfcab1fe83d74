// Stand-in for Windows' InstallUtil, the install host: Mono's installutil takes no /Name=value
// parameters and sets no Context, and Mono's Installer.Commit raises neither Committing nor
// Committed. This host loads the assembly, creates each [RunInstaller(true)] installer, sets its
// Context from the command line, then calls Install and Commit, raising Committing before and
// Committed after Commit as Windows' base class does; with /u it calls Uninstall.
// Usage: mono InstallHost.exe [/u] [/Name=value ...] <installer assembly>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            InstallContext context = new InstallContext();
            string[] options = args.Take(args.Length - 1).ToArray();
            foreach (string arg in options.Where(a => a.StartsWith("/") && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[args.Length - 1]));
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true))
            {
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                IDictionary state = new Hashtable();
                if (options.Contains("/u"))
                {
                    installer.Uninstall(state);
                    continue;
                }
                installer.Install(state);
                Raise(installer, "OnCommitting", state);
                installer.Commit(state);
                Raise(installer, "OnCommitted", state);
            }
        }

        private static void Raise(Installer installer, string method, IDictionary state)
        {
            typeof(Installer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
        }
    }
}
