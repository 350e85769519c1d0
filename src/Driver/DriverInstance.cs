using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElmeZa.UI.Driver.CmHID;
using ElmeZa.UI.Driver.CmLED;
using ElmeZa.UI.Driver.CmVelvonia;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.Helpers;
using static Zalrerel.CmHidra;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The driver hub: it owns the three SDK services, the settings and the device lists, and every
    /// window reaches the devices through the one instance getInstance returns.
    /// </summary>
    public partial class DriverInstance
    {
        private static DriverInstance _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// The report ID of the head-tracking HID interface.
        /// </summary>
        private const byte HeadTrackingReportID = 0x55;

        /// <summary>
        /// The report length of a CM108 button interface, the length of the button reports that
        /// MainWindow reads.
        /// </summary>
        private const int CM108InputReportLength = 5;

        public VelvoniaSdkService VelvoniaSdkService { get; }
        public HidSdkService HidSdkService { get; }
        private readonly LedSdkService ledSdkService;
        public ConfigManager configManager { get; }
        public IniFileHelper iniMagicVoice2 { get; }
        public IniFileHelper iniRecordingEffect { get; }

        /// <summary>
        /// Environment.TickCount of the last head-tracking coordinate report.
        /// </summary>
        public int lastHIDTime;

        /// <summary>
        /// Each rebuild replaces the lists as a whole, so a reader on another thread always sees
        /// one complete list.
        /// </summary>
        private List<JackDeviceInfo> jackDeviceList = new List<JackDeviceInfo>();
        private List<HIDDeviceInfo> hidDeviceList = new List<HIDDeviceInfo>();
        private List<LEDDeviceInfo> ledDeviceList = new List<LEDDeviceInfo>();

        /// <summary>
        /// Native code holds the HID callback, so the delegate is kept here for as long as it is
        /// registered.
        /// </summary>
        private CmEventCallback hidEventCallback;
        private readonly List<Guid> hidEventRegistered = new List<Guid>();

        private readonly Dictionary<Guid, BatteryStatus> batteryDict = new Dictionary<Guid, BatteryStatus>();

        public static DriverInstance getInstance()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    string userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name);
                    _instance = new DriverInstance(null, null, null, userFolder);
                    // Only the program's own instance touches the application's resources.
                    _instance.LoadLanguage(_instance.GetCurrentLang());
                }
                return _instance;
            }
        }

        /// <summary>
        /// Builds the instance that getInstance returns from now on, on the given SDKs (null takes
        /// the real one) and with its per-user files in userFolder.
        /// </summary>
        public static DriverInstance createInstance(Func<ICmVelvoniaSDK> velvoniaSdk, Func<ICmHIDSDK> hidSdk, Func<ICmLEDSDK> ledSdk, string userFolder)
        {
            lock (_instanceLock)
            {
                _instance = new DriverInstance(velvoniaSdk, hidSdk, ledSdk, userFolder);
                return _instance;
            }
        }

        private DriverInstance(Func<ICmVelvoniaSDK> velvoniaSdk, Func<ICmHIDSDK> hidSdk, Func<ICmLEDSDK> ledSdk, string userFolder)
        {
            configManager = new ConfigManager(userFolder);
            VelvoniaSdkService = new VelvoniaSdkService(velvoniaSdk);
            HidSdkService = new HidSdkService(hidSdk);
            ledSdkService = new LedSdkService(() => configManager.jsonAppConfig.LEDControlDevice_VID, ledSdk);
            iniMagicVoice2 = new IniFileHelper(Path.Combine(userFolder, "MagicVoice2.ini"));
            iniRecordingEffect = new IniFileHelper(Path.Combine(userFolder, "RecordingEffect.ini"));
            LoadProfiles();
        }

        /// <summary>
        /// Deregisters the HID events, then releases the three SDKs.
        /// </summary>
        public void Shutdown()
        {
            foreach (Guid uid in hidEventRegistered)
            {
                HidSdkService.DeregisterEvent(uid, CmEventType.HidDeviceToHost);
            }
            hidEventRegistered.Clear();
            VelvoniaSdkService.Dispose();
            HidSdkService.Dispose();
            ledSdkService.Dispose();
        }

        /// <summary>
        /// Activates the licences the SDK reports. A refused licence is only logged: the device
        /// then offers what it reports without it.
        /// </summary>
        public void ActivateGUIDLicense()
        {
            VelvoniaSdkService.GetLicenseSettings(out Guid[] licenses);
            foreach (Guid license in licenses)
            {
                if (!VelvoniaSdkService.ActivateLicense(license))
                {
                    LogHelper.Warning($"License {license} was not activated.");
                }
            }
        }

        /// <summary>
        /// Keeps the callback; RebuildAllDeviceList registers it on the HID endpoints it finds.
        /// </summary>
        public void SetHIDEventCallback(CmEventCallback callback)
        {
            hidEventCallback = callback;
        }

        #region Device lists

        /// <summary>
        /// Reads every audio endpoint, HID endpoint and LED device again, links each jack to the
        /// HID and LED devices of its USB device, and moves the HID callback to the HID endpoints
        /// now present.
        /// </summary>
        public void RebuildAllDeviceList()
        {
            List<JackDeviceInfo> jacks = new List<JackDeviceInfo>();
            VelvoniaSdkService.GetAudioEndpoints(out Guid[] audEndptUids);
            foreach (Guid uid in audEndptUids)
            {
                jacks.Add(ReadJackDevice(uid));
            }

            List<HIDDeviceInfo> hids = new List<HIDDeviceInfo>();
            HidSdkService.GetEndpoint(out Guid[] hidUids);
            foreach (Guid uid in hidUids)
            {
                hids.Add(ReadHIDDevice(uid));
            }

            List<LEDDeviceInfo> leds = new List<LEDDeviceInfo>();
            ledSdkService.GetDevice(out Guid[] ledUids);
            foreach (Guid uid in ledUids)
            {
                LEDDeviceInfo led = new LEDDeviceInfo(uid);
                if (ledSdkService.GetProperty(uid, Constant.USBVendorID, out int[] vid) && vid.Length > 0) led.USBVendorID = vid[0];
                if (ledSdkService.GetProperty(uid, Constant.USBProductID, out int[] pid) && pid.Length > 0) led.USBProductID = pid[0];
                if (ledSdkService.GetProperty(uid, Constant.USBDeviceInstanceID, out string[] id) && id.Length > 0) led.USBDeviceInstanceID = id[0];
                leds.Add(led);
            }

            // An endpoint that reports no USB device has no companion devices.
            foreach (JackDeviceInfo jack in jacks.Where(x => x.usbDeviceInstanceID != string.Empty))
            {
                foreach (HIDDeviceInfo hid in hids.Where(x => x.usbDeviceInstanceID == jack.usbDeviceInstanceID))
                {
                    if (hid.isSupportVelvoniaHID) jack.CmHIDGuid = hid.uid;
                    if (hid.isSupportHeadTrackingHID) jack.HeadTrackingHIDGuid = hid.uid;
                    if (hid.isSupportCM108HID) jack.Cm108HIDGuid = hid.uid;
                }
                LEDDeviceInfo ledDev = leds.Find(x => x.USBDeviceInstanceID == jack.usbDeviceInstanceID);
                if (ledDev != null) jack.CmLEDGuid = ledDev.Uid;
            }

            jackDeviceList = jacks;
            hidDeviceList = hids;
            ledDeviceList = leds;

            foreach (Guid uid in hidEventRegistered.Where(x => !hidUids.Contains(x)).ToList())
            {
                HidSdkService.DeregisterEvent(uid, CmEventType.HidDeviceToHost);
                hidEventRegistered.Remove(uid);
            }
            if (hidEventCallback != null)
            {
                foreach (Guid uid in hidUids.Where(x => !hidEventRegistered.Contains(x)))
                {
                    if (HidSdkService.RegisterEvent(uid, CmEventType.HidDeviceToHost, hidEventCallback, IntPtr.Zero))
                    {
                        hidEventRegistered.Add(uid);
                    }
                }
            }
        }

        private JackDeviceInfo ReadJackDevice(Guid uid)
        {
            JackDeviceInfo jack = new JackDeviceInfo { audEndptUID = uid };
            if (VelvoniaSdkService.GetProperty(uid, Constant.DisplayName, out string displayName)) jack.displayName = displayName;
            if (VelvoniaSdkService.GetProperty(uid, Constant.ControllerDisplayName, out string controllerName)) jack.controllerDisplayName = controllerName;
            if (VelvoniaSdkService.GetProperty(uid, Constant.DataFlow, out int dataFlow)) jack.dataFlow = (CmDataFlow)dataFlow;
            if (VelvoniaSdkService.GetProperty(uid, Constant.JackType, out int jackType)) jack.jackType = (CmJackType)jackType;
            if (VelvoniaSdkService.GetProperty(uid, Constant.EndpointID, out string instanceID)) jack.instanceID = instanceID;
            if (VelvoniaSdkService.GetProperty(uid, Constant.USBVendorID, out int vid)) jack.usbVendorID = vid;
            if (VelvoniaSdkService.GetProperty(uid, Constant.USBProductID, out int pid)) jack.usbProductID = pid;
            if (VelvoniaSdkService.GetProperty(uid, Constant.USBDeviceInstanceID, out string usbInstanceID)) jack.usbDeviceInstanceID = usbInstanceID;
            if (VelvoniaSdkService.GetProperty(uid, Constant.DriverVersion, out string driverVersion)) jack.driverVersion = driverVersion;
            if (VelvoniaSdkService.GetProperty(uid, Constant.USBRevisionNumber, out string revision)) jack.usbRevisionNumber = revision;
            if (VelvoniaSdkService.GetProperty(uid, Constant.ChannelCount, out int channelCount)) jack.channelCount = channelCount;
            if (VelvoniaSdkService.GetProperty(uid, Constant.String50, out string string50)) jack.string50 = string50;
            if (VelvoniaSdkService.GetProperty(uid, Constant.LicenseCategory, out CmLicenseCategory[] licenses)) jack.licenseCategoryList = licenses.ToList();
            return jack;
        }

        private HIDDeviceInfo ReadHIDDevice(Guid uid)
        {
            HIDDeviceInfo hid = new HIDDeviceInfo { uid = uid };
            if (HidSdkService.GetProperty(uid, Constant.USBVendorID, out int[] vid) && vid.Length > 0) hid.usbVendorID = vid[0];
            if (HidSdkService.GetProperty(uid, Constant.USBProductID, out int[] pid) && pid.Length > 0) hid.usbProductID = pid[0];
            if (HidSdkService.GetProperty(uid, Constant.USBDeviceInstanceID, out string[] id) && id.Length > 0) hid.usbDeviceInstanceID = id[0];
            if (HidSdkService.GetProperty(uid, Constant.InputReportByteLength, out int[] inLen) && inLen.Length > 0) hid.inputReportByteLength = inLen[0];
            if (HidSdkService.GetProperty(uid, Constant.OutputReportByteLength, out int[] outLen) && outLen.Length > 0) hid.outputReportByteLength = outLen[0];
            if (HidSdkService.GetProperty(uid, Constant.FeatureReportByteLength, out int[] featureLen) && featureLen.Length > 0) hid.featureReportByteLength = featureLen[0];
            if (HidSdkService.GetProperty(uid, Constant.ReportID, out int[] reportIDs)) hid.reportID = reportIDs.ToList();
            if (HidSdkService.GetProperty(uid, Constant.SupportedHIDEffect, out int[] effects)) hid.supportedHIDEffect = effects.Select(x => (byte)x).ToArray();
            hid.isSupportVelvoniaHID = hid.reportID.Contains(HIDEffect.CmHIDReportID);
            hid.isSupportHeadTrackingHID = hid.reportID.Contains(HeadTrackingReportID);
            hid.isSupportCM108HID = hid.inputReportByteLength == CM108InputReportLength;
            return hid;
        }

        public List<JackDeviceInfo> GetDeviceList()
        {
            return jackDeviceList;
        }

        public List<HIDDeviceInfo> GetHIDDeviceList()
        {
            return hidDeviceList;
        }

        /// <summary>
        /// The jacks linked to the HID endpoint in any of their three HID roles.
        /// </summary>
        public List<JackDeviceInfo> FindJacksByHID(Guid hidUid)
        {
            return jackDeviceList.FindAll(x => x.CmHIDGuid == hidUid || x.Cm108HIDGuid == hidUid || x.HeadTrackingHIDGuid == hidUid);
        }

        public LEDDeviceInfo GetLEDDevice(Guid ledUid)
        {
            return ledDeviceList.Find(x => x.Uid == ledUid);
        }

        /// <summary>
        /// The rule EndpointConsole uses for the maker's badge: a model string, or more licences
        /// than the public one.
        /// </summary>
        public bool IsAnyZalreRelDevice()
        {
            return jackDeviceList.Any(x => x.string50 != string.Empty || x.licenseCategoryList.Count > 1);
        }

        #endregion Device lists

        #region Device status

        public void UpdateDeviceStatus(byte status)
        {
            LogHelper.Debug($"Device status: 0x{status:X2}");
        }

        public void UpdateBatteryInfo(Guid hidUid, int percentage, int chargeStatus)
        {
            lock (batteryDict)
            {
                batteryDict[hidUid] = new BatteryStatus { BatteryPercentage = percentage, BatteryChargeStatus = chargeStatus };
            }
        }

        /// <summary>
        /// A device that has not reported gives the BatteryStatus defaults.
        /// </summary>
        public BatteryStatus GetBattery(Guid hidUid)
        {
            lock (batteryDict)
            {
                return batteryDict.TryGetValue(hidUid, out BatteryStatus battery) ? battery : new BatteryStatus();
            }
        }

        /// <summary>
        /// Recenters head tracking on every jack that has it.
        /// </summary>
        public void HeadTrackingReset()
        {
            foreach (JackDeviceInfo jack in jackDeviceList.Where(x => x.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking)))
            {
                VelvoniaSdkService.SetProperty(jack.audEndptUID, "HeadTracking_Reset", 1);
            }
        }

        #endregion Device status

        #region Settings

        public List<string> LoadAllOrder()
        {
            return configManager.LoadEndpointListOrder();
        }

        public void SaveAllOrder(List<string> order)
        {
            configManager.SaveEndpointListOrder(order);
        }

        /// <summary>
        /// 1 shown, 0 hidden, -1 when nothing is stored for the endpoint.
        /// </summary>
        public int LoadEndpointShow(string instanceID)
        {
            return configManager.LoadEndpointListShow().TryGetValue(instanceID, out int show) ? show : -1;
        }

        public void SaveEndpointShow(string instanceID, bool isShow)
        {
            Dictionary<string, int> showDict = configManager.LoadEndpointListShow();
            showDict[instanceID] = isShow ? 1 : 0;
            configManager.SaveEndpointListShow(showDict);
        }

        public bool LoadIsDisableMainGuide()
        {
            return configManager.jsonTempConfig.DisableMainGuide == 1;
        }

        public void SaveIsDisableMainGuide(bool isDisable)
        {
            configManager.jsonTempConfigAutoSave.Update(x => x.DisableMainGuide = isDisable ? 1 : 0);
        }

        public bool LoadHotKey()
        {
            return configManager.jsonHeadTrackingConfig.HotKey != 0;
        }

        public void LoadRecenterConfig(ref double timeout, ref double distance, ref double interval, ref double offsetDegree, ref bool enabled)
        {
            JsonHeadTrackingConfig config = configManager.jsonHeadTrackingConfig;
            timeout = config.DetectionTime;
            distance = config.FadingTime;
            interval = config.YawShiftThreshold;
            offsetDegree = config.YawPathThreshold;
            enabled = config.AutoReset == 1;
        }

        public string LoadTestSoundFileName()
        {
            return configManager.jsonHeadTrackingConfig.TestSound;
        }

        public int LoadBatteryThreshold()
        {
            return configManager.jsonHeadTrackingConfig.BatteryThreshold;
        }

        /// <summary>
        /// The config holds hex text such as "0x0D8C".
        /// </summary>
        public int LoadFWUpdateVid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWVid, 16);
        }

        public int LoadFWUpdatePid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWPid, 16);
        }

        #endregion Settings
    }
}
