/*
 * Binds the surround-headphone effect's enable switch, mode radio buttons and room-size radio
 * buttons to three driver properties of one audio device, and runs per-speaker test playback.
 * RefreshAllControls reads each property on Loaded and sets the UI, and user clicks write values
 * back through the SDK service; the enable switch is also pushed to the HID status. Checking a
 * speaker test CheckBox disables the other seven and plays that channel's WAV through a single-bit
 * channel mask. StopTestSound runs when the box is unchecked, or from the main window's
 * playback-ended event, which is registered in Loaded and removed in Unloaded. It stops the audio,
 * then re-enables and unchecks all eight boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VelvoniaSurroundHeadphoneControl.xaml 的互動邏輯
    /// </summary>
    public partial class VelvoniaSurroundHeadphoneControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;
        private MainWindow MW
        {
            get
            {
                return (MainWindow)Application.Current.MainWindow;
            }
        }
        /// <summary>
        /// Each mask has exactly one bit set. Index i here lines up with TestSoundList[i] and
        /// testCheckBoxNameList[i], and a CheckBox's Tag picks that index, so all three lists must
        /// keep the same order and length.
        /// </summary>
        List<uint> SpeakerChannelList = new List<uint>() // 分別是左-右-中-重低音-後左-後右-側左-側右
        {
            0x1,  0x2, 0x4, 0x8, 0x10, 0x20, 0x200, 0x400
        };
        // Sound 資料夾
        private readonly string TestSoundFolder = Path.Combine(AppContext.BaseDirectory, @"Resources\Sound\SurroundHeadphone\");
        /// <summary>
        /// File names are joined to TestSoundFolder at play time; if the file is missing, the click
        /// handler undoes the check instead of playing.
        /// </summary>
        private List<string> TestSoundList = new List<string>()
        {
           "0_L.wav", "1_R.wav", "2_C.wav", "3_W.wav", "4_LB.wav", "5_RB.wav", "6_LS.wav", "7_RS.wav"
        };

        // CheckBox UI
        private List<string> testCheckBoxNameList = new List<string>()
        {
            "CheckBox_L", "CheckBox_R", "CheckBox_C", "CheckBox_W", "CheckBox_LB", "CheckBox_RB", "CheckBox_LS", "CheckBox_RS"
        };
        // 屬性列表
        public List<string> propertyNames
        {
            get;
            set;
        } = new List<string>();


        // 驅動提供的屬性名
        private const string propertyName_SurroundHeadphone_Enable = "Enable_CONLAB_HPSPK_LFX";
        private const string propertyName_SurroundHeadphone_Mode = "CONLAB_HPSPK_MODE";
        private const string propertyName_SurroundHeadphone_Roomsize = "CONLAB_HPSPK_ROOMSIZE";

        /// <summary>
        /// The service is taken from the driver singleton before InitializeComponent, so it is
        /// already set when any XAML-wired handler runs.
        /// </summary>
        public VelvoniaSurroundHeadphoneControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
        }
        /// <summary>
        /// Refresh runs on every Loaded, so the UI re-reads driver state each time the control is
        /// shown again. The playback-ended subscription is paired with its removal in Unloaded, so
        /// a detached control is not called back.
        /// </summary>
        private void VelvoniaSurroundHeadphoneControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
            MW.RegisterPlaybackEndedTriggered(StopTestSound);
        }
        private void VelvoniaSurroundHeadphoneControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MW.UnregisterPlaybackEndedTriggered(StopTestSound);
        }
        //從驅動刷新所有控制元件狀態
        public void RefreshAllControls()
        {
            int enableValue = 0;
            // A failed read leaves the toggle as it was. Setting IsChecked in code does not raise
            // Click, so refreshing never writes back to the driver.
            if (_sdkService.GetProperty(_audioUid, propertyName_SurroundHeadphone_Enable, out enableValue))
            {
                Btn_Enable.IsChecked = (enableValue == 1);
            }
            int modeValue = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_SurroundHeadphone_Mode, out modeValue))
            {
                // Only 0 and 1 are mapped; any other value leaves both mode radio buttons
                // unchanged.
                switch (modeValue)
                {
                    // Music/Gaming Mode
                    case 0:
                        RadioButton_MusicGamingMode.IsChecked = true;
                        break;
                    // Movie Mode
                    case 1:
                        RadioButton_MovieMode.IsChecked = true;
                        break;
                }
            }
            else
            {
                // When the read fails, Music/Gaming is only shown; it is not written to the
                // driver.
                RadioButton_MusicGamingMode.IsChecked = true;
            }
            int roomsizeValue = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_SurroundHeadphone_Roomsize, out roomsizeValue))
            {
                // 0 maps to Large, 1 to Medium and 2 to Small. Other values change nothing, and a
                // failed read falls back to showing Medium.
                switch (roomsizeValue)
                {
                    case 0:
                        RadioButton_RoomSizeLarge.IsChecked = true;
                        break;
                    case 1:
                        RadioButton_RoomSizeMedium.IsChecked = true;
                        break;
                    case 2:
                        RadioButton_RoomSizeSmall.IsChecked = true;
                        break;
                }
            }
            else
            {
                RadioButton_RoomSizeMedium.IsChecked = true;
            }
        }
        // 初始化這組功能的屬性名稱
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_SurroundHeadphone_Enable);
            propertyNames.Add(propertyName_SurroundHeadphone_Mode);
            propertyNames.Add(propertyName_SurroundHeadphone_Roomsize);
        }
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as off, so the driver always gets 0 or 1.
            int value = (Btn_Enable.IsChecked == true) ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_SurroundHeadphone_Enable, value);
            // After the SDK write, the same 0 or 1 is also sent as a byte to the HID status for
            // this device.
            DriverInstance.getInstance().SetHIDStatusByAudioUid(_audioUid, propertyName_SurroundHeadphone_Enable, (byte)value);
        }
        private void Btn_SurroundHeadphoneMode_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag text is parsed as the integer written to the driver, so each
            // Tag must hold a plain integer that matches the values RefreshAllControls maps.
            int value = int.Parse((sender as RadioButton).Tag.ToString());
            _sdkService.SetProperty(_audioUid, propertyName_SurroundHeadphone_Mode, value);
        }
        private void Btn_SurroundHeadphoneRoomSize_Click(object sender, RoutedEventArgs e)
        {
            int value = int.Parse((sender as RadioButton).Tag.ToString());
            _sdkService.SetProperty(_audioUid, propertyName_SurroundHeadphone_Roomsize, value);
        }
        // 測試聲道邏輯
        private void CheckBox_Speaker_Click(object sender, RoutedEventArgs e)
        {
            // 取出CheckBox
            CheckBox checkBox = sender as CheckBox;
            // Checking a box starts a test and unchecking it stops the test. While one test plays
            // the other boxes are disabled, so only one box can be checked at a time.
            if (checkBox.IsChecked == true)
            {
                // This is queued first, so if the file check below fails, the EnableTestButton
                // queued after it runs later and leaves every box enabled again.
                DisableTestButton(checkBox.Name);
                // 取出Tag.
                int index = int.Parse(checkBox.Tag.ToString());
                // 取出要播放的聲音的路徑
                string targetSoundPath = Path.Combine(TestSoundFolder, TestSoundList[index]);
                // 取出用來播放的聲道
                uint channelMask = SpeakerChannelList[index];
                // 播放
                if (targetSoundPath != string.Empty && File.Exists(targetSoundPath))
                {
                    // Example: Tag "4" plays 4_LB.wav with mask 0x10. The last argument is passed
                    // as false.
                    _sdkService.PlayAudio(_audioUid, targetSoundPath, channelMask, false);
                }
                else
                {
                    EnableTestButton();
                    checkBox.IsChecked = false;
                }
            }
            else
            {
                // A null sender and null args are fine because StopTestSound ignores them.
                StopTestSound(null, null);
            }
        }
        /// <summary>
        /// This is also the handler for the main window's playback-ended event, so a test that
        /// finishes on its own resets the boxes the same way a manual uncheck does.
        /// </summary>
        private void StopTestSound(object sender, EventArgs e)
        {
            _sdkService.StopAudio(_audioUid);
            EnableTestButton();
            UnCheckedTestButton();
        }
        // Enable all test button
        private void EnableTestButton()
        {
            // The CheckBox updates are queued to the control's dispatcher, so they run on the UI
            // thread whatever thread calls this.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < testCheckBoxNameList.Count; i++)
                {
                    (this.FindName(testCheckBoxNameList[i]) as CheckBox).IsEnabled = true;
                }
            }));

        }
        // disable all test button except for the triggered button.
        private void DisableTestButton(string controlName)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < testCheckBoxNameList.Count; i++)
                {
                    // The triggering box stays enabled so the user can uncheck it to stop
                    // playback.
                    if (controlName != testCheckBoxNameList[i]) // 是否和目前使用者觸發的播放按鈕不同
                    {
                        (this.FindName(testCheckBoxNameList[i]) as CheckBox).IsEnabled = false;
                    }
                }
            }));

        }
        // 把所有test button取消check
        private void UnCheckedTestButton()
        {
            // Unchecking in code does not raise Click, so this does not re-enter
            // CheckBox_Speaker_Click.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < testCheckBoxNameList.Count; i++)
                {
                    (this.FindName(testCheckBoxNameList[i]) as CheckBox).IsChecked = false;
                }
            }));
        }

    }
}
