/*
 * Mute toggle for one audio endpoint identified by a GUID. The checkbox style is chosen from the
 * data flow at construction, the checked state is read from the SDK's MutingState on load or
 * through UpdateUI, and each click writes the new state back.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelMute.xaml 的互動邏輯
    /// </summary>
    public partial class PanelMute : UserControl
    {
        private readonly Guid _audioUid;

        private readonly VelvoniaSdkService _sdkService;

        public PanelMute(CmDataFlow dataFlow, Guid audioUid)
        {
            this._audioUid = audioUid;

            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            InitializeComponent();

            this.InitMuteButtonIcon(dataFlow);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitMuteButtonIcon(CmDataFlow dataFlow)
        {
            if (dataFlow == CmDataFlow.CDF_Capture)
            {
                // FindResource throws if the style key is missing, unlike the TryFindResource
                // calls in the other panels.
                this.Button_Mute.Style = ((Style)this.FindResource("CheckBox_MuteCapture_Style"));
            }
            else
            {
                this.Button_Mute.Style = ((Style)this.FindResource("CheckBox_MutePlayback_Style"));
            }
        }

        public void UpdateUI()
        {
            /// 讀取MutingState
            /// 這項功能不同於common property 因此使用GetProperty來進行設定會比較適合

            if (this._sdkService.GetProperty(this._audioUid, "MutingState", out int outDat))
            {
                // Queued on the dispatcher, so UpdateUI can be called from another thread. Only a
                // value of exactly 1 counts as muted.
                this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                Button_Mute.IsChecked = (outDat == 1);
                            })
                        );
            }
            else
            {
                // On failure the checkbox keeps whatever state it had.
                LogHelper.Error("Get MutingState Failed.");
            }
        }

        private void Button_Mute_Click(object sender, RoutedEventArgs e)
        {
            // A toggle button's IsChecked already holds the new value when Click fires, so this
            // writes the state the user just chose; null is written as 0.
            this._sdkService.SetProperty(this._audioUid, "MutingState", this.Button_Mute.IsChecked == true ? 1 : 0);
        }
    }
}
