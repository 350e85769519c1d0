/*
 * Declares a HID device layer: logging, setup and teardown, endpoint discovery, property reads,
 * report transfers, writes and event callbacks. The Guids returned by GetEndpoint are the key that
 * each per-endpoint member takes first. Every member returns a bool, and data comes back through
 * out parameters.
 */
using static Zalrerel.CmHidra;
using System;

namespace ElmeZa.UI.Driver.CmHID
{
    public interface ICmHIDSDK
    {
        bool DisableLog();
        bool EnableLog(CmLogType logType, string logPath, CmLogCallback logCallback, IntPtr usrDat);

        bool Initialize();
        bool Deinitialize();

        bool GetEndpoint(out System.Guid[] endptUid);
        bool GetProperty(Guid endptUid, string prop, out int[] dat);
        bool GetProperty(Guid endptUid, string prop, out string[] dat);
        /// <summary>
        /// This overload also sends integer arguments along with the query.
        /// </summary>
        bool GetProperty(Guid endptUid, string prop, out string[] outDat, params int[] inDat);

        bool GetInputReport(Guid endptUid, byte[] inDat, out byte[] outDat);
        bool SetOutputReport(Guid endptUid, byte[] dat);
        bool GetFeatureReport(Guid endptUid, byte[] inDat, out byte[] outDat);
        bool SetFeatureReport(Guid endptUid, byte[] dat);

        bool Write(Guid endptUid, byte[] dat);
        bool RegisterEvent(Guid endptUid, CmEventType evtType, CmEventCallback evtCallback, IntPtr usrDat);
        bool DeregisterEvent(Guid endptUid, CmEventType evtType);

        bool ToCsWrapArray(CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out object csArrDat);

    }
}
