/*
 * Exposes the static Zalrerel.VelvoniaSDK audio API through ICmVelvoniaSDK, with one instance
 * method per SDK call so callers can work against the interface. Unlike the LED wrapper, every
 * method hands the CmErr back to the caller as an out argument as well as returning true for
 * CE_OK, so failures can be told apart. The many GetProperty and SetProperty overloads differ only
 * in value type, and C# picks the matching SDK overload at compile time from the static types of
 * the arguments. The class holds no fields, so nothing here records whether Initialize has been
 * called.
 */
using System;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver.CmVelvonia
{
    /// <summary>
    /// Thin wrapper over the static VelvoniaSDK so callers can go through ICmVelvoniaSDK; each call returns
    /// true only when the SDK reports CE_OK.
    /// </summary>
    public class CmVelvoniaSDK : ICmVelvoniaSDK
    {

        /// <summary>
        /// The constructor sets nothing because there are no fields; any number of instances all
        /// reach the same static SDK.
        /// </summary>
        public CmVelvoniaSDK() { }

        /// <summary>
        /// cmErr is assigned by the SDK call before the comparison, so the out parameter is set on
        /// every path that returns.
        /// </summary>
        public bool Initialize(out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.Initialize(out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool Deinitialize(out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.Deinitialize(out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// logSettings is whatever the SDK assigned; read it only after a true return, since this
        /// class defines nothing about its content on failure.
        /// </summary>
        public bool GetLogSettings(out LogSettings logSettings, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetLogSettings(out logSettings, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetLogSettings(LogSettings logSettings, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetLogSettings(logSettings, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetLicenseSettings(out Guid[] licenses, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetLicenseSettings(out licenses, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// ActivateLicense and DeactivateLicense each pass one Guid straight through, and the
        /// outcome shows only in cmErr and the bool.
        /// </summary>
        public bool ActivateLicense(Guid license, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.ActivateLicense(license, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool DeactivateLicense(Guid license, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.DeactivateLicense(license, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetEventSettings(out EventSettings evtSettings, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetEventSettings(out evtSettings, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetEventSettings(EventSettings evtSettings, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetEventSettings(evtSettings, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// Each Guid in audEndptUIDs has the type the audEndpt parameters below take, but no check
        /// in this class ties those arguments to a listed endpoint.
        /// </summary>
        public bool GetAudioEndpoints(out Guid[] audEndptUIDs, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetAudioEndpoints(out audEndptUIDs, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// Which GetProperty overload runs is fixed by the declared type of outDat at the call
        /// site: a string variable selects this one, an int variable the next. The prop name is not
        /// checked against the chosen type here.
        /// </summary>
        public bool GetProperty(Guid audEndpt, string prop, out string outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out int outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out Guid outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out AudioFormat outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out RangeFloat outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out VigilanceMode outDat, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDat, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out CmLicenseCategory[] outDats, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out ProcessInfo[] outDats, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// The overloads with a trailing params array forward the extra inputs after the out
        /// arguments. A call that supplies no extra values binds to the overload without a params
        /// array, since C# prefers a method that applies without expanding params.
        /// </summary>
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params int[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params string[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out float[] outDats, out CmErr cmErr, params int[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out string[] outDats, out CmErr cmErr, params string[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// CmDefaultRole and AudioFormat inputs use the same params form, and the overload follows
        /// the element type of the values supplied; passing one AudioFormat, for example, selects
        /// the variant below.
        /// </summary>
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params CmDefaultRole[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDats, out CmErr cmErr, params AudioFormat[] inDats)
        {
            Zalrerel.VelvoniaSDK.GetProperty(audEndpt, prop, out outDats, out cmErr, inDats);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// The setters mirror the getters: the declared type of value, such as ChannelVolume or
        /// VigilanceMode, selects the SDK overload, and the value is passed without conversion.
        /// </summary>
        public bool SetProperty(Guid audEndpt, string prop, string value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetProperty(Guid audEndpt, string prop, int value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetProperty(Guid audEndpt, string prop, CmDefaultRole value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetProperty(Guid audEndpt, string prop, AudioFormat value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetProperty(Guid audEndpt, string prop, ChannelVolume value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool SetProperty(Guid audEndpt, string prop, VigilanceMode value, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.SetProperty(audEndpt, prop, value, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        public bool StopAudio(Guid audEndpt, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.StopAudio(audEndpt, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// filePath, activeDevChannel and looping pass to the SDK unchanged; no path or channel
        /// check happens in this class, so any rejection comes from the SDK.
        /// </summary>
        public bool PlayAudio(Guid audEndpt, string filePath, uint activeDevChannel, bool looping, out CmErr cmErr)
        {
            Zalrerel.VelvoniaSDK.PlayAudio(audEndpt, filePath, activeDevChannel, looping, out cmErr);
            return cmErr == CmErr.CE_OK ? true : false;
        }
        /// <summary>
        /// The SDK call reports only a bool here, so the error code is built from it: true gives
        /// CE_OK, false gives CE_UnknownError, with no finer detail.
        /// </summary>
        public bool ToCSWrappedArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object csArrDat, out CmErr cmErr)
        {
            // csArrDat is given null before the SDK call, which then assigns it through its own
            // out argument.
            csArrDat = null;
            bool rst = Zalrerel.VelvoniaSDK.ToCSWrappedArray(cmDatType, arrLen, arrDat, out csArrDat);
            // The SDK's bool is also returned as is, so the return value and cmErr always agree.
            cmErr = rst ? CmErr.CE_OK : CmErr.CE_UnknownError;
            return rst;
        }
    }
}
