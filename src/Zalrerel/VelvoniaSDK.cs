/*
 * Wraps a native audio library through P/Invoke: each import returns a CmErr, and data crosses the
 * boundary as a type tag, an element count and a pointer to a contiguous array. Query methods let
 * the library fill such a triple and turn it into managed values in two steps. ToCmDataArray reads
 * the raw interop structs, and ToCSWrappedArray maps them to the public structs and strings. The
 * native buffer is then handed back to CmFreeData. Setters go the other way: they copy public
 * values into interop structs, lay them out in HGlobal memory with ToIntPtr, make the call and
 * free that memory at once. Each public method reports the native code through an out CmErr and
 * returns whether it was CE_OK.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Zalrerel
{
    /// <summary>
    /// Holds no state besides a constant, so each method stands alone; anything kept between calls
    /// lives in the native library.
    /// </summary>
    public static class VelvoniaSDK
    {
        /// <summary>
        /// Relative library path shared by every DllImport in this class, so changing it moves all
        /// entry points at once.
        /// </summary>
        public const string DLLPath = "DLLs/CmVelvoniaSDK.dll";

        /// <summary>
        /// Interop wrapper around one pointer to a null-terminated UTF-16 string; an array of it is
        /// laid out as a plain pointer array, IntPtr.Size bytes per element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataWString
        {
            public IntPtr str;
        }

        /// <summary>
        /// Result of every import. CE_OK is 0 and the other members follow as 1 through 7 in
        /// declaration order, so inserting or reordering members changes the numbers compared
        /// against the native results.
        /// </summary>
        public enum CmErr : int
        {
            CE_OK = 0,
            CE_UnknownError,
            CE_LicenseError,
            CE_UnsupportedError,
            CE_DeviceError,
            CE_ParameterError,
            CE_PropertyError,
            CE_EventError,
        }

        /// <summary>
        /// Tag saying how the pointer in a (type, count, pointer) triple is laid out, numbered from
        /// 0 for CDT_None in declaration order; ToCmDataArray picks the interop struct to read from
        /// this tag.
        /// </summary>
        public enum CmDataType : int
        {
            CDT_None,
            CDT_ArrayedGUID,
            CDT_ArrayedInt32,
            CDT_ArrayedFloat,
            CDT_ArrayedByte,
            CDT_ArrayedCmDataWString,
            CDT_ArrayedCmDataLogSettings,
            CDT_ArrayedCmDataEventSettings,
            CDT_ArrayedCmDataAudioFormat,
            CDT_ArrayedCmDataRangeFloat,
            CDT_ArrayedCmDataChannelVolume,
            CDT_ArrayedCmDataProcessInfo,
            CDT_ArrayedCmDataVigilanceMode
        }

        /// <summary>
        /// Numbered from 0 in declaration order like the other enums here; the numbers, not the
        /// names, are what crosses the boundary.
        /// </summary>
        public enum CmDeviceState : int
        {
            CDS_Unknown,
            CDS_Active,
            CDS_Disabled,
            CDS_NotPresent,
            CDS_Unplugged
        }

        public enum CmJackType : int
        {
            CJT_Unknown,
            CJT_Speaker,
            CJT_Microphone,
            CJT_Line,
            CJT_SPDIF,
            CJT_AUX,
            CJT_CDPlayer,
            CJT_Headphone,
            CJT_StereoMix,
            CJT_HDMI,
            CJT_DesktopMicrophone,
            CJT_SPDIFInRCA,
            CJT_SpeakerQuarter,
            CJT_Headset,
            CJT_DesktopSpeaker,
            CJT_FrontMic,
            CJT_FrontHeadphone,
            CJT_EchoSuppressingSpeakerphone,
            CJT_SpeakerPhone,
            CJT_MicrophoneArray,
            CJT_CommunicationSpeaker,
        }

        /// <summary>
        /// CDF_Unknown is 0, CDF_Render 1 and CDF_Capture 2, following declaration order.
        /// </summary>
        public enum CmDataFlow : int
        {
            CDF_Unknown,
            CDF_Render,
            CDF_Capture,
        }

        public enum CmDefaultRole : int
        {
            CDR_None,
            CDR_Multimedia,
            CDR_Communication,
        }

        public enum CmLicenseCategory : int
        {
            CLC_Public,
            CLC_NoiseReduction,
            CLC_HDNoiseReduction,
            CLC_AINoiseReduction,
            CLC_EnvironmentEffects,
            CLC_Equalizer10Bands,
            CLC_SpeakerShifter,
            CLC_SurroundMax,
            CLC_Compressor,
            CLC_NoiseGate,
            CLC_LDR,
            CLC_VelvoniaAudioBrilliant,
            CLC_VelvoniaDynamicBass,
            CLC_VelvoniaSingFX_Echo,
            CLC_VelvoniaSingFX_MagicVoice,
            CLC_VelvoniaSingFX_KeyShifting,
            CLC_VelvoniaSingFX_VocalFading,
            CLC_VelvoniaSmartVolume,
            CLC_VelvoniaSurroundHeadphone,
            CLC_VelvoniaVoiceClarity,
            CLC_HeadTracking,
            CLC_AIMagicVoice,
            CLC_MCJT,
        }

        /// <summary>
        /// Set through LogSettings.LogType and sent as its Int32 value inside CmDataLogSettings;
        /// CLT_None is 0.
        /// </summary>
        public enum CmLogType : int
        {
            CLT_None,
            CLT_Console,
            CLT_File,
            CLT_Callback,
        }

        /// <summary>
        /// Carried in the mode field of CmDataVigilanceMode and copied unchanged in both
        /// directions.
        /// </summary>
        public enum CmVigilanceMode : int
        {
            CVT_Unknown,
            CVT_Omni,
            CVT_Rear,
        }

        /// <summary>
        /// First argument of CmFuncPtrCallback, numbered from 0 for CCT_Unknown.
        /// </summary>
        public enum CmCallbackType : int
        {
            CCT_Unknown,
            CCT_Log,
            CCT_DeviceState,
            CCT_DefaultDevice,
            CCT_DefaultFormat,
            CCT_DeviceVolume,
            CCT_EffectValue,
            CCT_AudioSession,
            CCT_SystemDynamicLighting,
            CCT_Foreground,
            CCT_PlaybackEnded,
        }

        /// <summary>
        /// Native layout of the log settings; Sequential keeps declaration order so fields match
        /// the native record one for one. On a 64-bit process logType takes 4 bytes plus 4 of
        /// padding, followed by three 8-byte pointers, 32 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataLogSettings
        {
            public CmLogType logType;
            public CmDataWString filePath;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CmFuncPtrCallback callback;
            public IntPtr userData;
        }

        /// <summary>
        /// Same callback and user-data pair as CmDataLogSettings, without the log type and path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataEventSettings
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CmFuncPtrCallback callback;
            public IntPtr userData;
        }

        /// <summary>
        /// Three Int32 fields with no padding, so each array element takes 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataAudioFormat
        {
            public Int32 channels;
            public Int32 bitDepth;
            public Int32 sampleRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataRangeFloat
        {
            public float min;
            public float max;
            public float step;
        }

        /// <summary>
        /// An Int32 and a float, 8 bytes per array element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataChannelVolume
        {
            public Int32 channel;
            public float volume;
        }

        /// <summary>
        /// pid followed by a string pointer; on a 64-bit process Sequential layout pads pid to 8
        /// bytes, giving 16 bytes per element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataProcessInfo
        {
            public Int32 pid;
            public CmDataWString filePath;
        }

        /// <summary>
        /// enable is an Int32 flag: writers store 1 or 0, and ToCSWrappedArray treats only 1 as
        /// true, so a native value of 2 reads back as Enable = false.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CmDataVigilanceMode
        {
            public Int32 enable;
            public CmVigilanceMode mode;
        }

        /// <summary>
        /// The public structs from here on carry the same fields as the interop structs but use
        /// string and bool where the native side uses pointers and Int32 flags; ToCSWrappedArray
        /// and the setters copy field by field between the two.
        /// </summary>
        public struct AudioFormat
        {
            public Int32 Channels;
            public Int32 BitDepth;
            public Int32 SampleRate;
        }

        public struct ChannelVolume
        {
            public Int32 Channel;
            public float Volume;
        }

        public struct EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        /// <summary>
        /// FilePath is turned into a fresh HGlobal UTF-16 copy that exists only for the duration of
        /// SetLogSettings.
        /// </summary>
        public struct LogSettings
        {
            public CmLogType LogType;
            public string FilePath;
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        public struct ProcessInfo
        {
            public Int32 Pid;
            public string FilePath;
        }

        public struct RangeFloat
        {
            public float Min;
            public float Max;
            public float Step;
        }

        public struct VigilanceMode
        {
            public bool Enable;
            public CmVigilanceMode Mode;
        }

        /// <summary>
        /// Signature the native library calls for log and event callbacks; arrDat points to arrLen
        /// elements laid out as datType says, the same triple the public ToCSWrappedArray accepts.
        /// </summary>
        public delegate void CmFuncPtrCallback(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, Int32 arrLen, IntPtr arrDat, IntPtr usrDat);

        /// <summary>
        /// Takes the exact type, count and pointer a getter returned; every wrapper calls it once
        /// after converting, and only when the getter answered CE_OK.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmFreeData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmFreeData(CmDataType inDatType, Int32 inArrLen, IntPtr inArrDat);

        /// <summary>
        /// Getter imports hand back a buffer through outArrDat; outDatType and outArrLen are passed
        /// by ref and every wrapper starts them at CDT_None and 0.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmGetLogSettings", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmGetLogSettings(ref CmDataType outDatType, ref Int32 outArrLen, out IntPtr outArrDat);

        [DllImport(DLLPath, EntryPoint = "CmSetLogSettings", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmSetLogSettings(CmDataType inDatType, Int32 inArrLen, IntPtr inArrDat);

        [DllImport(DLLPath, EntryPoint = "CmVelvoniaDeinit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmVelvoniaDeinit();

        [DllImport(DLLPath, EntryPoint = "CmVelvoniaInit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmVelvoniaInit();

        [DllImport(DLLPath, EntryPoint = "CmGetLicenseSettings", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmGetLicenseSettings(ref CmDataType outDatType, ref Int32 outArrLen, out IntPtr outArrDat);

        [DllImport(DLLPath, EntryPoint = "CmDeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmDeactivateLicense(Guid inLicense);

        [DllImport(DLLPath, EntryPoint = "CmActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmActivateLicense(Guid inLicense);

        [DllImport(DLLPath, EntryPoint = "CmGetEventSettings", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmGetEventSettings(ref CmDataType outDatType, ref Int32 outArrLen, out IntPtr outArrDat);

        [DllImport(DLLPath, EntryPoint = "CmSetEventSettings", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmSetEventSettings(CmDataType inDatType, Int32 inArrLen, IntPtr inArrDat);

        [DllImport(DLLPath, EntryPoint = "CmGetAudioEndpoint", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmGetAudioEndpoint(ref CmDataType outDatType, ref Int32 outArrLen, out IntPtr outArrDat);

        /// <summary>
        /// Pairs an optional input triple with an output triple like the other getters; inProp is
        /// marshaled as a UTF-16 string.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmGetProperty", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmGetProperty(Guid inAudEndptUID, [MarshalAs(UnmanagedType.LPWStr)] string inProp, CmDataType inDatType, Int32 inArrLen, IntPtr inArrDat, ref CmDataType outDatType, ref Int32 outArrLen, out IntPtr outArrDat);

        [DllImport(DLLPath, EntryPoint = "CmSetProperty", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmSetProperty(Guid inAudEndptUID, [MarshalAs(UnmanagedType.LPWStr)] string inProp, CmDataType inDatType, Int32 inArrLen, IntPtr inArrDat);

        [DllImport(DLLPath, EntryPoint = "CmStopAudio", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmStopAudio(Guid inAudEndptUID);

        /// <summary>
        /// inLooping is an Int32 flag; PlayAudio passes 1 or 0.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmPlayAudio", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr CmPlayAudio(Guid inAudEndptUID, [MarshalAs(UnmanagedType.LPWStr)] string inFilePath, UInt32 inActiveDevChannel, Int32 inLooping);

        /// <summary>
        /// Returns true whenever the native call returns CE_OK, even if the data could not be
        /// converted; logSettings then keeps the default with an empty FilePath rather than null.
        /// </summary>
        public static bool GetLogSettings(out LogSettings logSettings, out CmErr cmErr)
        {
            bool bRet = false;

            // Default result for every path that converts no data, a native failure included.
            logSettings = new LogSettings
            {
                FilePath = string.Empty
            };

            CmDataType outDatType = CmDataType.CDT_None;
            Int32 outArrLen = 0;
            IntPtr outArrDat;

            cmErr = CmGetLogSettings(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                // The dynamic result is converted to LogSettings at run time when element 0 is
                // assigned, so the reply must be CDT_ArrayedCmDataLogSettings for that assignment
                // to bind.
                bool valid = ToCSWrappedArray(outDatType, outArrLen, outArrDat, out dynamic csArrDat);
                valid &= csArrDat != null;

                if (valid)
                    logSettings = csArrDat[0];
                // Runs after conversion because the path has already been copied into a managed
                // string, so the native buffer can be released.
                CmFreeData(outDatType, outArrLen, outArrDat);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Builds one CmDataLogSettings, copies it into HGlobal memory and sends it as a
        /// one-element array; the path string and the struct buffer are both freed as soon as the
        /// call returns, so the native side can use them only during the call.
        /// </summary>
        public static bool SetLogSettings(LogSettings logSettings, out CmErr cmErr)
        {
            CmDataLogSettings[] dataLogSettings = new CmDataLogSettings[]
            {
                new CmDataLogSettings
                {
                    logType = logSettings.LogType,
                    filePath = new CmDataWString
                    {
                        str = Marshal.StringToHGlobalUni(logSettings.FilePath)
                    },
                    callback = logSettings.Callback,
                    userData = logSettings.UserData,
                }
            };

            // Size comes from the interop struct, for example 32 bytes on a 64-bit process as laid
            // out in CmDataLogSettings.
            IntPtr inPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CmDataLogSettings)));
            Marshal.StructureToPtr(dataLogSettings[0], inPtr, true);

            cmErr = CmSetLogSettings(CmDataType.CDT_ArrayedCmDataLogSettings, 1, inPtr);

            // StringToHGlobalUni gives IntPtr.Zero for a null FilePath, and this check skips the
            // free in that case.
            if (dataLogSettings[0].filePath.str != IntPtr.Zero)
                Marshal.FreeHGlobal(dataLogSettings[0].filePath.str);

            Marshal.FreeHGlobal(inPtr);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Pass-through to the native teardown; true only for CE_OK.
        /// </summary>
        public static bool Deinitialize(out CmErr cmErr)
        {
            cmErr = CmVelvoniaDeinit();
            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Pass-through to the native startup; true only for CE_OK.
        /// </summary>
        public static bool Initialize(out CmErr cmErr)
        {
            cmErr = CmVelvoniaInit();
            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Same pattern as GetLogSettings but keeps the whole array. A CDT_ArrayedGUID reply passes
        /// through ToCSWrappedArray unchanged as Guid[]; an unconverted reply leaves an empty
        /// array, not null.
        /// </summary>
        public static bool GetLicenseSettings(out Guid[] licenses, out CmErr cmErr)
        {
            bool bRet = false;

            licenses = Array.Empty<Guid>();

            CmDataType outDatType = CmDataType.CDT_None;
            Int32 outArrLen = 0;
            IntPtr outArrDat;

            cmErr = CmGetLicenseSettings(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                bool valid = ToCSWrappedArray(outDatType, outArrLen, outArrDat, out dynamic csArrDat);
                valid &= csArrDat != null;

                if (valid)
                    licenses = csArrDat;
                CmFreeData(outDatType, outArrLen, outArrDat);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Sends the license Guid as is and reports the native result.
        /// </summary>
        public static bool DeactivateLicense(Guid license, out CmErr cmErr)
        {
            cmErr = CmDeactivateLicense(license);
            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Sends the license Guid as is and reports the native result.
        /// </summary>
        public static bool ActivateLicense(Guid license, out CmErr cmErr)
        {
            cmErr = CmActivateLicense(license);
            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Defaults to a null Callback and zero UserData; as with the other getters, the return
        /// value reflects only the native result.
        /// </summary>
        public static bool GetEventSettings(out EventSettings evtSettings, out CmErr cmErr)
        {
            bool bRet = false;

            evtSettings = new EventSettings
            {
                Callback = null,
                UserData = IntPtr.Zero
            };

            CmDataType outDatType = CmDataType.CDT_None;
            Int32 outArrLen = 0;
            IntPtr outArrDat;

            cmErr = CmGetEventSettings(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                bool valid = ToCSWrappedArray(outDatType, outArrLen, outArrDat, out dynamic csArrDat);
                valid &= csArrDat != null;

                if (valid)
                    evtSettings = csArrDat[0];
                CmFreeData(outDatType, outArrLen, outArrDat);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Only the struct buffer is allocated here, since neither field needs its own native
        /// memory; it is freed right after the call.
        /// </summary>
        public static bool SetEventSettings(EventSettings evtSettings, out CmErr cmErr)
        {
            CmDataEventSettings[] dataEvtSettings = new CmDataEventSettings[]
            {
                new CmDataEventSettings
                {
                    callback = evtSettings.Callback,
                    userData = evtSettings.UserData,
                }
            };

            IntPtr inPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CmDataEventSettings)));
            Marshal.StructureToPtr(dataEvtSettings[0], inPtr, true);

            cmErr = CmSetEventSettings(CmDataType.CDT_ArrayedCmDataEventSettings, 1, inPtr);

            Marshal.FreeHGlobal(inPtr);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Yields the endpoint Guids that the other methods take as audEndpt; an unconverted reply
        /// leaves an empty array.
        /// </summary>
        public static bool GetAudioEndpoints(out Guid[] audEndptUIDs, out CmErr cmErr)
        {
            bool bRet = false;

            audEndptUIDs = Array.Empty<Guid>();

            CmDataType outDatType = CmDataType.CDT_None;
            Int32 outArrLen = 0;
            IntPtr outArrDat;

            cmErr = CmGetAudioEndpoint(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                bool valid = ToCSWrappedArray(outDatType, outArrLen, outArrDat, out dynamic csArrDat);
                valid &= csArrDat != null;

                if (valid)
                    audEndptUIDs = csArrDat;
                CmFreeData(outDatType, outArrLen, outArrDat);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Core of every public GetProperty overload. It marshals the optional input array, calls
        /// CmGetProperty and frees the input buffer, then converts the output and releases it with
        /// CmFreeData. Returns true when the native call gives CE_OK even if outCSArr stays null.
        /// If input marshaling reports failure, the native call is skipped and cmErr stays
        /// CE_UnknownError.
        /// </summary>
        private static bool GetProperty(Guid audEndpt, string prop, CmDataType inDatType, dynamic inDat, out dynamic outCSArr, out CmErr cmErr)
        {
            bool bRet = false;

            outCSArr = null;
            cmErr = CmErr.CE_UnknownError;

            Int32 inArrLen;
            IntPtr inArrDat = IntPtr.Zero;
            bool valid = true;

            // Only the four listed tags carry input; any other tag, CDT_None included, sends a
            // zero count and a null pointer and ignores inDat.
            switch (inDatType)
            {
                case CmDataType.CDT_None:
                default:
                    inArrLen = 0;
                    inArrDat = IntPtr.Zero;
                    break;
                case CmDataType.CDT_ArrayedInt32:
                case CmDataType.CDT_ArrayedCmDataWString:
                case CmDataType.CDT_ArrayedCmDataAudioFormat:
                case CmDataType.CDT_ArrayedCmDataChannelVolume:
                    // inDat is dynamic, so ToIntPtr is chosen at run time. An Int32[] binds to the
                    // non-generic overload, which C# prefers over an equally good generic one.
                    // CmDataWString[], CmDataAudioFormat[] or CmDataChannelVolume[] bind to
                    // ToIntPtr<T>.
                    inArrLen = inDat.Length;
                    valid = ToIntPtr(inDat, out inArrDat);
                    break;
            }

            if (valid)
            {
                CmDataType outDatType = CmDataType.CDT_None;
                Int32 outArrLen = 0;
                IntPtr outArrDat;

                cmErr = CmGetProperty(audEndpt, prop, inDatType, inArrLen, inArrDat, ref outDatType, ref outArrLen, out outArrDat);
                // Freed before the output is examined; the strings that CmDataWString inputs point
                // to belong to the calling overload, which frees them itself.
                if (inArrDat != IntPtr.Zero)
                    Marshal.FreeHGlobal(inArrDat);

                if (cmErr == CmErr.CE_OK)
                {
                    // bRet no longer depends on this conversion: it is set from cmErr alone, and a
                    // failed conversion only leaves outCSArr null.
                    valid = ToCSWrappedArray(outDatType, outArrLen, outArrDat, out dynamic csArrDat);
                    valid &= csArrDat != null;

                    if (valid)
                        outCSArr = csArrDat;
                    CmFreeData(outDatType, outArrLen, outArrDat);
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Scalar overloads take element 0 of the converted array, or a default (here an empty
        /// string) when there is none. The element is converted to the out type at run time, so
        /// this overload expects a CDT_ArrayedCmDataWString reply.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out string outDat, out CmErr cmErr)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : string.Empty);

            return bRet;
        }

        /// <summary>
        /// Expects a CDT_ArrayedInt32 reply; gives 0 when the reply carries no data.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32 outDat, out CmErr cmErr)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : 0);

            return bRet;
        }

        /// <summary>
        /// Expects CDT_ArrayedCmDataAudioFormat, which ToCSWrappedArray maps to AudioFormat values.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out AudioFormat outDat, out CmErr cmErr)
        {
            var bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : default(AudioFormat));

            return bRet;
        }

        /// <summary>
        /// Expects CDT_ArrayedCmDataRangeFloat, mapped to RangeFloat; default gives Min, Max and
        /// Step of 0.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out RangeFloat outDat, out CmErr cmErr)
        {
            var bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : default(RangeFloat));

            return bRet;
        }

        /// <summary>
        /// Expects CDT_ArrayedGUID, whose Guid[] passes through unchanged; Guid.Empty when there is
        /// no data.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Guid outDat, out CmErr cmErr)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : Guid.Empty);

            return bRet;
        }

        /// <summary>
        /// Expects CDT_ArrayedCmDataVigilanceMode; Enable comes back true only for a native 1.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out VigilanceMode outDat, out CmErr cmErr)
        {
            var bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDat = (outCSArr != null && outCSArr.Length != 0 ? outCSArr[0] : default(VigilanceMode));

            return bRet;
        }

        /// <summary>
        /// Array overloads return the whole converted array and substitute an empty array for null.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32[] outDats, out CmErr cmErr)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<Int32>());

            return bRet;
        }

        /// <summary>
        /// Same null-to-empty rule, expecting the strings of a CDT_ArrayedCmDataWString reply.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr)
        {
            var bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<string>());

            return bRet;
        }

        /// <summary>
        /// Same null-to-empty rule as the other array overloads.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out CmLicenseCategory[] outDats, out CmErr cmErr)
        {
            var bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<CmLicenseCategory>());

            return bRet;
        }

        /// <summary>
        /// Each ProcessInfo.FilePath is a managed copy made before CmFreeData released the reply.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out ProcessInfo[] outDats, out CmErr cmErr)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_None, null, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<ProcessInfo>());

            return bRet;
        }

        /// <summary>
        /// Sends inDats as CDT_ArrayedInt32 input; called with no extra arguments, params gives an
        /// empty array and the count sent is 0.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32[] outDats, out CmErr cmErr, params Int32[] inDats)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_ArrayedInt32, inDats, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<Int32>());

            return bRet;
        }

        /// <summary>
        /// Each input string is copied to HGlobal memory and wrapped in a CmDataWString. The
        /// private GetProperty copies only these pointers into its own buffer, so the strings stay
        /// allocated until it returns and are freed afterwards.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32[] outDats, out CmErr cmErr, params string[] inDats)
        {
            CmDataWString[] dataInDats = Array.ConvertAll(inDats, x => new CmDataWString
            {
                str = Marshal.StringToHGlobalUni(x)
            });

            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataWString, dataInDats, out dynamic outCSArr, out cmErr);

            foreach (CmDataWString dataInDat in dataInDats)
            {
                Marshal.FreeHGlobal(dataInDat.str);
            }

            outDats = (outCSArr != null ? outCSArr : Array.Empty<Int32>());

            return bRet;
        }

        /// <summary>
        /// Same Int32 input as the Int32[] overload, told apart by the out type, and expects a
        /// CDT_ArrayedFloat reply.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr, params Int32[] inDats)
        {
            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_ArrayedInt32, inDats, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<float>());

            return bRet;
        }

        /// <summary>
        /// Same string marshaling as the Int32[] variant above, with the reply read as strings.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr, params string[] inDats)
        {
            CmDataWString[] dataInDats = Array.ConvertAll(inDats, x => new CmDataWString
            {
                str = Marshal.StringToHGlobalUni(x)
            });

            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataWString, dataInDats, out dynamic outCSArr, out cmErr);

            foreach (CmDataWString dataInDat in dataInDats)
            {
                Marshal.FreeHGlobal(dataInDat.str);
            }

            outDats = (outCSArr != null ? outCSArr : Array.Empty<string>());

            return bRet;
        }

        /// <summary>
        /// Roles are sent as their Int32 values through the params Int32[] overload; for example,
        /// CDR_Communication becomes 2.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32[] outDats, out CmErr cmErr, params CmDefaultRole[] inDats)
        {
            return GetProperty(audEndpt, prop, out outDats, out cmErr, Array.ConvertAll(inDats, x => (Int32)x));
        }

        /// <summary>
        /// Each AudioFormat becomes a CmDataAudioFormat with the same three values; no field needs
        /// separate memory, so only the private GetProperty allocates.
        /// </summary>
        public static bool GetProperty(Guid audEndpt, string prop, out Int32[] outDats, out CmErr cmErr, params AudioFormat[] inDats)
        {
            var dataInDats = Array.ConvertAll(inDats, x => new CmDataAudioFormat
            {
                channels = x.Channels,
                bitDepth = x.BitDepth,
                sampleRate = x.SampleRate,
            });

            bool bRet = GetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataAudioFormat, dataInDats, out dynamic outCSArr, out cmErr);

            outDats = (outCSArr != null ? outCSArr : Array.Empty<Int32>());

            return bRet;
        }

        /// <summary>
        /// Two allocations: the UTF-16 string and the one-element pointer array that
        /// ToIntPtr&lt;T&gt; writes. Both are released after CmSetProperty returns, string first.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, string value, out CmErr cmErr)
        {
            CmDataWString[] inPtrs = new CmDataWString[]
            {
                new CmDataWString
                {
                    str = Marshal.StringToHGlobalUni(value)
                }
            };
            // ToIntPtr always returns true, so its result is not checked.
            ToIntPtr(inPtrs, out IntPtr inArrDat);

            cmErr = CmSetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataWString, 1, inArrDat);

            Marshal.FreeHGlobal(inPtrs[0].str);
            Marshal.FreeHGlobal(inArrDat);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// The value goes through the non-generic ToIntPtr as one 4-byte element.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, Int32 value, out CmErr cmErr)
        {
            Int32[] inDat = new Int32[]
            {
                value,
            };
            ToIntPtr(inDat, out IntPtr inArrDat);

            cmErr = CmSetProperty(audEndpt, prop, CmDataType.CDT_ArrayedInt32, 1, inArrDat);

            Marshal.FreeHGlobal(inArrDat);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// The role is sent as its number through the Int32 overload; for example, CDR_Multimedia
        /// as 1.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, CmDefaultRole value, out CmErr cmErr)
        {
            return SetProperty(audEndpt, prop, (Int32)value, out cmErr);
        }

        /// <summary>
        /// Copies the public struct into its interop twin and sends it as a one-element array,
        /// freed right after the call.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, AudioFormat value, out CmErr cmErr)
        {
            CmDataAudioFormat[] inPtrs = new CmDataAudioFormat[]
            {
                new CmDataAudioFormat
                {
                    channels = value.Channels,
                    bitDepth = value.BitDepth,
                    sampleRate = value.SampleRate,
                },
            };
            ToIntPtr(inPtrs, out IntPtr inArrDat);

            cmErr = CmSetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataAudioFormat, 1, inArrDat);

            Marshal.FreeHGlobal(inArrDat);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Same one-element pattern; the float volume is passed through unchanged.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, ChannelVolume value, out CmErr cmErr)
        {
            CmDataChannelVolume[] inPtrs = new CmDataChannelVolume[]
            {
                new CmDataChannelVolume
                {
                    channel = value.Channel,
                    volume = value.Volume,
                },
            };
            ToIntPtr(inPtrs, out IntPtr inArrDat);

            cmErr = CmSetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataChannelVolume, 1, inArrDat);

            Marshal.FreeHGlobal(inArrDat);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Enable is sent as 1 or 0, matching what ToCSWrappedArray reads back as true and false.
        /// </summary>
        public static bool SetProperty(Guid audEndpt, string prop, VigilanceMode value, out CmErr cmErr)
        {
            CmDataVigilanceMode[] inPtrs = new CmDataVigilanceMode[]
            {
                new CmDataVigilanceMode
                {
                    enable = value.Enable ? 1 : 0,
                    mode = value.Mode,
                }
            };
            ToIntPtr(inPtrs, out IntPtr inArrDat);

            cmErr = CmSetProperty(audEndpt, prop, CmDataType.CDT_ArrayedCmDataVigilanceMode, 1, inArrDat);

            Marshal.FreeHGlobal(inArrDat);

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Pass-through to the native stop for one endpoint; true only for CE_OK.
        /// </summary>
        public static bool StopAudio(Guid audEndpt, out CmErr cmErr)
        {
            cmErr = CmStopAudio(audEndpt);
            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// looping is sent as 1 or 0, and filePath is marshaled as a UTF-16 string for the duration
        /// of the call.
        /// </summary>
        public static bool PlayAudio(Guid audEndpt, string filePath, UInt32 activeDevChannel, bool looping, out CmErr cmErr)
        {
            cmErr = CmPlayAudio(audEndpt, filePath, activeDevChannel, (looping ? 1 : 0));

            return (cmErr == CmErr.CE_OK);
        }

        /// <summary>
        /// Allocates arrDat.Length * 4 bytes of HGlobal memory and block-copies the values; three
        /// values take 12 bytes. The caller owns the buffer and frees it with FreeHGlobal. There is
        /// no failure path, so it returns true.
        /// </summary>
        private static bool ToIntPtr(Int32[] arrDat, out IntPtr outPtr)
        {
            int sInt32 = 4;

            outPtr = Marshal.AllocHGlobal(arrDat.Length * sInt32);
            Marshal.Copy(arrDat, 0, outPtr, arrDat.Length);

            return true;
        }

        /// <summary>
        /// Writes element k at offset k * Marshal.SizeOf(T); for CmDataAudioFormat at 12 bytes
        /// each, the third element starts at byte 24. As with the Int32 version, the caller frees
        /// the buffer.
        /// </summary>
        private static bool ToIntPtr<T>(T[] arrDat, out IntPtr outPtr)
        {
            int sDat = Marshal.SizeOf(typeof(T));

            outPtr = Marshal.AllocHGlobal(arrDat.Length * sDat);
            long outPtrVal = outPtr.ToInt64();
            for (int k = 0; k < arrDat.Length; k++)
            {
                Marshal.StructureToPtr(arrDat[k], new IntPtr(outPtrVal + k * sDat), true);
            }

            return true;
        }

        /// <summary>
        /// Reads arrLen 4-byte values starting at arrDat into a new managed array that does not
        /// depend on the native buffer; an arrLen of 0 gives an empty array without reading arrDat.
        /// </summary>
        private static bool ToManagedArray(Int32 arrLen, IntPtr arrDat, out Int32[] outArr)
        {
            outArr = new Int32[arrLen];
            int sInt32 = 4;
            long arrPtrVal = arrDat.ToInt64();
            for (int k = 0; k < arrLen; k++)
            {
                outArr[k] = Marshal.PtrToStructure<Int32>(new IntPtr(arrPtrVal + k * sInt32));
            }

            return true;
        }

        /// <summary>
        /// Generic reader used for Guid, float and every interop struct: element k is read at
        /// arrDat + k * Marshal.SizeOf&lt;T&gt;(), so 16-byte Guids sit at offsets 0, 16, 32 and so
        /// on.
        /// </summary>
        private static bool ToManagedArray<T>(Int32 arrLen, IntPtr arrDat, out T[] outArr)
        {
            outArr = new T[arrLen];
            int sDat = Marshal.SizeOf<T>();
            long arrPtrVal = arrDat.ToInt64();
            for (int k = 0; k < arrLen; k++)
            {
                outArr[k] = Marshal.PtrToStructure<T>(new IntPtr(arrPtrVal + k * sDat));
            }

            return true;
        }

        /// <summary>
        /// First conversion stage: picks the interop element type from the tag and reads arrLen of
        /// them. CDT_None returns null with true, meaning no data, while a tag without a case
        /// returns null with false.
        /// </summary>
        private static bool ToCmDataArray(CmDataType cmDatType, Int32 arrLen, IntPtr arrDat, out dynamic cmArrDat)
        {
            switch (cmDatType)
            {
                case CmDataType.CDT_None:
                    {
                        cmArrDat = null;
                        return true;
                    }
                case CmDataType.CDT_ArrayedGUID:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out Guid[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedInt32:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out Int32[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedFloat:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out float[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataWString:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataWString[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataLogSettings:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataLogSettings[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataEventSettings:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataEventSettings[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataAudioFormat:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataAudioFormat[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataRangeFloat:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataRangeFloat[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataChannelVolume:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataChannelVolume[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataProcessInfo:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataProcessInfo[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                case CmDataType.CDT_ArrayedCmDataVigilanceMode:
                    {
                        bool bRet = ToManagedArray(arrLen, arrDat, out CmDataVigilanceMode[] outArr);
                        cmArrDat = outArr;
                        return bRet;
                    }
                default:
                    {
                        cmArrDat = null;
                        return false;
                    }
            }
        }

        /// <summary>
        /// Second stage, public so other code can decode the same triple. Raw interop arrays are
        /// mapped to the public structs and strings, while Guid, Int32 and float arrays pass
        /// through unchanged. The result is ToCmDataArray's, so CDT_None yields true with csArrDat
        /// null; that is why callers test both.
        /// </summary>
        public static bool ToCSWrappedArray(CmDataType cmDatType, Int32 arrLen, IntPtr arrDat, out dynamic csArrDat)
        {
            bool bRet = ToCmDataArray(cmDatType, arrLen, arrDat, out dynamic cmArrDat);

            bool valid = bRet;
            valid &= cmArrDat != null;
            if (valid)
            {
                switch (cmDatType)
                {
                    case CmDataType.CDT_ArrayedCmDataWString:
                        {
                            // Each pointer is copied into a new managed string; a zero pointer
                            // becomes null.
                            csArrDat = Array.ConvertAll((CmDataWString[])cmArrDat, x => Marshal.PtrToStringUni(x.str));
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataLogSettings:
                        {
                            csArrDat = Array.ConvertAll((CmDataLogSettings[])cmArrDat, x => new LogSettings
                            {
                                LogType = x.logType,
                                FilePath = Marshal.PtrToStringUni(x.filePath.str),
                                Callback = x.callback,
                                UserData = x.userData,
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataEventSettings:
                        {
                            csArrDat = Array.ConvertAll((CmDataEventSettings[])cmArrDat, x => new EventSettings
                            {
                                Callback = x.callback,
                                UserData = x.userData,
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataAudioFormat:
                        {
                            csArrDat = Array.ConvertAll((CmDataAudioFormat[])cmArrDat, x => new AudioFormat
                            {
                                Channels = x.channels,
                                BitDepth = x.bitDepth,
                                SampleRate = x.sampleRate,
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataRangeFloat:
                        {
                            csArrDat = Array.ConvertAll((CmDataRangeFloat[])cmArrDat, x => new RangeFloat
                            {
                                Min = x.min,
                                Max = x.max,
                                Step = x.step,
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataChannelVolume:
                        {
                            csArrDat = Array.ConvertAll((CmDataChannelVolume[])cmArrDat, x => new ChannelVolume
                            {
                                Channel = x.channel,
                                Volume = x.volume,
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataProcessInfo:
                        {
                            csArrDat = Array.ConvertAll((CmDataProcessInfo[])cmArrDat, x => new ProcessInfo
                            {
                                Pid = x.pid,
                                FilePath = Marshal.PtrToStringUni(x.filePath.str),
                            });
                            break;
                        }
                    case CmDataType.CDT_ArrayedCmDataVigilanceMode:
                        {
                            // Only an enable value of exactly 1 maps to true.
                            csArrDat = Array.ConvertAll((CmDataVigilanceMode[])cmArrDat, x => new VigilanceMode
                            {
                                Enable = x.enable == 1,
                                Mode = x.mode,
                            });
                            break;
                        }
                    default:
                        {
                            // Guid, Int32 and float arrays need no mapping and are returned as
                            // read.
                            csArrDat = cmArrDat;
                            break;
                        }
                }
            }
            else csArrDat = null;

            return bRet;
        }
    }
}
