/*
 * Ties an enable toggle and two sliders, a clarity level and a noise-suppression level, to three
 * driver properties of one audio device. Values are read on Loaded, and user changes are written
 * back as ints. The _isInitializing flag is raised during construction and during each refresh, so
 * slider ValueChanged events caused by code rather than by the user do not write to the driver.
 * The reset buttons set a slider to its default, and that change then goes through ValueChanged
 * like a user move.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VelvoniaVoiceClarityControl.xaml 的互動邏輯
    /// </summary>
    public partial class VelvoniaVoiceClarityControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;
        // 屬性列表
        public List<string> propertyNames
        {
            get;
            set;
        } = new List<string>(); // 在建構子初始化

        // 驅動提供的屬性名
        private const string propertyName_VoiceClarity_Enable = "Enable_VOICECLARITY_LFX";
        private const string propertyName_VoiceClarity_Level = "VOICECLARITY_LEVEL";
        private const string propertyName_VoiceClarity_NoisesuppLevel = "VOICECLARITY_NOISESUPP_LEVEL";

        // 預設值根據需求來
        private const int defaultLevel = 3;
        private const int defaultNS = 0;
        // 在建構子結束前，不要呼叫其他方法/事件處理程式
        private bool _isInitializing = true;
        public VelvoniaVoiceClarityControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            _isInitializing = false;
        }

        private void VelvoniaVoiceClarityControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Slider.Value in code raises ValueChanged, so without the flag every refresh
            // would write the values it just read straight back.
            _isInitializing = true;
            RefreshAllControls();
            _isInitializing = false;
        }

        public void RefreshAllControls()
        {
            if (_sdkService.GetProperty(_audioUid, propertyName_VoiceClarity_Enable, out int enableValue))
            {
                Btn_Enable.IsChecked = (enableValue == 1);
            }
            if (_sdkService.GetProperty(_audioUid, propertyName_VoiceClarity_Level, out int levelValue))
            {
                // A failed read keeps the slider's current value.
                Slider_Level.Value = levelValue;
            }
            if (_sdkService.GetProperty(_audioUid, propertyName_VoiceClarity_NoisesuppLevel, out int nsValue))
            {
                Slider_NS.Value = nsValue;
            }
        }
        // 初始化這組功能的屬性名稱
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VoiceClarity_Enable);
            propertyNames.Add(propertyName_VoiceClarity_Level);
            propertyNames.Add(propertyName_VoiceClarity_NoisesuppLevel);
        }
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int value = (Btn_Enable.IsChecked == true) ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_VoiceClarity_Enable, value);
        }
        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 初始化狀態時返回
            if (_isInitializing)
            {
                return;
            }
            // The cast truncates toward zero, so 2.7 is sent as 2.
            int newValue = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_VoiceClarity_Level, newValue);
        }
        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            // _isInitializing is false once construction and loading are done, so the change to 3
            // reaches Slider_Level_ValueChanged and is written to the driver. If the slider
            // already sits at 3, no event fires and nothing is written.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Slider_Level.Value = defaultLevel;
            }));
        }
        private void Slider_NS_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 初始化狀態時返回
            if (_isInitializing)
            {
                return;
            }
            int newValue = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_VoiceClarity_NoisesuppLevel, newValue);
        }
        private void Btn_Reset_NS_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // As with the level reset, 0 is written to the driver only when the slider value
                // actually changes.
                Slider_NS.Value = defaultNS;
            }));
        }
    }
}
