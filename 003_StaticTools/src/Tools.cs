using System;
using System.IO;
using Microsoft.Win32;

namespace StaticTools
{
    /// <summary>
    /// The device IDs the programs look for, the machine's model, and the log.
    /// </summary>
    public static class Tools
    {
        /// <summary>The HID device class.</summary>
        public static readonly Guid HIDGUID = new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da");

        /// <summary>
        /// The touchpad's HID collection; its first hardware ID gives the touchpad's ACPI ID.
        /// </summary>
        public static string[] PTPHardwareIDList = { "HID_DEVICE_UP:000D_U:0005" };

        /// <summary>
        /// The touchpad devices that are switched on and off: the touchpad collection and the
        /// first ELAN HID device.
        /// </summary>
        public static string[] PTPSetStatusHardwareIDList = { @"HID\VEN_ELAN*", "HID_DEVICE_UP:000D_U:0005" };

        private static readonly object logLock = new object();

        /// <summary>
        /// The computer's model, such as "Q304UA", as the BIOS names it; null when unknown.
        /// </summary>
        public static string GetMachineName()
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", null) as string;
        }

        public static void ShowLog(string message, string suffix, bool flag = false)
        {
            ShowLogForceShow(message, suffix, flag);
        }

        /// <summary>
        /// Appends a timed line to Log{suffix}.txt in the setting folder. The flag is kept for
        /// the callers and changes nothing.
        /// </summary>
        public static void ShowLogForceShow(string message, string suffix, bool flag)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(PTPDeviceID.SettingFolder + "Log" + suffix + ".txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
                }
            }
            catch (Exception) { }
        }
    }
}
