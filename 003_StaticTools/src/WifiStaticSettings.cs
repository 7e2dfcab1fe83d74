using System;
using System.IO;
using System.Xml;

namespace StaticTools
{
    /// <summary>
    /// The Wi-Fi power settings of this model, from the wifiSetting.xml that the installer places
    /// in &lt;System&gt;\WifiPower: one Model element a model, whose attributes name the model
    /// (Name), the adapter's hardware ID (HardwareID), the slate and laptop power tables
    /// (SlateTable, LaptopTable) and the file they replace (TargetFile), the files relative to
    /// the System folder.
    /// </summary>
    public static class WifiStaticSettings
    {
        /// <summary>The entry of this model, or null when there is none.</summary>
        public static XmlElement SupportWifiSetting = null;

        public static bool SupportWifiPowerChange()
        {
            SupportWifiSetting = null;
            try
            {
                XmlDocument settingDoc = new XmlDocument();
                settingDoc.XmlResolver = null;
                settingDoc.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"WifiPower\wifiSetting.xml"));
                string machineName = Tools.GetMachineName();
                foreach (XmlElement model in settingDoc.DocumentElement.GetElementsByTagName("Model"))
                {
                    if (model.GetAttribute("Name") == machineName)
                    {
                        SupportWifiSetting = model;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("SupportWifiPowerChange get error:" + ex.Message, "_WifiPower");
            }
            return SupportWifiSetting != null;
        }
    }
}
