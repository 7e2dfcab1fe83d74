/*
 * Declares the setupapi.dll calls, plus the structs and enums they pass, that are used to find
 * devices and switch them on or off. A device set is opened with SetupDiGetClassDevs and walked by
 * index with SetupDiEnumDeviceInfo, which fills a DeviceInfoData for each member. That element is
 * then used to read registry properties and instance IDs. To change a device's state, a
 * PropertyChangeParameters is stored on the element with SetupDiSetClassInstallParams, and then
 * SetupDiCallClassInstaller runs with DiFunction.PropertyChange. That order is required, because
 * the installer reads the parameters already stored on that same element.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StaticTools
{
    /// <summary>
    /// The SetupAPI calls DeviceHelper makes, in the forms it calls them.
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// The W entry point is named explicitly so the Unicode form is bound. When AllClasses is
        /// set, the API ignores classGuid and returns devices of every class. On failure the call
        /// returns an invalid handle, and SetLastError makes the reason readable through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeDeviceInfoSetHandle SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, SetupDiGetClassDevsFlags flags);

        /// <summary>
        /// memberIndex counts up from 0. The call returns false with ERROR_NO_MORE_ITEMS once the
        /// index passes the last member. The caller must set deviceInfoData.Size before the first
        /// call.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiEnumDeviceInfo(SafeDeviceInfoSetHandle deviceInfoSet, int memberIndex, ref DeviceInfoData deviceInfoData);

        /// <summary>
        /// Used in two calls. The first passes a null buffer and a size of 0 so that requiredSize
        /// reports the byte count, and the second passes a buffer of that size. Hardware IDs arrive
        /// as REG_MULTI_SZ UTF-16 bytes for the caller to decode. The set is taken as a raw IntPtr,
        /// so the set must stay open while that value is used.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryPropertyW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref DeviceInfoData deviceInfoData, uint property, ref int propertyRegDataType, byte[] propertyBuffer, int propertyBufferSize, ref int requiredSize);

        /// <summary>
        /// deviceInstanceIdSize counts characters and should match the StringBuilder's capacity.
        /// requiredSize reports the characters needed, including the terminator.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInstanceIdW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref DeviceInfoData deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        /// <summary>
        /// classInstallParamsSize is the size of the whole struct, while the struct's own Size
        /// field holds only the header size.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiSetClassInstallParamsW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiSetClassInstallParams(SafeDeviceInfoSetHandle deviceInfoSet, ref DeviceInfoData deviceInfoData, ref PropertyChangeParameters classInstallParams, int classInstallParamsSize);

        /// <summary>
        /// With PropertyChange, this applies the parameters that SetupDiSetClassInstallParams
        /// stored on the same deviceInfoData. Calling it without them gives the installer nothing
        /// to apply.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiCallClassInstaller(DiFunction installFunction, SafeDeviceInfoSetHandle deviceInfoSet, ref DeviceInfoData deviceInfoData);

        /// <summary>
        /// Takes the set as a plain IntPtr rather than the safe handle type.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }

    /// <summary>SP_DEVINFO_DATA.</summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DeviceInfoData
    {
        /// <summary>
        /// Must hold Marshal.SizeOf(typeof(DeviceInfoData)) before any call. That is 4 + 16 + 4 + 8
        /// = 32 bytes in a 64-bit process and 4 + 16 + 4 + 4 = 28 in a 32-bit one, so it cannot be
        /// a fixed constant.
        /// </summary>
        public int Size;
        public Guid ClassGuid;
        /// <summary>
        /// Config-manager handle of the device node.
        /// </summary>
        public int DevInst;
        /// <summary>
        /// Pointer-sized, which is why the struct's size depends on the process's bitness.
        /// </summary>
        public IntPtr Reserved;
    }

    /// <summary>SP_PROPCHANGE_PARAMS: the class-install header (Size, DiFunction), then the change.</summary>
    [StructLayout(LayoutKind.Sequential)]
    struct PropertyChangeParameters
    {
        /// <summary>
        /// Holds the header size only, 8 bytes (this int and DiFunction), not the 20 bytes of the
        /// whole struct; SetupAPI rejects a header whose size is wrong.
        /// </summary>
        public int Size;
        /// <summary>
        /// Must name the function that SetupDiCallClassInstaller is then called with, here
        /// PropertyChange.
        /// </summary>
        public DiFunction DiFunction;
        public StateChangeAction StateChange;
        /// <summary>
        /// With Global, the change applies to all hardware profiles and HwProfile is ignored, so it
        /// can stay 0.
        /// </summary>
        public Scopes Scope;
        public int HwProfile;
    }

    /// <summary>DIGCF_ flags.</summary>
    [Flags]
    enum SetupDiGetClassDevsFlags
    {
        /// <summary>
        /// Leaves out devices that are installed but not attached now.
        /// </summary>
        Present = 0x2,
        /// <summary>
        /// Enumerates every setup class, and the GUID passed to SetupDiGetClassDevs is then
        /// ignored.
        /// </summary>
        AllClasses = 0x4
    }

    /// <summary>DIF_ codes.</summary>
    enum DiFunction
    {
        /// <summary>
        /// The only function code declared; it tells the class installer to apply a
        /// PropertyChangeParameters.
        /// </summary>
        PropertyChange = 0x12
    }

    /// <summary>DICS_ state changes.</summary>
    enum StateChangeAction
    {
        /// <summary>
        /// Values placed in PropertyChangeParameters.StateChange.
        /// </summary>
        Enable = 1,
        Disable = 2
    }

    /// <summary>DICS_FLAG_ scopes.</summary>
    enum Scopes
    {
        Global = 1
    }

    /// <summary>
    /// SetupAPI error codes (0xE0000200 to 0xE0000245), so that a log shows a name.
    /// </summary>
    enum SetupApiError
    {
        /// <summary>
        /// Each code exceeds int.MaxValue, so it is cast unchecked into a negative int; 0xE0000200
        /// becomes -536870400. That is the same value Marshal.GetLastWin32Error returns, so casting
        /// that result to SetupApiError prints the name, while a code outside this list prints as a
        /// plain number.
        /// </summary>
        NoAssociatedClass = unchecked((int)0xE0000200),
        ClassMismatch = unchecked((int)0xE0000201),
        DuplicateFound = unchecked((int)0xE0000202),
        NoDriverSelected = unchecked((int)0xE0000203),
        KeyDoesNotExist = unchecked((int)0xE0000204),
        InvalidDevinstName = unchecked((int)0xE0000205),
        InvalidClass = unchecked((int)0xE0000206),
        DevinstAlreadyExists = unchecked((int)0xE0000207),
        DevinfoNotRegistered = unchecked((int)0xE0000208),
        InvalidRegProperty = unchecked((int)0xE0000209),
        NoInf = unchecked((int)0xE000020A),
        NoSuchDevinst = unchecked((int)0xE000020B),
        CantLoadClassIcon = unchecked((int)0xE000020C),
        InvalidClassInstaller = unchecked((int)0xE000020D),
        DiDoDefault = unchecked((int)0xE000020E),
        DiNoFileCopy = unchecked((int)0xE000020F),
        InvalidHwProfile = unchecked((int)0xE0000210),
        NoDeviceSelected = unchecked((int)0xE0000211),
        DevinfoListLocked = unchecked((int)0xE0000212),
        DevinfoDataLocked = unchecked((int)0xE0000213),
        DiBadPath = unchecked((int)0xE0000214),
        NoClassInstallParams = unchecked((int)0xE0000215),
        FileQueueLocked = unchecked((int)0xE0000216),
        BadServiceInstallSect = unchecked((int)0xE0000217),
        NoClassDriverList = unchecked((int)0xE0000218),
        NoAssociatedService = unchecked((int)0xE0000219),
        NoDefaultDeviceInterface = unchecked((int)0xE000021A),
        DeviceInterfaceActive = unchecked((int)0xE000021B),
        DeviceInterfaceRemoved = unchecked((int)0xE000021C),
        BadInterfaceInstallSect = unchecked((int)0xE000021D),
        NoSuchInterfaceClass = unchecked((int)0xE000021E),
        InvalidReferenceString = unchecked((int)0xE000021F),
        InvalidMachineName = unchecked((int)0xE0000220),
        RemoteCommFailure = unchecked((int)0xE0000221),
        MachineUnavailable = unchecked((int)0xE0000222),
        NoConfigMgrServices = unchecked((int)0xE0000223),
        InvalidPropPageProvider = unchecked((int)0xE0000224),
        NoSuchDeviceInterface = unchecked((int)0xE0000225),
        DiPostProcessingRequired = unchecked((int)0xE0000226),
        InvalidCoInstaller = unchecked((int)0xE0000227),
        NoCompatDrivers = unchecked((int)0xE0000228),
        NoDeviceIcon = unchecked((int)0xE0000229),
        InvalidInfLogConfig = unchecked((int)0xE000022A),
        DiDontInstall = unchecked((int)0xE000022B),
        InvalidFilterDriver = unchecked((int)0xE000022C),
        NonWindowsNtDriver = unchecked((int)0xE000022D),
        NonWindowsDriver = unchecked((int)0xE000022E),
        NoCatalogForOemInf = unchecked((int)0xE000022F),
        DevInstallQueueNonNative = unchecked((int)0xE0000230),
        NotDisableable = unchecked((int)0xE0000231),
        CantRemoveDevinst = unchecked((int)0xE0000232),
        InvalidTarget = unchecked((int)0xE0000233),
        DriverNonNative = unchecked((int)0xE0000234),
        InWow64 = unchecked((int)0xE0000235),
        SetSystemRestorePoint = unchecked((int)0xE0000236),
        IncorrectlyCopiedInf = unchecked((int)0xE0000237),
        SceDisabled = unchecked((int)0xE0000238),
        UnknownException = unchecked((int)0xE0000239),
        PnpRegistryError = unchecked((int)0xE000023A),
        RemoteRequestUnsupported = unchecked((int)0xE000023B),
        NotAnInstalledOemInf = unchecked((int)0xE000023C),
        InfInUseByDevices = unchecked((int)0xE000023D),
        DiFunctionObsolete = unchecked((int)0xE000023E),
        NoAuthenticodeCatalog = unchecked((int)0xE000023F),
        AuthenticodeDisallowed = unchecked((int)0xE0000240),
        AuthenticodeTrustedPublisher = unchecked((int)0xE0000241),
        AuthenticodeTrustNotEstablished = unchecked((int)0xE0000242),
        AuthenticodePublisherNotTrusted = unchecked((int)0xE0000243),
        SignatureOsAttributeMismatch = unchecked((int)0xE0000244),
        OnlyValidateViaAuthenticode = unchecked((int)0xE0000245)
    }
}
