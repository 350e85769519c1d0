/*
 * Shows and sets one on/off driver property for an audio device. The toggle is read from the
 * driver each time the control loads and is written back as 0 or 1 when clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VelvoniaSurroundMaxControl.xaml 的互動邏輯
    /// </summary>
    public partial class VelvoniaSurroundMaxControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;
        // 屬性列表
        public List<string> propertyNames
        {
            get;
            set;
        } = new List<string>(); // 在建構子初始化

        // 驅動提供的屬性名
        private const string propertyName_XSM_Enable = "Enable_Channel_COPY_LFX";
        public VelvoniaSurroundMaxControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
        }
        private void VelvoniaSurroundMaxControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            // A failed read leaves the toggle unchanged, and any value other than 1 shows as off.
            if (_sdkService.GetProperty(_audioUid, propertyName_XSM_Enable, out int enableValue))
            {
                Btn_Enable.IsChecked = (enableValue == 1);
            }
        }
        // 初始化這組功能的屬性名稱
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_XSM_Enable); // 一個屬性名
        }
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked is sent as 0. Only the SDK property is written here; nothing goes
            // to the HID status.
            int value = (Btn_Enable.IsChecked == true) ? 1 : 0;
            _sdkService.SetProperty(_audioUid, propertyName_XSM_Enable, value);
        }
    }
}
