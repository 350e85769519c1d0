/*
 * Fills the about page: the application and SDK versions, a language picker and a firmware-update
 * button. Loaded also works out which firmware IC type the connected devices need. It keeps that
 * type in a field for the update button and hides the button when no device qualifies. The Apply
 * button is enabled only when the chosen language differs from the current one; applying it
 * switches the language and refreshes the main window.
 */
using static Zalrerel.FirmwareUpdateSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// Information.xaml 的互動邏輯
    /// </summary>
    public partial class Information : UserControl
    {
        private MainWindow MW => (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Set in Loaded only when a supported device is found; it is read when the firmware-update
        /// window is opened.
        /// </summary>
        private CmFirmwareIC cmFirmwareIC;
        public Information()
        {
            InitializeComponent();
            this.Name = "Information";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //appVersion
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Label_APPVersionNumber.Content = appVersion.ToString();

            //sdkVersion
            Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            // The SDK version shown is the file version of DLLs/CmVelvoniaSDK.dll beside this
            // assembly; CodeBase is a file URI, so its path is unescaped first (a "%20" becomes a
            // space). If the file has no version resource, the Version constructor throws and the
            // rest of the page does not load.
            Version sdkVersion = new Version(FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath.ToString())), "DLLs/CmVelvoniaSDK.dll")).FileVersion);
            Label_SDKVersionNumber.Content = $"{sdkVersion}";

            //Lang
            ComboBox_Lang.ItemsSource = DriverInstance.getInstance().existLanguages;
            ComboBox_Lang.DisplayMemberPath = "Value";
            ComboBox_Lang.SelectedValuePath = "Key";
            // Items are key/value pairs: the display text comes from Value, and selection is
            // matched by Key against the current language.
            ComboBox_Lang.SelectedValue = DriverInstance.getInstance().GetCurrentLang();

            //FWUpdate
            bool isSupported = false;
            List<JackDeviceInfo> deviceInfoList = DriverInstance.getInstance().GetDeviceList();
            int deviceVid = DriverInstance.getInstance().LoadFWUpdateVid();
            int devicePid = DriverInstance.getInstance().LoadFWUpdatePid();
            // A device matching the configured VID/PID takes priority and selects CM2025.
            // Otherwise the first device whose VID/PID pair is in ModelMap selects CM2206.
            if (deviceInfoList.Find(x => x.usbVendorID == deviceVid && x.usbProductID == devicePid) != null)
            {
                cmFirmwareIC = CmFirmwareIC.CFI_CM2025;
                isSupported = true;
            }
            else
            {
                foreach (var info in deviceInfoList)
                {
                    if (FirmwareUpdate.ModelMap.ContainsKey((info.usbVendorID, info.usbProductID)))
                    {
                        cmFirmwareIC = CmFirmwareIC.CFI_CM2206;
                        isSupported = true;
                        break;
                    }
                }
            }
            // Hidden rather than collapsed, so the button still keeps its layout space.
            this.Button_FWUpdate.Visibility = isSupported ? Visibility.Visible : Visibility.Hidden;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's URI to Process.Start; marking the event handled stops the Hyperlink
            // from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void ComboBox_Lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Apply is enabled only when the chosen language differs from the one currently in
            // use.
            if (this.ComboBox_Lang.SelectedValue.Equals(DriverInstance.getInstance().GetCurrentLang()))
            {
                this.Button_LangApply.IsEnabled = false;
            }
            else
            {
                this.Button_LangApply.IsEnabled = true;
            }
        }

        private void Button_LangApply_Click(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().ChangeLanguage(ComboBox_Lang.SelectedValue.ToString());
            this.Button_LangApply.IsEnabled = false;
            // The main window re-reads its strings after the driver has switched the language.
            MW.RefreshLang();
        }

        private void Button_Website_Click(object sender, RoutedEventArgs e)
        {
            Process.Start($"http://{this.Button_Website.Content}");
        }

        private void Button_FWUpdate_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            SubWindow subWindow = new SubWindow(new FirmwareUpdate(this.cmFirmwareIC), false);
            // Centres the dialog on the main window, e.g. main window Width 1000 at Left 100 with
            // a 400-wide dialog gives offset 300, so Left 400.
            double left = (Application.Current.MainWindow.Width - subWindow.Width) / 2;
            double top = (Application.Current.MainWindow.Height - subWindow.Height) / 2;
            subWindow.Left = Application.Current.MainWindow.Left + left;
            subWindow.Top = Application.Current.MainWindow.Top + top;
            subWindow.Owner = window;
            // Modal; after it closes the owning window is brought back to the front and focused.
            subWindow.ShowDialog();
            subWindow = null;
            window.Activate();
            window.Focus();
        }
    }
}
