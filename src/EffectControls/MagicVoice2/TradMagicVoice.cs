/*
 * Uses two integer properties on the endpoint: an enable flag and a selection index that maps 0 to
 * 3 onto four targets. Read failures are recorded in the class's error fields, which the handler
 * checks.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// Classic voice effect, controlled through two properties on the VelvoniaSDK audio endpoint.
    /// </summary>
    class TradMagicVoice : IMagicVoice
    {
        Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;
        public TradMagicVoice(Guid audioEndpointUID)
        {
            _audioUid = audioEndpointUID;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;

        }
        const string propertyName_VelvoniaMagicVoice_Enable = "Enable_MAGICVOICE";
        const string propertyName_VelvoniaMagicVoice_Mode = "MagicVoice_Selection";

        /// <summary>
        /// Set to -1 when the enable property cannot be read; nothing in this class sets it back to
        /// 0.
        /// </summary>
        int lastErrorCode = 0;
        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        string lastErrorString = "";
        public string GetLastErrorString()
        {
            return lastErrorString;
        }

        /// <summary>
        /// Available only if no error code was set; IsEnabled sets one when the device's enable
        /// property cannot be read.
        /// </summary>
        public bool IsAvailable()
        {
            // Called only for its side effect: a failed read sets lastErrorCode.
            IsEnabled();

            if (lastErrorCode == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int SetEnable(bool isEnable)
        {
            var value = isEnable ? 1 : 0;
            // Returns 1 when the SDK accepts the write and 0 when it does not.
            return  _sdkService.SetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Enable, value) ? 1 : 0;
        }

        public bool IsEnabled()
        {
            var isSuccess = _sdkService.GetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Enable, out int value);
            if (isSuccess == false)
            {
                lastErrorCode = -1;
                lastErrorString = "Unable to get Magic Voice Enable property.";
                return false;
            }
            // Only exactly 1 counts as enabled, so a stored 2 reads as off.
            return value == 1;
        }

        public int SetTarget(MagicVoice2Target target)
        {
            // Writes the enum's integer value as the selection index and returns 0 on success and
            // 1 on failure, the reverse of SetEnable.
            return  _sdkService.SetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Mode, (int)target) ? 0 : 1;
        }

        public MagicVoice2Target GetTarget()
        {
            var isSuccess = _sdkService.GetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Mode, out int value);
            if (isSuccess)
            {
                // Indices 0 to 3 map to Monster, Cartoon, Man and Woman; any other value reads as
                // None.
                if (value == 0)
                {
                    return MagicVoice2Target.Monster;
                }
                else if (value == 1)
                {
                    return MagicVoice2Target.Cartoon;
                }
                else if (value == 2)
                {
                    return MagicVoice2Target.Man;
                }
                else if (value == 3)
                {
                    return MagicVoice2Target.Woman;
                }
                else
                {
                    return MagicVoice2Target.None;
                } 
            }
            else
            {
                // A failed read sets only the message and returns None.
                lastErrorString = "Unable to get Magic Voice Selection property.";
                return MagicVoice2Target.None;
            }
        }
    }
}
