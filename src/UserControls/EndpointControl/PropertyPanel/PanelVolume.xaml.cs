/*
 * Shows and sets the master volume of one endpoint, using a slider on a 0–100 scale against the
 * SDK's 0–1 VolumeLevelScalar. A checkbox switches the readout between a percent taken from the
 * slider and a dB value read from the SDK's VolumeLevel property. Slider changes are written back
 * through SetVolume, and VolMinimizeTriggered is raised when the slider falls to its lowest
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Runtime.InteropServices;
using static Zalrerel.VelvoniaSDK;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelVolume.xaml 的互動邏輯
    /// </summary>
    public partial class PanelVolume : UserControl
    {
        readonly Guid _audioUid;
        readonly VelvoniaSdkService _sdkService;
        /// <summary>
        /// Raised when the slider value drops below 0.01 on its 0–100 scale.
        /// </summary>
        public event EventHandler VolMinimizeTriggered;
        public PanelVolume(Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        public void UpdateUI()
        {
            Console.WriteLine("RefreshMasterVolume(): {0}", _audioUid);
            // The scalar is read first; in dB mode a second query supplies the label, and if that
            // query fails, neither the slider nor the label is updated.
            if (_sdkService.GetProperty(_audioUid, "VolumeLevelScalar", out float[] outDatFloat, -1))
            {
                if (CheckBox_UnitChange.IsChecked == true)
                {
                    if (_sdkService.GetProperty(_audioUid, "VolumeLevel", out float[] outDatFloat2, -1))
                    {
                        this.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            Slider_MasterVolume.Value = outDatFloat[0] * 100;
                            // dB values are rounded to one decimal, so -12.34 shows as -12.3.
                            Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(outDatFloat2[0], 1));
                        });
                    }
                    else
                    {
                        Console.WriteLine("Get VolumeLevel Failed.");
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        Slider_MasterVolume.Value = outDatFloat[0] * 100;
                        // The percent label is the slider value rounded to an integer: a scalar of
                        // 0.456 gives 45.6 and shows as 46.
                        Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                    });
                }
            }
            else
                Console.WriteLine("Get VolumeLevel Failed.");
        }

        private void CheckBox_UnitChange_Click(object sender, RoutedEventArgs e)
        {
            // Switching to dB changes the unit, value and font size together; if the dB query
            // fails, the display keeps its percent form.
            if ((sender as CheckBox).IsChecked == true)
            {
                if (_sdkService.GetProperty(_audioUid, "VolumeLevel", out float[] outDatFloat, -1))
                {
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        Label_Percentage.Content = "dB";
                        Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(outDatFloat[0], 1));

                        Label_VolumeLevel.FontSize = 16;
                    });
                }
            }
            else
            {
                // Percent mode needs no SDK call, because the value comes from the slider.
                this.Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Label_Percentage.Content = "%";
                    Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                    Label_VolumeLevel.FontSize = 22;
                });
            }
        }

        private void Slider_MasterVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetVolume(-1, (float)e.NewValue);
            // The SDK is written on every change, including the drop that raises
            // VolMinimizeTriggered.
            if ((float)e.NewValue < 0.01)
            {
                VolMinimizeTriggered?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetVolume(int channel, float VolumeScalar)
        {
            // The slider's 0–100 value is scaled to the SDK's 0–1 range, so 75 is sent as 0.75
            // with Channel -1.
            var CV = new ChannelVolume { Channel = -1, Volume = VolumeScalar / 100f };
            _sdkService.SetProperty(_audioUid, "VolumeLevelScalar", CV);

            // In dB mode the label is re-read from the SDK after the write, so it shows the
            // device's resulting dB value.
            if (CheckBox_UnitChange.IsChecked == true)
            {
                if (_sdkService.GetProperty(_audioUid, "VolumeLevel", out float[] output, -1))
                {
                    Console.WriteLine($"dB value: {output[0]}");
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(output[0], 1));
                    });
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                });
            }
        }
        /// <summary>
        /// Hidden keeps the border's space in the layout, whereas Collapsed would remove it.
        /// </summary>
        public void ShowGamingBorder(bool show)
        {
            if (show) Border_IsCMDevice.Visibility = Visibility.Visible;
            else Border_IsCMDevice.Visibility = Visibility.Hidden;
        }
    }
}
