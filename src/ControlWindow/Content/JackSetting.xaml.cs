/*
 * Shows the settings page for one audio endpoint, identified by its UID, reading and writing its
 * default-device roles and default format through the SDK service by property name. On load, every
 * candidate channel, bit-depth and rate combination is probed to build the list of supported
 * formats; UpdateUI then syncs the radio buttons and the selected format. Through the interface,
 * UpdateUI runs on the UI dispatcher, so callers on other threads can trigger a refresh. Picking a
 * format writes it to the device only when it differs from the device's current format.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using static ElmeZa.UI.ControlWindow.Content.WindowConstantDefinition;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// JackSetting.xaml 的互動邏輯
    /// </summary>
    public partial class JackSetting : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Candidate values probed in every combination: 5 × 3 × 12 = 180 queries per refresh.
        /// </summary>
        private static readonly int[] deviceFormatChannels = { 1, 2, 4, 6, 8 };
        private static readonly int[] deviceFormatBitDepths = { 16, 24, 32 };
        private static readonly int[] deviceFormatSampleRates = { 8000, 11025, 16000, 22050, 44100, 48000, 88200, 96000, 176400, 192000, 352800, 384000 };

        private readonly System.Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;
        /// <summary>
        /// One entry per Combo_Format item, pairing its label with the numbers SetFormat needs to
        /// rebuild an AudioFormat.
        /// </summary>
        private List<System.Tuple<string, int, int, int>> FormatTuples = new List<System.Tuple<string, int, int, int>>();

        /// <summary>
        /// Property names passed to the SDK service to choose what GetProperty and SetProperty act
        /// on.
        /// </summary>
        private const string propertyName_DefaultDevice = "DefaultDevice";
        private const string propertyName_IsFormatSupported = "IsFormatSupported";
        private const string propertyName_DefaultFormat = "DefaultFormat";

        public JackSetting(JackDeviceInfo devInfo)
        {
            _audioUid = devInfo.audEndptUID;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            InitializeComponent();
            this.Name = "JackSetting";

            this.Label_DeviceName.Content = devInfo.controllerDisplayName;
            this.Label_FirmwareVer.Content = devInfo.usbRevisionNumber;
            this.Label_DriverVer.Content = devInfo.driverVersion;
        }

        void IUsrCtrlProperty.UpdateUI()
        {
            // Invoke blocks the caller until the refresh has run on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                this.UpdateUI();
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Formats must be listed first; with an empty combo, UpdateUI skips the format
            // refresh.
            RefreshSupportedDeviceFormat();
            UpdateUI();
        }

        private void UpdateUI()
        {
            RefreshDefaultDevice();
            if (this.Combo_Format.Items.Count != 0)//如果沒有選項就不先Refresh，避免選項為空時設備預設Format被清空
            {
                RefreshCurrentDeviceFormat();
            }
        }

        private void RefreshDefaultDevice()
        {
            // The order of roles sets the result indexes: [0] is multimedia, [1] is communication.
            CmDefaultRole[] roles = {
                CmDefaultRole.CDR_Multimedia,
                CmDefaultRole.CDR_Communication
            };

            int[] defaultRoles;
            // If the query fails, both radio buttons keep their previous state.
            if (_sdkService.GetProperty(_audioUid, propertyName_DefaultDevice, out defaultRoles, roles))
            {
                RadioButton_DefaultDevice.IsChecked = (defaultRoles[0] == 1);
                RadioButton_DefaultCommunicationDevice.IsChecked = (defaultRoles[1] == 1);
            }
        }

        private void RadioButton_DefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            // The button's Tag holds the role number; querying only that role puts its flag in
            // defaultRoles[0].
            var role = (CmDefaultRole)(Convert.ToInt32(button.Tag));

            int[] defaultRoles;
            if (_sdkService.GetProperty(_audioUid, propertyName_DefaultDevice, out defaultRoles, role) && (defaultRoles[0] == 1))
            {
                System.Console.WriteLine("Default device already, Return.");
                return;
            }
            // Reached only when the query failed or the endpoint is not yet the default for this
            // role.
            _sdkService.SetProperty(_audioUid, propertyName_DefaultDevice, role);
        }

        private void Combo_Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Console.WriteLine("Combo_Format_SelectionChanged");

            // Selection becomes null when the items are cleared.
            if (this.Combo_Format.SelectedItem == null)
                return;

            AudioFormat currDeviceFormat;
            if (_sdkService.GetProperty(_audioUid, propertyName_DefaultFormat, out currDeviceFormat))
            {
                string strCurrDeviceFormat = string.Format("{0} ch, {1} bit, {2} Hz", currDeviceFormat.Channels, currDeviceFormat.BitDepth, currDeviceFormat.SampleRate);
                // Labels are compared as text, so a selection made by RefreshCurrentDeviceFormat
                // that already matches the device triggers no write.
                if (string.Compare(this.Combo_Format.SelectedItem.ToString(), strCurrDeviceFormat) != 0)
                {
                    SetFormat(this.Combo_Format.SelectedItem.ToString());
                }
                else
                {
                    System.Console.WriteLine("Format same, Don't set it.");
                }
            }
        }

        private void RefreshSupportedDeviceFormat()
        {
            // Both lists are cleared together, so they stay in step and a rebuild does not
            // duplicate items.
            this.Combo_Format.Items.Clear();
            this.FormatTuples.Clear();
            foreach (int channel in deviceFormatChannels)
            {
                foreach (int bitdepth in deviceFormatBitDepths)
                {
                    foreach (int sampleRate in deviceFormatSampleRates)
                    {
                        AudioFormat format = new AudioFormat
                        {
                            Channels = channel,
                            BitDepth = bitdepth,
                            SampleRate = sampleRate
                        };

                        int[] result;
                        // A failed query, or a result[0] of 0, leaves the format out of the list.
                        if (_sdkService.GetProperty(_audioUid, propertyName_IsFormatSupported, out result, format))
                        {
                            if (result[0] == 0) continue;
                            // Label text such as "2 ch, 24 bit, 48000 Hz"; the same pattern is
                            // used wherever a format is compared.
                            string strFormat = string.Format("{0} ch, {1} bit, {2} Hz", format.Channels, format.BitDepth, format.SampleRate);
                            this.Combo_Format.Items.Add(strFormat);

                            string tupleFormat = string.Format("{0} ch, {1} bit, {2} Hz", format.Channels, format.BitDepth, format.SampleRate);
                            this.FormatTuples.Add(new System.Tuple<string, int, int, int>(tupleFormat, format.Channels, format.BitDepth, format.SampleRate));
                        }
                    }
                }
            }
        }

        public void RefreshCurrentDeviceFormat()
        {
            AudioFormat currDeviceFormat;
            if (_sdkService.GetProperty(_audioUid, propertyName_DefaultFormat, out currDeviceFormat))
            {
                foreach (object item in this.Combo_Format.Items)
                {
                    string strCurrDeviceFormat = string.Format("{0} ch, {1} bit, {2} Hz", currDeviceFormat.Channels, currDeviceFormat.BitDepth, currDeviceFormat.SampleRate);
                    if (string.Compare(item.ToString(), strCurrDeviceFormat) == 0)
                    {
                        // Deferred onto the dispatcher; the resulting SelectionChanged sees an
                        // identical format and does not write it back. If no item matches, the
                        // selection is left as it is.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.Combo_Format.SelectedItem = item;
                        }));
                        break;
                    }
                }
            }
        }

        #region AudioSDK
        private void SetFormat(string SelDeviceFormat)
        {
            foreach (var item in FormatTuples)
            {
                // Uses the first tuple whose label contains the selected text.
                if (item.Item1.Contains(SelDeviceFormat))
                {
                    AudioFormat format = new AudioFormat
                    {
                        Channels = item.Item2,
                        BitDepth = item.Item3,
                        SampleRate = item.Item4
                    };
                    _sdkService.SetProperty(_audioUid, propertyName_DefaultFormat, format);
                    break;
                }
            }
        }
        #endregion
    }
}
