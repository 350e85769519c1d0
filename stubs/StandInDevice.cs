// Stand-in for the maker's device behind CmVelvoniaSDK.dll and cmhidra.dll, which come only with
// the device's driver on Windows. It is built into the tests, never into the program. It is one
// plain USB headset: a render and a capture endpoint of one USB device with its two HID
// interfaces, and a plain device that has only the public licence. Each endpoint holds typed
// properties that Set stores and Get returns; unknown endpoints and properties fail with the SDK's
// error codes. Licence calls always refuse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.CmHID;
using ElmeZa.UI.Driver.CmVelvonia;
using Zalrerel;
using static Zalrerel.CmHidra;
using static Zalrerel.VelvoniaSDK;

namespace StandIn
{
    public class StandInDevice : ICmVelvoniaSDK, ICmHIDSDK
    {
        public static readonly Guid RenderUid = new Guid("00000001-0000-0000-0000-000000000001");
        public static readonly Guid CaptureUid = new Guid("00000001-0000-0000-0000-000000000002");
        public static readonly Guid PlainUid = new Guid("00000002-0000-0000-0000-000000000001");
        /// <summary>
        /// The headset's HID interface for effect (0xED) and head-tracking (0x55) reports.
        /// </summary>
        public static readonly Guid HidUid = new Guid("00000001-0000-0000-0000-0000000000A1");
        /// <summary>
        /// The headset's CM108 button interface (5-byte reports).
        /// </summary>
        public static readonly Guid Cm108Uid = new Guid("00000001-0000-0000-0000-0000000000A2");
        public const string HeadsetInstanceID = @"USB\VID_0D8C&PID_0337\HEADSET";

        /// <summary>
        /// Endpoint → property name → value. A keyed property (one read with extra input, such as
        /// a channel or a role) holds a dictionary from that input to the value.
        /// </summary>
        public readonly Dictionary<Guid, Dictionary<string, object>> AudioEndpoints = new Dictionary<Guid, Dictionary<string, object>>();
        public readonly Dictionary<Guid, Dictionary<string, object>> HidEndpoints = new Dictionary<Guid, Dictionary<string, object>>();
        public readonly Dictionary<Guid, CmEventCallback> HidCallbacks = new Dictionary<Guid, CmEventCallback>();
        /// <summary>
        /// Every report the program sent, in order, with the interface it went to.
        /// </summary>
        public readonly List<(Guid uid, byte[] report)> HidReports = new List<(Guid, byte[])>();
        public EventSettings Events;
        public bool VelvoniaInitialized { get; private set; }
        public bool HidInitialized { get; private set; }

        public StandInDevice()
        {
            AudioEndpoints[RenderUid] = Endpoint("Headphones", CmDataFlow.CDF_Render, CmJackType.CJT_Headphone, 0x0D8C, 0x0337, HeadsetInstanceID, 2, "CMA130",
                CmLicenseCategory.CLC_Public, CmLicenseCategory.CLC_Equalizer10Bands, CmLicenseCategory.CLC_SpeakerShifter,
                CmLicenseCategory.CLC_VelvoniaSurroundHeadphone, CmLicenseCategory.CLC_AINoiseReduction, CmLicenseCategory.CLC_HeadTracking);
            AudioEndpoints[CaptureUid] = Endpoint("Microphone", CmDataFlow.CDF_Capture, CmJackType.CJT_Microphone, 0x0D8C, 0x0337, HeadsetInstanceID, 1, "CMA130",
                CmLicenseCategory.CLC_Public, CmLicenseCategory.CLC_NoiseReduction, CmLicenseCategory.CLC_AINoiseReduction, CmLicenseCategory.CLC_Equalizer10Bands,
                CmLicenseCategory.CLC_Compressor, CmLicenseCategory.CLC_NoiseGate, CmLicenseCategory.CLC_LDR,
                CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice, CmLicenseCategory.CLC_AIMagicVoice);
            AudioEndpoints[PlainUid] = Endpoint("Speakers", CmDataFlow.CDF_Render, CmJackType.CJT_Speaker, 0x1234, 0x5678, @"USB\VID_1234&PID_5678\PLAIN", 2, "",
                CmLicenseCategory.CLC_Public);

            HidEndpoints[HidUid] = new Dictionary<string, object>
            {
                [Constant.USBVendorID] = new[] { 0x0D8C },
                [Constant.USBProductID] = new[] { 0x0337 },
                [Constant.USBDeviceInstanceID] = new[] { HeadsetInstanceID },
                [Constant.InputReportByteLength] = new[] { HIDEffect.ReportLength },
                [Constant.OutputReportByteLength] = new[] { HIDEffect.ReportLength },
                [Constant.FeatureReportByteLength] = new[] { 0 },
                [Constant.ReportID] = new[] { (int)HIDEffect.CmHIDReportID, 0x55 },
                [Constant.SupportedHIDEffect] = new[] { (int)HIDEffect.Effect_Equalizer, HIDEffect.Effect_SpeakerShifter, HIDEffect.Effect_AINR },
            };
            HidEndpoints[Cm108Uid] = new Dictionary<string, object>
            {
                [Constant.USBVendorID] = new[] { 0x0D8C },
                [Constant.USBProductID] = new[] { 0x0337 },
                [Constant.USBDeviceInstanceID] = new[] { HeadsetInstanceID },
                [Constant.InputReportByteLength] = new[] { 5 },
                [Constant.OutputReportByteLength] = new[] { 5 },
                [Constant.FeatureReportByteLength] = new[] { 0 },
                [Constant.ReportID] = new[] { 0 },
            };
        }

