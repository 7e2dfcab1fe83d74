using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The machine the tests run on: a device file for the setupapi stand-in, and the model as
    /// the registry holds it.
    /// </summary>
    static class Stand
    {
        public const string Mouse = @"HID\VEN_ELAN&DEV_1201&COL01\5&1A2B&0&0000";
        public const string Touchpad = @"HID\VEN_ELAN&DEV_1201&COL02\5&1A2B&0&0001";
        public const string I2C = @"ACPI\ELAN1201\4&2C3D&0";
        public const string Absent = @"USB\VID_046D&PID_C52B\6&1234";
        public const string Wifi = @"PCI\VEN_168C&DEV_003E\4&38A&0&00E1";

        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "FlipControlTests");

        /// <summary>Writes the device file, the Wi-Fi adapter disabled and the rest enabled, and points the stand-in at it.</summary>
        public static void Devices(bool withI2C = true)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "devices.txt");
            File.WriteAllLines(path, new[]
            {
                Mouse + @" 1 1 HID\VEN_ELAN&DEV_1201&COL01 HID_DEVICE_UP:0001_U:0002 HID_DEVICE",
                Touchpad + @" 1 1 HID\VEN_ELAN&DEV_1201&COL02 HID_DEVICE_UP:000D_U:0005 HID_DEVICE",
                withI2C ? I2C + @" 1 1 ACPI\VEN_ELAN&DEV_1201 ACPI\ELAN1201" : "",
                Absent + @" 0 1 USB\VID_046D&PID_C52B",
                Wifi + @" 1 0 PCI\VEN_168C&DEV_003E&SUBSYS_30A417AA PCI\VEN_168C&DEV_003E",
            });
            Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", path);
        }

        /// <summary>Whether the device file shows the device enabled.</summary>
        public static bool Enabled(string instanceId)
        {
            string line = File.ReadAllLines(Environment.GetEnvironmentVariable("SETUPAPI_DEVICES")).Single(l => l.StartsWith(instanceId + " "));
            return line.Split(' ')[2] == "1";
        }

        public static void Model(string name)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", name);
        }

        /// <summary>Waits up to ten seconds for the condition.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>Runs a program's Main in this process.</summary>
        public static void Run(string assembly, params string[] args)
        {
            MethodInfo main = Assembly.Load(assembly).EntryPoint;
            main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args });
        }
    }
}
