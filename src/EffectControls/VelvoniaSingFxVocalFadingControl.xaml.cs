/*
 * Binds a vocal-fading panel to two driver properties of one audio endpoint: an enable switch and
 * a level slider. The constructor gets the shared SDK service and records the property names, and
 * each Loaded event reads the stored values into the controls. User clicks and slider moves write
 * straight through SetProperty. The _isInitializing flag keeps slider changes made during XAML
 * setup or a refresh from being sent back, and the reset button writes only by way of the slider's
 * ValueChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class VelvoniaSingFxVocalFadingControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_VF_Enable = "Enable_VOCALCANCEL_GFX";
        private const string propertyName_VF_Level = "VOCALCANCEL_LEVEL";

        /// <summary>
        /// Reset target: with the slider at 30, a reset moves it to 50 and ValueChanged writes 50;
        /// with it already at 50, nothing is written.
        /// </summary>
        private const int defaultVFLevel = 50;

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public VelvoniaSingFxVocalFadingControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            // Cleared only after InitializeComponent, so slider values applied while loading the
            // XAML do not reach the driver.
            _isInitializing = false;
        }

        private void VelvoniaSingFxVocalFadingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set around the refresh so the ValueChanged raised by assigning the slider does not
            // echo the read value back.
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
            if (_sdkService.GetProperty(_audioUid, propertyName_VF_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取Level
            int level = 0;
            // A failed read leaves the slider unchanged.
            if (_sdkService.GetProperty(_audioUid, propertyName_VF_Level, out level))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VF_Enable);
            propertyNames.Add(propertyName_VF_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked writes 0, the same as unchecked.
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_VF_Enable, val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            // The cast truncates, so 49.9 writes 49.
            int val = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_VF_Level, val);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Level.Value = defaultVFLevel;
                })
            );
        }
    }
}
