/*
 * Implements ICmHIDSDK as a thin wrapper over the static CmHidra functions, and holds no state of
 * its own. Each method calls the matching CmHidra function, which reports its status through an
 * out error code. The method then returns true only when that code is CmErr2.Ok, so callers lose
 * the specific error. Out parameters are passed straight through, and their contents after a
 * failure depend on CmHidra. ToCsWrapArray is the exception: it returns CmHidra's own boolean.
 */
using Zalrerel;
using System;
using static Zalrerel.CmHidra;

namespace ElmeZa.UI.Driver.CmHID
{
    public class CmHIDSDK : ICmHIDSDK
    {

        public CmHIDSDK()
        {

        }

        public bool DisableLog()
        {
            CmErr2 errLast;
            CmHidra.DisableLog(out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool EnableLog(CmHidra.CmLogType logType, string logPath, CmHidra.CmLogCallback logCallback, IntPtr usrDat)
        {
            CmErr2 errLast;
            CmHidra.EnableLog(logType, logPath, logCallback, usrDat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool Initialize()
        {
            CmErr2 errLast;
            CmHidra.Initialize(out errLast);
            return errLast == CmErr2.Ok;
        }
        public bool Deinitialize()
        {
            CmErr2 errLast;
            CmHidra.Deinitialize(out errLast);
            return errLast == CmErr2.Ok;
        }
        /// <summary>
        /// The GUIDs returned here identify the endpoints that the property, report, write and
        /// event methods take as their first argument.
        /// </summary>
        public bool GetEndpoint(out Guid[] endptUid)
        {
            CmErr2 errLast;
            CmHidra.GetEndpoint(out endptUid, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool GetProperty(Guid endptUid, string prop, out int[] dat)
        {
            CmErr2 errLast;
            CmHidra.GetProperty(endptUid, prop, out dat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool GetProperty(Guid endptUid, string prop, out string[] dat)
        {
            CmErr2 errLast;
            CmHidra.GetProperty(endptUid, prop, out dat, out errLast);
            return errLast == CmErr2.Ok;
        }
        /// <summary>
        /// The extra integers are forwarded after the error code, as additional input to the
        /// property query; with none given, an empty array is passed.
        /// </summary>
        public bool GetProperty(Guid endptUid, string prop, out string[] outDat, params int[] inDat)
        {
            CmErr2 errLast;
            CmHidra.GetProperty(endptUid, prop, out outDat, out errLast, inDat);
            return errLast == CmErr2.Ok;
        }

        /// <summary>
        /// inDat is sent with the request, and the report that comes back is returned in outDat.
        /// </summary>
        public bool GetInputReport(Guid endptUid, byte[] inDat, out byte[] outDat)
        {
            CmErr2 errLast;
            CmHidra.GetInputReport(endptUid, inDat, out outDat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool SetOutputReport(Guid endptUid, byte[] dat)
        {
            CmErr2 errLast;
            CmHidra.SetOutputReport(endptUid, dat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool GetFeatureReport(Guid endptUid, byte[] inDat, out byte[] outDat)
        {
            CmErr2 errLast;
            CmHidra.GetFeatureReport(endptUid, inDat, out outDat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool SetFeatureReport(Guid endptUid, byte[] dat)
        {
            CmErr2 errLast;
            CmHidra.SetFeatureReport(endptUid, dat, out errLast);
            return errLast == CmErr2.Ok;
        }

        public bool Write(Guid endptUid, byte[] dat)
        {
            CmErr2 errLast;
            CmHidra.Write(endptUid, dat, out errLast);
            return errLast == CmErr2.Ok;
        }
        /// <summary>
        /// usrDat is passed through unchanged to CmHidra together with the callback for the chosen
        /// event type.
        /// </summary>
        public bool RegisterEvent(Guid endptUid, CmHidra.CmEventType evtType, CmHidra.CmEventCallback evtCallback, IntPtr usrDat)
        {
            CmErr2 errLast;
            CmHidra.RegisterEvent(endptUid, evtType, evtCallback, usrDat, out errLast);
            return errLast == CmErr2.Ok;
        }

        /// <summary>
        /// Removes the registration for one endpoint and one event type, mirroring RegisterEvent.
        /// </summary>
        public bool DeregisterEvent(Guid endptUid, CmHidra.CmEventType evtType)
        {
            CmErr2 errLast;
            CmHidra.DeregisterEvent(endptUid, evtType, out errLast);
            return errLast == CmErr2.Ok;
        }

        /// <summary>
        /// Wraps an unmanaged array of arrLen elements of the given data type into a managed array
        /// returned as object; there is no error code here, only CmHidra's result.
        /// </summary>
        public bool ToCsWrapArray(CmHidra.CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            return CmHidra.ToCsWrapArray(cmDatType, arrLen, arrDat, out csArrDat);
        }

    }
}
