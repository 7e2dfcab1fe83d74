using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using FlipControlPTP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FlipControlPTP in a folder that stands for the System folder (Mono's is ""): the shipped
    /// wifiSetting.xml, its two power tables, the posture for the user32 stand-in.
    /// </summary>
    public class FlipControlTests
    {
        /// <summary>
        /// Null means no form is running; the constructor sets it to null before each test.
        /// </summary>
        private static readonly FieldInfo instance = typeof(Program.FlipControlPTPForm).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The file the power table is copied over; AwaitPower expects it to hold the table's text.
        /// </summary>
        private readonly string target = Path.Combine(Stand.Folder, "drivers", "bdwlan30.bin");

        public FlipControlTests()
        {
            Stand.Devices();
            Stand.Model("Q304UA");
            string tables = Path.Combine(Stand.Folder, "WifiPower", "Qualcomm");
            Directory.CreateDirectory(tables);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // The shipped Q304UA entry names these Qualcomm tables and this target, so the
            // expected text can only come from there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wifiSetting.xml"), Path.Combine(Stand.Folder, "WifiPower", "wifiSetting.xml"), true);
            File.WriteAllText(Path.Combine(tables, "bdwlan30_slate.bin"), "slate table");
            File.WriteAllText(Path.Combine(tables, "bdwlan30_laptop.bin"), "laptop table");
            // Removes a leftover target so that only a fresh copy can satisfy AwaitPower.
            File.Delete(target);
            // With the System folder "", the paths SetPower builds resolve against the current
            // folder, so Stand.Folder stands in for it.
            Directory.SetCurrentDirectory(Stand.Folder);
            Environment.SetEnvironmentVariable("USER32_POSTURE", Path.Combine(Stand.Folder, "posture"));
            instance.SetValue(null, null);
        }

        [Theory]
        [InlineData("slate", "slate table")]
        [InlineData("laptop", "laptop table")]
        public void StartSetsThePowerOfThePostureUntilStop(string posture, string table)
        {
            Posture(posture);
            // With mInstance cleared, Stop before Start throws.
            Assert.Throws<InvalidOperationException>(() => Program.FlipControlPTPForm.Stop());

            Program.FlipControlPTPForm.Start();
            AwaitPower(table);
            Form form = (Form)instance.GetValue(null);
            Assert.False(form.Visible);
            Program.FlipControlPTPForm.Stop();
            // The form closes asynchronously after Stop, so the test waits for it to be disposed.
            Stand.WaitFor(() => form.IsDisposed);
        }

        [Fact]
        public void PostureChangeAndResumeSetThePowerAnew()
        {
            Posture("laptop");
            Program.FlipControlPTPForm.Start();
            AwaitPower("laptop table");

            Posture("slate");
            // lParam carries the setting's name as a Unicode string, as the real message does.
            Deliver(Program.FlipControlPTPForm.WM_SETTINGCHANGE, IntPtr.Zero, "ConvertibleSlateMode");
            AwaitPower("slate table");

            Posture("laptop");
            Deliver(0x218, (IntPtr)0x12, null);   // WM_POWERBROADCAST, PBT_APMRESUMEAUTOMATIC
            AwaitPower("laptop table");
            Program.FlipControlPTPForm.Stop();
        }

        [Fact]
        public void AModelWithNoEntryEnds()
        {
            Stand.Model("X200CA");
            // Main runs on its own thread; Join returning true within 10 seconds shows the program
            // ended by itself, and no target file shows no table was copied.
            Thread main = new Thread(() => Stand.Run("FlipControlPTP"));
            main.Start();
            Assert.True(main.Join(10000));
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void TheServiceSwitchesDevicesWhileTheProgramRuns()
        {
            Posture("laptop");
            Thread main = new Thread(() => Stand.Run("FlipControlPTP"));
            main.Start();
            AwaitPower("laptop table");

            // A client for the service the running program hosts at FlipPTPServerAddress.
            IFlipPTPServer server = ChannelFactory<IFlipPTPServer>.CreateChannel(new BasicHttpBinding(), new EndpointAddress(Program.FlipPTPServerAddress));
            Assert.True(server.Initial());
            Assert.True(server.SetPTPStatus(@"HID\VEN_ELAN&DEV_1201&COL01", false));
            Assert.False(Stand.Enabled(Stand.Mouse));
            Assert.True(server.SetPTPStatus(@"HID\VEN_ELAN&DEV_1201&COL01", true));
            Assert.True(Stand.Enabled(Stand.Mouse));
            // An ID with no device reports false through the service too.
            Assert.False(server.SetPTPStatus(@"HID\VEN_NONE&DEV_0000", false));
            Assert.True(server.SetPTPStatusByUSage("0005", "000D", false));
            Assert.False(Stand.Enabled(Stand.Touchpad));

            Program.FlipControlPTPForm.Stop();
            // Stop makes the program's Main return, ending the thread.
            Assert.True(main.Join(10000));
        }

        private static void Posture(string posture)
        {
            File.WriteAllText(Path.Combine(Stand.Folder, "posture"), posture);
        }

        /// <summary>
        /// Waits for the window, the table in the target file and the adapter enabled again (the
        /// device file starts with it disabled), then lays both back for the next change.
        /// </summary>
        private void AwaitPower(string table)
        {
            Stand.WaitFor(() => instance.GetValue(null) != null && File.Exists(target) && File.ReadAllText(target) == table && Stand.Enabled(Stand.Wifi));
            // Rewriting the device file disables the adapter again and deleting the target clears
            // the table, so the next wait is satisfied only by a new SetPower.
            Stand.Devices();
            File.Delete(target);
        }

        /// <summary>Hands a message to the window's WndProc on the window's thread.</summary>
        private static void Deliver(int msg, IntPtr wParam, string lParam)
        {
            Form form = (Form)instance.GetValue(null);
            MethodInfo wndProc = typeof(Program.FlipControlPTPForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            // StringToHGlobalUni gives IntPtr.Zero for a null string, as the resume message needs.
            Message message = Message.Create(form.Handle, msg, wParam, Marshal.StringToHGlobalUni(lParam));
            // WndProc is protected and must run on the window's thread, hence reflection inside
            // form.Invoke.
            form.Invoke(new MethodInvoker(() => wndProc.Invoke(form, new object[] { message })));
        }
    }
}
