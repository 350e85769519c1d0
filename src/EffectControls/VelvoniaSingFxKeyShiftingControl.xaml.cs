/*
 * Binds a key-shift panel to two driver properties of one audio endpoint: an enable switch and a
 * level slider. The constructor gets the shared SDK service and lists the property names; each
 * Loaded event then reads both values into the controls. Changes by the user go straight to
 * SetProperty. The _isInitializing flag suppresses writes while XAML setup or a refresh moves the
 * slider, and the reset button writes its default only through the slider's ValueChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class VelvoniaSingFxKeyShiftingControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_KS_Enable = "Enable_KEYSHIFT_GFX";
        private const string propertyName_KS_Level = "KEYSHIFT_LEVEL";

        /// <summary>
        /// Reset target of 0; the reset writes it through ValueChanged only if the slider was
        /// somewhere else.
        /// </summary>
        private const int defaultKSLevel = 0;

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public VelvoniaSingFxKeyShiftingControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            // Cleared after InitializeComponent so that slider values set by the XAML are not
            // written.
            _isInitializing = false;
        }

        private void VelvoniaSingFxKeyShiftingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set for the refresh because assigning Slider_Level.Value raises ValueChanged, which
            // would otherwise write the value just read.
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
            // A failed read keeps the switch as it is; only 1 counts as on.
            if (_sdkService.GetProperty(_audioUid, propertyName_KS_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取Level
            int level = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_KS_Level, out level))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_KS_Enable);
            propertyNames.Add(propertyName_KS_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_KS_Enable, val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            // The cast truncates toward zero on both sides of 0, so 2.8 writes 2 and -2.8 writes
            // -2.
            int val = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_KS_Level, val);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Level.Value = defaultKSLevel;
                })
            );
        }
    }
}
