/*
 * Binds a bass-enhancement panel to three driver properties of one audio endpoint: an on/off
 * switch, a level and a cut-off frequency. The constructor gets the shared SDK service, builds the
 * control from XAML and records the property names, and each Loaded event reads the current values
 * into the switch and sliders. User actions write straight back through SetProperty. The
 * _isInitializing flag stops slider changes made during XAML setup or a refresh from being sent
 * back to the driver. The reset buttons only move a slider, so the write happens in that slider's
 * ValueChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class VelvoniaDynamicBassControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Identifies the endpoint that every GetProperty and SetProperty call in this control
        /// targets.
        /// </summary>
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_DynamicBass_Enable = "Enable_VIRTUALBASS_LFX";
        private const string propertyName_DynamicBass_Level = "VIRTUALBASS_Level";
        private const string propertyName_DynamicBass_Frequency = "VIRTUALBASS_CutOffFrequency";

        /// <summary>
        /// Reset targets, which reach the driver only if moving the slider changes its value,
        /// because WPF raises ValueChanged only on a real change.
        /// </summary>
        private const int defaultLevel = 5;
        private const int defaultFreq = 200;

        /// <summary>
        /// Keys this control reads and writes, exposed through IUsrCtrlProperty; InitPropertyNames
        /// appends to it, so each call adds the three names again.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public VelvoniaDynamicBassControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            // Cleared only after InitializeComponent, so slider values applied while the XAML
            // loads do not trigger writes.
            _isInitializing = false;
        }

        private void VelvoniaDynamicBassControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set around the refresh because assigning Slider values there raises ValueChanged,
            // which would otherwise write the values just read straight back.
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
            // When a read fails, the control keeps its current state; only a stored 1 checks the
            // switch, and any other number shows as off.
            if (_sdkService.GetProperty(_audioUid, propertyName_DynamicBass_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取Level
            int level = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_DynamicBass_Level, out level))
            {
                Slider_Level.Value = level;
            }

            // 讀取Frequency
            int freq = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_DynamicBass_Frequency, out freq))
            {
                Slider_Frequency.Value = freq;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_DynamicBass_Enable);
            propertyNames.Add(propertyName_DynamicBass_Level);
            propertyNames.Add(propertyName_DynamicBass_Frequency);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked in code does not raise Click, so this handler needs no
            // initialization guard; a null (indeterminate) state writes 0.
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_DynamicBass_Enable, val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            // The cast truncates toward zero, so a slider at 4.7 writes 4.
            int val = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_DynamicBass_Level, val);
        }

        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            // The assignment is queued on the dispatcher instead of run inline; when it runs,
            // ValueChanged writes the default, for example 5 here or 200 for frequency.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Level.Value = defaultLevel;
                })
            );
        }

        private void Slider_Frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;

            int val = (int)e.NewValue;
            _sdkService.SetProperty(_audioUid, propertyName_DynamicBass_Frequency, val);
        }

        private void Btn_Reset_Freq_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Slider_Frequency.Value = defaultFreq;
                })
            );
        }
    }
}
