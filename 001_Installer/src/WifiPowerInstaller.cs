/*
 * Deploys Wi-Fi power files when an MSI install commits, and reverses that work on uninstall.
 * After commit, the settings XML and non-"_ctl" .bin files from the SourceDir parameter are copied
 * into a WifiPower folder under the system directory. Then "*_REALTEK.txt" and "*_ctl.bin" files
 * go to the drivers folder through the bundled FileCopy.exe, and finally the bundled Installer.exe
 * is run. Uninstall stops TransformNotifier processes, runs Installer.exe with "u", then deletes
 * every file beside this assembly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
namespace Installer
{
	/// <summary>
	/// RunInstaller(true) marks this class as an installer that the install tooling discovers and
	/// runs as a custom action.
	/// </summary>
	[RunInstaller(true)]
	public class WifiPowerInstaller : System.Configuration.Install.Installer
	{
        public WifiPowerInstaller()
		{
            // The copy work hangs off Committed, so it runs only after the install transaction has
            // committed; a failure there is swallowed and does not roll the install back.
            Committed += new InstallEventHandler(MyInstaller_Committed);
            Committing += new InstallEventHandler(MyInstaller_Committing);
        }

        private void MyInstaller_Committing(object sender, InstallEventArgs e)
        {
        }

        private void MyInstaller_Committed(object sender, InstallEventArgs e)
        {
            try
            {
                MoveWifiSettingFile();
                MoveQcBinFile();

                // Makes the assembly's own folder the working directory so the helper executables
                // started below resolve relative paths against it.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string dst = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\drivers";

                //1. Copy TXT file to system folder
                string parameterDir = Context.Parameters["SourceDir"];
                // Drops the trailing character of SourceDir, e.g. "C:\Setup\" becomes "C:\Setup".
                // A missing or empty parameter throws here, and the outer catch ends the whole
                // handler.
                parameterDir = parameterDir.Substring(0, parameterDir.Length - 1);
                string[] files = Directory.GetFiles(parameterDir, "*_REALTEK.txt");
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    string Dst = dst + "\\" + fi.Name;
                    // Each copy waits for FileCopy.exe to exit before the next starts. If
                    // RunProcess returned null, WaitForExit throws and the outer catch skips every
                    // remaining step, including Installer.exe.
                    Process p = RunProcess(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\FileCopy.exe", "\"" + file + "\" \"" + Dst + "\"");
                    p.WaitForExit();
                }

                //2. Copy BIN file to system folder
                files = Directory.GetFiles(parameterDir, "*_ctl.bin");
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    string Dst = dst + "\\" + fi.Name;
                    Process p = RunProcess(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\FileCopy.exe", "\"" + file + "\" \"" + Dst + "\"");
                    p.WaitForExit();
                }

                //3. Run Installer
                {
                    // Installer.exe runs only after both copy loops have finished, so the copied
                    // text and bin files are in place first.
                    Process p = RunProcess(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Installer.exe", "");
                    p.WaitForExit();
                }
            }
            catch (Exception) { }
        }
        private void MoveWifiSettingFile()
        {
            try
            {
                String wifiSettingFile = "wifiSetting.xml";
                String targetDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WifiPower");
                String parameterDir = Context.Parameters["SourceDir"];
                parameterDir = parameterDir.Substring(0, parameterDir.Length - 1);
                String wifiSettingFileSource = Path.Combine(parameterDir, wifiSettingFile);
                // Nothing is copied, and no folder is created, when the settings XML is absent
                // from the source folder; an existing target file is overwritten.
                if (File.Exists(wifiSettingFileSource))
                {
                    DirectoryInfo di = new DirectoryInfo(targetDir);
                    if (!di.Exists)
                    {
                        di.Create();
                        di.Refresh();
                    }
                    File.Copy(wifiSettingFileSource, Path.Combine(targetDir, wifiSettingFile), true);
                }
            }
            catch { }
        }
        /// <summary>
        /// Copies every .bin file except those ending in "_ctl.bin", which the commit handler sends
        /// to the drivers folder instead; the Qualcomm folder is created even when no file matches.
        /// </summary>
        private void MoveQcBinFile()
        {
            try
            {
                String targetDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WifiPower", "Qualcomm");
                String parameterDir = Context.Parameters["SourceDir"];
                parameterDir = parameterDir.Substring(0, parameterDir.Length - 1);
                DirectoryInfo di = new DirectoryInfo(targetDir);
                if (!di.Exists)
                {
                    di.Create();
                    di.Refresh();
                }
                string[] files = Directory.GetFiles(parameterDir, "*.bin");
                for (int i = 0; i < files.Length; i++)
                {
                    // The comparison is case-sensitive, so a name such as "X_CTL.bin" is copied
                    // here and also matches the "*_ctl.bin" search in the commit handler.
                    if (!files[i].EndsWith("_ctl.bin"))
                    {
                        FileInfo fi = new FileInfo(files[i]);//get file name exclude path
                        String file = Path.Combine(parameterDir, fi.Name);
                        File.Copy(file, Path.Combine(targetDir, fi.Name), true);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Run Process, and Hide the Process
        /// </summary>
        /// <param name="fileName">ExeName</param>
        /// <param name="arguments">Process parameters</param>
        static public Process RunProcess(string fileName, string arguments)
        {
            // Stays null if construction or Start throws, so callers receive null rather than an
            // exception when the executable cannot be launched.
            Process p = null;
            try
            {
                p = new Process();
                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;        // 关闭Shell的使用 
                p.StartInfo.CreateNoWindow = true;          // 不显示程序窗口
                p.Start();

            }
            catch (Exception ex) { }
            return p;
        }
        #region Override functions
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

        }
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
        /// <summary>
        /// Stopping TransformNotifier first means no running instance holds files in the install
        /// folder before the helper runs and the files are deleted.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            #region [Stop TransformNotifier]
            //Stop TransformNotifier
            Process[] processList = System.Diagnostics.Process.GetProcessesByName("TransformNotifier");
            if (processList != null)
            {
                foreach (Process process in processList)
                {
                    try
                    {
                        // A process that has already exited or cannot be killed is skipped, so the
                        // rest of the list is still handled.
                        process.Kill();
                    }
                    catch { }
                }
            }
            #endregion

            #region [Run Installer]
            {
                try
                {
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    // The "u" argument asks Installer.exe for its uninstall path; this code waits
                    // for it before the base uninstall runs.
                    Process p = RunProcess(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Installer.exe", "u");
                    p.WaitForExit();
                }
                catch { }
                // Base uninstall runs whether or not Installer.exe could be started, since the try
                // above swallows its failures.
                base.Uninstall(savedState);
            }
            #endregion

            #region [Delete Install file]
            {
                try
                {
                    // Deletes every file in the assembly's own folder, this assembly included;
                    // files that are locked or denied are skipped one by one.
                    DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    FileInfo[] files = directory.GetFiles();
                    if (files != null)
                    {
                        foreach (FileInfo fi in files)
                        {
                            try
                            {
                                fi.Delete();
                            }
                            catch { }
                        }
                    }
                }
                catch (Exception ex) { }
            }
            #endregion
        }
        #endregion
    }
}
