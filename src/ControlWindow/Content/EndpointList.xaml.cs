/*
 * Shows the audio endpoints as buttons, split into a render panel and a capture panel.
 * RefreshAllControls clears both panels on the UI thread and fetches the device list from the
 * driver singleton. It then creates one EndpointListButtonControl per device and adds each on the
 * UI thread to the panel that matches its data flow. The list is rebuilt on load and whenever the
 * hosting window calls IUsrCtrlProperty.UpdateUI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls;
using static ElmeZa.UI.ControlWindow.Content.WindowConstantDefinition;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// EndpointList.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointList : UserControl, IUsrCtrlProperty
    {
        public EndpointList()
        {
            InitializeComponent();
            this.Name = "EndpointList";
        }
        void IUsrCtrlProperty.UpdateUI()
        {
            Console.WriteLine("{0}: UpdateUI()", this.GetType().ToString());
            // Invoke is synchronous, so a caller that uses this interface method waits until the
            // list has been rebuilt.
            this.Dispatcher.Invoke(new Action(() =>
            {
                UpdateUI();
            }));
        }
        private void UpdateUI()
        {
            RefreshAllControls();
        }

        #region Initialization stage
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }
        #endregion

        public void RefreshAllControls()
        {
            // The synchronous Invoke empties both panels before any new button is added, so
            // repeated refreshes don't stack duplicates.
            Dispatcher.Invoke(new Action(() =>
            {
                StackPanel_PlaybackDevice.Children.Clear();
                StackPanel_RecordingDevice.Children.Clear();
            }));

            List<JackDeviceInfo> _JackDeviceList = DriverInstance.getInstance().GetDeviceList();
            for (int i = 0; i < _JackDeviceList.Count; i++)
            {
                EndpointListButtonControl endpointListButtonControl = new(_JackDeviceList[i]);
                // Because Invoke runs the lambda before the loop goes on, the captured loop
                // variable i still holds this iteration's value when the lambda reads it.
                Dispatcher.Invoke(new Action(() =>
                {
                    // A device whose data flow is neither render nor capture gets a button that is
                    // never placed in either panel.
                    if (_JackDeviceList[i].dataFlow == Zalrerel.VelvoniaSDK.CmDataFlow.CDF_Render)
                    {
                        StackPanel_PlaybackDevice.Children.Add(endpointListButtonControl);
                    }
                    else if (_JackDeviceList[i].dataFlow == Zalrerel.VelvoniaSDK.CmDataFlow.CDF_Capture)
                    {
                        StackPanel_RecordingDevice.Children.Add(endpointListButtonControl);
                    }
                }));
            }
        }
    }
}
