/*
 * Wraps a native firmware-update library through P/Invoke, turning its out-parameter triplets
 * (data type, element count, pointer) into managed arrays and typed values. Each getter calls a
 * native function, passes the returned triplet to ToCSWrappedArray, which copies the elements out
 * through ToCmDataArray and ToManagedArray and turns string pointers and settings structs into
 * managed values, and then hands the native block back through CmFreeData. Setters and the
 * array-input GetProperty overloads go the other way: they copy managed data into HGlobal memory
 * with StructureToPtr or ToIntPtr and free it after the native call. Every public wrapper of a
 * native call returns true only when that call reported CE_OK, and it passes the raw code out as
 * cmErr. A missing result leaves the out value at an empty default rather than failing. Native
 * code reaches managed code through the CmFuncPtrCallback delegate stored in the settings structs.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalrerel
{
    /// <summary>
    /// The class keeps no state beyond the DLLPath constant, so each wrapper call goes straight to
    /// the native library.
    /// </summary>
    public static class FirmwareUpdateSDK
    {
        /// <summary>
        /// Every DllImport below loads its entry point from this relative path, so moving or
        /// renaming the library means changing only this constant.
        /// </summary>
        public const string DLLPath = @"DLLs/PelsaVik.dll";

        //
        // [Description]
        // Frees the memory block of the data array in the C++ module.
        //
        // [Parameters]
        // inDatType[in]
        //   The data type of the array, see CmDataType.
        // inArrLen[in]
        //   The element count of the data array.
        // inArrDat[in]
        //   Pointer to the head of a contiguous memory block of the data array.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmFreeData(CmDataType inDatType, int inArrLen, IntPtr inArrDat);

        //
        // [Description]
        // Retrieves the settings of the event log.
        // The memory allocated by this function should be released by CmFreeData().
        //
        // [Parameters]
        // outDatType[out]
        //   See CmDataType.
        // outArrLen[out]
        //   See CmDataType.
        // outArrDat[out]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmGetLogSettings(ref CmDataType outDatType, ref int outArrLen, out IntPtr outArrDat);

        //
        // [Description]
        // Changes the settings of the event log.
        //
        // [Parameters]
        // inDatType[in]
        //   See CmDataType.
        // inArrLen[in]
        //   See CmDataType.
        // inArrDat[in]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmSetLogSettings(CmDataType inDatType, int inArrLen, IntPtr inArrDat);

        //
        // [Description]
        // Release resources held by the SDK.
        //
        // [Parameters]
        // (none)
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmFirmwareUpdateDeinit();

        //
        // [Description]
        // Initialize resources held by the SDK.
        //
        // [Parameters]
        // (none)
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmFirmwareUpdateInit();

        //
        // [Description]
        // Retrieves the settings of the events.
        // The memory allocated by this function should be released by CmFreeData().
        //
        // [Parameters]
        // outDatType[out]
        //   See CmDataType.
        // outArrLen[out]
        //   See CmDataType.
        // outArrDat[out]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmGetEventSettings(ref CmDataType outDatType, ref int outArrLen, out IntPtr outArrDat);

        //
        // [Description]
        // Changes the settings of the events.
        //
        // [Parameters]
        // inDatType[in]
        //   See CmDataType.
        // inArrLen[in]
        //   See CmDataType.
        // inArrDat[in]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmSetEventSettings(CmDataType inDatType, int inArrLen, IntPtr inArrDat);

        //
        // [Description]
        // Retrieves all the device UIDs that match inVID, inPID.
        // The memory allocated by this function should be released by CmFreeData().
        //
        // [Parameters]
        // inVID[in]
        //   The vendor ID.
        // inPID[in]
        //   The product ID.
        // outDatType[out]
        //   See CmDataType.
        // outArrLen[out]
        //   See CmDataType.
        // outArrDat[out]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmGetDevice(int inVID, int inPID, ref CmDataType outDatType, ref int outArrLen, out IntPtr outArrDat);

        //
        // [Description]
        // Retrieves the value of a specific property of a device.
        // The memory allocated by this function should be released by CmFreeData().
        //
        // [Parameters]
        // inDevUID[in]
        //   A device UID.
        // inProp[in]
        //   The name of the property.
        // inDatType[in]
        //   See CmDataType.
        // inArrLen[in]
        //   See CmDataType.
        // inArrDat[in]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmGetDeviceProperty(Guid inDevUID, [MarshalAs(UnmanagedType.LPWStr)] string inProp, CmDataType inDatType, int inArrLen, IntPtr inArrDat, ref CmDataType outDatType, ref int outArrLen, out IntPtr outArrDat);

        //
        // [Description]
        // Retrieves the value of a specific property of a file.
        // The memory allocated by this function should be released by CmFreeData().
        //
        // [Parameters]
        // inFilePath[in]
        //   A file path.
        // inProp[in]
        //   The name of the property.
        // inDatType[in]
        //   See CmDataType.
        // inArrLen[in]
        //   See CmDataType.
        // inArrDat[in]
        //   See CmDataType.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmGetFileProperty([MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [MarshalAs(UnmanagedType.LPWStr)] string inProp, CmDataType inDatType, int inArrLen, IntPtr inArrDat, ref CmDataType outDatType, ref int outArrLen, out IntPtr outArrDat);

        //
        // [Description]
        // Starts the firmware updating process.
        // This function will return immediately.
        // The result of firmware updating will be returned via callback.
        //
        // [Parameters]
        // inDevUID [in]
        //   Specifies the device UID.
        // inFilePath [in]
        //   Specifies the file path of the firmware.
        // inTimeoutMS [in]
        //   Specifies the timeout in milliseconds.
        //
        // [Return]
        // The error code, see CmErr.
        //
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern CmErr CmStartUpdating(Guid inDevUID, [MarshalAs(UnmanagedType.LPWStr)] string inFilePath, int inTimeoutMS);

        /// <summary>
        /// The returned bool mirrors only the native status. If CE_OK comes back but the data
        /// converts to nothing, the method still returns true with the empty default built first.
        /// </summary>
        public static bool GetLogSettings(out LogSettings logSettings, out CmErr cmErr)
        {
            bool success = false;

            // FilePath starts as string.Empty rather than null, so callers get a usable string
            // when the native side returns no data or an error.
            logSettings = new LogSettings() { FilePath = string.Empty };

            // These locals start at neutral values because C# requires ref arguments to be
            // assigned before the call; the native function overwrites them.
            CmDataType outDatType = CmDataType.CDT_None;
            int outArrLen = 0;
            IntPtr outArrDat;
            cmErr = CmGetLogSettings(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                object outCSArr;
                // Conversion has to happen before CmFreeData below. ToCSWrappedArray reads the
                // file path string out of native memory, and once the block is freed that pointer
                // no longer refers to valid data.
                if (ToCSWrappedArray(outDatType, outArrLen, outArrDat, out outCSArr) && outCSArr != null)
                {
                    // Only the first element is used. By this point ToCSWrappedArray has already
                    // turned the CmDataLogSettings array into LogSettings[].
                    logSettings = ((LogSettings[])outCSArr)[0];
                }
                // The block is released with the same type and length the native side reported,
                // whether or not conversion produced anything.
                CmFreeData(outDatType, outArrLen, outArrDat);

                success = true;
            }

            return success;
        }
        /// <summary>
        /// Builds a marshaling copy of logSettings in unmanaged memory and passes it to the native
        /// side as a one-element array. It releases both buffers it allocated once the call
        /// returns.
        /// </summary>
        public static bool SetLogSettings(LogSettings logSettings, out CmErr cmErr)
        {
            // The managed string becomes a null-terminated UTF-16 copy in HGlobal memory, because
            // CmDataLogSettings carries the path as a raw pointer rather than as a marshaled
            // string.
            CmDataLogSettings vCmDataLogSettings = new CmDataLogSettings
            {
                logType = logSettings.LogType,
                filePath = new CmDataWString { str = Marshal.StringToHGlobalUni(logSettings.FilePath) },
                callback = logSettings.Callback,
                userData = logSettings.UserData,
            };
            // Marshal.SizeOf gives the unmanaged size of the struct, including the function
            // pointer that the callback delegate is marshaled to, so the buffer matches the layout
            // the native side reads.
            IntPtr vCmDataLogSettingsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CmDataLogSettings)));
            Marshal.StructureToPtr(vCmDataLogSettings, vCmDataLogSettingsPtr, true);

            // The type CDT_ArrayedCmDataLogSettings with length 1 tells the native side to treat
            // the pointer as an array holding this single struct.
            cmErr = CmSetLogSettings(CmDataType.CDT_ArrayedCmDataLogSettings, 1, vCmDataLogSettingsPtr);

            // Both buffers are freed only after the call returns, so the path and the struct need
            // to stay valid just for the duration of CmSetLogSettings. The path pointer is taken
            // from the managed copy, so the order of the two frees does not matter.
            if (vCmDataLogSettings.filePath.str != IntPtr.Zero) { Marshal.FreeHGlobal(vCmDataLogSettings.filePath.str); }
            Marshal.FreeHGlobal(vCmDataLogSettingsPtr); // Free for marshaling new

            return cmErr == CmErr.CE_OK;
        }

        /// <summary>
        /// Returns true only for CE_OK; the raw code is passed out so callers can tell the kinds of
        /// failure apart.
        /// </summary>
        public static bool Deinitialize(out CmErr cmErr)
        {
            cmErr = CmFirmwareUpdateDeinit();
            return cmErr == CmErr.CE_OK;
        }

        /// <summary>
        /// Follows the same pattern as Deinitialize: the native status goes out as cmErr and also
        /// becomes the bool result.
        /// </summary>
        public static bool Initialize(out CmErr cmErr)
        {
            cmErr = CmFirmwareUpdateInit();
            return cmErr == CmErr.CE_OK;
        }

        /// <summary>
        /// Mirrors GetLogSettings for event settings. A successful native call returns true even if
        /// the data converts to nothing, in which case evtSettings keeps its null callback and zero
        /// user data.
        /// </summary>
        public static bool GetEventSettings(out EventSettings evtSettings, out CmErr cmErr)
        {
            bool success = false;

            evtSettings = new EventSettings() { Callback = null, UserData = IntPtr.Zero };

            CmDataType outDatType = CmDataType.CDT_None;
            int outArrLen = 0;
            IntPtr outArrDat;
            cmErr = CmGetEventSettings(ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                object outCSArr;
                // The callback and user data are converted into managed values before the block is
                // freed below.
                if (ToCSWrappedArray(outDatType, outArrLen, outArrDat, out outCSArr) && outCSArr != null)
                {
                    evtSettings = ((EventSettings[])outCSArr)[0];
                }
                CmFreeData(outDatType, outArrLen, outArrDat);

                success = true;
            }

            return success;
        }
        /// <summary>
        /// Performs the same round trip as SetLogSettings but has no string to allocate. The
        /// MarshalAs attribute on the callback field makes StructureToPtr write the delegate as a
        /// native function pointer.
        /// </summary>
        public static bool SetEventSettings(EventSettings evtSettings, out CmErr cmErr)
        {
            CmDataEventSettings vCmDataEventSettings = new CmDataEventSettings
            {
                callback = evtSettings.Callback,
                userData = evtSettings.UserData,
            };
            IntPtr vCmDataEventSettingsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CmDataEventSettings)));
            Marshal.StructureToPtr(vCmDataEventSettings, vCmDataEventSettingsPtr, true);

            // Sent as a one-element array of CDT_ArrayedCmDataEventSettings, in the same way as
            // the log settings.
            cmErr = CmSetEventSettings(CmDataType.CDT_ArrayedCmDataEventSettings, 1, vCmDataEventSettingsPtr);

            Marshal.FreeHGlobal(vCmDataEventSettingsPtr); // Free for marshaling new

            return cmErr == CmErr.CE_OK;
        }

        /// <summary>
        /// devUIDs starts as an empty array, so a failed call or a CDT_None result gives the caller
        /// zero elements rather than null.
        /// </summary>
        public static bool GetDevices(int vid, int pid, out Guid[] devUIDs, out CmErr cmErr)
        {
            bool success = false;

            devUIDs = Array.Empty<Guid>();

            CmDataType outDatType = CmDataType.CDT_None;
            int outArrLen = 0;
            IntPtr outArrDat;
            cmErr = CmGetDevice(vid, pid, ref outDatType, ref outArrLen, out outArrDat);
            if (cmErr == CmErr.CE_OK)
            {
                object outCSArr;
                if (ToCSWrappedArray(outDatType, outArrLen, outArrDat, out outCSArr) && outCSArr != null)
                {
                    // The cast requires the native side to report CDT_ArrayedGUID.
                    // ToManagedArray<Guid> reads 16 bytes per element, so three devices occupy
                    // offsets 0, 16 and 32.
                    devUIDs = (Guid[])outCSArr;
                }
                CmFreeData(outDatType, outArrLen, outArrDat);

                success = true;
            }

            return success;
        }

        /// <summary>
        /// This is the core of every device-property overload. It marshals an optional input array,
        /// calls CmGetDeviceProperty, frees the input, converts the output and frees the native
        /// output. It returns true only if the input was marshaled and the native call gave CE_OK.
        /// </summary>
        static bool GetProperty(Guid devUID, string prop, CmDataType inDatType, object inDat, out object outCSArr, out CmErr cmErr)
        {
            bool success = false;

            outCSArr = null;
            // Preset so that a skipped native call still reports an error code instead of leaving
            // cmErr without a meaningful value.
            cmErr = CmErr.CE_UnknownError;

            int inArrLen;
            IntPtr inArrDat = IntPtr.Zero;
            bool skipTryGet = false;
            // Only CDT_ArrayedInt32 and CDT_ArrayedCmDataWString send data. CDT_None and any other
            // type send a null pointer with length 0, and inDat is ignored in those cases.
            switch (inDatType)
            {
                case CmDataType.CDT_None:
                    inArrLen = 0;
                    inArrDat = IntPtr.Zero;
                    break;
                case CmDataType.CDT_ArrayedInt32:
                case CmDataType.CDT_ArrayedCmDataWString:
                    // dynamic defers the choice of overload to runtime, so an int[] reaches the
                    // non-generic ToIntPtr(int[]) and any other array type reaches the generic
                    // one. inDat must be a non-null array here, or reading Length fails.
                    inArrLen = ((dynamic)inDat).Length;
                    // skipTryGet becomes true only if ToIntPtr reports failure; in that case the
                    // native call is not made and the method returns false with CE_UnknownError.
                    skipTryGet = !FirmwareUpdateSDK.ToIntPtr((dynamic)inDat, out inArrDat);
                    break;
                default:
                    inArrLen = 0;
                    inArrDat = IntPtr.Zero;
                    break;
            }

            if (!skipTryGet)
            {
                CmDataType outDatType = CmDataType.CDT_None;
                int outArrLen = 0;
                IntPtr outArrDat;
                cmErr = CmGetDeviceProperty(devUID, prop, inDatType, inArrLen, inArrDat, ref outDatType, ref outArrLen, out outArrDat);
                // The input buffer is released as soon as the native call returns, before its
                // status is checked, so it is freed on both success and error.
                if (inArrDat != IntPtr.Zero) { Marshal.FreeHGlobal(inArrDat); }

                if (cmErr == CmErr.CE_OK)
                {
                    // The output is converted before CmFreeData, so values, including strings read
                    // with PtrToStringUni, are copied into managed memory first.
                    if (ToCSWrappedArray(outDatType, outArrLen, outArrDat, out object tempCSArr) && tempCSArr != null)
                    {
                        outCSArr = tempCSArr;
                    }

                    CmFreeData(outDatType, outArrLen, outArrDat);

                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Follows the same flow as the device overload but identifies the target by file path and
        /// calls CmGetFileProperty; apart from that the two bodies match step for step.
        /// </summary>
        static bool GetProperty(string filePath, string prop, CmDataType inDatType, object inDat, out object outCSArr, out CmErr cmErr)
        {
            bool success = false;

            outCSArr = null;
            cmErr = CmErr.CE_UnknownError;

            int inArrLen;
            IntPtr inArrDat = IntPtr.Zero;
            bool skipTryGet = false;
            switch (inDatType)
            {
                case CmDataType.CDT_None:
                    inArrLen = 0;
                    inArrDat = IntPtr.Zero;
                    break;
                case CmDataType.CDT_ArrayedInt32:
                case CmDataType.CDT_ArrayedCmDataWString:
                    inArrLen = ((dynamic)inDat).Length;
                    skipTryGet = !FirmwareUpdateSDK.ToIntPtr((dynamic)inDat, out inArrDat);
                    break;
                default:
                    inArrLen = 0;
                    inArrDat = IntPtr.Zero;
                    break;
            }

            if (!skipTryGet)
            {
                CmDataType outDatType = CmDataType.CDT_None;
                int outArrLen = 0;
                IntPtr outArrDat;
                cmErr = CmGetFileProperty(filePath, prop, inDatType, inArrLen, inArrDat, ref outDatType, ref outArrLen, out outArrDat);
                // As in the device variant, the input buffer is freed right after the call,
                // whatever status it returned.
                if (inArrDat != IntPtr.Zero) { Marshal.FreeHGlobal(inArrDat); }

                if (cmErr == CmErr.CE_OK)
                {
                    if (ToCSWrappedArray(outDatType, outArrLen, outArrDat, out object tempCSArr) && tempCSArr != null)
                    {
                        outCSArr = tempCSArr;
                    }

                    CmFreeData(outDatType, outArrLen, outArrDat);

                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Reads a scalar property by sending no input and taking the first element of the returned
        /// array. A failed, missing or empty result gives 0, while the bool still reflects only the
        /// native status. The data must come back as CDT_ArrayedInt32, because any other array type
        /// makes the cast throw.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out int outDat, out CmErr cmErr)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_None, null, out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null && ((int[])outCSArr).Length > 0)
            {
                outDat = ((int[])outCSArr)[0];
            }
            else
            {
                outDat = default;
            }

            return success;
        }
        /// <summary>
        /// String properties come back as CDT_ArrayedCmDataWString, which ToCSWrappedArray has
        /// already turned into string[]. A failed or empty result gives string.Empty rather than
        /// null.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out string outDat, out CmErr cmErr)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_None, null, out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null && ((string[])outCSArr).Length > 0)
            {
                outDat = ((string[])outCSArr)[0];
            }
            else
            {
                outDat = string.Empty;
            }

            return success;
        }
        /// <summary>
        /// Expects CDT_ArrayedGUID data; a failed, missing or empty result gives Guid.Empty.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out Guid outDat, out CmErr cmErr)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_None, null, out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null && ((Guid[])outCSArr).Length > 0)
            {
                outDat = ((Guid[])outCSArr)[0];
            }
            else
            {
                outDat = default;
            }

            return success;
        }
        /// <summary>
        /// Expects CDT_ArrayedFloat data; a failed, missing or empty result gives 0.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out float outDat, out CmErr cmErr)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_None, null, out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null && ((float[])outCSArr).Length > 0)
            {
                outDat = ((float[])outCSArr)[0];
            }
            else
            {
                outDat = default;
            }

            return success;
        }
        /// <summary>
        /// A failed, missing or empty result gives default, which is CDBS_Unknown because that
        /// member has the value 0.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out CmDeviceBatteryStatus outDat, out CmErr cmErr)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_None, null, out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null && ((CmDeviceBatteryStatus[])outCSArr).Length > 0)
            {
                outDat = ((CmDeviceBatteryStatus[])outCSArr)[0];
            }
            else
            {
                outDat = default;
            }

            return success;
        }

        /// <summary>
        /// Sends the firmware types as an Int32 array and returns the whole int array. For example,
        /// inDats {CFT_TXDevice, CFT_RXDevice} becomes {2, 3}, which is marshaled as an 8-byte
        /// buffer with length 2. With no inDats, params yields an empty array and length 0 is sent.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out int[] outDats, out CmErr cmErr, params CmFirmwareType[] inDats)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            // Unlike the scalar overloads, an empty result array is passed through as it is; only
            // a failed call or a null result becomes Array.Empty.
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (int[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<int>();
            }

            return success;
        }
        /// <summary>
        /// Sends the same Int32 input as the int[] overload, but the result must be string
        /// pointers, which arrive here as string[].
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out string[] outDats, out CmErr cmErr, params CmFirmwareType[] inDats)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (string[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<string>();
            }

            return success;
        }
        /// <summary>
        /// Sends the same Int32 input, but the result must be reported as CDT_ArrayedGUID.
        /// </summary>
        public static bool GetProperty(Guid devUID, string prop, out Guid[] outDats, out CmErr cmErr, params CmFirmwareType[] inDats)
        {
            bool success;

            success = GetProperty(devUID, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (Guid[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<Guid>();
            }

            return success;
        }

        /// <summary>
        /// The file variant sends firmware IC values as ints. For example, a single CmFirmwareIC
        /// with value 2 goes out as {2} with length 1.
        /// </summary>
        public static bool GetProperty(string filePath, string prop, out int[] outDats, out CmErr cmErr, params CmFirmwareIC[] inDats)
        {
            bool success;

            success = GetProperty(filePath, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (int[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<int>();
            }

            return success;
        }
        /// <summary>
        /// Works as the int[] file overload but expects string results.
        /// </summary>
        public static bool GetProperty(string filePath, string prop, out string[] outDats, out CmErr cmErr, params CmFirmwareIC[] inDats)
        {
            bool success;

            success = GetProperty(filePath, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (string[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<string>();
            }

            return success;
        }
        /// <summary>
        /// Works as the int[] file overload but expects GUID results.
        /// </summary>
        public static bool GetProperty(string filePath, string prop, out Guid[] outDats, out CmErr cmErr, params CmFirmwareIC[] inDats)
        {
            bool success;

            success = GetProperty(filePath, prop, CmDataType.CDT_ArrayedInt32, Array.ConvertAll(inDats, x => (int)x), out object outCSArr, out cmErr);
            if (cmErr == CmErr.CE_OK && outCSArr != null)
            {
                outDats = (Guid[])outCSArr;
            }
            else
            {
                outDats = Array.Empty<Guid>();
            }

            return success;
        }

        /// <summary>
        /// The timeout passes straight through in milliseconds. The bool only tells whether the
        /// native side accepted the request; later states arrive through a CmFuncPtrCallback.
        /// </summary>
        public static bool StartUpdating(Guid devUID, string filePath, int timeoutMS, out CmErr cmErr)
        {
            cmErr = CmStartUpdating(devUID, filePath, timeoutMS);
            return cmErr == CmErr.CE_OK;
        }

        /// <summary>
        /// Copies the array into a new HGlobal block at 4 bytes per element, so {2, 3} fills 8
        /// bytes. The caller owns outPtr and must release it with Marshal.FreeHGlobal, as
        /// GetProperty does after the native call.
        /// </summary>
        static bool ToIntPtr(int[] arrDat, out IntPtr outPtr)
        {
            outPtr = Marshal.AllocHGlobal(arrDat.Length * 4);
            Marshal.Copy(arrDat, 0, outPtr, arrDat.Length);

            return true;
        }
        /// <summary>
        /// General form for other element types: each element is written by StructureToPtr at
        /// offset i * Marshal.SizeOf(T). For CmDataWString in a 64-bit process each element is 8
        /// bytes, so element 2 starts at byte 16. The caller frees the block.
        /// </summary>
        static bool ToIntPtr<T>(T[] arrDat, out IntPtr outPtr)
        {
            int strucSize = Marshal.SizeOf(typeof(T));
            outPtr = Marshal.AllocHGlobal(arrDat.Length * strucSize);
            // The address arithmetic is done on a long, so the offset is added to a 64-bit value
            // before being wrapped back into an IntPtr.
            long tempPtr = outPtr.ToInt64();

            for (int i = 0; i < arrDat.Length; i++)
            {
                Marshal.StructureToPtr(arrDat[i], new IntPtr(tempPtr + i * strucSize), true);
            }

            return true;
        }

        /// <summary>
        /// Reads arrLen 32-bit ints starting at arrDat; an arrLen of 0 yields an empty array
        /// without touching the pointer. Overload resolution picks this method over the generic one
        /// for the int[] case in ToCmDataArray.
        /// </summary>
        static bool ToManagedArray(int arrLen, IntPtr arrDat, out int[] outArr)
        {
            outArr = new int[arrLen];

            int strucSize = 4;
            long tempPtr = arrDat.ToInt64();

            for (int i = 0; i < arrLen; i++)
            {
                outArr[i] = Marshal.PtrToStructure<int>(new IntPtr(tempPtr + i * strucSize));
            }

            return true;
        }
        /// <summary>
        /// Generic reader for GUID, float and struct outputs, reading element i at arrDat + i *
        /// SizeOf(T). The array holds copies, but CmDataWString and CmDataLogSettings copies still
        /// carry native string pointers until ToCSWrappedArray reads them.
        /// </summary>
        static bool ToManagedArray<T>(int arrLen, IntPtr arrDat, out T[] outArr)
        {
            outArr = new T[arrLen];

            int strucSize = Marshal.SizeOf(typeof(T));
            long tempPtr = arrDat.ToInt64();

            for (int i = 0; i < arrLen; i++)
            {
                outArr[i] = Marshal.PtrToStructure<T>(new IntPtr(tempPtr + i * strucSize));
            }

            return true;
        }

        /// <summary>
        /// Maps the reported data type to a raw managed array. CDT_None gives null with success, so
        /// callers see "no data" rather than an error. CDT_ArrayedByte and unlisted values fall to
        /// the default branch, which reports failure with null.
        /// </summary>
        static bool ToCmDataArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object cmArrDat)
        {
            switch (cmDatType)
            {
                case CmDataType.CDT_None:
                    cmArrDat = null;
                    return true;
                case CmDataType.CDT_ArrayedGUID:
                    Guid[] guidArr;
                    bool guidResult = ToManagedArray(arrLen, arrDat, out guidArr);
                    cmArrDat = guidArr;
                    return guidResult;
                case CmDataType.CDT_ArrayedInt32:
                    int[] int32Arr;
                    bool int32Result = ToManagedArray(arrLen, arrDat, out int32Arr);
                    cmArrDat = int32Arr;
                    return int32Result;
                case CmDataType.CDT_ArrayedFloat:
                    float[] floatArr;
                    bool floatResult = ToManagedArray(arrLen, arrDat, out floatArr);
                    cmArrDat = floatArr;
                    return floatResult;
                case CmDataType.CDT_ArrayedCmDataWString:
                    CmDataWString[] cmDataWStringArr;
                    bool cmDataWStringResult = ToManagedArray(arrLen, arrDat, out cmDataWStringArr);
                    cmArrDat = cmDataWStringArr;
                    return cmDataWStringResult;
                case CmDataType.CDT_ArrayedCmDataLogSettings:
                    CmDataLogSettings[] cmDataLogSettingsArr;
                    bool cmDataLogSettingsResult = ToManagedArray(arrLen, arrDat, out cmDataLogSettingsArr);
                    cmArrDat = cmDataLogSettingsArr;
                    return cmDataLogSettingsResult;
                case CmDataType.CDT_ArrayedCmDataEventSettings:
                    CmDataEventSettings[] cmDataEventSettingsArr;
                    bool cmDataEventSettingsResult = ToManagedArray(arrLen, arrDat, out cmDataEventSettingsArr);
                    cmArrDat = cmDataEventSettingsArr;
                    return cmDataEventSettingsResult;
                default:
                    cmArrDat = null;
                    return false;
            }
        }
        /// <summary>
        /// Completes the conversion. GUID, Int32 and Float arrays pass through unchanged, while
        /// string-pointer and settings structs become string[], LogSettings[] and EventSettings[].
        /// It must run before CmFreeData on the same block, because PtrToStringUni reads the native
        /// strings at this point.
        /// </summary>
        public static bool ToCSWrappedArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            bool isSuccessful;
            isSuccessful = ToCmDataArray(cmDatType, arrLen, arrDat, out object cmArrDat);

            if (isSuccessful && cmArrDat != null)
            {
                switch (cmDatType)
                {
                    case CmDataType.CDT_ArrayedCmDataWString:
                        // A null str pointer becomes a null string, because PtrToStringUni returns
                        // null for IntPtr.Zero.
                        csArrDat = Array.ConvertAll((CmDataWString[])cmArrDat, x => Marshal.PtrToStringUni(x.str));
                        break;
                    case CmDataType.CDT_ArrayedCmDataLogSettings:
                        csArrDat = Array.ConvertAll((CmDataLogSettings[])cmArrDat, x => new LogSettings() { LogType = x.logType, FilePath = Marshal.PtrToStringUni(x.filePath.str), Callback = x.callback, UserData = x.userData });
                        break;
                    case CmDataType.CDT_ArrayedCmDataEventSettings:
                        csArrDat = Array.ConvertAll((CmDataEventSettings[])cmArrDat, x => new EventSettings() { Callback = x.callback, UserData = x.userData });
                        break;
                    default:
                        csArrDat = cmArrDat;
                        break;
                }
            }
            else
            {
                // Reached both on conversion failure and for CDT_None. In each case csArrDat is
                // null, and the return value tells the two apart.
                csArrDat = default;
            }

            return isSuccessful;
        }

        /// <summary>
        /// These int values cross to native code unchanged, so they must keep their explicit
        /// numbers.
        /// </summary>
        public enum CmCallbackType : int
        {
            CCT_Unknown = 0,
            CCT_Log = 1,
            CCT_FirmwareUpdatingState = 2,
            CCT_FirmwareDataTransmittedRatio = 3,
        }

        /// <summary>
        /// Native code calls back through this signature. The payload arrives as the same type,
        /// length and pointer triplet that the getters receive, so a handler can decode it with
        /// ToCSWrappedArray.
        /// </summary>
        public delegate void CmFuncPtrCallback(
            CmCallbackType cbType,
            Guid reserved,
            CmDataType datType,
            int arrLen,
            IntPtr arrDat,
            IntPtr usrDat);

        /// <summary>
        /// Numbering follows declaration order from 0, so CDT_ArrayedInt32 is 2,
        /// CDT_ArrayedCmDataWString is 5 and CDT_ArrayedCmDataEventSettings is 7. Inserting a
        /// member would shift every later value away from the numbers the native side uses.
        /// </summary>
        public enum CmDataType : int
        {
            CDT_None = 0,
            CDT_ArrayedGUID,
            CDT_ArrayedInt32,
            CDT_ArrayedFloat,
            CDT_ArrayedByte,
            CDT_ArrayedCmDataWString,
            CDT_ArrayedCmDataLogSettings,
            CDT_ArrayedCmDataEventSettings,
        }

        /// <summary>
        /// The value 0, CDBS_Unknown, is also the fallback that the battery GetProperty overload
        /// returns when it gets no value.
        /// </summary>
        public enum CmDeviceBatteryStatus : int
        {
            CDBS_Unknown = 0,
            CDBS_Discharged,
            CDBS_Charging,
            CDBS_Full
        }

        /// <summary>
        /// CE_OK is 0, and the remaining codes count up from CE_UnknownError = 1 to CE_TimeoutError
        /// = 11. Every wrapper compares the result against CE_OK only.
        /// </summary>
        public enum CmErr : int
        {
            CE_OK = 0,
            CE_UnknownError = 1,
            CE_LicenseError,
            CE_UnsupportedError,
            CE_DeviceError,
            CE_ParameterError,
            CE_PropertyError,
            CE_EventError,
            CE_FileError,
            CE_ResourceBusyError,
            CE_UpdateError,
            CE_TimeoutError,
        }

        /// <summary>
        /// Sent as ints in the input arrays of the file-property overloads.
        /// </summary>
        public enum CmFirmwareIC : int
        {
            CFI_Unknown = 0,
            CFI_CM2025 = 1,
            CFI_CM2206 = 2,
        }

        /// <summary>
        /// Sent as ints in the input arrays of the device-property overloads; for example,
        /// CFT_RXDevice goes out as 3.
        /// </summary>
        public enum CmFirmwareType : int
        {
            CFT_Unknown = 0,
            CFT_StandardDevice = 1,
            CFT_TXDevice = 2,
            CFT_RXDevice = 3,
        }

        /// <summary>
        /// Each member carries an explicit value from 0 to 5.
        /// </summary>
        public enum CmFirmwareUpdatingState : int
        {
            CFUS_Unknown = 0,
            CFUS_Preparing = 1,
            CFUS_Updating = 2,
            CFUS_Restarting = 3,
            CFUS_Finalizing = 4,
            CFUS_Finished = 5,
        }

        /// <summary>
        /// Stored in LogSettings.LogType and copied unchanged into CmDataLogSettings.logType in
        /// both directions.
        /// </summary>
        public enum CmLogType : int
        {
            CLT_None = 0,
            CLT_Console,
            CLT_File,
            CLT_Callback,
        }

        /// <summary>
        /// Managed form of the event settings. CmDataEventSettings below is its marshaling
        /// counterpart, and SetEventSettings and ToCSWrappedArray copy between the two field by
        /// field.
        /// </summary>
        public struct EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        /// <summary>
        /// Field order is the unmanaged layout, because C# structs default to sequential layout.
        /// MarshalAs turns the delegate into a native function pointer and back.
        /// </summary>
        struct CmDataEventSettings
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CmFuncPtrCallback callback;
            public IntPtr userData;
        }

        /// <summary>
        /// Managed form of the log settings, with the path as a string. CmDataLogSettings holds the
        /// same data with the path as a raw pointer.
        /// </summary>
        public struct LogSettings
        {
            public CmLogType LogType;
            public string FilePath;
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        /// <summary>
        /// Uses sequential layout like CmDataEventSettings. filePath crosses as a plain pointer,
        /// which this class allocates on the way in and reads with PtrToStringUni on the way out.
        /// </summary>
        struct CmDataLogSettings
        {
            public CmLogType logType;
            public CmDataWString filePath;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CmFuncPtrCallback callback;
            public IntPtr userData;
        }

        /// <summary>
        /// Wraps a pointer to a null-terminated UTF-16 string, so that strings inside arrays and
        /// structs can be marshaled as fixed-size, pointer-sized elements.
        /// </summary>
        struct CmDataWString
        {
            public IntPtr str;
        }
    }
}
