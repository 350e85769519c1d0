/*
 * Three effect switch kinds; MagicVoice2 matches the effect namespace imported above.
 */
using static Zalrerel.VelvoniaSDK;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.EffectControls;
using ElmeZa.UI.EffectControls.MagicVoice2;

namespace ElmeZa.UI.UserControls
{
    public enum EffectSwitchType
    {
        GenericEffect,
        MagicVoice2,
        RecordingEffect,
    }
}
