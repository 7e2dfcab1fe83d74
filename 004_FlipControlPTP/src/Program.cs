/*
 * Hosts the FlipPTPServer WCF service over basic HTTP for the life of a hidden window, and keeps
 * wifi power in step with the convertible's slate or laptop posture. Main opens the host, runs the
 * form's message loop and closes the host once that loop returns. When the form is first made
 * visible it creates its handle and checks whether wifi power change is supported; if so, it
 * subscribes to suspend and resume notices and applies the current posture. Later posture-change
 * setting messages and resume or failed-suspend power messages apply it again. Each change runs on
 * its own background thread, turning power on in slate mode and off otherwise.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace FlipControlPTP
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The service is bound to the single FlipPTPServer object passed here, at
            // FlipPTPServerAddress with an empty relative path, so requests go straight to that
            // base address.
            ServiceHost host = new ServiceHost(new FlipPTPServer(), new Uri(FlipPTPServerAddress));
            host.AddServiceEndpoint(typeof(IFlipPTPServer), new BasicHttpBinding(), "");
            host.Open();
            // Blocks on the form's message loop, so the host stays open until the form closes and
            // the loop returns.
            Application.Run(new FlipControlPTPForm());
            host.Close();
        }

        /// <summary>
        /// Where the FlipPTPServer service answers while the program runs.
        /// </summary>
        public const string FlipPTPServerAddress = "http://localhost:8733/FlipPTPServer";

        public class FlipControlPTPForm : Form
        {
            public const int WM_SETTINGCHANGE = 0x1a;
            private const int WM_POWERBROADCAST = 0x218;
            private const int PBT_APMQUERYSUSPENDFAILED = 0x2;
            private const int PBT_APMRESUMEAUTOMATIC = 0x12;

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "RegisterSuspendResumeNotification", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
            private static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, int Flags);
            /// <summary>
            /// Set at the end of the first SetVisibleCore call; its being null is what limits the
            /// setup there to one run, and Stop needs it to reach the form.
            /// </summary>
            private static FlipControlPTPForm mInstance;

            /// <summary>
            /// Stays false until setup reads the setting, and also gates the WM_SETTINGCHANGE
            /// handling in WndProc.
            /// </summary>
            private bool SupportWifiPowerChange = false;

            private string preWndProcCONVERTIBLESLATEMODEStatus;
            

            [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetSystemMetrics")]
            internal static extern int GetSystemMetrics(int n);
            private const int SM_CONVERTIBLESLATEMODE = 8195;

            public static void Start()
            {
                // Starts a second form with its own message loop on a new thread; Windows Forms
                // needs that thread to be STA.
                Thread s = new Thread(new ThreadStart(runForm));
                s.SetApartmentState(ApartmentState.STA);
                s.IsBackground = true; // won't keep app alive
                s.Start();
            }

            public static void Stop()
            {
                if (mInstance == null)
                {
                    throw new InvalidOperationException("Notifier not started");
                }
                // Invoke runs endForm on the thread that owns the window, because the window has
                // to be closed from its own thread.
                mInstance.Invoke(new MethodInvoker(mInstance.endForm));
            }


            private static void runForm()
            {

                Application.Run(new FlipControlPTPForm());
            }

            public FlipControlPTPForm()
            {
                Name = "FlipControlPTPForm";
            }

            private void endForm()
            {
                Close();
                Application.Exit();
            }

            protected override void SetVisibleCore(bool value)
            {
                if (mInstance == null)
                {
                    StaticTools.Tools.ShowLog("FlipControlServiceManager start", "_ServiceManager", false);
                    // Creates the window handle even though the form is never shown, so Handle can
                    // be registered for power notices and the window receives broadcast messages.
                    this.CreateHandle();

                    try
                    {
                        this.SupportWifiPowerChange = StaticTools.WifiStaticSettings.SupportWifiPowerChange();
                        StaticTools.Tools.ShowLog("SupportWifiPowerChange:" + SupportWifiPowerChange, "_ServiceManager", false);

                        if (this.SupportWifiPowerChange == true)
                        {
                            // Flags 0 means hRecipient is a window handle, so suspend and resume
                            // notices arrive as WM_POWERBROADCAST in WndProc.
                            RegisterSuspendResumeNotification(this.Handle, 0);
                            string continuumMode = GetCONVERTIBLESLATEMODEStatus();

                            StaticTools.Tools.ShowLog("GetCONVERTIBLESLATEMODEStatus:" + continuumMode, "_ServiceManager", false);

                            if (StaticTools.WifiStaticSettings.SupportWifiSetting != null)
                            {
                                // The power change runs off the UI thread so the message loop is
                                // not held up; continuumMode is read beforehand and captured by
                                // the delegate.
                                Thread thd = new Thread(delegate ()
                                {
                                    if (continuumMode == "SlateMode")
                                    {
                                        StaticTools.WifiPowerManager.SetPower(true, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                    }
                                    else
                                    {
                                        StaticTools.WifiPowerManager.SetPower(false, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                    }
                                });
                                thd.IsBackground = true;
                                thd.Start();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        StaticTools.Tools.ShowLog("FlipControlServiceManager initial SupportWifiPowerChange get error:" +  ex.Message , "_ServiceManager", false);
                    }
                    StaticTools.Tools.ShowLog("FlipControlServiceManager end", "_ServiceManager", false);
                    if (this.SupportWifiPowerChange == false)
                    {
                        // Without wifi power support there is nothing for the form to watch, so it
                        // closes itself.
                        this.Close();
                    }
               }
                mInstance = this;
                // Whatever the caller asks for, the form is kept hidden.
                value = false;
                base.SetVisibleCore(value);
            }

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                if (m.Msg == WM_SETTINGCHANGE)
                {
                    if (SupportWifiPowerChange == true)
                    {
                        // For this message LParam points to the Unicode name of the setting area
                        // that changed; a zero pointer gives null, which matches nothing below.
                        string lpara = Marshal.PtrToStringUni(m.LParam);
                        if (lpara == "ConvertibleSlateMode")
                        {
                            string continuumMode = GetCONVERTIBLESLATEMODEStatus();

                            StaticTools.Tools.ShowLog("receive ConvertibleSlateMode event and SupportWifiPowerChange, GetCONVERTIBLESLATEMODEStatus:" + continuumMode, "_ServiceManager", false);

                            if (StaticTools.WifiStaticSettings.SupportWifiSetting != null)
                            {
                                Thread thd = new Thread(delegate ()
                                {
                                    if (continuumMode == "SlateMode")
                                    {
                                        StaticTools.WifiPowerManager.SetPower(true, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                    }
                                    else
                                    {
                                        StaticTools.WifiPowerManager.SetPower(false, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                    }
                                });
                                thd.IsBackground = true;
                                thd.Start();
                            }
                        }
                    }
                }
                else if (m.Msg == WM_POWERBROADCAST)
                {
                    // A failed suspend query and an automatic resume both re-apply the posture,
                    // even though the log text names only the resume.
                    if ((m.WParam.ToInt32() == PBT_APMQUERYSUSPENDFAILED) || (m.WParam.ToInt32() == PBT_APMRESUMEAUTOMATIC))
                    {
                        StaticTools.Tools.ShowLog("WndProc receive PBT_APMRESUMEAUTOMATIC", "_ServiceManager", false);

                        string continuumMode = GetCONVERTIBLESLATEMODEStatus();

                        StaticTools.Tools.ShowLog("WndProc receive PBT_APMRESUMEAUTOMATIC and SupportWifiPowerChange, GetCONVERTIBLESLATEMODEStatus:" + continuumMode, "_ServiceManager", false);

                        if (StaticTools.WifiStaticSettings.SupportWifiSetting != null)
                        {
                            Thread thd = new Thread(delegate ()
                            {
                                if (continuumMode == "SlateMode")
                                {
                                    StaticTools.WifiPowerManager.SetPower(true, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                }
                                else
                                {
                                    StaticTools.WifiPowerManager.SetPower(false, StaticTools.WifiStaticSettings.SupportWifiSetting);
                                }
                            });
                            thd.IsBackground = true;
                            thd.Start();
                        }
                    }
                }
                // Every message, handled here or not, still goes on to the default handling.
                base.WndProc(ref m);
            }

            private string GetCONVERTIBLESLATEMODEStatus()
            {
                // The metric is 0 while the device is in slate mode, so 0 maps to "SlateMode" and
                // any other value, such as 1, maps to "LaptopMode".
                if (GetSystemMetrics(SM_CONVERTIBLESLATEMODE) == 0)
                {
                    //Slate Mode
                    return "SlateMode";
                }
                else
                {
                    return "LaptopMode";
                }

            }
        }
    }
}
