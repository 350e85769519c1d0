/*
 * Connects three driver properties of one audio endpoint (effect enable, environment mode, room
 * size) to WPF controls through the SDK service taken from the driver singleton.
 * RefreshAllControls reads each property and updates its controls, and the click handlers write
 * values back. The mode is cached in _currentEnvMode, and both the combo box and the mode radio
 * buttons change it through CurrentEnvMode. That setter keeps the combo selection, the stored SDK
 * value and the radio buttons in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class EnvironmentEffectsControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;

        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_EM_Enable = "Enable_RFX_GFX";
        private const string propertyName_EM_Mode = "RFX_ENVIRONMENT";

        private const string propertyName_EM_RoomSize = "RFX_ROOMSIZE";

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// The setter always moves the combo box, but it only writes to the SDK and re-marks the
        /// radio buttons when the value differs from the cache.
        /// </summary>
        public int CurrentEnvMode
        {
            get => _currentEnvMode;
            set
            {
                ComboBox_EnvMode.SelectedIndex = value;
                if (_currentEnvMode != value)
                {
                    _currentEnvMode = value;
                    _sdkService.SetProperty(_audioUid, propertyName_EM_Mode, _currentEnvMode);
                    CheckModeButton();
                }
            }
        }
        /// <summary>
        /// Starts at 0, so if the first refresh reads 0, nothing is written back and the radio
        /// buttons are not re-marked.
        /// </summary>
        private int _currentEnvMode = 0;

        /// <summary>
        /// Matched by value (0, 1, 2) against the SDK's room size; any other value leaves the room
        /// size buttons as they were.
        /// </summary>
        private enum Room_Size
        {
            Small,
            Medium,
            Large
        }

        public EnvironmentEffectsControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            // InitPropertyNames appends to the list, so a second call would add each name twice.
            InitPropertyNames();
        }
        private void EnvironmentEffectsControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }
        public void RefreshAllControls()
        {
            // Each read stands alone; if one fails, its controls keep their current state and the
            // remaining reads still run.
            if (_sdkService.GetProperty(_audioUid, propertyName_EM_Enable, out int value_EM_En))
            {
                Btn_Enable.IsChecked = value_EM_En == 1;
            }
            if (_sdkService.GetProperty(_audioUid, propertyName_EM_Mode, out int value_EM_Mode))
            {
                Console.WriteLine("Get propertyName_EM_Mode: {0}", value_EM_Mode);
                // Goes through the setter. For example, reading 2 while the cache holds 0 selects
                // combo index 2, writes 2 back to the SDK and queues the radio button update.
                CurrentEnvMode = value_EM_Mode;
            }
            if (_sdkService.GetProperty(_audioUid, propertyName_EM_RoomSize, out int value_EM_RS))
            {
                if (value_EM_RS == (int)Room_Size.Small)
                {
                    RadioButton_RoomSizeSmall.IsChecked = true;
                }
                else if (value_EM_RS == (int)Room_Size.Medium)
                {
                    RadioButton_RoomSizeMedium.IsChecked = true;
                }
                else if (value_EM_RS == (int)Room_Size.Large)
                {
                    RadioButton_RoomSizeLarge.IsChecked = true;
                }
            }
        }
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_EM_Enable);
            propertyNames.Add(propertyName_EM_Mode);
            propertyNames.Add(propertyName_EM_RoomSize);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; both null and false send 0.
            int value = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_EM_Enable, value);
        }
        private void Btn_EMRoomSize_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb)
            {
                // The room size value is taken from the button's Tag, which must be numeric text;
                // a null Tag or non-numeric text throws here.
                int value = Convert.ToInt32(rb.Tag.ToString());
                Console.WriteLine("Clicked RoomSize: {0}", value);
                _sdkService.SetProperty(_audioUid, propertyName_EM_RoomSize, value);
            }
        }
        private void Btn_EMMode_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb)
            {
                // Goes through CurrentEnvMode, so the list and the stored mode follow the button.
                int value = Convert.ToInt32(rb.Tag.ToString());
                Console.WriteLine("Clicked ModeButton: {0}", value);
                CurrentEnvMode = value;
            }
        }
        private void ComboBox_EnvMode_DropDownClosed(object sender, EventArgs e)
        {
            // Skips the setter when the dropdown closes with no change in selection.
            if (CurrentEnvMode != ComboBox_EnvMode.SelectedIndex)
            {
                CurrentEnvMode = ComboBox_EnvMode.SelectedIndex;
            }
        }
        private void CheckModeButton()
        {
            // Queued on the dispatcher, so the buttons are updated later from whatever
            // _currentEnvMode holds when the action runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // All four are cleared first, so a mode that matches none of the enum cases leaves
                // every mode button unchecked.
                RadioButton_ModeConcertHall.IsChecked = false;
                RadioButton_ModeUnderwater.IsChecked = false;
                RadioButton_ModeBathroom.IsChecked = false;
                RadioButton_ModePsychotic.IsChecked = false;

                if (_currentEnvMode == (int)CBEnvironmentModes.ConcertHall)
                {
                    RadioButton_ModeConcertHall.IsChecked = true;
                }
                else if (_currentEnvMode == (int)CBEnvironmentModes.Underwater)
                {
                    RadioButton_ModeUnderwater.IsChecked = true;
                }
                else if (_currentEnvMode == (int)CBEnvironmentModes.Bathroom)
                {
                    RadioButton_ModeBathroom.IsChecked = true;
                }
                else if (_currentEnvMode == (int)CBEnvironmentModes.Psychotic)
                {
                    RadioButton_ModePsychotic.IsChecked = true;
                }
            }));
        }
    }
}
