/*
 * Wraps the static Zalrerel.CmDevite LED API behind ICmLEDSDK so callers get a plain bool per call
 * instead of an error code. Every method declares a local CmErr2, passes it as an out argument to
 * the CmDevite method of the same name, and returns true only when it comes back Ok; the code
 * itself is then discarded. Data results such as device ids, property values or interpolated
 * colors pass straight through as out arguments. The class holds no state, so nothing here tracks
 * whether Initialize has run before the other calls.
 */
using System;
using System.Windows.Media;
using static Zalrerel.CmDevite;

namespace ElmeZa.UI.Driver.CmLED
{
    public class CmLEDSDK : ICmLEDSDK
    {
        public CmLEDSDK() { }
        /// <summary>
        /// The vid value goes to CmDevite unchanged, and a false return leaves the caller no way to
        /// learn which CmErr2 value caused it.
        /// </summary>
        public bool Initialize(int vid)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.Initialize(vid, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool Deinitialize()
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.Deinitialize(out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        /// <summary>
        /// devUid is filled only by CmDevite, so its content on a false return depends on that
        /// call; check the bool before using it.
        /// </summary>
        public bool GetDevice(out Guid[] devUid)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.GetDevice(out devUid, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool DisableLed(Guid devUid)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.DisableLed(devUid, out cmErr);
            return cmErr == CmErr2.Ok ? true : false;
        }
        public bool GetProperty(Guid devUid, string prop, out int[] dat)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.GetProperty(devUid, prop, out dat, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool GetProperty(Guid devUid, string prop, out string[] dat)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.GetProperty(devUid, prop, out dat, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        /// <summary>
        /// The params inDat values are forwarded as one int array after the out arguments, in
        /// CmDevite's argument order; calling with no extra ints passes an empty array.
        /// </summary>
        public bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.GetProperty(devUid, prop, out outDat, out cmErr, inDat);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool EnableLedSolidColorMode(Guid devUid, Color color)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.EnableLedSolidColorMode(devUid, color, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] color)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.EnableLedSequentialMode(devUid, dwellTime, color, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] color)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.EnableLedZigzagMode(devUid, dwellTime, color, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool EnableLedAudioReactiveMode(Guid devUid, Color[] color)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.EnableLedAudioReactiveMode(devUid, color, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
        public bool GetLedColorLerp(Color color1, Color color2, out Color[] colors)
        {
            Zalrerel.CmDevite.CmErr2 cmErr;
            Zalrerel.CmDevite.GetLedColorLerp(color1, color2, out colors, out cmErr);
            return cmErr == Zalrerel.CmDevite.CmErr2.Ok ? true : false;
        }
    }
}
