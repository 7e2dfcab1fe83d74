/*
 * Derives a PTP hardware ID from live devices and keeps it in a one-element XML file under the
 * common application data folder. QueryPTPDeviceID builds the ID through DeviceHelper, and
 * SavePTPDeviceID, ReadPTPDeviceID and DeleteSaveFile manage the stored copy. A static cache,
 * outPTPHWID, is returned by reads while the file exists. Errors are logged and turn into null or
 * no action.
 */
using System;
using System.IO;
using System.Xml;

namespace StaticTools
{
    public static class PTPDeviceID 
    {
        private static string _settingFolder = null; 
        /// <summary>
        /// Static initializers run in textual order, so _settingFolder is null at this point.
        /// Reading SettingFolder here builds the path and creates the folder during type
        /// initialization.
        /// </summary>
        private static string PTPDeviceIDSavePath = SettingFolder+ @"PTPDeviceIDInfo.xml"; 

        private static string outPTPHWID = null;

        /// <summary>
        /// Returns the ID built by GetPTPI2CHWID only if some device in the HID class set, present
        /// or not, lists it among its hardware IDs. When no ID is built, id is null and
        /// ContainsHardwareID throws before its own try, so the catch here logs the error and null
        /// is returned.
        /// </summary>
        public static string QueryPTPDeviceID()
        {
			Tools.ShowLog("QueryPTPDeviceID start", "_PTPDeviceID");
		    
            string result = null;
            try
            {
                string id = DeviceHelper.GetPTPI2CHWID(Tools.HIDGUID, Tools.PTPHardwareIDList);
				Tools.ShowLog("PTPI2CHWID:" + id, "_PTPDeviceID");

                if (DeviceHelper.ContainsHardwareID(Tools.HIDGUID, id))
                {
					Tools.ShowLog("ContainsHardwareID result=true", "_PTPDeviceID");
					
                    result = id;
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("QueryPTPDeviceID get error:" + ex.Message, "_PTPDeviceID");
            }
			
			Tools.ShowLog("QueryPTPDeviceID end, result:" + result, "_PTPDeviceID");
			
            return result;
        }

        public static string SettingFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_settingFolder))
                {
                    _settingFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\ASUSFlipLock\";

                    if (!Directory.Exists(_settingFolder))
                    {
                        Directory.CreateDirectory(_settingFolder);
                    }
                }

                return _settingFolder;
            }
        }

        public static string ReadPTPDeviceID()
        {
            Tools.ShowLog("ReadPTPDeviceID start", "_PTPDeviceID");

            string result = null;

            try
            {
                if (File.Exists(PTPDeviceIDSavePath))
                {
                    // The cache is consulted only while the file exists. It holds the value from
                    // the last save or from the last successful read.
                    if (!string.IsNullOrEmpty(outPTPHWID))
                    {
                        result = outPTPHWID;
                    }
                    else
                    {
                        XmlDocument configDoc = new XmlDocument();
                        // With a null resolver, external DTDs and entities referenced in the file
                        // are not fetched.
                        configDoc.XmlResolver = null;
                        configDoc.Load(PTPDeviceIDSavePath);

                        // The root element is PTPHWID, the same element that SavePTPDeviceID
                        // writes.
                        XmlNode hwidNode = configDoc.SelectSingleNode("/PTPHWID");
                        if (hwidNode != null)
                        {
                            result = hwidNode.InnerText;
                            outPTPHWID = result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("ReadPTPDeviceID get error:" + ex.Message, "_PTPDeviceID");
            }

            Tools.ShowLog("ReadPTPDeviceID end, result:" + result, "_PTPDeviceID");

            return result;
        }

        public static void SavePTPDeviceID(string hwID)
        {
            Tools.ShowLog("SavePTPDeviceID start, hwid:" + hwID, "_PTPDeviceID");

            try
            {
                XmlDocument xmlSaveDoc = new XmlDocument();
                XmlElement rootSave = xmlSaveDoc.CreateElement("PTPHWID");
                rootSave.InnerText = hwID;
                xmlSaveDoc.AppendChild(rootSave);
                // This overwrites any existing file, and the cache is updated only after the save
                // succeeds.
                xmlSaveDoc.Save(PTPDeviceIDSavePath);
                outPTPHWID = hwID;
            }
            catch (Exception ex)
            {
                Tools.ShowLog("SavePTPDeviceID get error:" + ex.Message, "_PTPDeviceID");
            }

            Tools.ShowLog("SavePTPDeviceID end", "_PTPDeviceID");
        }

        public static void DeleteSaveFile()
        {
            Tools.ShowLog("DeleteSaveFile", "_PTPDeviceID");

            try
            {
                File.Delete(PTPDeviceIDSavePath);
                // File.Delete does not throw when the file is missing, so the cache is cleared in
                // that case too. A file written later by other means is then read from disk rather
                // than from the old value.
                outPTPHWID = null;
            }
            catch (Exception ex)
            {
                Tools.ShowLog("DeleteSaveFile get error:" + ex.Message, "_PTPDeviceID");
            }
        }

    }

}
