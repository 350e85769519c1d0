/*
 * Keeps a balance slider, ranging 0 to 20 with 10 as centre, in step with per-channel endpoint
 * volumes through the SDK service. Moving the slider sets every channel to the master volume and
 * then attenuates the odd or the even channels. UpdateUI goes the other way, deriving a slider
 * value from the channel 0 and 1 volumes. Both routes pass through the BalanceValue setter, which
 * writes volumes, updates the left and right percentage labels and swaps the direction icon.
 * Panels for endpoints with at most one channel are disabled, and UpdateUI does nothing for them.
 */
using System;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using System.Windows;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel;

public partial class PanelBalance : UserControl
{
    /// <summary>
    /// Centre slider value and the number of steps to either side; the far ends are 0 and twice
    /// this value.
    /// </summary>
    private const int BalanceTrueRange = 10;
    private readonly int _channelCount;
    private readonly Guid _audioUid;
    private readonly VelvoniaSdkService _sdkService;
    private int _balanceValue;
    /// <summary>
    /// Last icon state shown, so the image is swapped only when the direction changes.
    /// </summary>
    private BalanceStatus _balanceStatus;

    private enum BalanceStatus
    {
        BS_Center,
        BS_Left,
        BS_Right
    }

    public void ShowGamingBorder(bool show)
    {
        if (show == true) {
            this.Border_IsCMDevice.Visibility = Visibility.Visible;
        }
        else {
            this.Border_IsCMDevice.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Value of the Balance slider (0 ~ 20, default 10).
    /// </summary>
    private int BalanceValue
    {
        get => _balanceValue;
        set
        {
            // Every assignment writes volumes to the device through OnBalanceChanged, including
            // assignments made by UpdateUI after it reads them.
            _balanceValue = value;
            OnBalanceChanged();

            if (_balanceValue == BalanceTrueRange) {
                RefreshBalanceIcon(BalanceStatus.BS_Center);
            }
            else if (_balanceValue < BalanceTrueRange) {
                RefreshBalanceIcon(BalanceStatus.BS_Left);
            }
            else if (_balanceValue > BalanceTrueRange) {
                RefreshBalanceIcon(BalanceStatus.BS_Right);
            }

            // Each step is 5%, so 0..20 maps to 0..100; e.g. 14 shows L 30% and R 70%.
            int tmpBalanceValue = _balanceValue * 5;
            string Balance_RValue = $"{tmpBalanceValue}%";
            string Balance_LValue = $"{100 - tmpBalanceValue}%";

            //update UI on main thread
            this.Dispatcher.BeginInvoke(new Action(()=> {
                Label_BalanceValueL.Content = Balance_LValue;
                Label_BalanceValueR.Content = Balance_RValue;
            }));
        }
    }

    public PanelBalance(int channelCount, Guid audioUid)
    {
        _audioUid = audioUid;
        _sdkService = DriverInstance.getInstance().VelvoniaSdkService;

        InitializeComponent();

        _channelCount = channelCount;
        // Set through the field, not the property, so construction writes nothing to the device.
        _balanceValue = BalanceTrueRange;
        _balanceStatus = BalanceStatus.BS_Center;
    }

    #region Methods
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        InitBalancePanel();
        UpdateUI();
        // Pushes the value into the slider. If this changes the slider, it raises ValueChanged,
        // which assigns BalanceValue and writes volumes.
        this.Slider_Balance.Value = _balanceValue;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        //do nothing.
    }

    public void UpdateUI()
    {
        // Only channels 0 and 1 are read, even on endpoints with more channels.
        if (_channelCount > 1) {
            var volume = new float[2];

            for (int i = 0; i < 2; ++i) {
                float[] vol;
                _sdkService.GetProperty(_audioUid, "VolumeLevelScalar", out vol, i);

                volume[i] = vol[0];
            }

            var balanceValue = 0.0;    //0.0 ~ 1.0
            if (volume[0] < volume[1]) {
                // Ratio of the quieter channel to the louder one, so it stays within 0..1.
                balanceValue = volume[0] / volume[1];
            }
            else if (volume[0] > volume[1]) {
                balanceValue = volume[1] / volume[0];
            }
            else { } //Keep equal status.

            // Worked example: channel 0 at 0.3 and channel 1 at 0.8 give a ratio of 0.375, which
            // truncates to 0.3 and gives offset 7, so BalanceValue becomes 17, right of centre.
            // Equal volumes leave the value unchanged.
            var truncatedBalance = Math.Truncate(balanceValue * 10) / 10;
            var balanceOffset = (int)Math.Round((1.0 - truncatedBalance) * 10); //0 ~ 10

            LogHelper.Debug($"balanceOffset: {balanceOffset}");

            if (volume[0] < volume[1]) {
                BalanceValue = BalanceTrueRange + balanceOffset;
            }
            else if (volume[0] > volume[1]) {
                BalanceValue = BalanceTrueRange - balanceOffset;
            }
            else { } //Keep equal status.
        }
    }

    private void InitBalancePanel()
    {
        int tmpBalance = _balanceValue * 5;
        string Balance_RValue = $"{tmpBalance}%";
        string Balance_LValue = $"{100 - tmpBalance}%";

        Label_BalanceValueL.Content = Balance_LValue;
        Label_BalanceValueR.Content = Balance_RValue;

        // With one channel or none, the whole balance grid is disabled and shows its disabled
        // icon.
        if (_channelCount <= 1) {
            Grid_Balance.IsEnabled = false;
            Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Disable");
        }
    }

    private void Slider_Balance_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
        BalanceValue = Convert.ToInt32(e.NewValue);
        LogHelper.Debug($"Balance Value: {_balanceValue}");
    }

