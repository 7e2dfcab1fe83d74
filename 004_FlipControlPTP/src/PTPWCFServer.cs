/*
 * Exposes device enable and disable operations as a WCF service. The contract declares three
 * calls, and the single service object hands each one to StaticTools.DeviceHelper and returns its
 * success flag; Initial does no device work and always returns true.
 */
using System;
using System.ServiceModel;
using Microsoft.Win32;

namespace FlipControlPTP
{
    [ServiceContract]
    interface IFlipPTPServer
    {
        [OperationContract]
        bool Initial();

        [OperationContract]
        bool SetPTPStatus(string hardwareID, bool enable);

        [OperationContract]
        bool SetPTPStatusByUSage(string Usage, string UsagePage, bool enable);
    }

    /// <summary>
    /// Single mode makes one object answer every call, which lets Program hand ServiceHost a
    /// ready-made instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class FlipPTPServer : IFlipPTPServer
    {
        public bool Initial()
        {
            return true;
        }

        public bool SetPTPStatus(string hardwareID, bool enable)
        {
            return StaticTools.DeviceHelper.SetDeviceEnabledByHardwareID(StaticTools.Tools.HIDGUID, hardwareID, enable);
        }

        public bool SetPTPStatusByUSage(string Usage, string UsagePage, bool enable)
        {
            return StaticTools.DeviceHelper.SetDeviceEnabledByUsage(Usage, UsagePage, enable);
        }
    }
}
