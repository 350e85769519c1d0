/*
 * Shows a checkbox that turns one audio effect on or off for the endpoint in AudioEndpointUID,
 * handled in one of three ways chosen by EffectType. Generic effects read and write an SDK
 * property whose key is looked up from dataFlow and licenseCategoryObj; MagicVoice2 and
 * RecordingEffect go through handlers built for the endpoint and, when switched on, restore the
 * last target or mode saved in their INI files. The caller must set AudioEndpointUID, EffectType,
 * dataFlow and licenseCategoryObj before the control loads, because the Loaded handler builds the
 * key and handlers from them and then runs RefreshLang and RefreshEffect.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using static Zalrerel.VelvoniaSDK;
using ElmeZa.UI.Driver;
using ElmeZa.UI.EffectControls.MagicVoice2;
using ElmeZa.UI.EffectControls;
using ElmeZa.UI.EffectControls.RecordingEffect;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// EffectSwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class EffectSwitchControl : UserControl
    {
        public Guid AudioEndpointUID { get; set; }

        /// <summary>
        /// Taken from the driver singleton in the constructor and used for every generic property
        /// read and write in this control.
        /// </summary>
        private readonly VelvoniaSdkService sdkService;

        public CmLicenseCategory licenseCategoryObj { get; set; }
        public CmDataFlow dataFlow { get; set; }
        /// <summary>
        /// SDK property key, null until the Loaded handler fills it in; PropertyName returns it as
        /// it stands.
        /// </summary>
        private string propertyKeyName;

        public EffectSwitchType EffectType { get; set; }

        private const string EffectPrefix = "Effect_ShortName_";

        public string PropertyName() => propertyKeyName;

        //////////////////////////////////////////////////////////////
        private MagicVoice2Handler magicVoice2Handler;
        /// <summary>
        /// These handler and INI pairs are set only in the Loaded handler, and only the pair
        /// matching EffectType.
        /// </summary>
        private IniFileHelper iniMagicVoice2;

        private RecordingEffectHandler recordingEffectHandler;
        private IniFileHelper iniRecordingEffect;
        //////////////////////////////////////////////////////////////

        public EffectSwitchControl()
        {
            InitializeComponent();

            sdkService = DriverInstance.getInstance().VelvoniaSdkService;
        }

        private void EffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (EffectType == EffectSwitchType.GenericEffect)
            {
                // The property key is filled in only for GenericEffect and MagicVoice2; for RecordingEffect
                // it stays null.
                DriverInstance.getInstance().GetPropertyKeyName(dataFlow, licenseCategoryObj, ref propertyKeyName);
            }
            else if (EffectType == EffectSwitchType.MagicVoice2)
            {
                magicVoice2Handler = new MagicVoice2Handler(AudioEndpointUID);
                iniMagicVoice2 = DriverInstance.getInstance().iniMagicVoice2;
                DriverInstance.getInstance().GetPropertyKeyName(dataFlow, licenseCategoryObj, ref propertyKeyName);
            }
            else if (EffectType == EffectSwitchType.RecordingEffect)
            {
                recordingEffectHandler = new RecordingEffectHandler(AudioEndpointUID);
                iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
            }

            // Both refreshes run last because they read the property key and the handlers created
            // just above.
            RefreshLang();
            RefreshEffect();
        }

        public void RefreshLang()
        {
            string effectName = "";
            string effectToolTip = "";

            if (EffectType == EffectSwitchType.GenericEffect)
            {
                // Substring(4) drops the first four characters of the enum name, so
                // CLC_Equalizer10Bands looks up Effect_ShortName_Equalizer10Bands; a missing
                // resource falls back to the literal text.
                var effectNameResource = $"{EffectPrefix}{licenseCategoryObj.ToString().Substring(4)}";
                effectName = this.TryFindResource(effectNameResource)?.ToString() ?? "DefaultEffect";

                // The 10-band equalizer on a capture endpoint gets its own microphone tooltip;
                // every other category uses ToolTip_ plus the full enum name, for example
                // ToolTip_CLC_Equalizer10Bands.
                if (licenseCategoryObj == CmLicenseCategory.CLC_Equalizer10Bands && dataFlow == CmDataFlow.CDF_Capture)
                {
                    effectToolTip = this.TryFindResource("ToolTip_CLC_Equalizer10Bands_Mic")?.ToString() ?? "Mic_EQ";
                }
                else
                {
                    var effectToolTipResource = $"ToolTip_{licenseCategoryObj.ToString()}";
                    effectToolTip = this.TryFindResource(effectToolTipResource)?.ToString() ?? "DefaultEffect";
                }
            }
            else if (EffectType == EffectSwitchType.MagicVoice2)
            {
                effectName = this.TryFindResource($"Effect_ShortName_MagicVoiceII")?.ToString() ?? "MV II";
                effectToolTip = this.TryFindResource($"ToolTip_CLC_AIMagicVoice")?.ToString() ?? "Magic Voice II";
            }
            else if (EffectType == EffectSwitchType.RecordingEffect)
            {
                effectName = this.TryFindResource($"Effect_ShortName_REC_Effect")?.ToString() ?? "REC Effect";
                effectToolTip = this.TryFindResource($"ToolTip_CLC_REC_Effect")?.ToString() ?? "Recording Effect";
            }

            // Text is resolved on the calling thread but assigned through the dispatcher, so the
            // label and tooltip change asynchronously.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_EffectName.Content = effectName;
                CheckBox_EffectSwitch.ToolTip = effectToolTip;
            }));
        }

        public void RefreshEffect()
        {
            var isChecked = false;

            // CLC_MCJT stores a VigilanceMode rather than an int, so it has to be tested before
            // the general GenericEffect branch, which reads the property as an int.
            if (EffectType == EffectSwitchType.GenericEffect && licenseCategoryObj == CmLicenseCategory.CLC_MCJT)
            {
                // Vigilance is one VigilanceMode value; the switch shows its Enable.
                isChecked = sdkService.GetProperty(AudioEndpointUID, propertyKeyName, out VigilanceMode vigilance) && vigilance.Enable;
            }
            else if (EffectType == EffectSwitchType.GenericEffect)
            {
                // A failed read leaves the checkbox unchecked, and only the value 1 counts as on,
                // so any other integer shows as off.
                if (sdkService.GetProperty(AudioEndpointUID, propertyKeyName, out int state))
                {
                    isChecked = (state == 1);
                }
            }
            else if (EffectType == EffectSwitchType.MagicVoice2)
            {
                // If the Loaded handler has not created the handler yet, the switch simply shows
                // as off.
                isChecked = magicVoice2Handler?.IsEnabled() ?? false;
            }
            else if (EffectType == EffectSwitchType.RecordingEffect)
            {
                isChecked = recordingEffectHandler?.IsEnabled() ?? false;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckBox_EffectSwitch.IsChecked = isChecked;
            }));
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Click fires after WPF has toggled the checkbox, so IsChecked already holds the state
            // the user asked for.
            bool newState = CheckBox_EffectSwitch.IsChecked.Value;

            if (EffectType == EffectSwitchType.GenericEffect && licenseCategoryObj == CmLicenseCategory.CLC_MCJT)
            {
                // The switch sets the VigilanceMode's Enable and keeps its Mode.
                if (sdkService.GetProperty(AudioEndpointUID, propertyKeyName, out VigilanceMode vigilance))
                {
                    vigilance.Enable = newState;
                    sdkService.SetProperty(AudioEndpointUID, propertyKeyName, vigilance);
                }
            }
            else if (EffectType == EffectSwitchType.GenericEffect)
            {
                var value = newState ? 1 : 0;

                // The HID status is updated only after the SDK write succeeds, with the same 0 or
                // 1 sent as a byte.
                if (sdkService.SetProperty(AudioEndpointUID, propertyKeyName, value))
                {
                    DriverInstance.getInstance().SetHIDStatusByAudioUid(AudioEndpointUID, propertyKeyName, (byte)value);
                }
            }
            else if (EffectType == EffectSwitchType.MagicVoice2)
            {
                if (newState)
                {
                    // The section name is read first, from ProfileName in the Settings section,
                    // and LastTarget is then read from that section; an empty or unknown target
                    // enables the effect without setting one.
                    var lastTarget = iniMagicVoice2.ReadString("LastTarget", "", iniMagicVoice2.ReadString("ProfileName", "Settings"));

                    switch (lastTarget)
                    {
                        case "ManAi":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.ManAi);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        case "WomanAi":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.WomanAi);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        case "Cartoon":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        case "Monster":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.Monster);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        case "Man":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.Man);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        case "Woman":
                            magicVoice2Handler.SetTarget(MagicVoice2Target.Woman);
                            magicVoice2Handler.SetEnable(true);
                            break;

                        default:
                            magicVoice2Handler.SetEnable(true);
                            break;
                    }
                }
                else
                {
                    magicVoice2Handler.SetEnable(false);
                }
            }
            else if (EffectType == EffectSwitchType.RecordingEffect)
            {
                if (newState)
                {
                    // A missing or unrecognized LastMode falls back to Compressor, and switching
                    // off sets the mode to None rather than a separate enable flag.
                    var lastMode = iniRecordingEffect.ReadString("LastMode", "", "Settings");

                    if (lastMode == "Compressor")
                    {
                        recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                    }
                    else if (lastMode == "LDR")
                    {
                        recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
                    }
                    else if (lastMode == "AINR")
                    {
                        recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
                    }
                    else
                    {
                        recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                    }
                }
                else
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.None);
                }
            }
        }
    }
}