    private void RefreshBalanceIcon(BalanceStatus balanceStatus)
    {
        this.Dispatcher.Invoke(() => {
            if (_balanceStatus != balanceStatus) {
                LogHelper.Debug("Balance status changed.");

                _balanceStatus = balanceStatus;
                //Refresh UI by threshold.
                switch (_balanceStatus) {
                    case BalanceStatus.BS_Center:
                        Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Center");
                        break;
                    case BalanceStatus.BS_Right:
                        Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Right");
                        break;
                    case BalanceStatus.BS_Left:
                        Img_Balance_Icon.Source = (System.Windows.Media.ImageSource)FindResource("Img_Balance_Left");
                        break;
                }
            }
        });
        
    }

    private void OnBalanceChanged()
    {
        LogHelper.Trace("");

        // Channel -1 reads the master level. All channels are first reset to it, so the
        // attenuation below starts from a level position.
        int channel = -1; // Master.

        float[] vol;
        _sdkService.GetProperty(_audioUid, "VolumeLevelScalar", out vol, channel);

        for (channel = 0; channel < _channelCount; ++channel) {
            _sdkService.SetProperty(_audioUid, "VolumeLevelScalar", new ChannelVolume { Channel = channel, Volume = vol[0] });
        }

        // Balance on left.
        var opValue = 0f;
        // Left of centre scales the odd channels by value/10; e.g. value 4 with master 0.8 gives
        // 0.32, and value 0 mutes them.
        if (_balanceValue < BalanceTrueRange) {
            if (_balanceValue == 0) {
                vol[0] = 0;
            }
            else {
                opValue = _balanceValue / (BalanceTrueRange * 1.0f);
                vol[0] *= opValue;
            }

            for (channel = 1; channel < _channelCount; channel += 2) {
                _sdkService.SetProperty(_audioUid, "VolumeLevelScalar", new ChannelVolume { Channel = channel, Volume = vol[0] });
            }
        }
        // Balance on right.
        else if (_balanceValue > BalanceTrueRange) {
            // Right of centre scales the even channels by (20 - value)/10; e.g. value 15 with
            // master 0.8 gives 0.4, and value 20 mutes them.
            if (_balanceValue == (BalanceTrueRange + BalanceTrueRange)) {
                vol[0] = 0;
            }
            else {
                opValue = ((BalanceTrueRange + BalanceTrueRange) - _balanceValue) / (BalanceTrueRange * 1.0f);
                vol[0] *= opValue;
            }

            for (channel = 0; channel <= _channelCount - 1; channel += 2) {
                _sdkService.SetProperty(_audioUid, "VolumeLevelScalar", new ChannelVolume { Channel = channel, Volume = vol[0] });
            }
        }
    }

    public void VolMinimizeTriggered(object sender, EventArgs e)
    {
        LogHelper.Debug("");

        // Setting the slider goes through ValueChanged and BalanceValue, which restores every
        // channel to the master level. If the slider is already at 10, no event is raised and
        // nothing is written.
        Slider_Balance.Value = BalanceTrueRange;

        //do nothing (BalanceValue update balance value on SDK).
    }
    #endregion
}