        /// <summary>
        /// An endpoint with the discovery properties, the properties every console reads, and an
        /// off switch for each property the SDK names for its licences.
        /// </summary>
        private static Dictionary<string, object> Endpoint(string name, CmDataFlow flow, CmJackType jackType, int vid, int pid, string usbInstanceID, int channels, string string50, params CmLicenseCategory[] licenses)
        {
            var props = new Dictionary<string, object>
            {
                [Constant.DisplayName] = name,
                [Constant.ControllerDisplayName] = "USB Audio Device",
                [Constant.DataFlow] = (int)flow,
                [Constant.JackType] = (int)jackType,
                [Constant.EndpointID] = "{0.0." + (int)flow + ".00000000}.{" + name + "-" + usbInstanceID + "}",
                [Constant.USBVendorID] = vid,
                [Constant.USBProductID] = pid,
                [Constant.USBDeviceInstanceID] = usbInstanceID,
                [Constant.DriverVersion] = "1.0.0.1",
                [Constant.USBRevisionNumber] = "0100",
                [Constant.ChannelCount] = channels,
                [Constant.String50] = string50,
                [Constant.LicenseCategory] = licenses,
                ["MutingState"] = 0,
                ["VolumeLevelScalar"] = new Dictionary<int, float> { [-1] = 0.5f, [0] = 0.5f, [1] = 0.5f },
                ["PeakValue"] = new Dictionary<int, float> { [-1] = 0f, [0] = 0f, [1] = 0f },
                ["DefaultDevice"] = new Dictionary<CmDefaultRole, int> { [CmDefaultRole.CDR_Multimedia] = 0, [CmDefaultRole.CDR_Communication] = 0 },
                ["DefaultFormat"] = new AudioFormat { Channels = channels, BitDepth = 16, SampleRate = 48000 },
            };
            foreach (CmLicenseCategory license in licenses)
            {
                foreach (string prop in LicenseProperties(flow, license))
                {
                    props[prop] = 0;
                }
            }
            return props;
        }

