/*
 * Enables the devices whose hardware IDs appear in a list under Tools.HIDGUID, or disables them if
 * the first argument is "0". It logs the start and end of the run, and handles one extra device
 * only on one machine name.
 */
using StaticTools;
namespace RestorePTP
{
    class Program
    {
        static void Main(string[] args)
        {
            // Enabling is the default; only an exact "0" first argument turns it off, and any
            // other argument or none keeps it true.
            bool status = true;
            if (args != null && args.Length > 0)
            {
                if (args[0] == "0")
                {
                    status = false;
                }
            }
            Tools.ShowLog("RestorePTP START", "_RestorePTP");

            string machineName = Tools.GetMachineName();
            // The extra device gets the same status before the shared list is applied.
            if (machineName == "Q304UA")
            {
                DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"ACPI\VEN_ELAN&DEV_1201", status);
            }
            DeviceHelper.SetDeviceEnabledByHardwareIDs(Tools.HIDGUID, Tools.PTPSetStatusHardwareIDList, status);
           
            Tools.ShowLog("RestorePTP END", "_RestorePTP");
        }
    }
}
