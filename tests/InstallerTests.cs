/*
 * Tests that run InstallHost.exe as a child process on a WifiPowerInstaller.dll copied into a
 * fresh install folder, with the files to place in "source". Each test rebuilds the three folders
 * and reads the host's standard output to see which helpers ran and in what order. The host must
 * exit with 0 every time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WifiPowerInstaller under the install host stand-in, from an install folder that holds it
    /// and its helpers. Mono's System folder is "", so the Wi-Fi files land under the host's
    /// current folder (here "system") and the driver files in /drivers.
    /// </summary>
    public class InstallerTests
    {
        private readonly string install = Path.Combine(Stand.Folder, "install");
        private readonly string source = Path.Combine(Stand.Folder, "source");
        private readonly string system = Path.Combine(Stand.Folder, "system");

        public InstallerTests()
        {
            // Deleting and recreating each folder removes files a previous test placed.
            foreach (string folder in new[] { install, source, system })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            // The installer is loaded from "install", next to the helpers it runs.
            foreach (string file in new[] { "WifiPowerInstaller.dll", "FileCopy.exe", "Installer.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(install, file));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wifiSetting.xml"), Path.Combine(source, "wifiSetting.xml"));
            // Each file holds its own name, so reading a placed file shows which source landed
            // there.
            foreach (string file in new[] { "TEST_REALTEK.txt", "TEST_ctl.bin", "TEST_table.bin" })
            {
                File.WriteAllText(Path.Combine(source, file), file);
            }
        }

        [Fact]
        public void InstallPlacesEachFileAndRunsTheHelperLast()
        {
            // The host turns this into Context.Parameters["SourceDir"], with the trailing "/"
            // kept.
            string output = Host("/SourceDir=" + source + "/");

            Assert.True(File.Exists(Path.Combine(system, "WifiPower", "wifiSetting.xml")));
            // Only the table reaches Qualcomm; TEST_ctl.bin goes to /drivers instead.
            Assert.Equal(new[] { "TEST_table.bin" }, Directory.GetFiles(Path.Combine(system, "WifiPower", "Qualcomm")).Select(Path.GetFileName));
            Assert.Equal("TEST_REALTEK.txt", File.ReadAllText("/drivers/TEST_REALTEK.txt"));
            Assert.Equal("TEST_ctl.bin", File.ReadAllText("/drivers/TEST_ctl.bin"));
            // Every FileCopy line must come before the Installer line. If Installer never ran,
            // IndexOf gives -1 and the check fails.
            Assert.True(output.LastIndexOf("FileCopy:") < output.IndexOf("Installer: install"), output);
            // /drivers lies outside the test folders, so the files are removed here.
            File.Delete("/drivers/TEST_REALTEK.txt");
            File.Delete("/drivers/TEST_ctl.bin");
        }

        [Fact]
        public void UninstallRunsTheHelperAndEmptiesTheInstallFolder()
        {
            Assert.Contains("Installer: uninstall", Host("/u"));
            // Uninstall also removes the installer and its helpers.
            Assert.Empty(Directory.GetFiles(install));
        }

        [Fact]
        public void WithNoSourceDirNothingIsCopied()
        {
            // Without SourceDir, neither the Installer helper runs nor any file is placed.
            Assert.DoesNotContain("Installer:", Host());
            Assert.Empty(Directory.GetFileSystemEntries(system));
        }

        /// <summary>Runs the install host in "system"; it must end without an error.</summary>
        private string Host(params string[] options)
        {
            // Each argument is quoted so that paths with spaces stay whole, and the assembly goes
            // last, where the host expects it. Host("/u") gives "/u" followed by the quoted DLL
            // path.
            string arguments = string.Join(" ", options.Concat(new[] { Path.Combine(install, "WifiPowerInstaller.dll") }).Select(a => "\"" + a + "\""));
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallHost.exe"), arguments);
            // The relative System folder then resolves to "system".
            start.WorkingDirectory = system;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Makes Mono map Windows-style paths, such as backslashes, for the installer's files.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                // Output is read before WaitForExit so a full pipe cannot stall the child.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                return output;
            }
        }
    }
}
