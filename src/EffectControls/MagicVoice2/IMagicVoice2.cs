using static Zalrerel.VelvoniaSDK;
using Newtonsoft.Json.Linq;
using System.CodeDom;
using System.Windows;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// Values are explicit because they are sent to the device: the AI targets start at 128, and
    /// None is 15 rather than the next number in sequence.
    /// </summary>
    public enum MagicVoice2Target
    {
        Monster,
        Cartoon,
        Man,
        Woman,
        ManAi = 128,
        WomanAi,
        BoyAi,
        GirlAi,
        None = 15
    }

    interface IMagicVoice
    {
        /// <summary>
        /// Read right after an int-returning call to learn why it failed.
        /// </summary>
        int GetLastErrorCode();
        // convert error code to string
        string GetLastErrorString();

        // Check  MV2 is available on this device
        bool IsAvailable();

        // Set Enable/Disable status to MV2 effect
        int SetEnable(bool enable);

        // Check/Set MV2 enable states
        bool IsEnabled();

        //Set/Get MV2 parameters
        int SetTarget(MagicVoice2Target index);

        MagicVoice2Target GetTarget();
    }
}
