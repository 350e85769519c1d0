using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Zalrerel
{
    /// <summary>
    /// Most error handling is done by the caller.
    /// <br/>
    /// Note that the definition of the unmanaged <see langword="string"/> used in this project is different from the Microsoft's definition. You may need to handle extra marshalling if needed.
    /// </summary>
    public static class CmDevite
    {
        /// <summary>
        /// The max length of all specular color arrays in bytes.
        /// </summary>
        public const int CmColorArrLen = 128;

        /// <summary>
        /// The minimum time (in ms) that the sequential switch color will be.
        /// </summary>
        public const int CmSwitchColorMinDwellTime = 10;

        /// <summary>
        /// The maximum time (in ms) that the sequential switch color will be.
        /// </summary>
        public const int CmSwitchColorMaxDwellTime = 100;

        /// <summary>
        /// The path to the dll.
        /// </summary>
        public const string DllPath = "DLLs/cmdevite.dll";

        /// <summary>
        /// Error codes
        /// </summary>
        public enum CmErr2
        {
            Ok,
            UnknownError,
            LicenseError,
            NotSupportedError,
            DeviceError,
            ParameterError,
            PropertyError,
            EventError,
            ResourceBusyError,
            FileError,
            /// <summary>
            /// The HID errors start at 1000 so they stay separate from the library's own error
            /// codes, which start at 0.
            /// </summary>
            HidUnknownError = 1000,
            HidReportError
        };

        /// <summary>
        /// Log levels
        /// </summary>
        public enum CmLogLevel
        {
            None,
            Error,
            Warn,
            Info,
            Debug,
            Trace
        };

        /// <summary>
        /// Log types
        /// </summary>
        public enum CmLogType
        {
            None,
            Stdout,
            DebugConsole,
            File,
            Callback
        };

        /// <summary>
        /// Data types
        /// </summary>
        public enum CmDataType2
        {
            None = 0,
            Guid = 1,
            Int32 = 2,
            Float = 3,
            Byte = 4,
            CmWString = 5,
            /// <summary>
            /// CmRgb8 is given a high value, set apart from the basic scalar types that run 0 to 5.
            /// </summary>
            CmRgb8 = 2000
        };

        /// <summary>
        /// Callback that receives the log messages of the lib.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void CmLogCallback(CmLogLevel level, ulong threadId, string time, string msg, IntPtr usrDat);

        /// <summary>
        /// The struct holds a single Unicode string field, so each array element read from the
        /// native side is one wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CmWString
        {
            public string str;
        }

        /// <summary>
        /// With sequential layout and only byte fields, the struct packs to exactly 3 bytes with no
        /// padding, matching the RGB8 element size the native side expects.
        /// </summary>
        private struct CmRgb8
        {
            public byte r;
            public byte g;
            public byte b;
        }

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmDisableLog", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmDisableLog();

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CmEnableLog", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmEnableLog(CmLogType logType, string logPath, CmLogCallback logCallback, IntPtr usrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmFreeData", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmFreeData(CmDataType2 datType, int arrLen, IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmDeinit", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmDeinit();

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmInit", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmInit(int vid);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmGetDevice", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmGetDevice(ref CmDataType2 datType, ref int arrLen, out IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CmGetProperty", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmGetProperty(Guid devUid, string prop, CmDataType2 inDatType, int inArrLen, IntPtr inArrDat, ref CmDataType2 outDatType, ref int outArrLen, out IntPtr outArrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmDisableLed", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmDisableLed(Guid devUid);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmEnableLedSolidColorMode", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmEnableLedSolidColorMode(Guid devUid, CmDataType2 datType, int arrLen, IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmEnableLedSequentialMode", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmEnableLedSequentialMode(Guid devUid, int dwellTime, CmDataType2 datType, int arrLen, IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmEnableLedZigzagMode", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmEnableLedZigzagMode(Guid devUid, int dwellTime, CmDataType2 datType, int arrLen, IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmEnableLedAudioReactiveMode", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmEnableLedAudioReactiveMode(Guid devUid, CmDataType2 datType, int arrLen, IntPtr arrDat);

        [DllImport(CmDevite.DllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CmGetLedColorLerp", SetLastError = false, ThrowOnUnmappableChar = false)]
        private static extern CmErr2 CmGetLedColorLerp(CmDataType2 datType, IntPtr color1, IntPtr color2, ref int arrLen, out IntPtr arrDat);

        /// <summary>
        /// Disables the logging.
        /// </summary>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool DisableLog(out CmErr2 cmErr)
        {
            cmErr = CmDisableLog();
            return (cmErr == CmErr2.Ok);
        }

        private static CmLogCallback s_logCallback;

        /// <summary>
        /// Enables the logging.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="logPath"></param>
        /// <param name="logCallback"></param>
        /// <param name="usrDat"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool EnableLog(CmLogType logType, string logPath, CmLogCallback logCallback, IntPtr usrDat, out CmErr2 cmErr)
        {
            // When logType is Callback, logCallback is handed to the native side and stays in use
            // until logging is disabled or the library is deinitialized, so it is kept here.
            s_logCallback = logCallback;
            cmErr = CmEnableLog(logType, logPath, logCallback, usrDat);
            return (cmErr == CmErr2.Ok);
        }

        /// <summary>
        /// Deinitialize the lib and release all resources.
        /// </summary>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool Deinitialize(out CmErr2 cmErr)
        {
            cmErr = CmDeinit();
            return (cmErr == CmErr2.Ok);
        }

        /// <summary>
        /// Initialize the lib and get all resources. Must be called before using any of the functions.
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool Initialize(int vid, out CmErr2 cmErr)
        {
            cmErr = CmInit(vid);
            return (cmErr == CmErr2.Ok);
        }

        /// <summary>
        /// Get the Zalrerel device that support this library.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool GetDevice(out Guid[] devUid, out CmErr2 cmErr)
        {
            bool ret;

            ret = false;
            devUid = Array.Empty<Guid>();

            var datType = CmDataType2.None;
            int arrLen = 0;
            IntPtr arrDat;

            cmErr = CmGetDevice(ref datType, ref arrLen, out arrDat);
            if (cmErr == CmErr2.Ok)
            {
                // The Guid list is copied to managed memory before the native buffer is freed on
                // the next step. If the device list comes back with the None type, the result is
                // an empty array but the call still returns true.
                if (ToCsWrapArray(datType, arrLen, arrDat, out var csArr) && csArr is not null)
                {
                    devUid = (Guid[])csArr;
                }
                // The result is released with the same type and length the native side reported,
                // so the values given to CmFreeData must stay unchanged until this call.
                CmFreeData(datType, arrLen, arrDat);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Get the property of the device.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="prop"></param>
        /// <param name="dat"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool GetProperty(Guid devUid, string prop, out int[] dat, out CmErr2 cmErr)
        {
            bool ret = GetProperty(devUid, prop, CmDataType2.None, null, out var csArr, out cmErr);
            // An Ok result with no data gives an empty array, not null, so callers can always
            // enumerate the result. The cast assumes the property returns Int32 data; any other
            // type would throw here.
            dat = (cmErr == CmErr2.Ok && csArr is not null)
                ? (int[])csArr
                : Array.Empty<int>();
            return ret;
        }

        /// <summary>
        /// Get the property of the device.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="prop"></param>
        /// <param name="dat"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool GetProperty(Guid devUid, string prop, out string[] dat, out CmErr2 cmErr)
        {
            var ret = GetProperty(devUid, prop, CmDataType2.None, null, out var csArr, out cmErr);
            // The cast assumes the property returns CmWString data, which ToCsWrapArray has
            // already unwrapped into a string[].
            dat = (cmErr == CmErr2.Ok && csArr is not null)
                ? (string[])csArr
                : Array.Empty<string>();
            return ret;
        }

        /// <summary>
        /// Same as the one above, but may only work if "inDat" isnt empty.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="prop"></param>
        /// <param name="outDat"></param>
        /// <param name="cmErr"></param>
        /// <param name="inDat"></param>
        /// <returns></returns>
        public static bool GetProperty(Guid devUid, string prop, out string[] outDat, out CmErr2 cmErr, params int[] inDat)
        {
            // The input values are sent tagged as Int32; an empty params array sends length 0 with
            // a zero-length block.
            var ret = GetProperty(devUid, prop, CmDataType2.Int32, inDat, out var csArr, out cmErr);
            outDat = (cmErr == CmErr2.Ok && csArr is not null)
                ? (string[])csArr
                : Array.Empty<string>();

            return ret;
        }

        /// <summary>
        /// Disable ALL LEDs on the colorful board. If there are no colorful LEDs on it, do nothing.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool DisableLed(Guid devUid, out CmErr2 cmErr)
        {
            cmErr = CmDisableLed(devUid);
            return cmErr == CmErr2.Ok;
        }

        /// <summary>
        /// Set the specular color to another color. If there are more than 1 colorful LEDs, set all LEDs that can be controlled to the same color.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="color">The new color for the specular.</param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool EnableLedSolidColorMode(Guid devUid, Color color, out CmErr2 cmErr)
        {
            var arrDat = new CmRgb8[1] {
                new() {
                    r = color.R,
                    g = color.G,
                    b = color.B
                }
            };

            IntPtr arrDat_p;
            // The colours are packed as 3-byte RGB triples, and the alpha channel is dropped.
            ToIntPtr(arrDat, out arrDat_p);
            // Only one colour is sent; the native side applies it to all controllable LEDs.
            cmErr = CmEnableLedSolidColorMode(devUid, CmDataType2.CmRgb8, arrDat.Length, arrDat_p);
            if (arrDat_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(arrDat_p);
            }
            return cmErr == CmErr2.Ok;
        }

        /// <summary>
        /// Set the lighting of the specular with input colors.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="dwellTime">How long the specular light color will stay. Must between CmSwitchColorMinDwellTime and CmSwitchColorMaxDwellTime.</param>
        /// <param name="color"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] color, out CmErr2 cmErr)
        {
            IntPtr arrDat_p;
            ToIntPtr(Array.ConvertAll(color, x => new CmRgb8()
            {
                r = x.R,
                g = x.G,
                b = x.B
            }), out arrDat_p);

            // The dwell time is passed on as given; the CmSwitchColorMinDwellTime to
            // CmSwitchColorMaxDwellTime range (10 to 100 ms) is not checked here, so a value
            // outside it comes back as a native error code.
            cmErr = CmEnableLedSequentialMode(devUid, dwellTime, CmDataType2.CmRgb8, color.Length, arrDat_p);
            if (arrDat_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(arrDat_p);
            }
            return cmErr == CmErr2.Ok;
        }

        /// <summary>
        /// Set the lighting of the specular with input colors.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="dwellTime">How long the specular light color will stay. Must between CmSwitchColorMinDwellTime and CmSwitchColorMaxDwellTime.</param>
        /// <param name="color"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] color, out CmErr2 cmErr)
        {
            IntPtr arrDat_p;
            ToIntPtr(Array.ConvertAll(color, x => new CmRgb8()
            {
                r = x.R,
                g = x.G,
                b = x.B
            }), out arrDat_p);

            // The dwell time is passed on as given, the same as for sequential mode.
            cmErr = CmEnableLedZigzagMode(devUid, dwellTime, CmDataType2.CmRgb8, color.Length, arrDat_p);
            if (arrDat_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(arrDat_p);
            }
            return cmErr == CmErr2.Ok;
        }

        /// <summary>
        /// Set the specular color to follow how loud the sound in the front of the microphone.
        /// If there are more than 1 specular LEDs, set all LEDs that can be controlled to the same color.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="color"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool EnableLedAudioReactiveMode(Guid devUid, Color[] color, out CmErr2 cmErr)
        {
            IntPtr arrDat_p;
            ToIntPtr(Array.ConvertAll(color, x => new CmRgb8()
            {
                r = x.R,
                g = x.G,
                b = x.B
            }), out arrDat_p);

            // The colour count is taken from the managed array, so it always matches the packed
            // block.
            cmErr = CmEnableLedAudioReactiveMode(devUid, CmDataType2.CmRgb8, color.Length, arrDat_p);
            if (arrDat_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(arrDat_p);
            }
            return cmErr == CmErr2.Ok;
        }

        /// <summary>
        /// Get the lerped color list of two color.
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <param name="colors"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        public static bool GetLedColorLerp(Color color1, Color color2, out Color[] colors, out CmErr2 cmErr)
        {
            IntPtr color1_p, color2_p;
            ToIntPtr(new CmRgb8()
            {
                r = color1.R,
                g = color1.G,
                b = color1.B
            }, out color1_p);
            ToIntPtr(new CmRgb8()
            {
                r = color2.R,
                g = color2.G,
                b = color2.B
            }, out color2_p);

            var datType = CmDataType2.CmRgb8;
            var dat_len = 0;

            // dat_len is passed in as 0, and the native side writes the actual number of blended
            // colours back into it.
            cmErr = CmGetLedColorLerp(datType, color1_p, color2_p, ref dat_len, out var arr_p);
            // The conversion uses CmRgb8, the type requested, rather than a type reported by the
            // native side, because this call has no output type parameter.
            if (ToCsWrapArray(datType, dat_len, arr_p, out var csArr) && csArr is not null)
            {
                colors = Array.ConvertAll(((CmRgb8[])csArr), rgb => Color.FromRgb(rgb.r, rgb.g, rgb.b));
            }
            else
            {
                colors = Array.Empty<Color>();
            }

            // The result buffer is freed even when the call failed, using the length the native
            // side wrote back.
            CmFreeData(datType, dat_len, arr_p);
            // Both single-colour input blocks come from AllocHGlobal and are always freed, after
            // the native call has finished with them.
            if (color1_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(color1_p);
            }
            if (color2_p != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(color2_p);
            }

            return (cmErr == CmErr2.Ok);
        }

        /// <summary>
        /// Convert the array inside IntPtr into a C# array.
        /// <br/>
        /// Can be used in unmanaged actions to safely typecast IntPtrs.
        /// </summary>
        /// <param name="cmDatType"></param>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="csArrDat"></param>
        /// <returns></returns>
        public static bool ToCsWrapArray(CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out object? csArrDat)
        {
            var ret = ToCmDataArray(cmDatType, arrLen, arrDat, out var dat);
            if (!ret
                    || dat is null)
            {
                csArrDat = null;
            }
            else
            {
                // Strings arrive wrapped in CmWString structs, so they are unwrapped here to give
                // callers a plain string[]. Every other type is passed through as the typed array
                // itself.
                if (cmDatType == CmDataType2.CmWString)
                {
                    csArrDat = Array.ConvertAll((CmWString[])dat, x => x.str);
                }
                else
                {
                    csArrDat = dat;
                }
            }
            return ret;
        }

        /// <summary>
        /// Get the property using the internal call.
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="prop"></param>
        /// <param name="datType"></param>
        /// <param name="dat"></param>
        /// <param name="csArr"></param>
        /// <param name="cmErr"></param>
        /// <returns></returns>
        private static bool GetProperty(Guid devUid, string prop, CmDataType2 datType, dynamic? dat, out object? csArr, out CmErr2 cmErr)
        {
            // Stays true only when copying the input data to unmanaged memory fails; in that case
            // the native call is skipped and UnknownError is reported.
            bool isFailed = false;

            int inArrLen;
            IntPtr inArrDat_p = IntPtr.Zero;
            csArr = null;
            cmErr = CmErr2.UnknownError;
            var ret = false;
            switch (datType)
            {
                case CmDataType2.Int32:
                case CmDataType2.CmWString:
                    // Only Int32 and CmWString inputs are copied out. Every other type sends a
                    // zero length and a null pointer, which is how the public overloads pass "no
                    // input".
                    inArrLen = dat.Length;
                    isFailed = !ToIntPtr(dat, out inArrDat_p);
                    break;
                default:
                    inArrLen = 0;
                    inArrDat_p = IntPtr.Zero;
                    break;
            }
            if (!isFailed)
            {
                var devDatType = CmDataType2.None;
                int devArrLen = 0;
                IntPtr devArr_p;

                cmErr = CmGetProperty(devUid, prop, datType, inArrLen, inArrDat_p, ref devDatType, ref devArrLen, out devArr_p);
                // The input block is freed right after the call, whatever the result, because the
                // native side is only given it for the length of the call.
                if (inArrDat_p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(inArrDat_p);
                }
                if (cmErr == CmErr2.Ok)
                {
                    // The output is copied to managed memory before CmFreeData, since the data
                    // cannot be read after the native side releases it.
                    if (ToCsWrapArray(devDatType, devArrLen, devArr_p, out var csArrDat) && csArrDat is not null)
                    {
                        csArr = csArrDat;
                    }
                    // The output is freed only on Ok. On an error no output buffer is expected
                    // from the native side.
                    CmFreeData(devDatType, devArrLen, devArr_p);
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Convert the array of int into unmanaged IntPtr
        /// </summary>
        /// <param name="arrDat"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        private static bool ToIntPtr(int[] arrDat, out IntPtr ptr)
        {
            // An empty array still allocates a zero-length block, so the caller always gets a
            // pointer to free.
            ptr = Marshal.AllocHGlobal(arrDat.Length * 4);
            Marshal.Copy(arrDat, 0, ptr, arrDat.Length);
            return true;
        }

        /// <summary>
        /// Convert the array of byte into unmanaged IntPtr
        /// </summary>
        /// <param name="arrDat"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        private static bool ToIntPtr(byte[] arrDat, out IntPtr ptr)
        {
            ptr = Marshal.AllocHGlobal(arrDat.Length);
            Marshal.Copy(arrDat, 0, ptr, arrDat.Length);
            return true;
        }

        /// <summary>
        /// Convert the array of type T into unmanaged IntPtr.
        /// Only convert actions are added when this method has to be used.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arrDat"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        private static bool ToIntPtr<T>(T[] arrDat, out IntPtr ptr)
        {
            // Marshal.SizeOf gives the unmanaged size, which is what the native side steps by, not
            // the managed size.
            var typeSize = Marshal.SizeOf(typeof(T));
            ptr = Marshal.AllocHGlobal(arrDat.Length * typeSize);
            var ptr64 = ptr.ToInt64();
            for (int i = 0; i < arrDat.Length; i++)
            {
                // Each element is placed at base + i * size; for the three-byte CmRgb8 with
                // sequential layout, two colours take 6 bytes at offsets 0 and 3. The pointer is
                // widened to 64 bits first so the offset arithmetic works in both 32-bit and
                // 64-bit processes.
                Marshal.StructureToPtr(arrDat[i], new IntPtr(ptr64 + i * typeSize), true);
            }
            return true;
        }

        /// <summary>
        /// Convert the array of type T into unmanaged IntPtr
        /// Only convert actions are added when this method has to be used.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dat"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        private static bool ToIntPtr<T>(T dat, out IntPtr ptr)
        {
            // Used for the single colour inputs of the lerp call, where the native side takes a
            // pointer to one value rather than an array.
            var typeSize = Marshal.SizeOf(typeof(T));
            ptr = Marshal.AllocHGlobal(typeSize);
            Marshal.StructureToPtr(dat, ptr, true);
            return true;
        }

        /// <summary>
        /// Convert the array got via the dll into a int array.
        /// </summary>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="arr"></param>
        /// <returns></returns>
        private static bool ToManagedArray(int arrLen, IntPtr arrDat, out int[] arr)
        {
            arr = new int[arrLen];

            // Int32 elements are always 4 bytes, so the stride is fixed rather than measured.
            var typeSize = 4;
            var arrDat64 = arrDat.ToInt64();
            for (int i = 0; i < arrLen; i++)
            {
                // Elements are read one at a time from base + i * 4, so arrLen must not exceed
                // what the native side returned, or reads run past its buffer.
                arr[i] = Marshal.PtrToStructure<int>(new IntPtr(arrDat64 + i * typeSize));
            }
            return true;
        }

        /// <summary>
        /// Convert the array of type T got via the dll into array.
        /// Only convert actions are added when this method has to be used.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="arr"></param>
        /// <returns></returns>
        private static bool ToManagedArray<T>(int arrLen, IntPtr arrDat, out T[] arr)
        {
            arr = new T[arrLen];

            var typeSize = Marshal.SizeOf(typeof(T));
            var arrDat64 = arrDat.ToInt64();
            for (int i = 0; i < arrLen; i++)
            {
                // For CmWString, each element is read through the struct's Unicode string field,
                // so the text is copied into a managed string here, before the native buffer is
                // released with CmFreeData.
                arr[i] = Marshal.PtrToStructure<T>(new IntPtr(arrDat64 + i * typeSize));
            }
            return true;
        }

        /// <summary>
        /// Maps the type tag reported by the native side onto the matching managed element type.
        /// None succeeds with no data, so callers treat a null result as "nothing returned" rather
        /// than as a failure; an unknown tag fails.
        /// </summary>
        private static bool ToCmDataArray(CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out dynamic? cmArrDat)
        {
            switch (cmDatType)
            {
                case CmDataType2.None:
                    cmArrDat = null;
                    return true;

                case CmDataType2.Guid:
                    bool retGuid = ToManagedArray<Guid>(arrLen, arrDat, out var guidArr);
                    cmArrDat = guidArr;
                    return retGuid;

                case CmDataType2.Int32:
                    bool retInt = ToManagedArray(arrLen, arrDat, out int[] intArr);
                    cmArrDat = intArr;
                    return retInt;

                case CmDataType2.Float:
                    bool retFloat = ToManagedArray<float>(arrLen, arrDat, out var floatArr);
                    cmArrDat = floatArr;
                    return retFloat;

                case CmDataType2.Byte:
                    bool retByte = ToManagedArray<byte>(arrLen, arrDat, out var byteArr);
                    cmArrDat = byteArr;
                    return retByte;

                case CmDataType2.CmWString:
                    bool retCmWStr = ToManagedArray<CmWString>(arrLen, arrDat, out var cmWStrArr);
                    cmArrDat = cmWStrArr;
                    return retCmWStr;

                case CmDataType2.CmRgb8:
                    bool retRgb = ToManagedArray<CmRgb8>(arrLen, arrDat, out var rgbArr);
                    cmArrDat = rgbArr;
                    return retRgb;

                default:
                    cmArrDat = null;
                    return false;
            }
        }
    }
}
