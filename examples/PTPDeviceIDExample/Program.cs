using System;
using StaticTools;

namespace PTPDeviceIDExample
{
    /// <summary>
    /// Finds the touchpad's ACPI ID, keeps it in PTPDeviceID's file and reads it back.
    /// </summary>
    class Program
    {
        static void Main()
        {
            string id = PTPDeviceID.QueryPTPDeviceID();
            Console.WriteLine("QueryPTPDeviceID: " + id);
            PTPDeviceID.SavePTPDeviceID(id);
            Console.WriteLine("ReadPTPDeviceID after save: " + PTPDeviceID.ReadPTPDeviceID());
            PTPDeviceID.DeleteSaveFile();
            Console.WriteLine("ReadPTPDeviceID after delete: " + (PTPDeviceID.ReadPTPDeviceID() ?? "(none)"));
        }
    }
}
