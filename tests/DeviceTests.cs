using System;
using System.IO;
using StaticTools;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        public DeviceTests()
        {
            // xUnit creates a new instance for each test, so every test starts from a rewritten
            // file with everything enabled except the Wi-Fi adapter.
            Stand.Devices();
        }

        [Theory]
        [InlineData("Q304UA", true)]
        [InlineData("X200CA", false)]
        public void RestorePTPDisablesThenEnablesTheTouchpad(string model, bool switchesI2C)
        {
            // The model decides whether RestorePTP also switches the I2C device: Q304UA does and
            // X200CA does not.
            Stand.Model(model);

            Stand.Run("RestorePTP", "0");
            Assert.False(Stand.Enabled(Stand.Mouse));
            Assert.False(Stand.Enabled(Stand.Touchpad));
            // For Q304UA, switchesI2C is true, so the I2C device is expected disabled (Enabled is
            // !true, which is false); for X200CA it stays enabled.
            Assert.Equal(!switchesI2C, Stand.Enabled(Stand.I2C));

            // Without the "0" argument, RestorePTP enables all three devices again.
            Stand.Run("RestorePTP");
            Assert.True(Stand.Enabled(Stand.Mouse));
            Assert.True(Stand.Enabled(Stand.Touchpad));
            Assert.True(Stand.Enabled(Stand.I2C));
        }

        [Fact]
        public void HardwareIDMatchesExactlyOrByPrefix()
        {
            Assert.True(DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"HID\VEN_ELAN&DEV_1201&COL02", false));
            Assert.False(Stand.Enabled(Stand.Touchpad));
            Assert.True(Stand.Enabled(Stand.Mouse));

            // The trailing * makes a prefix match, which hits the I2C device's ID
            // ACPI\VEN_ELAN&DEV_1201.
            Assert.True(DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"ACPI\VEN_ELAN*", false));
            Assert.False(Stand.Enabled(Stand.I2C));
            // Without a *, a partial ID matches nothing.
            Assert.False(DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"HID\VEN_ELAN&DEV_12", false));
        }

        [Fact]
        public void AnIDNoPresentDeviceHasSwitchesNothing()
        {
            // The USB device is written with present set to 0, so switching by its ID finds
            // nothing and its enabled column stays 1.
            Assert.False(DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"HID\VEN_NONE&DEV_0000", false));
            Assert.False(DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, @"USB\VID_046D&PID_C52B", false));
            Assert.True(Stand.Enabled(Stand.Absent));

            // ContainsHardwareID ignores case and still finds the device that is not present.
            Assert.True(DeviceHelper.ContainsHardwareID(Tools.HIDGUID, @"usb\vid_046d&pid_c52b"));
            Assert.False(DeviceHelper.ContainsHardwareID(Tools.HIDGUID, @"HID\VEN_NONE&DEV_0000"));
        }

        [Fact]
        public void InstanceIdMatchesTheWholeId()
        {
            // A hardware ID is not an instance ID; only the full instance ID with its suffix
            // selects the device.
            Assert.False(DeviceHelper.SetDeviceEnabledByinstanceId(Tools.HIDGUID, @"HID\VEN_ELAN&DEV_1201&COL02", false));
            Assert.True(DeviceHelper.SetDeviceEnabledByinstanceId(Tools.HIDGUID, Stand.Touchpad, false));
            Assert.False(Stand.Enabled(Stand.Touchpad));
            Assert.True(Stand.Enabled(Stand.Mouse));
        }
        [Fact]
        public void UsageSwitchesTheCollectionThatCarriesIt()
        {
            // The pair matches the touchpad collection's HID_DEVICE_UP:000D_U:0005; the first
            // argument takes the U part, so "0006" matches nothing.
            Assert.True(DeviceHelper.SetDeviceEnabledByUsage("0005", "000D", false));
            Assert.False(Stand.Enabled(Stand.Touchpad));
            Assert.True(Stand.Enabled(Stand.Mouse));
            Assert.False(DeviceHelper.SetDeviceEnabledByUsage("0006", "000D", false));

            Assert.True(DeviceHelper.ContainsUsageID("0005", "000D", @"HID\VEN_ELAN&DEV_1201&COL02"));
            // COL01 carries 0001/0002, so the pair is not found on it.
            Assert.False(DeviceHelper.ContainsUsageID("0005", "000D", @"HID\VEN_ELAN&DEV_1201&COL01"));
        }

        [Fact]
        public void PTPDeviceIDReadsBackTheLastSavedID()
        {
            // Deleting first keeps a file left by another test from answering the read.
            PTPDeviceID.DeleteSaveFile();
            string id = PTPDeviceID.QueryPTPDeviceID();
            // Equals the I2C device's first hardware ID; with that device absent the query gives
            // null.
            Assert.Equal(@"ACPI\VEN_ELAN&DEV_1201", id);
            PTPDeviceID.SavePTPDeviceID(id);
            Assert.Equal(id, PTPDeviceID.ReadPTPDeviceID());

            PTPDeviceID.SavePTPDeviceID(@"ACPI\VEN_SYNA&DEV_7813");
            Assert.Equal(@"ACPI\VEN_SYNA&DEV_7813", PTPDeviceID.ReadPTPDeviceID());
            PTPDeviceID.DeleteSaveFile();
            Assert.Null(PTPDeviceID.ReadPTPDeviceID());

            // Another process saves after the delete.
            File.WriteAllText(PTPDeviceID.SettingFolder + "PTPDeviceIDInfo.xml", @"<PTPHWID>ACPI\VEN_ELAN&amp;DEV_1201</PTPHWID>");
            // The file is read anew on each call, and its XML escape &amp; comes back as &.
            Assert.Equal(@"ACPI\VEN_ELAN&DEV_1201", PTPDeviceID.ReadPTPDeviceID());
            PTPDeviceID.DeleteSaveFile();
        }

        [Fact]
        public void NoTouchpadIDWithoutTheDeviceItNames()
        {
            // withI2C false writes an empty line in place of the ACPI device.
            Stand.Devices(withI2C: false);
            Assert.Null(PTPDeviceID.QueryPTPDeviceID());
        }
    }
}
