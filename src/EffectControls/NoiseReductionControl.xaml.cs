using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// Noise reduction on a capture jack: its switch and its level. The AI noise reduction panels
    /// are the same with their own properties.
    /// </summary>
    public partial class NoiseReductionControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private readonly string propertyName_Enable;
        private readonly string propertyName_Level;

        /// <summary>
        /// The Reset button restores this level, the one a new profile holds.
        /// </summary>
        private readonly int defaultLevel;

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// 初始化完成標志：避免控件初始化時觸發寫入
        /// </summary>
        private bool _isInitializing = true;

        public NoiseReductionControl(Guid audioUid) : this(audioUid, "NR_Enable", Constant.NRLevel, 15)
        {
        }

        protected NoiseReductionControl(Guid audioUid, string enableName, string levelName, int level)
        {
            _audioUid = audioUid;
            propertyName_Enable = enableName;
            propertyName_Level = levelName;
            defaultLevel = level;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
            _isInitializing = false;
        }

        private void NoiseReductionControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the values read from the driver from being written back through ValueChanged.
            _isInitializing = true;
            RefreshAllControls();
            _isInitializing = false;
        }

        public void RefreshAllControls()
        {
            if (_sdkService.GetProperty(_audioUid, propertyName_Enable, out int enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            if (_sdkService.GetProperty(_audioUid, propertyName_Level, out int level))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_Enable);
            propertyNames.Add(propertyName_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_Enable, val);
            DriverInstance.getInstance().SetHIDStatusByAudioUid(_audioUid, propertyName_Enable, (byte)val);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitializing) return;
            _sdkService.SetProperty(_audioUid, propertyName_Level, (int)e.NewValue);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            Slider_Level.Value = defaultLevel;
        }
    }

    /// <summary>
    /// AI noise reduction of what a render jack plays.
    /// </summary>
    public class AINRPlaybackControl : NoiseReductionControl
    {
        public AINRPlaybackControl(Guid audioUid) : base(audioUid, "AI_Playback_NR_Enable", Constant.AINRPlaybackLevel, 0)
        {
        }
    }

    /// <summary>
    /// AI noise reduction of what a capture jack records.
    /// </summary>
    public class AINRCaptureControl : NoiseReductionControl
    {
        public AINRCaptureControl(Guid audioUid) : base(audioUid, "AI_NR_Enable", Constant.AINRCaptureLevel, 0)
        {
        }
    }
}
