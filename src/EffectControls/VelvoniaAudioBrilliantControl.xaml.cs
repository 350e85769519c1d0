/*
 * Links an on/off toggle and a level slider to two named SDK properties of one audio endpoint,
 * identified by the Guid given to the constructor. The constructor fetches the SDK service from
 * the shared driver instance and records both property names. On Load the control reads both
 * values back into the UI. While that happens _isInitializing is raised, so the slider's change
 * handler does not write the value it was just given. User clicks and slider moves write through
 * SetProperty, and Reset goes through the same slider path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VelvoniaAudioBrilliantControl.xaml 的交互逻辑
    /// </summary>
    public partial class VelvoniaAudioBrilliantControl : UserControl, IUsrCtrlProperty
    {
        private Guid _audioUid;
        VelvoniaSdkService _sdkService;

        // Properties related to VelvoniaAudioBrilliant
        private const string propertyName_AudioBrilliant_Enable = "Enable_AUDIOBRILLIANT_LFX";
        private const string propertyName_AudioBrilliant_Level = "AUDIOBRILLIANT_LEVEL";
        private const int defaultLevel = 3;
        /// <summary>
        /// True during construction and again while Loaded refreshes the UI; while it is true,
        /// slider changes are not sent to the SDK.
        /// </summary>
        private bool _isInitializing = true;  // Flag to indicate if we're still initializing

        public List<string> propertyNames { get; set; } = new List<string>();

        public VelvoniaAudioBrilliantControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();

            InitPropertyNames();
            
            _isInitializing = false;  // We're done initializing
        }

        private void VelvoniaAudioBrilliantControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isInitializing = true;
            // Raised around the refresh so that assigning the read level to Slider_Level.Value
            // does not come back as a SetProperty of that same value.
            RefreshAllControls();
            _isInitializing = false;
        }

        public void RefreshAllControls()
        {
            int val = 0;
            //status
            if (_sdkService.GetProperty(_audioUid, propertyName_AudioBrilliant_Enable, out val))
            {
                // Only exactly 1 counts as enabled and any other value unchecks the button; if
                // GetProperty returns false the button keeps its state. Setting IsChecked from
                // code does not raise Click, so this needs no flag.
                Btn_Enable.IsChecked = (val == 1);
            }

            // Get level
            int level = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_AudioBrilliant_Level, out level))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_AudioBrilliant_Enable);
            propertyNames.Add(propertyName_AudioBrilliant_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; both null and false map to 0.
            int enable = (Btn_Enable.IsChecked == true) ? 1 : 0;
            this._sdkService.SetProperty(_audioUid, propertyName_AudioBrilliant_Enable, enable);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignore events during initialization
            if (_isInitializing)
                return;
            
            // The cast truncates toward zero, so 3.7 becomes 3.
            int level = (int)e.NewValue;
            // Value is automatically updated by XAML binding
            this._sdkService.SetProperty(_audioUid, propertyName_AudioBrilliant_Level, level);
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset to default value (3)
            Dispatcher.BeginInvoke(new Action(() => {
                // Setting Value raises ValueChanged, which writes the default through SetProperty;
                // if the slider already sits at 3, no event fires and nothing is written.
                Slider_Level.Value = defaultLevel;
            }));
        }
    }
}
