/*
 * Builds a vertical stack of effect panels for one audio endpoint, each wrapped in an
 * EffectContainerControl. On load, RebuildEffectPanel asks the driver singleton for the endpoint's
 * ordered list of supported effect categories. It then creates one control per recognized
 * category, each bound to the endpoint UID, using different mappings for render and non-render
 * endpoints. UpdateUI later passes a property name, through the dispatcher, to every container
 * already in the stack panel, so it only reaches panels that a rebuild has created. When the
 * device's license list includes head tracking, loading also opens a SubWindowTitleCover over the
 * hosting SubWindow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using ElmeZa.UI.ControlWindow.Content.LED;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.EffectControls;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// EffectControl.xaml 的互動邏輯
    /// </summary>
    public partial class EffectControl : UserControl
    {
        #region private variable
        /// <summary>
        /// Device description given to the constructor and never reassigned here; every effect
        /// control gets its audEndptUID, and the license checks read its licenseCategoryList.
        /// </summary>
        private JackDeviceInfo _devInfo;
        #endregion

        public EffectControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            // SubWindow reads this Name to look up the "Label_WindowTitle_EffectControl" resource,
            // the same key SubWindowTitleCover shows, so renaming it changes the title lookup.
            this.Name = "EffectControl";
            _devInfo = devInfo;
        }
        private void EffectControl_Loaded(object sender, RoutedEventArgs e)
        {
            RebuildEffectPanel();
            // Tests the device's license list, not the ordered effect list, so the cover opens
            // whenever the device is licensed for head tracking.
            if (_devInfo.licenseCategoryList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_HeadTracking))
            {
                // The control is expected to be hosted in a SubWindow, because the cover is placed
                // relative to that window's position and size.
                SubWindow subWindow = Window.GetWindow(this) as SubWindow;
                SubWindowTitleCover subWindowTitleCover = new(subWindow)
                {
                    Top = subWindow.Top + 2
                };
                // The cover sits 2 pixels inside the sub window's left and top edges and is 4
                // pixels narrower, one inset on each side. For example, a sub window at Left 100
                // with Width 500 gives a cover at Left 102 with Width 496, and its own height
                // loses 2.
                subWindowTitleCover.Height = subWindowTitleCover.Height - 2;
                subWindowTitleCover.Left = subWindow.Left + 2;
                subWindowTitleCover.Width = subWindow.Width - 4;
                subWindowTitleCover.Show();
            }
        }

        public void UpdateUI(string prop)
        {
            // BeginInvoke queues the refresh on the UI thread and returns at once. The refresh
            // therefore sees whatever containers exist when it runs, not when it was requested.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LogHelper.Debug("RefreshEffectPanel(): " + prop);
                // Only EffectContainerControl children are refreshed, and each one gets the same
                // property name without filtering.
                foreach (var ui in EffectStackPanel.Children)
                {
                    if (ui is EffectContainerControl container)
                    {
                        container.RefreshEffectPanel(prop);
                    }
                }
            }));
        }

        public void RebuildEffectPanel()
        {
            // Clearing first makes the rebuild repeatable; a second call replaces the panels
            // instead of appending duplicates.
            EffectStackPanel.Children.Clear();
            List<Zalrerel.VelvoniaSDK.CmLicenseCategory> EffectList = new();

            // The driver fills EffectList through the ref parameter. In the render branch its
            // order is the on-screen order, and categories that have no branch below are skipped.
            DriverInstance.getInstance().GetOrderedSupportedEffectList(this._devInfo,ref EffectList);

            // Render endpoints get one panel per recognized category, in list order. Every other
            // data flow goes to the else branch.
            if (_devInfo.dataFlow == Zalrerel.VelvoniaSDK.CmDataFlow.CDF_Render)
            {
                for (int i = 0; i < EffectList.Count; i++)
                {
                    // The same category maps to different controls by data flow: the 10-band
                    // equalizer uses EQControlOld here but Equalizer.EQControl for capture, and AI
                    // noise reduction uses AINRPlaybackControl here but AINRCaptureControl below.
                    if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        EffectContainerControl effect = new(new EQControlOld(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_SpeakerShifter)
                    {
                        EffectContainerControl effect = new(new VirtualSpeakerShifterControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSurroundHeadphone)
                    {
                        EffectContainerControl effect = new(new VelvoniaSurroundHeadphoneControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_EnvironmentEffects)
                    {
                        EffectContainerControl effect = new(new EnvironmentEffectsControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSingFX_KeyShifting)
                    {
                        EffectContainerControl effect = new(new VelvoniaSingFxKeyShiftingControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSingFX_VocalFading)
                    {
                        EffectContainerControl effect = new(new VelvoniaSingFxVocalFadingControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaAudioBrilliant)
                    {
                        EffectContainerControl effect = new(new VelvoniaAudioBrilliantControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaDynamicBass)
                    {
                        EffectContainerControl effect = new(new VelvoniaDynamicBassControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSmartVolume)
                    {
                        EffectContainerControl effect = new(new VelvoniaSmartVolumeControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaVoiceClarity)
                    {
                        EffectContainerControl effect = new(new VelvoniaVoiceClarityControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_SurroundMax)
                    {
                        EffectContainerControl effect = new(new VelvoniaSurroundMaxControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_AINoiseReduction)
                    {
                        EffectContainerControl effect = new(new AINRPlaybackControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_HeadTracking)
                    {
                        EffectContainerControl effect = new(new EffectControls.HeadTracking.HeadTrackingControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_MCJT)
                    {
                        EffectContainerControl effect = new(new VigilanceModeControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                }
            }
            else
            {
                // The combined recording panel needs all four licenses on the device. A device
                // with noise gate, compressor and LDR but no AI noise reduction gets no combined
                // panel. This check reads the license list, not EffectList.
                if (_devInfo.licenseCategoryList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_NoiseGate) &&
                    _devInfo.licenseCategoryList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_Compressor) &&
                    _devInfo.licenseCategoryList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_LDR) &&
                    _devInfo.licenseCategoryList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_AINoiseReduction))
                {
                    EffectContainerControl effect = new(new EffectControls.RecordingEffect.RecordingEffectControl(_devInfo.audEndptUID));
                    AddEffectToPanel(effect);
                }

                // MagicVoice2 is tested with Contains before the loop, so it is added at most once
                // and always after the recording panel, wherever it sits in EffectList.
                if (EffectList.Contains(Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_AIMagicVoice))
                {
                    EffectContainerControl effect = new(new EffectControls.MagicVoice2.MagicVoice2Control(_devInfo.audEndptUID));
                    AddEffectToPanel(effect);
                }

                // This loop runs independently of the combined panel above, so a device with AI
                // noise reduction in EffectList also gets AINRCaptureControl next to the combined
                // recording panel.
                for (int i = 0; i < EffectList.Count; i++)
                {
                    if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        EffectContainerControl effect = new(new EffectControls.Equalizer.EQControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSingFX_Echo)
                    {
                        EffectContainerControl effect = new(new VelvoniaSingFxEchoControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_NoiseReduction)
                    {
                        EffectContainerControl effect = new(new NoiseReductionControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice)
                    {
                        EffectContainerControl effect = new(new VelvoniaMagicVoiceControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                    else if (EffectList[i] == Zalrerel.VelvoniaSDK.CmLicenseCategory.CLC_AINoiseReduction)
                    {
                        EffectContainerControl effect = new(new AINRCaptureControl(_devInfo.audEndptUID));
                        AddEffectToPanel(effect);
                    }
                }
            }
        }
        /// <summary>
        /// Every panel gets the same layout: a 10-pixel top gap, horizontal centering and top
        /// alignment. Panels are appended in call order, which is the display order.
        /// </summary>
        private void AddEffectToPanel(FrameworkElement effect)
        {
            effect.Margin = new Thickness(0, 10, 0, 0);
            effect.HorizontalAlignment = HorizontalAlignment.Center;
            effect.VerticalAlignment = VerticalAlignment.Top;
            EffectStackPanel.Children.Add(effect);
        }
    }
}
