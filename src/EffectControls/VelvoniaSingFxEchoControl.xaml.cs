/*
 * Binds a microphone echo panel to two driver properties of one audio endpoint: an on/off switch
 * and a level slider. After the constructor gets the shared SDK service and records the property
 * names, each Loaded event copies the stored values into the controls with _isInitializing set, so
 * the slider change is not written back. Clicks and slider moves by the user write straight
 * through SetProperty. The reset button moves the slider to 0, and the slider's ValueChanged
 * handler then does the write.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class VelvoniaSingFxEchoControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_Echo_Enable = "Enable_MICECHO";
        private const string propertyName_Echo_Level = "MICECHO_Level";

        /// <summary>
        /// Reset target; if the slider is already at 0, no ValueChanged fires and nothing is
        /// written.
        /// </summary>
        private const int defaultEchoLevel = 0;

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public VelvoniaSingFxEchoControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            // Cleared only after InitializeComponent, so slider values applied from XAML are not
            // sent to the driver.
            _isInitializing = false;
        }

        private void VelvoniaSingFxEchoControl_Loaded(object sender, RoutedEventArgs e)
        {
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
            if (_sdkService.GetProperty(_audioUid, propertyName_Echo_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取Level
            int level = 0;
            // A failed read leaves the slider where it is.
            if (_sdkService.GetProperty(_audioUid, propertyName_Echo_Level, out level))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_Echo_Enable);
            propertyNames.Add(propertyName_Echo_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_Echo_Enable, val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            // The cast truncates toward zero, so 3.6 becomes 3.
            int val = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_Echo_Level, val);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // The reset is queued on the dispatcher, and the write happens later in
            // Slider_Level_ValueChanged.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Level.Value = defaultEchoLevel;
                })
            );
        }
    }
}