        /// <summary>
        /// The int properties the SDK has for a licence.
        /// </summary>
        private static string[] LicenseProperties(CmDataFlow flow, CmLicenseCategory license)
        {
            switch (license)
            {
                case CmLicenseCategory.CLC_Equalizer10Bands:
                    return flow == CmDataFlow.CDF_Capture
                        ? new[] { "MicEQ_Enable" }.Concat(Bands(Constant.MicEQBandGain, Constant.MicEQBandFrequency, Constant.MicEQBandQ, Constant.MicEQBandFilter)).ToArray()
                        : new[] { "Enable_EQ_GFX" }.Concat(Bands(Constant.EQBandGain)).ToArray();
                case CmLicenseCategory.CLC_SpeakerShifter:
                    return new[] { "Enable_SS_LFX" }.Concat(new[] { "LF", "RF", "LS", "RS", "LB", "RB", "C", "LFE" }.SelectMany(s => new[] { "SS_" + s + "_ANGLE", "SS_" + s + "_DIST" })).ToArray();
                case CmLicenseCategory.CLC_VelvoniaSurroundHeadphone: return new[] { "Enable_CONLAB_HPSPK_LFX", "CONLAB_HPSPK_MODE", "CONLAB_HPSPK_ROOMSIZE" };
                case CmLicenseCategory.CLC_AINoiseReduction:
                    return flow == CmDataFlow.CDF_Capture ? new[] { "AI_NR_Enable", Constant.AINRCaptureLevel } : new[] { "AI_Playback_NR_Enable", Constant.AINRPlaybackLevel };
                case CmLicenseCategory.CLC_HeadTracking: return new[] { "HeadTracking_Enable", "HeadTracking_Reverb_Enable", "HeadTracking_Orientation_Enable", "HeadTracking_Reset" };
                case CmLicenseCategory.CLC_NoiseReduction: return new[] { "NR_Enable", Constant.NRLevel };
                case CmLicenseCategory.CLC_HDNoiseReduction: return new[] { "HD_NR_Enable" };
                case CmLicenseCategory.CLC_Compressor: return new[] { "Compressor_Enable", "Compressor_Threshold", "Compressor_Ratio", "Compressor_KneeWidth", "Compressor_MakeUpGain", "Compressor_AttackTime", "Compressor_ReleaseTime" };
                case CmLicenseCategory.CLC_NoiseGate: return new[] { "NoiseGate_Enable" };
                case CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice: return new[] { "Enable_MAGICVOICE", "MagicVoice_Selection" };
                case CmLicenseCategory.CLC_AIMagicVoice: return new[] { "AI_MagicVoice_Enable", "AI_MagicVoice_TargetIndex", "AI_MagicVoice_Pitch", "AI_MagicVoice_DebugMode" };
                default: return new string[0];
            }
        }

        /// <summary>
        /// The per-band properties of an equalizer, bands 1 to 10.
        /// </summary>
        private static IEnumerable<string> Bands(params string[] formats)
        {
            return Enumerable.Range(1, 10).SelectMany(no => formats.Select(f => string.Format(f, no)));
        }

        /// <summary>
        /// Sends a report from the device through the callback registered for that interface, as
        /// the HID driver does on its own thread.
        /// </summary>
        public void SendHidReport(Guid uid, params byte[] report)
        {
            GCHandle pin = GCHandle.Alloc(report, GCHandleType.Pinned);
            try
            {
                HidCallbacks[uid](uid, CmEventType.HidDeviceToHost, CmDataType2.Byte, report.Length, pin.AddrOfPinnedObject(), IntPtr.Zero);
            }
            finally
            {
                pin.Free();
            }
        }

        #region ICmVelvoniaSDK

        public bool Initialize(out CmErr cmErr) { VelvoniaInitialized = true; cmErr = CmErr.CE_OK; return true; }
        public bool Deinitialize(out CmErr cmErr) { VelvoniaInitialized = false; Events = default; cmErr = CmErr.CE_OK; return true; }

        public bool GetLogSettings(out LogSettings logSettings, out CmErr cmErr) { logSettings = default; return Done(CmErr.CE_UnsupportedError, out cmErr); }
        public bool SetLogSettings(LogSettings logSettings, out CmErr cmErr) { return Done(CmErr.CE_UnsupportedError, out cmErr); }

        public bool GetLicenseSettings(out Guid[] licenses, out CmErr cmErr) { licenses = new Guid[0]; return Done(CmErr.CE_LicenseError, out cmErr); }
        public bool ActivateLicense(Guid license, out CmErr cmErr) { return Done(CmErr.CE_LicenseError, out cmErr); }
        public bool DeactivateLicense(Guid license, out CmErr cmErr) { return Done(CmErr.CE_LicenseError, out cmErr); }

        public bool GetEventSettings(out EventSettings evtSettings, out CmErr cmErr) { evtSettings = Events; return Done(Ready(), out cmErr); }
        public bool SetEventSettings(EventSettings evtSettings, out CmErr cmErr)
        {
            if (Ready() == CmErr.CE_OK) Events = evtSettings;
            return Done(Ready(), out cmErr);
        }

