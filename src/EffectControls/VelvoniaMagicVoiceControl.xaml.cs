/*
 * Binds a voice-changer panel to two driver properties of one audio endpoint: an on/off switch and
 * a mode chosen with four radio buttons. The constructor gets the shared SDK service and records
 * the property names, and each Loaded event reads the stored values into the controls. Clicks
 * write back at once. Writes hang only off Click events, which code-driven IsChecked changes do
 * not raise, so the refresh can set the controls without a guard flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    public partial class VelvoniaMagicVoiceControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_VelvoniaMagicVoice_Enable = "Enable_MAGICVOICE";
        private const string propertyName_VelvoniaMagicVoice_Mode = "MagicVoice_Selection";

        public List<string> propertyNames { get; set; } = new List<string>();

        public VelvoniaMagicVoiceControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
        }

        private void VelvoniaMagicVoiceControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        /// <summary>
        /// 刷新所有控件
        /// </summary>
        public void RefreshAllControls()
        {
            // 讀取開關
            int enable = 0;
            // When a read fails, the control keeps its current state; only a stored 1 checks the
            // switch.
            if (_sdkService.GetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Enable, out enable))
            {
                Btn_Enable.IsChecked = (enable == 1);
            }

            // 讀取模式 (Mode)
            int mode = 0;
            if (_sdkService.GetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Mode, out mode))
            {
                // Values 0 to 3 each select one radio button; any other value leaves the previous
                // selection as it was.
                switch (mode)
                {
                    case 0: RadioButton_ModeMonster.IsChecked = true; break;  // 怪獸登場
                    case 1: RadioButton_ModeCartoon.IsChecked = true; break;  // 卡通登場
                    case 2: RadioButton_ModeMan.IsChecked = true; break;      // 成熟大叔
                    case 3: RadioButton_ModeWoman.IsChecked = true; break;    // 清新小姐
                    default:
                        break;
                }
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VelvoniaMagicVoice_Enable);
            propertyNames.Add(propertyName_VelvoniaMagicVoice_Mode);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int val = Btn_Enable.IsChecked == true ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Enable, val);
        }

        private void Btn_Mode_Click(object sender, RoutedEventArgs e)
        {
            // The mode comes from the clicked button's Tag, so each mode button needs a numeric
            // Tag; a Tag of "2" writes mode 2, and a non-numeric Tag makes Convert throw.
            int mode = Convert.ToInt32((sender as RadioButton).Tag.ToString());
            _sdkService.SetProperty(_audioUid, propertyName_VelvoniaMagicVoice_Mode, mode);
        }
    }
}
