/*
 * Builds and drives the effect panel for one audio endpoint. On load it fills a stack panel with
 * one EffectSwitchControl per supported license category, puts the combined Recording and
 * MagicVoice2 switches first for capture endpoints, and then syncs the master checkbox. The effect
 * status is loaded once in the constructor and is the state shared between the master switch and
 * the config manager. Turning the switch off reads each effect's current value into that status
 * and writes zero to the driver; turning it on writes the stored values back. UpdateUI and
 * RefreshLang pass property and language changes on to the child switches.
 */
using static Zalrerel.VelvoniaSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelEffect.xaml 的互動邏輯
    /// </summary>
    public partial class PanelEffect : UserControl
    {
        /// <summary>
        /// Endpoint whose license categories, data flow and UID decide every button built here and
        /// every SDK call made.
        /// </summary>
        private readonly JackDeviceInfo _jackDev;

        private readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Set by ArrangeEffectButton and read by RefreshSystemEffectsControl. It is true only when
        /// the endpoint lists more than one license category.
        /// </summary>
        private bool _isEffectPanelEnabled;

        /// <summary>
        /// Saved master switch state plus a map from license category name to the last value of
        /// each effect. The click handler changes it and saves it back on every click.
        /// </summary>
        private JsonEffectStatus effectStatus;

        public void ShowGamingBorder(bool show)
        {
            // Hidden rather than Collapsed, so the border keeps its layout space while it is not
            // shown.
            Border_IsCMDevice.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private MainWindow MW
        {
            // Casts the application's main window, which throws InvalidCastException if that
            // window is not a MainWindow.
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        public PanelEffect(JackDeviceInfo jackDev)
        {
            this._jackDev = jackDev;

            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            this.InitializeComponent();

            this.effectStatus = DriverInstance.getInstance().configManager.LoadEffectStatus(this._jackDev);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ArrangeEffectButton();
            // Must run after ArrangeEffectButton, because it reads the _isEffectPanelEnabled flag
            // that ArrangeEffectButton sets.
            this.RefreshSystemEffectsControl();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads Children directly, so it must be called on the UI thread, unlike RefreshLang.
        /// Generic switches refresh only when their property name compares equal to propName; every
        /// other switch type refreshes on every call.
        /// </summary>
        public void UpdateUI(string propName)
        {
            if (StackPanel_EffectButtonList.Children.Count > 0)
            {
                foreach (object entry in StackPanel_EffectButtonList.Children)
                {
                    if (entry is EffectSwitchControl effectSwitch)
                    {
                        if (effectSwitch.EffectType == EffectSwitchType.GenericEffect)
                        {
                            if (effectSwitch.PropertyName().CompareTo(propName) == 0)
                            {
                                effectSwitch.RefreshEffect();
                            }
                        }
                        else
                        {
                            /// 剩下RecordingEffect & MagicVoice2
                            effectSwitch.RefreshEffect();
                        }
                    }
                }
            }
        }

        public void RefreshLang()
        {
            // Queued on the dispatcher, so it can be called from any thread and runs after the
            // current UI work.
            this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                if (StackPanel_EffectButtonList.Children.Count > 0)
                                {
                                    foreach (object entry in StackPanel_EffectButtonList.Children)
                                    {
                                        if (entry is EffectSwitchControl effectSwitch)
                                        {
                                            effectSwitch.RefreshLang();
                                        }
                                    }
                                }
                            })
                        );
        }

        private void CheckBox_EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Stored before branching, so the saved status matches the checkbox either way.
            this.effectStatus.enable = (bool)CheckBox_EffectSwitch.IsChecked;

            if (CheckBox_EffectSwitch.IsChecked.Value == true)
            {
                foreach (var prop in effectStatus.properties)
                {
                    // Keys that do not parse as a CmLicenseCategory are skipped with no SDK call.
                    string propName = "";

                    /// 先將字串 prop.Key 轉換為數字 CmLicenseCategory
                    if (System.Enum.TryParse(prop.Key, out CmLicenseCategory cmLicenseCategory))
                    {
                        /// 將數字 cmLicenseCategory更換為字串 propName
                        DriverInstance.getInstance().GetPropertyKeyName(this._jackDev.dataFlow, cmLicenseCategory, ref propName);
                        
                        // Restores the stored value; a stored 3 becomes SetProperty(uid, name, 3).
                        // Convert.ToInt16 throws OverflowException outside -32768..32767.
                        this._sdkService.SetProperty(this._jackDev.audEndptUID, propName, System.Convert.ToInt16(prop.Value));
                    }
                }
            }
            else
            {
                // Each category except AIMagicVoice has its current driver value captured under
                // its enum name and is then set to 0. For example, a Compressor value of 1 becomes
                // properties["CLC_Compressor"] = 1 before it is zeroed, and that key parses back
                // on the next switch-on.
                foreach (CmLicenseCategory entry in this._jackDev.licenseCategoryList)
                {
                    if (entry != CmLicenseCategory.CLC_AIMagicVoice)
                    {
                        string propName = "";
                        DriverInstance.getInstance().GetPropertyKeyName(this._jackDev.dataFlow, entry, ref propName);

                        this._sdkService.GetProperty(this._jackDev.audEndptUID, propName, out int outDat);
                        
                        effectStatus.properties[$"{entry}"] = outDat;

                        this._sdkService.SetProperty(this._jackDev.audEndptUID, propName, 0);
                    }
                }
            }

            // Runs after both branches, so each click saves the enable flag and, when turning off,
            // the captured values.
            DriverInstance.getInstance().configManager.SaveEffectStatus(this._jackDev, this.effectStatus);
        }

        private void Button_EffectSetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EffectControl effectctrl = new EffectControl(this._jackDev);

            // Opens the detailed effect settings for the same endpoint as a sub-window of the main
            // window.
            this.MW.OpenSubWindow(effectctrl);
        }

        private void RefreshSystemEffectsControl()
        {
            if(this._isEffectPanelEnabled == true)
            {
                // Enabled panel: the checkbox shows the saved master switch state.
                this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                CheckBox_EffectSwitch.IsChecked = effectStatus.enable;
                            })
                        );
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                // Disabled panel: both values are false, so the checkbox is
                                // unchecked and cannot be clicked.
                                CheckBox_EffectSwitch.IsChecked = this._isEffectPanelEnabled;
                                CheckBox_EffectSwitch.IsEnabled = this._isEffectPanelEnabled;
                            })
                        );
            }
            
        }

        private void ArrangeEffectButton()
        {
            // Cleared first, so a repeated Loaded event does not add a second set of buttons.
            StackPanel_EffectButtonList.Children.Clear();

            // One license category, or none, leaves the button list empty, shows
            // Rect_EffectPanel_Disable and marks the panel disabled.
            if (this._jackDev.licenseCategoryList.Count > 1)
            {
                Rect_EffectPanel_Disable.Visibility = Visibility.Hidden;
                this._isEffectPanelEnabled = true;
                /// 通常設備是現場插拔 因此Effect的欄位都會很亂
                /// 考慮到引擎的功能支援 lincense支援的狀況會不停的讓Effect按鈕調整
                /// 希望Compressor & NoiseGate被啟動了之後才deesser, AINoiseReduction, Limiter
                /// 因此加入一個Category的儲存後進行排序

                List<CmLicenseCategory> supportList = new List<CmLicenseCategory>();

                // Fills supportList in the driver's order, which becomes the order of the generic
                // buttons.
                DriverInstance.getInstance().GetOrderedSupportedEffectList(this._jackDev, ref supportList);

                // Capture endpoints get the combined switches before the loop below, so these sit
                // above the generic ones.
                if (this._jackDev.dataFlow == CmDataFlow.CDF_Capture)
                {
                    /// 2024/3/29談定Recording Effect在這邊集中展示 因此這裏要是加入
                    if (this._jackDev.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate) &&
                        this._jackDev.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor) &&
                        this._jackDev.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR) &&
                        this._jackDev.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                    {
                        // Added only when NoiseGate, Compressor, LDR and AINoiseReduction are all
                        // licensed. Unlike the other switches, it gets no licenseCategoryObj.
                        EffectSwitchControl btn_Recording = new EffectSwitchControl();

                        btn_Recording.EffectType = EffectSwitchType.RecordingEffect;

                        btn_Recording.AudioEndpointUID = this._jackDev.audEndptUID;

                        btn_Recording.dataFlow = this._jackDev.dataFlow;

                        btn_Recording.Margin = new Thickness(0, 0, 0, 5);

                        this.StackPanel_EffectButtonList.Children.Add(btn_Recording);
                    }

                    // Checked against supportList, not licenseCategoryList, so this switch appears
                    // only when the driver's ordered list includes AIMagicVoice.
                    if (supportList.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                    {
                        EffectSwitchControl btn_MagicVoice2 = new EffectSwitchControl();

                        btn_MagicVoice2.EffectType = EffectSwitchType.MagicVoice2;

                        btn_MagicVoice2.AudioEndpointUID = this._jackDev.audEndptUID;

                        btn_MagicVoice2.licenseCategoryObj = CmLicenseCategory.CLC_AIMagicVoice;

                        btn_MagicVoice2.dataFlow = this._jackDev.dataFlow;

                        btn_MagicVoice2.Margin = new Thickness(0, 0, 0, 5);

                        this.StackPanel_EffectButtonList.Children.Add(btn_MagicVoice2);
                    }
                }

                foreach (CmLicenseCategory entry in supportList)
                {
                    // AIMagicVoice never gets a generic button: capture endpoints already have it
                    // as MagicVoice2, and playback endpoints get no switch for it.
                    if (entry != CmLicenseCategory.CLC_AIMagicVoice)
                    {
                        EffectSwitchControl btn = new EffectSwitchControl();

                        btn.EffectType = EffectSwitchType.GenericEffect;

                        btn.AudioEndpointUID = this._jackDev.audEndptUID;

                        btn.licenseCategoryObj = entry;

                        btn.dataFlow = this._jackDev.dataFlow;

                        btn.Margin = new Thickness(0, 0, 0, 5);

                        this.StackPanel_EffectButtonList.Children.Add(btn);
                    }
                }
            }
            else
            {
                Rect_EffectPanel_Disable.Visibility = Visibility.Visible;
                this._isEffectPanelEnabled = false;
            }
        }
    }
}