        public bool GetAudioEndpoints(out Guid[] audEndptUIDs, out CmErr cmErr) { audEndptUIDs = AudioEndpoints.Keys.ToArray(); return Done(Ready(), out cmErr); }

        public bool GetProperty(Guid audEndpt, string prop, out string outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out Guid outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out AudioFormat outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out RangeFloat outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out VigilanceMode outDat, out CmErr cmErr) => Get(audEndpt, prop, out outDat, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr) => Get(audEndpt, prop, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr) => Get(audEndpt, prop, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr) => Get(audEndpt, prop, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out CmLicenseCategory[] outDats, out CmErr cmErr) => Get(audEndpt, prop, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out ProcessInfo[] outDats, out CmErr cmErr) => Get(audEndpt, prop, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params int[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params string[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr, params int[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr, params string[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params CmDefaultRole[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params AudioFormat[] inDats) => GetKeyed(audEndpt, prop, inDats, out outDats, out cmErr);

        public bool SetProperty(Guid audEndpt, string prop, string value, out CmErr cmErr) => Set(audEndpt, prop, value, out cmErr);
        public bool SetProperty(Guid audEndpt, string prop, int value, out CmErr cmErr) => Set(audEndpt, prop, value, out cmErr);
        public bool SetProperty(Guid audEndpt, string prop, AudioFormat value, out CmErr cmErr) => Set(audEndpt, prop, value, out cmErr);
        public bool SetProperty(Guid audEndpt, string prop, VigilanceMode value, out CmErr cmErr) => Set(audEndpt, prop, value, out cmErr);
        /// <summary>
        /// Makes the endpoint the default for the role.
        /// </summary>
        public bool SetProperty(Guid audEndpt, string prop, CmDefaultRole value, out CmErr cmErr) => SetKeyed(audEndpt, prop, value, 1, out cmErr);
        public bool SetProperty(Guid audEndpt, string prop, ChannelVolume value, out CmErr cmErr) => SetKeyed(audEndpt, prop, value.Channel, value.Volume, out cmErr);

        public bool StopAudio(Guid audEndpt, out CmErr cmErr) { return Done(Find(AudioEndpoints, audEndpt, null, out _), out cmErr); }
        public bool PlayAudio(Guid audEndpt, string filePath, uint activeDevChannel, bool looping, out CmErr cmErr) { return Done(Find(AudioEndpoints, audEndpt, null, out _), out cmErr); }

        public bool ToCSWrappedArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object csArrDat, out CmErr cmErr)
        {
            bool ok = VelvoniaSDK.ToCSWrappedArray(cmDatType, arrLen, arrDat, out dynamic arr);
            csArrDat = arr;
            return Done(ok ? CmErr.CE_OK : CmErr.CE_ParameterError, out cmErr);
        }

        private CmErr Ready() => VelvoniaInitialized ? CmErr.CE_OK : CmErr.CE_UnknownError;

        private static bool Done(CmErr err, out CmErr cmErr)
        {
            cmErr = err;
            return err == CmErr.CE_OK;
        }

        /// <summary>
        /// CE_DeviceError for an unknown endpoint, CE_PropertyError for an unknown property.
        /// </summary>
        private CmErr Find(Dictionary<Guid, Dictionary<string, object>> endpoints, Guid uid, string prop, out Dictionary<string, object> props)
        {
            props = null;
            if (!VelvoniaInitialized && endpoints == AudioEndpoints) return CmErr.CE_UnknownError;
            if (!HidInitialized && endpoints == HidEndpoints) return CmErr.CE_UnknownError;
            if (!endpoints.TryGetValue(uid, out props)) return CmErr.CE_DeviceError;
            if (prop != null && !props.ContainsKey(prop)) return CmErr.CE_PropertyError;
            return CmErr.CE_OK;
        }

        /// <summary>
        /// A property read or written as another type than it holds is a CE_ParameterError.
        /// </summary>
        private bool Get<T>(Guid uid, string prop, out T value, out CmErr cmErr)
        {
            value = default;
            CmErr err = Find(AudioEndpoints, uid, prop, out var props);
            if (err == CmErr.CE_OK)
            {
                if (props[prop] is T stored) value = stored;
                else err = CmErr.CE_ParameterError;
            }
            return Done(err, out cmErr);
        }

        private bool Set<T>(Guid uid, string prop, T value, out CmErr cmErr)
        {
            CmErr err = Find(AudioEndpoints, uid, prop, out var props);
            if (err == CmErr.CE_OK)
            {
                if (props[prop] is T) props[prop] = value;
                else err = CmErr.CE_ParameterError;
            }
            return Done(err, out cmErr);
        }

        /// <summary>
        /// One value for each key asked, in the order asked; a key the property lacks is a
        /// CE_ParameterError.
        /// </summary>
        private bool GetKeyed<TKey, TValue>(Guid uid, string prop, TKey[] keys, out TValue[] values, out CmErr cmErr)
        {
            values = new TValue[0];
            CmErr err = Find(AudioEndpoints, uid, prop, out var props);
            if (err == CmErr.CE_OK)
            {
                if (props[prop] is Dictionary<TKey, TValue> stored && keys.All(stored.ContainsKey)) values = keys.Select(k => stored[k]).ToArray();
                else err = CmErr.CE_ParameterError;
            }
            return Done(err, out cmErr);
        }

        private bool SetKeyed<TKey, TValue>(Guid uid, string prop, TKey key, TValue value, out CmErr cmErr)
        {
            CmErr err = Find(AudioEndpoints, uid, prop, out var props);
            if (err == CmErr.CE_OK)
            {
                if (props[prop] is Dictionary<TKey, TValue> stored && stored.ContainsKey(key)) stored[key] = value;
                else err = CmErr.CE_ParameterError;
            }
            return Done(err, out cmErr);
        }

        #endregion ICmVelvoniaSDK

        #region ICmHIDSDK

        public bool DisableLog() => true;
        public bool EnableLog(CmHidra.CmLogType logType, string logPath, CmLogCallback logCallback, IntPtr usrDat) => true;

        public bool Initialize() { HidInitialized = true; return true; }
        public bool Deinitialize() { HidInitialized = false; HidCallbacks.Clear(); return true; }

        public bool GetEndpoint(out Guid[] endptUid)
        {
            endptUid = HidEndpoints.Keys.ToArray();
            return HidInitialized;
        }

        public bool GetProperty(Guid endptUid, string prop, out int[] dat) => HidGet(endptUid, prop, out dat);
        public bool GetProperty(Guid endptUid, string prop, out string[] dat) => HidGet(endptUid, prop, out dat);
        public bool GetProperty(Guid endptUid, string prop, out string[] outDat, params int[] inDat) { outDat = new string[0]; return false; }

        private bool HidGet<T>(Guid uid, string prop, out T value)
        {
            value = default;
            if (Find(HidEndpoints, uid, prop, out var props) != CmErr.CE_OK || !(props[prop] is T stored)) return false;
            value = stored;
            return true;
        }

        /// <summary>
        /// The device reports nothing on request: the reports it sends arrive through the
        /// registered callback.
        /// </summary>
        public bool GetInputReport(Guid endptUid, byte[] inDat, out byte[] outDat) { outDat = new byte[0]; return false; }
        public bool GetFeatureReport(Guid endptUid, byte[] inDat, out byte[] outDat) { outDat = new byte[0]; return false; }
        public bool SetOutputReport(Guid endptUid, byte[] dat) => Receive(endptUid, dat);
        public bool SetFeatureReport(Guid endptUid, byte[] dat) => Receive(endptUid, dat);
        public bool Write(Guid endptUid, byte[] dat) => Receive(endptUid, dat);

        private bool Receive(Guid uid, byte[] report)
        {
            if (Find(HidEndpoints, uid, null, out _) != CmErr.CE_OK) return false;
            HidReports.Add((uid, report.ToArray()));
            return true;
        }

        public bool RegisterEvent(Guid endptUid, CmEventType evtType, CmEventCallback evtCallback, IntPtr usrDat)
        {
            if (Find(HidEndpoints, endptUid, null, out _) != CmErr.CE_OK || evtType != CmEventType.HidDeviceToHost) return false;
            HidCallbacks[endptUid] = evtCallback;
            return true;
        }

        public bool DeregisterEvent(Guid endptUid, CmEventType evtType) => HidCallbacks.Remove(endptUid);

        public bool ToCsWrapArray(CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out object csArrDat) => CmHidra.ToCsWrapArray(cmDatType, arrLen, arrDat, out csArrDat);

        #endregion ICmHIDSDK
    }
}
