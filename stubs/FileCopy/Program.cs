// Stand-in for FileCopy.exe, the helper program WifiPowerInstaller runs to put a file into the
// System folder: copies its first argument to its second, making the target's folder if need be.
using System;
using System.IO;

namespace FileCopy
{
    static class Program
    {
        static void Main(string[] args)
        {
            string target = args[1].Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            File.Copy(args[0], target, true);
            Console.WriteLine("FileCopy: " + args[0] + " -> " + target);
        }
    }
}
