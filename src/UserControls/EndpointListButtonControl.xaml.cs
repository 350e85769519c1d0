/*
 * Shows one jack device's display names with a checkbox that adds or removes its endpoint console
 * in the main window. The starting state comes from the console's isShow, read once when the
 * control is built, and each click passes the new state and the endpoint UID to
 * MainWindow.ShowDevice.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver;
using ElmeZa.UI.UserControls.EndpointControl;
using ElmeZa.UI.ControlWindow.Content.AutoSwitch;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.ControlWindow;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// EndpointListButtonControl.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointListButtonControl : UserControl
    {
        JackDeviceInfo _devInfo;

        public string displayName { get; set; }
        public string controllerDisplayName { get; set; }
        public bool IsAdded { get; set; }
        public EndpointListButtonControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            DataContext = this;
            Margin = new Thickness(5);

            _devInfo = devInfo;
            displayName = devInfo.displayName;
            controllerDisplayName = devInfo.controllerDisplayName;
            // The main window must already be a MainWindow when this control is constructed; if it
            // has no console for this UID, IsAdded stays false.
            EndpointConsole epConsole = MW.GetEndpointConsole(_devInfo.audEndptUID);
            if (epConsole != null) {
                IsAdded = epConsole.isShow;
            }
        }

        /// <summary>
        /// Looked up on every use by casting Application.Current.MainWindow, not cached.
        /// </summary>
        private MainWindow MW
        {
            get
            {
                return (MainWindow)Application.Current.MainWindow;
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_IsAdded_Click(object sender, RoutedEventArgs e)
        {
            // Checked shows the device and unchecked hides it, both keyed by the same endpoint
            // UID.
            if(CheckBox_IsAdded.IsChecked.Value)
            {
                MW.ShowDevice(true, _devInfo.audEndptUID);
            }    
            else
            {
                MW.ShowDevice(false, _devInfo.audEndptUID);
            }
        }




    }
}
