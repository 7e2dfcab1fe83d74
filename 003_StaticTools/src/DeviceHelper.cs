/*
 * Enables, disables and queries Windows devices through SetupAPI, picking a device by instance ID,
 * by hardware ID (exact, or as a prefix when the pattern holds a '*') or by HID usage. Each public
 * method opens a device information set with SetupDiGetClassDevs and copies its entries into an
 * array with GetDeviceInfoData. It then scans that array by index for a matching ID and, when
 * switching, passes the hit to EnableDevice. The set is held in a SafeDeviceInfoSetHandle, which
 * is closed in a finally block or a using, and its release destroys the native list. Most failures
 * are logged through Tools and come back as false, -1 or null; the instance-ID path lets
 * exceptions through instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.Linq;
using System.ComponentModel;


namespace StaticTools
{
    public sealed class DeviceHelper
    {
        /// <summary>
        /// Property codes for SetupDiGetDeviceRegistryProperty. They are passed as raw UInt32, so
        /// the values must keep the SetupAPI numbering. Only SPDRP_HARDWAREID is read in this
        /// class.
        /// </summary>
        private enum SetupDiGetDeviceRegistryPropertyEnum : uint
        {
            SPDRP_DEVICEDESC = 0x00000000, // DeviceDesc (R/W)
            SPDRP_HARDWAREID = 0x00000001, // HardwareID (R/W)
            SPDRP_COMPATIBLEIDS = 0x00000002, // CompatibleIDs (R/W)
            SPDRP_UNUSED0 = 0x00000003, // unused
            SPDRP_SERVICE = 0x00000004, // Service (R/W)
            SPDRP_UNUSED1 = 0x00000005, // unused
            SPDRP_UNUSED2 = 0x00000006, // unused
            SPDRP_CLASS = 0x00000007, // Class (R--tied to ClassGUID)
            SPDRP_CLASSGUID = 0x00000008, // ClassGUID (R/W)
            SPDRP_DRIVER = 0x00000009, // Driver (R/W)
            SPDRP_CONFIGFLAGS = 0x0000000A, // ConfigFlags (R/W)
            SPDRP_MFG = 0x0000000B, // Mfg (R/W)
            SPDRP_FRIENDLYNAME = 0x0000000C, // FriendlyName (R/W)
            SPDRP_LOCATION_INFORMATION = 0x0000000D, // LocationInformation (R/W)
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E, // PhysicalDeviceObjectName (R)
            SPDRP_CAPABILITIES = 0x0000000F, // Capabilities (R)
            SPDRP_UI_NUMBER = 0x00000010, // UiNumber (R)
            SPDRP_UPPERFILTERS = 0x00000011, // UpperFilters (R/W)
            SPDRP_LOWERFILTERS = 0x00000012, // LowerFilters (R/W)
            SPDRP_BUSTYPEGUID = 0x00000013, // BusTypeGUID (R)
            SPDRP_LEGACYBUSTYPE = 0x00000014, // LegacyBusType (R)
            SPDRP_BUSNUMBER = 0x00000015, // BusNumber (R)
            SPDRP_ENUMERATOR_NAME = 0x00000016, // Enumerator Name (R)
            SPDRP_SECURITY = 0x00000017, // Security (R/W, binary form)
            SPDRP_SECURITY_SDS = 0x00000018, // Security (W, SDS form)
            SPDRP_DEVTYPE = 0x00000019, // Device Type (R/W)
            SPDRP_EXCLUSIVE = 0x0000001A, // Device is exclusive-access (R/W)
            SPDRP_CHARACTERISTICS = 0x0000001B, // Device Characteristics (R/W)
            SPDRP_ADDRESS = 0x0000001C, // Device Address (R)
            SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D, // UiNumberDescFormat (R/W)
            SPDRP_DEVICE_POWER_DATA = 0x0000001E, // Device Power Data (R)
            SPDRP_REMOVAL_POLICY = 0x0000001F, // Removal Policy (R)
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020, // Hardware Removal Policy (R)
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021, // Removal Policy Override (RW)
            SPDRP_INSTALL_STATE = 0x00000022, // Device Install State (R)
            SPDRP_LOCATION_PATHS = 0x00000023, // Device Location Paths (R)
            SPDRP_BASE_CONTAINERID = 0x00000024  // Base ContainerID (R)
        }


        /// <summary>
        /// The class has only static members, so this private constructor keeps it from being
        /// instantiated.
        /// </summary>
        private DeviceHelper(){}

        /// <summary>
        /// Switches the first present device whose instance ID equals instanceId, using an ordinal,
        /// case-sensitive comparison, and returns false when none matches. There is no catch here,
        /// so a Win32Exception from GetIndexOfInstance or EnableDevice reaches the caller once the
        /// finally block has released the set.
        /// </summary>
        public static bool SetDeviceEnabledByinstanceId(Guid classGuid, string instanceId, bool enable)
        {
            bool result = false;
            SafeDeviceInfoSetHandle diSetHandle = null;
            try
            {
                diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.Present | SetupDiGetClassDevsFlags.AllClasses); 
                DeviceInfoData[] diData = GetDeviceInfoData(diSetHandle);
                int deviceIndex = GetIndexOfInstance(diSetHandle, diData, instanceId);

                // A result of -1 means no match, and the upper bound keeps the index inside
                // diData.
                if (deviceIndex >= 0 && deviceIndex < diData.Length)
                {
                    result = EnableDevice(diSetHandle, diData[deviceIndex], enable);
                }
            }
            finally
            {
                // A SafeHandle releases its handle only once, so calling Dispose after Close does
                // not destroy the list a second time.
                if (diSetHandle != null)
                {
                    if (diSetHandle.IsClosed == false)
                    {
                        diSetHandle.Close();
                    }
                    diSetHandle.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// A HID collection carries its usage in the hardware ID HID_DEVICE_UP:&lt;page&gt;_U:&lt;usage&gt;,
        /// so the present device with that ID is switched.
        /// </summary>
        public static bool SetDeviceEnabledByUsage(string Usage, string UsagePage, bool enable)
        {
            // The ID is looked up only among present devices of the HID class set, through the
            // same matching as SetDeviceEnabledByHardwareID.
            return SetDeviceEnabledByHardwareID(Tools.HIDGUID, UsageHardwareID(Usage, UsagePage), enable);
        }

        /// <summary>
        /// Whether the first device that has hardwareID also carries the usage.
        /// </summary>
        public static bool ContainsUsageID(string Usage, string UsagePage, string hardwareID)
        {
            // Only the ID list of the first device matching hardwareID is checked, either exactly
            // or as a prefix when the pattern holds a '*'. The set is opened without the Present
            // flag, so devices that are not currently present are searched too. Errors are logged
            // and give false.
            bool result = false;
            Guid classGuid = Tools.HIDGUID;
            try
            {
                using (SafeDeviceInfoSetHandle diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.AllClasses))
                {
                    string[] hwIDs = GetHardwareIDs(diSetHandle, GetDeviceInfoData(diSetHandle), hardwareID);
                    result = hwIDs != null && hwIDs.Contains(UsageHardwareID(Usage, UsagePage), StringComparer.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("ContainsUsageID get error:" + ex.Message, "_DeviceHelper", false);
            }
            return result;
        }

        private static string UsageHardwareID(string Usage, string UsagePage)
        {
            // The parts are joined as given, with no padding, and then upper-cased. For example,
            // page "000d" and usage "0005" give HID_DEVICE_UP:000D_U:0005, so callers must pass
            // the same digits the device reports.
            return ("HID_DEVICE_UP:" + UsagePage + "_U:" + Usage).ToUpperInvariant();
        }

        /// <summary>
        /// Switches the first present device whose hardware-ID list matches hardwareID, using the
        /// rules of GetHardwareIDIndex. Errors from the lookup or from EnableDevice are logged and
        /// leave the result false.
        /// </summary>
        public static bool SetDeviceEnabledByHardwareID(Guid classGuid, string hardwareID, bool enable)
        {
            bool result = false;
            SafeDeviceInfoSetHandle diSetHandle = null;
            try
            {
                diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.Present | SetupDiGetClassDevsFlags.AllClasses);
                DeviceInfoData[] diData = GetDeviceInfoData(diSetHandle);
                int deviceIndex = GetHardwareIDIndex(diSetHandle, diData, hardwareID);

                if (deviceIndex >= 0 && deviceIndex < diData.Length)
                {
                    result = EnableDevice(diSetHandle, diData[deviceIndex], enable);
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("SetDeviceEnabledByHardwareID get error:" + ex.Message, "_DeviceHelper", false);
            }
            finally
            {
                if (diSetHandle != null)
                {
                    if (diSetHandle.IsClosed == false)
                    {
                        diSetHandle.Close();
                    }
                    diSetHandle.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// One device set and one enumeration serve all the IDs, and each ID is then looked up and
        /// switched on its own. A failure while switching one device is logged and the loop moves
        /// on to the next ID. Each ID's outcome is logged, and an ID with no match logs result
        /// false. Nothing is returned to the caller.
        /// </summary>
        public static void SetDeviceEnabledByHardwareIDs(Guid classGuid, string[] hardwareIDs, bool enable)
        {
            SafeDeviceInfoSetHandle diSetHandle = null;
            try
            {
                diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.Present | SetupDiGetClassDevsFlags.AllClasses);
                DeviceInfoData[] diData = GetDeviceInfoData(diSetHandle);

                foreach (string curID in hardwareIDs)
                {
                    bool result = false;
                    int deviceIndex = GetHardwareIDIndex(diSetHandle, diData, curID);
                    if (deviceIndex >= 0 && deviceIndex < diData.Length)
                    {
                        try
                        {
                            result = EnableDevice(diSetHandle, diData[deviceIndex], enable);
                        }
                        catch (Exception ex)
                        {
                            Tools.ShowLogForceShow("SetDeviceEnabledByHardwareIDs, hardwardID:" + curID + " error:" + ex.Message, "_DeviceHelper", false);
                        }
                    }
                    Tools.ShowLog("SetDeviceEnabledByHardwareIDs, hardwardID:" + curID +" enable:"+enable+", result:" + result, "_DeviceHelper", false);
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("SetDeviceEnabledByHardwareID get error:" + ex.Message, "_DeviceHelper", false);
            }
            finally
            {
                if (diSetHandle != null)
                {
                    if (diSetHandle.IsClosed == false)
                    {
                        diSetHandle.Close();
                    }
                    diSetHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds an ACPI-style ID from the hardware IDs of present devices that match the given
        /// patterns. For each pattern, only the first ID of the matching device is used, and only
        /// when that ID contains both VEN and DEV. The loop does not stop on a hit, so a later
        /// matching pattern overwrites an earlier result. Null means no pattern produced one.
        /// </summary>
        public static string GetPTPI2CHWID(Guid classGuid, string[] hardwareIDs)
        {
            string result = null;
            SafeDeviceInfoSetHandle diSetHandle = null;
            try
            {
                diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.Present | SetupDiGetClassDevsFlags.AllClasses);
                DeviceInfoData[] diData = GetDeviceInfoData(diSetHandle);

                foreach (string curID in hardwareIDs)
                {
                    string[] hwIDs = GetHardwareIDs(diSetHandle, diData, curID);
                    if (null != hwIDs && hwIDs.Length > 0)
                    {               
                        string hwidStr = hwIDs[0].ToUpperInvariant();

                        if (hwidStr.Contains("VEN") && hwidStr.Contains("DEV"))
                        {
                            // For example, HID\VEN_AB&DEV_12&COL01 is cut at its last '&' to
                            // HID\VEN_AB&DEV_12 and then becomes ACPI\VEN_AB&DEV_12. Replace
                            // changes every HID in the string, not just the leading one.
                            int lastIndex = hwidStr.LastIndexOf('&');
                            hwidStr = hwidStr.Substring(0, lastIndex);
                            result = hwidStr.Replace("HID", "ACPI");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("SetDeviceEnabledByHardwareID get error:" + ex.Message, "_DeviceHelper", false);
            }
            finally
            {
                if (diSetHandle != null)
                {
                    if (diSetHandle.IsClosed == false)
                    {
                        diSetHandle.Close();
                    }
                    diSetHandle.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the whole hardware-ID list of the first device, in enumeration order, that has
        /// an ID matching the pattern. Returns null when no device matches or when an error has
        /// been logged.
        /// </summary>
        private static string[] GetHardwareIDs(SafeDeviceInfoSetHandle diSetHandle, DeviceInfoData[] diData, string hardwareID)
        {
            string[] result = null;
            try
            {
                // A trailing '*' turns the pattern into a prefix match. The pattern and the device
                // IDs are both upper-cased before comparing.
                hardwareID = hardwareID.ToUpperInvariant();
                // Any '*' selects prefix mode, but TrimEnd removes only trailing stars, so a star
                // inside the pattern stays a literal character. A pattern of just "*" becomes
                // empty and matches the first device that reports any IDs.
                bool containsStar = hardwareID.Contains('*');

                if (containsStar == true)
                {
                    hardwareID = hardwareID.TrimEnd('*');
                }

                for (int index = 0; index < diData.Length; index++)
                {
                    string[] hwIDs = GetHardwareID(diSetHandle, diData, index);
                    if (hwIDs != null)
                    {
                        foreach (string hwID in hwIDs)
                        {
                            if (containsStar == false)
                            {
                                if (hwID.ToUpperInvariant() == hardwareID)
                                {
                                    result = hwIDs;
                                    break;
                                }
                            }
                            else
                            {
                                if (hwID.ToUpperInvariant().StartsWith(hardwareID))
                                {
                                    result = hwIDs;
                                    break;
                                }
                            }
                        }
                        // The break inside the foreach leaves only the ID list, so this check is
                        // what stops the device loop at the first hit.
                        if (result != null)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("GetHardwareIDs get error:" + ex.Message, "_DeviceHelper", false);
            }

            return result;
        }

        /// <summary>
        /// Uses the same matching as GetHardwareIDs but returns the index into diData of the first
        /// matching device, or -1 for no match or a logged error. Callers use this index to pick
        /// the entry they pass to EnableDevice.
        /// </summary>
        private static int GetHardwareIDIndex(SafeDeviceInfoSetHandle diSetHandle, DeviceInfoData[] diData, string hardwareID)
        {
            int result = -1;
            try
            {
                hardwareID = hardwareID.ToUpperInvariant();
                bool containsStar = hardwareID.Contains('*');

                if (containsStar == true)
                {
                    hardwareID = hardwareID.TrimEnd('*');
                }

                for (int index = 0; index < diData.Length; index++)
                {
                    string[] hwIDs = GetHardwareID(diSetHandle, diData, index);
                    if (hwIDs != null)
                    {
                        foreach (string hwID in hwIDs)
                        {
                            if (containsStar == false)
                            {
                                if (hwID.ToUpperInvariant() == hardwareID)
                                {
                                    result = index;
                                    break;
                                }
                            }
                            else
                            {
                                if (hwID.ToUpperInvariant().StartsWith(hardwareID))
                                {
                                    result = index;
                                    break;
                                }
                            }
                        }
                        if (result >= 0)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("GetHardwareIDIndex get error:" + ex.Message, "_DeviceHelper", false);
            }

            return result;
        }

        /// <summary>
        /// Tells whether any device in the class set, present or not, matches hardwareID. The
        /// upper-casing runs before the try, so a null hardwareID throws to the caller instead of
        /// being logged.
        /// </summary>
        public static bool ContainsHardwareID(Guid classGuid, string hardwareID)
        {
            bool result = false;
            SafeDeviceInfoSetHandle diSetHandle = null;

            hardwareID = hardwareID.ToUpperInvariant();

            try
            {
                diSetHandle = NativeMethods.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.AllClasses);
                DeviceInfoData[] diData = GetDeviceInfoData(diSetHandle);
                int deviceIndex = GetHardwareIDIndex(diSetHandle, diData, hardwareID);

                if (deviceIndex >= 0 && deviceIndex < diData.Length)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLogForceShow("ContainsHardwareID get error:" + ex.Message, "_DeviceHelper", false);
            }
            finally
            {
                if (diSetHandle != null)
                {
                    if (diSetHandle.IsClosed == false)
                    {
                        diSetHandle.Close();
                    }
                    diSetHandle.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Enumerates the set from index 0 upward and adds each entry until SetupDiEnumDeviceInfo
        /// returns false, which ends the list whatever the reason. Size is set to the marshalled
        /// structure size before every call, as SetupAPI requires. An empty set gives an empty
        /// array.
        /// </summary>
        private static DeviceInfoData[] GetDeviceInfoData(SafeDeviceInfoSetHandle handle)
        {
            List<DeviceInfoData> data = new List<DeviceInfoData>();
            DeviceInfoData device = new DeviceInfoData();
            int size = Marshal.SizeOf(device);
            device.Size = size;

            Int32 idx = 0;
            while(NativeMethods.SetupDiEnumDeviceInfo(handle, idx, ref device))
            {
                data.Add(device);
                idx ++;
                device = new DeviceInfoData();
                device.Size = size;
            }

            return data.ToArray();
        }

        /// <summary>
        /// Reads the HardwareID property of entry index. The first attempt uses a 1024-byte buffer,
        /// which holds 512 UTF-16 characters. reqSize returns the number of bytes written and
        /// limits the decoding below. The method returns null when the read fails with any other
        /// error or when the retry fails.
        /// </summary>
        private static string[] GetHardwareID(SafeDeviceInfoSetHandle handle, DeviceInfoData[]diData, Int32 index)
        {
            int buffsize = 1024;
            int reqSize = 0;
            int Datatype = 0;
            string[] result = null;
            Byte[] buffer = new Byte[buffsize];

            bool read = NativeMethods.SetupDiGetDeviceRegistryProperty(handle.DangerousGetHandle(), ref diData[index], (UInt32)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID,  ref Datatype, buffer, buffsize, ref reqSize);
            // Error 122 is ERROR_INSUFFICIENT_BUFFER: a longer ID list is read again at the size asked for.
            if (!read && Marshal.GetLastWin32Error() == 122)
            {
                buffsize = reqSize;
                buffer = new Byte[buffsize];
                read = NativeMethods.SetupDiGetDeviceRegistryProperty(handle.DangerousGetHandle(), ref diData[index], (UInt32)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID,  ref Datatype, buffer, buffsize, ref reqSize);
            }
            if(read)
            {
                string hwids = Encoding.Unicode.GetString(buffer, 0, reqSize);
                // The property is a list of null-terminated strings ending in an extra null, so
                // the split leaves trailing empty entries: A\0B\0\0 gives A, B, "" and "". These
                // empty entries never equal a non-empty pattern.
                result = hwids.Split(new char[]{'\0'});
            }

            return result;
        }


        /// <summary>
        /// Checks the entries in order and returns the index of the first whose instance ID equals
        /// instanceId exactly, or -1. A device whose ID cannot be read throws a Win32Exception
        /// carrying the last error, which ends the scan.
        /// </summary>
        private static int GetIndexOfInstance(SafeDeviceInfoSetHandle handle, DeviceInfoData[] diData, string instanceId)
        {
            for (int index = 0; index <= diData.Length - 1; index++)
            {
                // A capacity of 1 holds only the terminator, so for any non-empty ID the first
                // call fails with error 122 and reports the size needed for the second call.
                StringBuilder sbBuffer = new StringBuilder(1);
                int requiredSize = 0;

                bool result = NativeMethods.SetupDiGetDeviceInstanceId(handle.DangerousGetHandle(), ref diData[index], sbBuffer, sbBuffer.Capacity, out requiredSize);

                if (!result && Marshal.GetLastWin32Error() == 122)  //The user allocated buffer is too small to hold the data requested. The buffer has been set to the size needed. (https://msdn.microsoft.com/en-us/library/windows/hardware/ff551983(v=vs.85).aspx)
                {
                    sbBuffer.Capacity = requiredSize;
                    result = NativeMethods.SetupDiGetDeviceInstanceId(handle.DangerousGetHandle(), ref diData[index], sbBuffer, sbBuffer.Capacity, out requiredSize);
                }

                if (!result)
                {
                    throw new Win32Exception();
                }

                if (instanceId.Equals(sbBuffer.ToString()))
                {
                    return index;
                }

            }
            return -1;
        }

        /// <summary>
        /// Switches one device in two steps: SetupDiSetClassInstallParams stores the state-change
        /// parameters on the device, then SetupDiCallClassInstaller runs the installer for
        /// PropertyChange. If the parameters cannot be stored, a Win32Exception is thrown. If the
        /// installer call fails, the error is logged by its range and false is returned.
        /// </summary>
        private static bool EnableDevice(SafeDeviceInfoSetHandle handle, DeviceInfoData diData, bool enable)
        {
            PropertyChangeParameters @params = new PropertyChangeParameters();
            // This is the size of the class-install header (two 4-byte fields), not of the whole
            // structure; the full structure size is passed separately to
            // SetupDiSetClassInstallParams.
            @params.Size = 8;
            @params.DiFunction = DiFunction.PropertyChange;
            @params.Scope = Scopes.Global;

            if (enable)
            {
                @params.StateChange = StateChangeAction.Enable;
            }
            else
            {
                @params.StateChange = StateChangeAction.Disable;
            }

            bool result = NativeMethods.SetupDiSetClassInstallParams(handle, ref diData, ref @params,Marshal.SizeOf(@params));
            if (!result)
            {
                throw new Win32Exception();
            }

            result = NativeMethods.SetupDiCallClassInstaller(DiFunction.PropertyChange, handle, ref diData);
            if (!result)
            {
                int lastErr = Marshal.GetLastWin32Error();
                // SetupAPI errors are HRESULT-style values with the high bit set, so they appear
                // negative as Int32. For example, 0xE0000231 equals -536870351.
                if (lastErr == (int)SetupApiError.NotDisableable)
                {
                    Tools.ShowLogForceShow("EnableDevice error, Device can't be disabled (programmatically or in Device Manager).", "_DeviceHelper", false);
                }
                else if (lastErr >= (-536870400) && lastErr <= (-536870331))//0xE0000200--0xE0000245
                {
                    // Codes from 0xE0000200 to 0xE0000245 are cast to SetupApiError, so the log
                    // shows a member name where the enum defines one and the number otherwise.
                    Tools.ShowLogForceShow("EnableDevice error, SetupAPI error: " + (SetupApiError)lastErr, "_DeviceHelper", false);
                }
                else
                {
                    Tools.ShowLogForceShow("EnableDevice error, Win32Exception err: " + lastErr, "_DeviceHelper", false);
                }
            }

            // Every outcome is logged here, including the failure paths above.
            Tools.ShowLog("EnableDevice,enable:" + enable + "  result:" + result, "_DeviceHelper", false);

            return result;
        }
    }


    /// <summary>
    /// Owns a device information set handle; base(true) gives it ownership. Both 0 and -1 count as
    /// invalid, so a set that SetupDiGetClassDevs failed to open is never passed to the release.
    /// </summary>
    class SafeDeviceInfoSetHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDeviceInfoSetHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Runs once when the handle is closed or finalized. Destroying the list frees its entries,
        /// so DeviceInfoData taken from the set must not be used afterwards.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return (NativeMethods.SetupDiDestroyDeviceInfoList(handle));
        }
    };
}
