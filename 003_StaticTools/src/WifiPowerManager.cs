using System;
using System.IO;
using System.Xml;

namespace StaticTools
{
    /// <summary>
    /// Puts the power table of a posture in place of the one the Wi-Fi driver loads.
    /// </summary>
    public static class WifiPowerManager
    {
        /// <summary>
        /// Copies the slate or laptop table of the setting over its target file, then disables
        /// and enables the adapter so that the driver loads it.
        /// </summary>
        public static void SetPower(bool slate, XmlElement setting)
        {
            try
            {
                string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string table = Path.Combine(systemFolder, setting.GetAttribute(slate ? "SlateTable" : "LaptopTable"));
                File.Copy(table, Path.Combine(systemFolder, setting.GetAttribute("TargetFile")), true);
                Tools.ShowLog("SetPower, slate:" + slate + " table:" + table, "_WifiPower");

                string hardwareID = setting.GetAttribute("HardwareID").ToUpperInvariant();
                DeviceHelper.SetDeviceEnabledByHardwareID(Guid.Empty, hardwareID, false);
                bool result = DeviceHelper.SetDeviceEnabledByHardwareID(Guid.Empty, hardwareID, true);
                Tools.ShowLog("SetPower, restart " + hardwareID + " result:" + result, "_WifiPower");
            }
            catch (Exception ex)
            {
                Tools.ShowLog("SetPower get error:" + ex.Message, "_WifiPower");
            }
        }
    }
}
