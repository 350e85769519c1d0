/*
 * Declares an audio endpoint layer: setup and teardown, log, license and event settings, endpoint
 * discovery, typed property reads and writes, and audio playback. GetAudioEndpoints supplies the
 * Guids that the property and playback members take first. Every member returns a bool and also
 * reports a CmErr through an out parameter, so each call yields both.
 */
using static Zalrerel.VelvoniaSDK;
using System;

namespace ElmeZa.UI.Driver.CmVelvonia
{
    public interface ICmVelvoniaSDK
    {
        bool Initialize(out CmErr cmErr);
        bool Deinitialize(out CmErr cmErr);
        bool GetLogSettings(out LogSettings logSettings, out CmErr cmErr);
        bool SetLogSettings(LogSettings logSettings, out CmErr cmErr);
        /// <summary>
        /// Licenses are Guid values, and ActivateLicense and DeactivateLicense each act on one of
        /// them per call.
        /// </summary>
        bool GetLicenseSettings(out Guid[] licenses, out CmErr cmErr);
        bool ActivateLicense(Guid license, out CmErr cmErr);
        bool DeactivateLicense(Guid license, out CmErr cmErr);
        bool GetEventSettings(out EventSettings evtSettings, out CmErr cmErr);
        bool SetEventSettings(EventSettings evtSettings, out CmErr cmErr);
        bool GetAudioEndpoints(out Guid[] audEndptUIDs, out CmErr cmErr);
        /// <summary>
        /// GetProperty is overloaded on the out type, so the caller picks the overload by the type
        /// of variable it passes.
        /// </summary>
        bool GetProperty(Guid audEndpt, string prop, out string outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out int outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out Guid outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out AudioFormat outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out RangeFloat outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out VigilanceMode outDat, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out CmLicenseCategory[] outDats, out CmErr cmErr);
        bool GetProperty(Guid audEndpt, string prop, out ProcessInfo[] outDats, out CmErr cmErr);
        /// <summary>
        /// These overloads send input values with the query, and the input type helps choose the
        /// overload. A call with an out int[] and no input values binds to the plain int[] overload
        /// above, because C# prefers a normal-form match over an expanded params form.
        /// </summary>
        bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params int[] inDats);
        bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params string[] inDats);
        bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr, params int[] inDats);
        bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr, params string[] inDats);
        bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params CmDefaultRole[] inDats);
        bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params AudioFormat[] inDats);
        /// <summary>
        /// Each SetProperty call writes one value, and the value's type chooses the overload.
        /// ChannelVolume and CmDefaultRole can be written here but have no single-value read
        /// overload.
        /// </summary>
        bool SetProperty(Guid audEndpt, string prop, string value, out CmErr cmErr);
        bool SetProperty(Guid audEndpt, string prop, int value, out CmErr cmErr);
        bool SetProperty(Guid audEndpt, string prop, CmDefaultRole value, out CmErr cmErr);
        bool SetProperty(Guid audEndpt, string prop, AudioFormat value, out CmErr cmErr);
        bool SetProperty(Guid audEndpt, string prop, ChannelVolume value, out CmErr cmErr);
        bool SetProperty(Guid audEndpt, string prop, VigilanceMode value, out CmErr cmErr);
        bool StopAudio(Guid audEndpt, out CmErr cmErr);
        bool PlayAudio(Guid audEndpt, string filePath, uint activeDevChannel, bool looping, out CmErr cmErr);
        bool ToCSWrappedArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object csArrDat, out CmErr cmErr);


    }
}
