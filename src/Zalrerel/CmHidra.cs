namespace Zalrerel
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class to wrap HIDRA API.
    /// </summary>
    ///
    /// <remarks>
    /// The HIDRA API is to facilitate user to leverage all USB HID vendor-specific
    /// reports, including feature reports, input reports and output reports between
    /// audio device and PC. And it can help to control the audio device more
    /// precisely.
    /// </remarks>
    ///
    public static class CmHidra
    {
        #region Protected properties


        /// <summary>
        /// The path of HIDRA dll.
        /// </summary>
        public const string DllPath =
            "DLLs/cmhidra.dll";


        #endregion // Protected properties


        #region HIDRA defined types


        /// <summary>
        /// Error codes of API return.
        /// </summary>
        public enum CmErr2
        {
            Ok = 0, ///< Success
            UnknownError = 1, ///< Unknown error
            LicenseError = 2, ///< Invalid license
            NotSupportedError = 3, ///< Not supported
            DeviceError = 4, ///< Invalid device UID
            ParameterError = 5, ///< Invalid API parameters
            PropertyError = 6, ///< Invalid Windows property
            EventError = 7, ///< Invalid event type
            ResourceBusyError = 8, ///< Resource busy
            FileError = 9, ///< Invalid file handle or file path
            HidUnknownError = 1000, ///< Unknown HIDRA error
            HidReportError = 1001, ///< Invalid HID report
        }


        /// <summary>
        /// Callback to receive log message.
        /// </summary>
        ///
        /// <param name="level">
        /// Current log level, refers to ::CmLogLevel.
        /// </param>
        /// <param name="threadId">
        /// Current thread ID.
        /// </param>
        /// <param name="time">
        /// Current time in ISO8601 format.
        /// </param>
        /// <param name="msg">
        /// The log message.
        /// </param>
        /// <param name="usrDat">
        /// User-defined data specified at CmEnableLog().
        /// </param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void CmLogCallback(
            CmLogLevel level,
            UInt64 threadId,
            [MarshalAs(UnmanagedType.LPTStr)] string time,
            [MarshalAs(UnmanagedType.LPTStr)] string msg,
            IntPtr usrDat);


        /// <summary>
        /// The class to mimic the CmWString structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CmWString
        {
            #region Public properties


            /// <summary>
            /// This is marshalled as a pointer to a wide string. The struct's size is one pointer,
            /// which sets the element stride when reading arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)] public string str;


            #endregion // Public properties
        }


        /// <summary>
        /// Callback to receive events.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="evtType">
        /// Event type, refers to structure CmEventType.
        /// </param>
        /// <param name="datType">
        /// Event data type, refers to structure CmDataType2.
        /// </param>
        /// <param name="arrLen">
        /// Event data length.
        /// </param>
        /// <param name="arrDat">
        /// Event data.
        /// </param>
        /// <param name="usrDat">
        /// User-defined data specified at CmRegisterEvent().
        /// </param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CmEventCallback(
            Guid endptUid,
            CmEventType evtType,
            CmDataType2 datType,
            Int32 arrLen,
            IntPtr arrDat,
            IntPtr usrDat);


        /// <summary>
        /// Data types for device properties, input report, output report and feature report.
        /// </summary>
        public enum CmDataType2
        {
            None = 0, ///< No data
            Guid = 1, ///< Guid
            Int32 = 2, ///< Int32
            Float = 3, ///< Float
            Byte = 4, ///< Byte
            CmWString = 5, ///< L"%ls"
        }


        /// <summary>
        /// Payload kind for DeviceChanged events.
        /// </summary>
        public enum CmDeviceChange
        {
            None = 0, ///< Reserved, not used.
            Added = 1, ///< Device added and ready.
            Removed = 2, ///< Device not ready or removed.
        }


        /// <summary>
        /// Type of events.
        /// </summary>
        public enum CmEventType
        {
            None = 0, ///< No event
            DeviceChanged = 1, ///< CmDeviceChange
            HidDeviceToHost = 2000, ///< HID report, data type is Byte
        }


        /// <summary>
        /// Levels of log.
        /// </summary>
        public enum CmLogLevel
        {
            None = 0, ///< No log
            Error = 1, ///< Critical issue
            Warn = 2, ///< Waring issue
            Info = 3, ///< Reserved, not used
            Debug = 4, ///< Reserved, not used
            Trace = 5, ///< API trace
        }


        /// <summary>
        /// Locations to output log.
        /// </summary>
        public enum CmLogType
        {
            None = 0, ///< No log
            Stdout = 1, ///< Standard output
            DebugConsole = 2, ///< Debug console in IDE
            File = 3, ///< CmHidra.log under same path of executable
            Callback = 4, ///< By callback defined by user
        }

        #endregion // HIDRA defined types


        #region HIDRA general APIs


        /// <summary>
        /// Disable log function.
        /// </summary>
        ///
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmDisableLog();

        public static bool DisableLog(out CmErr2 cmErr)
        {
            cmErr = CmDisableLog();
            return cmErr == CmErr2.Ok ? true : false;
        }


        /// <summary>
        /// Enable log function.
        /// </summary>
        ///
        /// <param name="logType">
        /// Specify the desination of log message output, refers to ::CmLogType.
        /// </param>
        /// <param name="logPath">
        /// If CmLogType is set to File_, this path is used to store log file.
        /// </param>
        /// <param name="logCallback">
        /// If CmLogType is set to Callback_, this callback is used to receive log message.
        /// </param>
        /// <param name="usrDat">
        /// User-defined data to pass into callback.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmEnableLog(
            CmLogType logType,
            [MarshalAs(UnmanagedType.LPTStr)] string logPath,
            CmLogCallback logCallback,
            IntPtr usrDat);

        private static CmLogCallback s_logCallback;

        public static bool EnableLog(
            CmLogType logType,
            string logPath,
            CmLogCallback logCallback,
            IntPtr usrDat,
            out CmErr2 cmErr)
        {
            // The native side calls logCallback for as long as logging through the callback is
            // enabled, so it is kept here.
            s_logCallback = logCallback;
            cmErr = CmEnableLog(logType, logPath, logCallback, usrDat);
            return cmErr == CmErr2.Ok ? true : false;
        }

        /// <summary>
        /// Frees memory created by library.
        /// </summary>
        ///
        /// <param name="datType">
        /// Data type of memory created by library.
        /// </param>
        /// <param name="arrLen">
        /// Data length of memory created by library.
        /// </param>
        /// <param name="arrDat">
        /// Pointer to data of memory created by library.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred.
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmFreeData(
            CmDataType2 datType,
            Int32 arrLen,
            IntPtr arrDat);


        /// <summary>
        /// Deinitializes the library.
        /// </summary>
        ///
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmDeinit();

        /// <summary>
        /// Ends the session that Initialize started.
        /// </summary>
        public static bool Deinitialize(out CmErr2 cmErr)
        {
            cmErr = CmDeinit();
            return cmErr == CmErr2.Ok ? true : false;
        }


        /// <summary>
        /// Initializes the library. Must call before any other APIs except CmEnableLog().
        /// </summary>
        ///
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmInit();

        /// <summary>
        /// Per the native contract, this must be called before every other API except EnableLog.
        /// </summary>
        public static bool Initialize(out CmErr2 cmErr)
        {
            cmErr = CmInit();
            return cmErr == CmErr2.Ok ? true : false;
        }


        #endregion // HIDRA general APIs


        #region HIDRA misc functions


        /// <summary>
        /// Get all audio device list.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmGetEndpoint(
            ref CmDataType2 datType,
            ref Int32 arrLen,
            out IntPtr arrDat);

        public static bool GetEndpoint(out Guid[] endptUid, out CmErr2 cmErr)
        {
            bool ret = false;

            endptUid = Array.Empty<Guid>();

            CmDataType2 datType = CmDataType2.None;
            Int32 arrLen = 0;
            IntPtr arrDat;
            // The library allocates the endpoint list. After a successful call it must be returned
            // through CmFreeData.
            cmErr = CmGetEndpoint(ref datType, ref arrLen, out arrDat);
            if (cmErr == CmErr2.Ok)
            {
                // A conversion failure or a None type leaves endptUid empty. The method still
                // reports success because the native call succeeded.
                if (ToCsWrapArray(datType, arrLen, arrDat, out object csDat) && (csDat != null))
                {
                    endptUid = (Guid[])csDat;
                }

                // The data has already been copied into managed Guids, so the native block can be
                // released here.
                CmFreeData(datType, arrLen, arrDat);
                ret = true;
            }

            return ret;
        }


        #endregion // HIDRA misc functions


        #region HIDRA device property APIs


        /// <summary>
        /// Get device property.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="prop">
        /// Windows property string. The detail can be found at https://docs.microsoft.com/en-us/windows/win32/api/propkeydef/
        /// </param>
        /// <param name="outDatType">
        /// Data type of output memory, should be CmDataType2::None. The API will create the memory.
        /// </param>
        /// <param name="outArrLen">
        /// Data length of output memory, should be 0. The API will create the memory.
        /// </param>
        /// <param name="outArrDat">
        /// Pointer of output memory, should be NULL. The API will create the memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// - DeviceError
        /// - ParameterError
        /// - PropertyError
        /// </returns>
        [DllImport(DllPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmGetProperty(
            Guid endptUid,
            [MarshalAs(UnmanagedType.LPTStr)] string prop,
            CmDataType2 inDatType,
            Int32 inArrLen,
            IntPtr inArrDat,
            ref CmDataType2 outDatType,
            ref Int32 outArrLen,
            out IntPtr outArrDat);

        public static bool GetProperty(Guid endptUid, string prop, out Int32[] dat, out CmErr2 cmErr)
        {
            bool ret = GetProperty(endptUid, prop, CmDataType2.None, null, out object csArr, out cmErr);
            // The int array is used only when the call succeeded and data came back. If the
            // library returns a different data type, this cast throws InvalidCastException.
            dat = ((cmErr == CmErr2.Ok) && (csArr != null)) ? (Int32[])csArr : Array.Empty<Int32>();
            return ret;
        }

        public static bool GetProperty(Guid endptUid, string prop, out string[] dat, out CmErr2 cmErr)
        {
            bool ret = GetProperty(endptUid, prop, CmDataType2.None, null, out object csArr, out cmErr);
            // The cast to string[] assumes the property comes back as CmWString. Any other
            // returned type makes this cast throw.
            dat = ((cmErr == CmErr2.Ok) && (csArr != null)) ? (string[])csArr : Array.Empty<string>();
            return ret;
        }

        /// <summary>
        /// Get device property.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="prop">
        /// Windows property string. The detail can be found at https://docs.microsoft.com/en-us/windows/win32/api/propkeydef/.
        /// </param>
        /// <param name="outDat">
        /// Output property data.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        /// <param name="inDat">
        /// Property parameters.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// - DeviceError
        /// - ParameterError
        /// - PropertyError
        /// </returns>
        public static bool GetProperty(Guid endptUid, string prop, out string[] outDat, out CmErr2 cmErr, params Int32[] inDat)
        {
            // The Int32 parameters are sent as Int32 data. With no arguments, params gives an
            // empty array, so len is 0 with a zero-size buffer.
            bool ret = GetProperty(endptUid, prop, CmDataType2.Int32, inDat, out object csArr, out cmErr);
            outDat = ((cmErr == CmErr2.Ok) && (csArr != null)) ? (string[])csArr : Array.Empty<string>();
            return ret;
        }


        #endregion // HIDRA device property APIs


        #region HIDRA player features APIs


        public static bool GetInputReport(Guid endptUid, Byte[] inDat, out Byte[] outDat, out CmErr2 cmErr)
        {
            return GetReport(
                inDat,
                out outDat,
                out cmErr,
                (CmDataType2 inDatType, Int32 inArrLen, IntPtr inCmDatIntPtr) =>
                {
                    // The output type and length start at None and 0, with the pointer left for
                    // the library to allocate, as the native contract expects.
                    CmDataType2 outDatType = CmDataType2.None;
                    Int32 outArrLen = 0;
                    IntPtr outCmDatIntPtr;
                    CmErr2 err = CmGetInputReport(
                        endptUid,
                        inDatType,
                        inArrLen,
                        inCmDatIntPtr,
                        ref outDatType,
                        ref outArrLen,
                        out outCmDatIntPtr);
                    return (err, outDatType, outArrLen, outCmDatIntPtr);
                });
        }

        public static bool SetOutputReport(Guid endptUid, Byte[] dat, out CmErr2 cmErr)
        {
            return SetReport(
                dat,
                out cmErr,
                (CmDataType2 datType, Int32 arrLen, IntPtr cmDatIntPtr) =>
                    CmSetOutputReport(endptUid, CmDataType2.Byte, dat.Length, cmDatIntPtr));
        }

        public static bool GetFeatureReport(Guid endptUid, Byte[] inDat, out Byte[] outDat, out CmErr2 cmErr)
        {
            return GetReport(
                inDat,
                out outDat,
                out cmErr,
                (CmDataType2 inDatType, Int32 inArrLen, IntPtr inCmDatIntPtr) =>
                {
                    // The output type and length start at None and 0, with the pointer left for
                    // the library to allocate, as the native contract expects.
                    CmDataType2 outDatType = CmDataType2.None;
                    Int32 outArrLen = 0;
                    IntPtr outCmDatIntPtr;
                    CmErr2 err = CmGetFeatureReport(
                        endptUid,
                        inDatType,
                        inArrLen,
                        inCmDatIntPtr,
                        ref outDatType,
                        ref outArrLen,
                        out outCmDatIntPtr);
                    return (err, outDatType, outArrLen, outCmDatIntPtr);
                });
        }

        public static bool SetFeatureReport(Guid endptUid, Byte[] dat, out CmErr2 cmErr)
        {
            return SetReport(
                dat,
                out cmErr,
                (CmDataType2 datType, Int32 arrLen, IntPtr cmDatIntPtr) =>
                    CmSetFeatureReport(endptUid, CmDataType2.Byte, dat.Length, cmDatIntPtr));
        }


        /// <summary>
        /// Get feature report.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="inDatType">
        /// Data type of input memory. Should be CmDataType2::Byte.
        /// </param>
        /// <param name="inArrLen">
        /// Data length of input memory.
        /// </param>
        /// <param name="inArrDat">
        /// Pointer of input memory.
        /// </param>
        /// <param name="outDatType">
        /// Data type of output memory. Should be CmDataType2::None. The API will create the memory.
        /// </param>
        /// <param name="outArrLen">
        /// Data length of output memory. Should be 0. The API will create the memory.
        /// </param>
        /// <param name="outArrDat">
        /// Pointer of output memory. Should be NULL. The API will create the memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - ParameterError
        /// - NotSupportedError
        /// - UnknownError
        /// - HidReportError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmGetFeatureReport(
            Guid endptUid,
            CmDataType2 inDatType,
            Int32 inArrLen,
            IntPtr inArrDat,
            ref CmDataType2 outDatType,
            ref Int32 outArrLen,
            out IntPtr outArrDat);


        /// <summary>
        /// Set feature report.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="datType">
        /// Data type of memory. Should be CmDataType2::Byte.
        /// </param>
        /// <param name="arrLen">
        /// Data length of memory.
        /// </param>
        /// <param name="arrDat">
        /// Pointer of memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - ParameterError
        /// - NotSupportedError
        /// - UnknownError
        /// - HidReportError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmSetFeatureReport(
            Guid endptUid,
            CmDataType2 datType,
            Int32 arrLen,
            IntPtr arrDat);


        /// <summary>
        /// Get input report.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="inDatType">
        /// Data type of input memory. Should be CmDataType2::Byte.
        /// </param>
        /// <param name="inArrLen">
        /// Data length of input memory.
        /// </param>
        /// <param name="inArrDat">
        /// Pointer of input memory.
        /// </param>
        /// <param name="outDatType">
        /// Data type of output memory. Should be CmDataType2::None. The API will create the memory.
        /// </param>
        /// <param name="outArrLen">
        /// Data length of output memory. Should be 0. The API will create the memory.
        /// </param>
        /// <param name="outArrDat">
        /// Pointer of output memory. Should be NULL. The API will create the memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - ParameterError
        /// - NotSupportedError
        /// - UnknownError
        /// - HidReportError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmGetInputReport(
            Guid endptUid,
            CmDataType2 inDatType,
            Int32 inArrLen,
            IntPtr inArrDat,
            ref CmDataType2 outDatType,
            ref Int32 outArrLen,
            out IntPtr outArrDat);


        /// <summary>
        /// Set output report.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="datType">
        /// Data type of memory. Should be CmDataType2::Byte.
        /// </param>
        /// <param name="arrLen">
        /// Data length of memory.
        /// </param>
        /// <param name="arrDat">
        /// Pointer of memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - ParameterError
        /// - NotSupportedError
        /// - UnknownError
        /// - HidReportError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmSetOutputReport(
            Guid endptUid,
            CmDataType2 datType,
            Int32 arrLen,
            IntPtr arrDat);


        /// <summary>
        /// Write data to device.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="datType">
        /// Data type of memory. Should be CmDataType2::Byte.
        /// </param>
        /// <param name="arrLen">
        /// Data length of memory.
        /// </param>
        /// <param name="arrDat">
        /// Pointer of memory.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - ParameterError
        /// - UnknownError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmWrite(
            Guid endptUid,
            CmDataType2 datType,
            Int32 arrLen,
            IntPtr arrDat);

        public static bool Write(Guid endptUid, Byte[] dat, out CmErr2 cmErr)
        {
            // The byte buffer is freed straight after CmWrite returns. The library must not hold
            // on to the pointer.
            ToIntPtr(dat, out IntPtr datIntPtr);
            cmErr = CmWrite(endptUid, CmDataType2.Byte, dat.Length, datIntPtr);
            Marshal.FreeHGlobal(datIntPtr);
            return cmErr == CmErr2.Ok ? true : false;
        }

        #endregion // HIDRA player features APIs

        #region HIDRA events APIs


        /// <summary>
        /// Cancel registration of event.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="evtType">
        /// Event type of HID report, refers to structure CmEventType.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - EventError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmDeregisterEvent(
            Guid endptUid,
            CmEventType evtType);

        public static bool DeregisterEvent(Guid endptUid, CmEventType evtType, out CmErr2 cmErr)
        {
            cmErr = CmDeregisterEvent(endptUid, evtType);
            return cmErr == CmErr2.Ok ? true : false;
        }


        /// <summary>
        /// Register event.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="evtType">
        /// Event type of HID report, refers to structure CmEventType.
        /// </param>
        /// <param name="evtCallback">
        /// Callback to receive events.
        /// </param>
        /// <param name="usrDat">
        /// User-defined data to pass into callback.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - DeviceError
        /// - EventError
        /// </returns>
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern CmErr2 CmRegisterEvent(
            Guid endptUid,
            CmEventType evtType,
            CmEventCallback evtCallback,
            IntPtr usrDat);

        public static bool RegisterEvent(Guid endptUid, CmEventType evtType, CmEventCallback evtCallback, IntPtr usrDat, out CmErr2 cmErr)
        {
            // The marshaller builds a native thunk for evtCallback, and it is not kept alive here.
            // The caller must keep the delegate referenced until DeregisterEvent, or the garbage
            // collector may collect it while the library still calls it.
            cmErr = CmRegisterEvent(endptUid, evtType, evtCallback, usrDat);
            return cmErr == CmErr2.Ok ? true : false;
        }


        #endregion // HIDRA events APIs


        #region Casting and marshalling


        /// <summary>
        /// Marshalling data types from specific ZalreRel SDK to C#.
        /// </summary>
        ///
        /// <param name="cmDatType">
        /// Data type in specific ZalreRel SDK.
        /// </param>
        /// <param name="arrLen">
        /// C++ array length.
        /// </param>
        /// <param name="arrDat">
        /// Pointer that points to C++ array.
        /// </param>
        /// <param name="csArrDat">
        /// C# array.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred.
        /// </returns>
        public static bool ToCsWrapArray(CmDataType2 cmDatType, Int32 arrLen, IntPtr arrDat, out object csArrDat)
        {
            // CmWString wrappers are unwrapped into plain strings so callers get a string array.
            // Every other type is passed through as the array ToCmDataArray built.
            bool ret = ToCmDataArray(cmDatType, arrLen, arrDat, out object cmArrDat);
            if (ret && (cmArrDat != null))
            {
                if (cmDatType == CmDataType2.CmWString)
                {
                    csArrDat = Array.ConvertAll<CmWString, string>((CmWString[])cmArrDat, x => x.str);
                }
                else
                {
                    csArrDat = cmArrDat;
                }
            }
            else
            {
                csArrDat = null;
            }

            return ret;
        }


        /// <summary>
        /// Get device property.
        /// </summary>
        ///
        /// <param name="endptUid">
        /// Audio device UID.
        /// </param>
        /// <param name="prop">
        /// Windows property string. The detail can be found at https://docs.microsoft.com/en-us/windows/win32/api/propkeydef/
        /// </param>
        /// <param name="datType">
        /// Data type of input memory. Should be CmDataType2::Int32, or CmDataType2::None for no parameters.
        /// </param>
        /// <param name="dat">
        /// Property parameters.
        /// </param>
        /// <param name="csArr">
        /// Output of property.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred:
        /// - UnknownError
        /// - DeviceError
        /// - ParameterError
        /// - PropertyError
        /// </returns>
        private static bool GetProperty(Guid endptUid, string prop, CmDataType2 datType, object dat, out object csArr, out CmErr2 cmErr)
        {
            // GetProperty: for Int32 parameters the array is copied into native memory before the
            // call and freed right after it, before any output is read.
            IntPtr datIntPtr = new IntPtr();

            bool ret = false;
            csArr = null;
            cmErr = CmErr2.UnknownError;

            Int32 len;
            bool isFailed = false;
            switch (datType)
            {
                // The CmWString case also casts the parameters to Int32[]. Any other tag sends
                // zero parameters with a null pointer, which is how the no-parameter overloads
                // call the library.
                case CmDataType2.Int32:
                case CmDataType2.CmWString:
                    // dat must be a non-null Int32[] on this path. A null array or one of another
                    // type throws here, before the native call is made.
                    len = ((Int32[])dat).Length;
                    isFailed = !ToIntPtr((Int32[])dat, out datIntPtr);
                    break;
                default:
                    len = 0;
                    datIntPtr = IntPtr.Zero;
                    break;
            }

            if (!isFailed)
            {
                CmDataType2 outDatType = CmDataType2.None;
                Int32 arrLen = 0;
                IntPtr arrDat;
                cmErr = CmGetProperty(endptUid, prop, datType, len, datIntPtr, ref outDatType, ref arrLen, out arrDat);
                // The input buffer is only needed for the duration of the native call, so it is
                // freed before the output is converted.
                if (datIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(datIntPtr);
                }

                // Success depends only on the native error code. A conversion failure still
                // returns true, with csArr left null.
                if (cmErr == CmErr2.Ok)
                {
                    if (ToCsWrapArray(outDatType, arrLen, arrDat, out object outCsArr) && (outCsArr != null))
                    {
                        csArr = outCsArr;
                    }

                    // The output block is allocated by the library, so it goes back through
                    // CmFreeData rather than Marshal.FreeHGlobal. It is freed only when cmErr is
                    // Ok, and only after conversion has copied the data out.
                    CmFreeData(outDatType, arrLen, arrDat);
                    ret = true;
                }
            }

            return ret;
        }


        /// <summary>
        /// Get report.
        /// </summary>
        ///
        /// <param name="inDat">
        /// Input report.
        /// </param>
        /// <param name="outDat">
        /// Output report.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        /// <param name="func">
        /// Wrapped function to call native API.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred.
        /// </returns>
        private static bool GetReport(Byte[] inDat, out Byte[] outDat, out CmErr2 cmErr, Func<CmDataType2, Int32, IntPtr, (CmErr2, CmDataType2, Int32, IntPtr)> func)
        {
            // outDat starts empty so that callers always get a non-null array, even on failure or
            // when no data comes back.
            outDat = Array.Empty<Byte>();

            IntPtr inCmDatIntPtr;
            // The input report is copied into native memory and freed straight after func returns.
            // func must therefore not keep the pointer beyond the call.
            ToIntPtr(inDat, out inCmDatIntPtr);

            (CmErr2 err, CmDataType2 outDatType, Int32 outArrLen, IntPtr outArrDat) =
                func(CmDataType2.Byte, inDat.Length, inCmDatIntPtr);

            Marshal.FreeHGlobal(inCmDatIntPtr);

            cmErr = err;
            bool ret = (cmErr == CmErr2.Ok);
            if (ret)
            {
                // The output is converted only when the call succeeded. A null or unconverted
                // result leaves outDat empty while still returning true.
                if (ToCsWrapArray(outDatType, outArrLen, outArrDat, out object csDat) && (csDat != null))
                {
                    outDat = (Byte[])csDat;
                }
            }

            // CmFreeData is called on both success and failure. On failure the type, length and
            // pointer are whatever the native call left in them.
            CmFreeData(outDatType, outArrLen, outArrDat);
            return ret;
        }


        /// <summary>
        /// Set report.
        /// </summary>
        ///
        /// <param name="dat">
        /// Input report.
        /// </param>
        /// <param name="cmErr">
        /// Output CmErr2.
        /// </param>
        /// <param name="func">
        /// Wrapped function to call native API.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred.
        /// </returns>
        private static bool SetReport(Byte[] dat, out CmErr2 cmErr, Func<CmDataType2, Int32, IntPtr, CmErr2> func)
        {
            // SetReport: the native buffer lives only across func, and func receives Byte as the
            // type and dat.Length as the length.
            IntPtr datIntPtr;
            ToIntPtr(dat, out datIntPtr);

            cmErr = func(CmDataType2.Byte, dat.Length, datIntPtr);

            Marshal.FreeHGlobal(datIntPtr);
            return cmErr == CmErr2.Ok ? true : false;
        }


        /// <summary>
        /// Copies the Int32 array into a new HGlobal block of Length * 4 bytes, so three values
        /// take 12 bytes. The caller must release the block with Marshal.FreeHGlobal.
        /// </summary>
        private static bool ToIntPtr(Int32[] arrDat, out IntPtr ptr)
        {
            ptr = Marshal.AllocHGlobal(arrDat.Length * sizeof(Int32));
            Marshal.Copy(arrDat, 0, ptr, arrDat.Length);

            return true;
        }


        /// <summary>
        /// Copies the bytes one to one into a new HGlobal block that the caller must release with
        /// Marshal.FreeHGlobal. A null array throws NullReferenceException before anything is
        /// allocated.
        /// </summary>
        private static bool ToIntPtr(Byte[] arrDat, out IntPtr ptr)
        {
            ptr = Marshal.AllocHGlobal(arrDat.Length);
            Marshal.Copy(arrDat, 0, ptr, arrDat.Length);

            return true;
        }


        /// <summary>
        /// Writes each element at a stride of Marshal.SizeOf(T) into one HGlobal block. The caller
        /// owns the block and must release it with Marshal.FreeHGlobal.
        /// </summary>
        private static bool ToIntPtr<T>(T[] arrDat, out IntPtr ptr)
        {
            Int32 size = Marshal.SizeOf(typeof(T));
            ptr = Marshal.AllocHGlobal(arrDat.Length * size);

            Int64 ptrAdr = ptr.ToInt64();
            for (int i = 0; i < arrDat.Length; i++)
            {
                // Passing true for fDeleteOld makes StructureToPtr free whatever it takes to be
                // the old contents of freshly allocated, uninitialised memory first.
                Marshal.StructureToPtr(arrDat[i], new IntPtr(ptrAdr + i * size), true);
            }

            return true;
        }


        /// <summary>
        /// Int32 counterpart of the generic reader, with a fixed 4-byte stride. Four values are
        /// read from offsets 0, 4, 8 and 12.
        /// </summary>
        private static bool ToManagedArray(Int32 arrLen, IntPtr arrDat, out Int32[] arr)
        {
            arr = new Int32[arrLen];

            int size = sizeof(Int32);
            Int64 ptrAdr = arrDat.ToInt64();

            for (int i = 0; i < arrLen; i++)
            {
                arr[i] = Marshal.PtrToStructure<Int32>(new IntPtr(ptrAdr + i * size));
            }

            return true;
        }


        /// <summary>
        /// Reads arrLen elements of Marshal.SizeOf(T) bytes each, laid out back to back from
        /// arrDat. For T = Guid, three elements read 16 bytes each from offsets 0, 16 and 32.
        /// arrLen must not exceed what the library allocated, because nothing here checks the
        /// bound.
        /// </summary>
        private static bool ToManagedArray<T>(Int32 arrLen, IntPtr arrDat, out T[] arr)
        {
            arr = new T[arrLen];

            Int32 size = Marshal.SizeOf(typeof(T));
            Int64 ptrAdr = arrDat.ToInt64();

            for (int i = 0; i < arrLen; i++)
            {
                // PtrToStructure copies each element into managed memory, so the returned array
                // stays valid after CmFreeData releases the native block.
                arr[i] = Marshal.PtrToStructure<T>(new IntPtr(ptrAdr + i * size));
            }

            return true;
        }


        /// <summary>
        /// Converts data to C# form from C++ form.
        /// </summary>
        ///
        /// <param name="cmDatType">
        /// Data type of the sending data.
        /// </param>
        /// <param name="arrLen">
        /// C++ array length.
        /// </param>
        /// <param name="arrDat">
        /// Pointer that points to C++ array.
        /// </param>
        /// <param name="cmArrDat">
        /// C# array.
        /// </param>
        ///
        /// <returns>
        /// Returns true if success. Returns false if an error occurred.
        /// </returns>
        private static bool ToCmDataArray(CmDataType2 cmDatType, Int32 arrLen, IntPtr arrDat, out object cmArrDat)
        {
            // Maps the library's type tag to a managed array. None succeeds with a null result,
            // and an unrecognised tag fails. Callers treat a null result as "no data" and fall
            // back to an empty array.
            switch (cmDatType)
            {
                case CmDataType2.None:
                    cmArrDat = null;
                    return true;

                case CmDataType2.Guid:
                    bool retGuid = ToManagedArray<Guid>(arrLen, arrDat, out Guid[] guidArr);
                    cmArrDat = guidArr;
                    return retGuid;

                case CmDataType2.Int32:
                    bool retInt = ToManagedArray(arrLen, arrDat, out Int32[] iArr);
                    cmArrDat = iArr;
                    return retInt;

                case CmDataType2.Float:
                    bool retFloat = ToManagedArray<float>(arrLen, arrDat, out float[] fArr);
                    cmArrDat = fArr;
                    return retFloat;

                case CmDataType2.Byte:
                    bool retByte = ToManagedArray<Byte>(arrLen, arrDat, out Byte[] byteArr);
                    cmArrDat = byteArr;
                    return retByte;

                // CmWString elements are single string pointers. The marshaller copies each string
                // into a managed string while reading the element, so the native strings may be
                // freed afterwards.
                case CmDataType2.CmWString:
                    bool retCmWStr = ToManagedArray<CmWString>(arrLen, arrDat, out CmWString[] cmWStrArr);
                    cmArrDat = cmWStrArr;
                    return retCmWStr;

                default:
                    cmArrDat = null;
                    return false;
            }
        }


        #endregion // Casting and marshalling
    }
}
