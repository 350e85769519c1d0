using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelBattery.xaml 的互動邏輯
    /// </summary>
    public partial class PanelBattery : UserControl
    {
        private readonly Guid _hidUid;

        private Boolean isShow;

        private int _percentage;
        private int _chargingState;

        private const int bs_Discharge = 2;     /// <- battery state : Discharge
        private const int bs_Charging = 3;      /// <- battery state : Charging
        private const int bs_Full = 4;          /// <- battery state : Full
        private const int bs_Disconnected = 26;    /// <- battery state : Disconnected

        /// 使用最安全的寫法來監測Battery等級
        Timer batteryQueryTimer = null;
        private const int BatteryUpdateInterval = 5000;

        public PanelBattery(Guid hidUid)
        {
            this.InitializeComponent();

            this._hidUid = hidUid;

            if (this._hidUid != Guid.Empty)
            {
                isShow = true;
            }
            else
            {
                isShow = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isShow)
            {
                UpdateUI();
                this.resetTimerMonitorBattery(true, BatteryUpdateInterval);

                Grid_Content.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Grid_Content.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.resetTimerMonitorBattery(false, 10000);            
        }

        private void resetTimerMonitorBattery(Boolean monitor, int updateInterval = 10000)
        {
            batteryQueryTimer?.Change(-1, -1);
            batteryQueryTimer = null;

            if (monitor == true)
            {
                batteryQueryTimer = new Timer((obj) =>
                {
                    this.OnUpdateUI();

                }, this, 0, updateInterval);
            }
        }

        public void OnUpdateUI()
        {
            UpdateUI();
        }

        public void UpdateUI()
        {
            Helpers.LogHelper.Trace("");

            var battery = Driver.DriverInstance.getInstance().GetBattery(this._hidUid);

            UpdateBatteryInfo(battery.BatteryPercentage, battery.BatteryChargeStatus);
        }

        public void UpdateBatteryInfo(int percentage, int chargingState)
        {
            Helpers.LogHelper.Debug($"UpdateBattery: {_hidUid}, Percentage: {percentage}, ChargingState: 0x{chargingState:X2}");

            if (percentage == -1 && chargingState == bs_Disconnected) /// -1.這個版本的dll沒有這個功能 2.還沒有算出正確的Battery預估
            {
                Helpers.LogHelper.Debug("BatteryCenter doesn't have battery info.");

                ShowBatteryInfo(false);
                return;
            }

            if (chargingState == bs_Disconnected) /// <- battery state Disconnected
            {
                ShowBatteryInfo(false);
            }
            else
            {
                this._percentage = percentage;
                this._chargingState = chargingState;

                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.UpdateBatteryLevelImage();

                        this.Label_Battery.Content = $"{this._percentage}%";

                        if (this._chargingState == bs_Disconnected) /// <- battery state Disconnected
                        {
                            this.ShowBatteryInfo(false);
                        }
                        else
                        {
                            this.ShowBatteryInfo(true);
                        }
                    })
                );
            }

        }

        private void ShowBatteryInfo(Boolean isShow)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (isShow)
                    {
                        Img_Battery.Visibility = System.Windows.Visibility.Visible;
                        Label_Battery.Visibility = System.Windows.Visibility.Visible;

                        if (_chargingState == bs_Discharge
                            || _chargingState == bs_Full)
                        {
                            Img_Battery_State.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else if (_chargingState == bs_Charging)
                        {
                            /// <- battery state Charging
                            Img_Battery_State.Visibility = System.Windows.Visibility.Visible;
                            Img_Battery_State.Source = ((BitmapImage)this.FindResource("Img_BatteryState_Charging"));
                        }

                        Img_Battery_Disconnect.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        Img_Battery.Visibility = System.Windows.Visibility.Hidden;
                        Img_Battery_State.Visibility = System.Windows.Visibility.Hidden;
                        Label_Battery.Visibility = System.Windows.Visibility.Hidden;

                        Img_Battery_Disconnect.Visibility = System.Windows.Visibility.Visible;
                    }
                })
            );
        }

        private void UpdateBatteryLevelImage()
        {
            BitmapImage bImage = null;

            if (_percentage <= 100 && _percentage >= 75)
            {
                bImage = ((BitmapImage)this.TryFindResource("Img_BatteryLevel_100"));
            }
            else if (_percentage < 75 && _percentage >= 50)
            {
                bImage = ((BitmapImage)this.TryFindResource("Img_BatteryLevel_75"));
            }
            else if (_percentage < 50 && _percentage >= 25)
            {
                bImage = ((BitmapImage)this.TryFindResource("Img_BatteryLevel_50"));
            }
            else if (_percentage < 25 && _percentage >= 5)
            {
                bImage = ((BitmapImage)this.TryFindResource("Img_BatteryLevel_25"));
            }
            else if (_percentage < 5 && _percentage >= 0)
            {
                bImage = ((BitmapImage)this.TryFindResource("Img_BatteryLevel_00"));
            }

            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Img_Battery.Source = bImage;
                })
            );
        }
    }
}
