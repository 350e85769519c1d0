/*
 * Shows and edits the device's VigilanceMode value, an enable flag plus a mode, with one toggle
 * button and three radio buttons. RefreshAllControls reads the value into VM and sets the controls
 * from it. Each click handler changes one field of VM and writes the whole value back. The other
 * field sent therefore comes from the last read or edit.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// Logic interaction for VigilanceModeControl.xaml
    /// </summary>
    public partial class VigilanceModeControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private const string propertyName_VigilanceMode = "VigilanceMode";

        private VigilanceMode VM;

        /// <summary>
        /// Set while RefreshAllControls shows what it read, so the Checked it raises sends nothing.
        /// </summary>
        private bool _isRefreshing;


        /// <summary>
        /// Lists the device property names this control handles; the constructor fills it once
        /// through InitPropertyNames.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();
        public VigilanceModeControl(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            InitPropertyNames();
        }


        private void VigilanceModeControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            VigilanceMode VM_tmp;
            // If the read fails, VM is reset to disabled with an unknown mode, and the controls
            // show that.
            if (_sdkService.GetProperty(_audioUid, propertyName_VigilanceMode, out VM_tmp))
                VM = VM_tmp;
            else
            {
                VM.Enable = false;
                VM.Mode = CmVigilanceMode.CVT_Unknown;
            }

            Btn_Enable.IsChecked = VM.Enable;

            // Setting IsChecked raises Checked, which sends nothing during refresh, so a failed
            // read does not overwrite the device's mode.
            _isRefreshing = true;
            // Modes outside the three known values select the first radio button, the same as
            // unknown.
            switch (VM.Mode)
            {
                case CmVigilanceMode.CVT_Unknown:
                    {
                        RadioButton_VigilanceMode_0.IsChecked = true;
                        break;
                    }
                case CmVigilanceMode.CVT_Omni:
                    {
                        RadioButton_VigilanceMode_1.IsChecked = true;
                        break;
                    }
                case CmVigilanceMode.CVT_Rear:
                    {
                        RadioButton_VigilanceMode_2.IsChecked = true;
                        break;
                    }
                default:
                    {
                        RadioButton_VigilanceMode_0.IsChecked = true;
                        break;
                    }
            }
            _isRefreshing = false;
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VigilanceMode);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // Sends the current VM.Mode along with the new flag.
            VM.Enable = Btn_Enable.IsChecked.Value;
            _sdkService.SetProperty(_audioUid, propertyName_VigilanceMode, VM);
        }
        private void RadioButton_VigilanceMode_Checked(object sender, RoutedEventArgs e)
        {
            if (_isRefreshing) return;
            // The radio button's Tag holds the mode's integer value.
            CmVigilanceMode value = (CmVigilanceMode)Convert.ToInt32((sender as RadioButton).Tag);

            VM.Mode = value;
            _sdkService.SetProperty(_audioUid, propertyName_VigilanceMode, VM);
        }
    }
}
