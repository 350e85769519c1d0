/*
 * Binds an adaptive-volume panel to three driver properties of one audio endpoint: an enable
 * switch, a level slider and a music or speech mode. The constructor gets the shared SDK service
 * and records the property names, and each Loaded event reads all three values into the controls
 * with _isInitializing set, so the slider change is not written back. The switch writes on Click,
 * the slider on ValueChanged and the mode buttons on Checked. The reset button moves the slider to
 * 70 and leaves the write to ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VelvoniaSmartVolumeControl.xaml 的互動邏輯
    /// </summary>
    public partial class VelvoniaSmartVolumeControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_SmartVolume_Enable = "Enable_ADAPTIVEVOLUME_GFX";
        private const string propertyName_SmartVolume_Level = "ADAPTIVEVOLUME_LEVEL";
        private const string propertyName_SmartVolume_Mode = "ADAPTIVEVOLUME_MODE";

        /// <summary>
        /// Reset target; the reset writes 70 only if the slider currently holds another value.
        /// </summary>
        private const int defaultLevel = 70;

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public VelvoniaSmartVolumeControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            // Cleared only after InitializeComponent, so slider values set by the XAML are not
            // written.
            _isInitializing = false;
        }

        private void VelvoniaSmartVolumeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set because assigning Slider_Level.Value during the refresh raises ValueChanged,
            // which would otherwise write the value just read.
            _isInitializing = true;
            RefreshAllControls();
            _isInitializing = false;
        }

        /// <summary>
        /// 刷新所有控件
        /// </summary>
        public void RefreshAllControls()
        {
            // 讀取開關
            int enable = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_SmartVolume_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取Level
            int level = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_SmartVolume_Level, out level))
            {
                Slider_Level.Value = level;
            }

            // 讀取SmartVolume的Mode
            int mode = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_SmartVolume_Mode, out mode))
            {
                // 0 selects music and 1 selects speech; any other value, or a failed read, leaves
                // both buttons as they were.
                if(mode == 0)
                    RadioButton_Music_Mode.IsChecked = true;
                else if(mode == 1)
                    RadioButton_Speech_Mode.IsChecked = true;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_SmartVolume_Enable);
            propertyNames.Add(propertyName_SmartVolume_Level);
            propertyNames.Add(propertyName_SmartVolume_Mode);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_SmartVolume_Enable, val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            int val = (int)e.NewValue;
            // The cast truncates toward zero, so 70.6 writes 70.
            _sdkService.SetProperty(_audioUid, propertyName_SmartVolume_Level, val);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher; the new value reaches the driver through
            // Slider_Level_ValueChanged.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Level.Value = defaultLevel;
                })
            );
        }

        private void RadioButton_Mode_Checked(object sender, RoutedEventArgs e)
        {
            // The mode is the checked button's Tag converted to an int, so a Tag of "1" writes
            // mode 1; each mode button needs a numeric Tag.
            int mode = Convert.ToInt32((sender as RadioButton).Tag);
            _sdkService.SetProperty(_audioUid, propertyName_SmartVolume_Mode, mode);
        }
    }
}
