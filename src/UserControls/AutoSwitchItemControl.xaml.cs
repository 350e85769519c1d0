/*
 * Shows one auto-switch entry built from an AutoSwitchTemplate, exposing its widget and profile
 * names for binding, loading its icon when the control loads, and letting the user open its
 * settings dialog or delete it. Both the settings path and the delete path end by raising
 * RefreshPanel, so whatever container subscribed can rebuild its list after the change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content.AutoSwitch;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// AutoSwitchItemControl.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class AutoSwitchItemControl : UserControl
    {
        private readonly AutoSwitchTemplate _template;

        public string widgetName { get; set; }
        public string bindingProfileName { get; set; }

        public AutoSwitchItemControl(AutoSwitchTemplate template)
        {
            InitializeComponent();

            // The XAML binds to this control itself, and the two name properties are plain
            // auto-properties with no change notification, so they are copied from the template
            // once here.
            DataContext = this;
            _template = template;
            widgetName = template.widgetName;
            bindingProfileName = template.bindingProfileName;
        }

        private void AutoSwitchItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 載入應用程式 Icon
            string iconPath = DriverInstance.getInstance().LoadAutoSwitchIcon(_template.icon);

            // The icon is optional: when the path returned by the driver does not exist on disk,
            // the image keeps whatever source the XAML gave it.
            if (File.Exists(iconPath))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole file during EndInit so the file is not held open, and
                // IgnoreImageCache makes a replaced file at the same path be read again instead of
                // served from the cache; Freeze then makes the bitmap read-only.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmapImage.UriSource = new Uri(iconPath, UriKind.Absolute);
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                
                Image_AppIcon.Source = bitmapImage;
            }
        }

        // The widget control event handler should be bound by the wrapper control 
        // when this widget control is added to parent container
        public event EventHandler RefreshPanel;
        
        private void Button_AutoSwitchSetting_Click(object sender, RoutedEventArgs e)
        {
            Window OwnerWindow = Window.GetWindow(this);

            SubWindow subWindow = new SubWindow(new AutoSwitchSettingControl(_template, false), false);

            // 調整視窗位置到MainWindow的正中間
            double backgroundWidth = Application.Current.MainWindow.Width;
            double backgroundHeight = Application.Current.MainWindow.Height;
            // The dialog is centered on the main window's outer bounds: for a 1200 by 800 main
            // window at (100, 50) and a 600 by 400 dialog, left is 100 + 300 = 400 and top is 50 +
            // 200 = 250.
            double top = (backgroundHeight - subWindow.Height) / 2;
            double left = (backgroundWidth - subWindow.Width) / 2;
            subWindow.Left = Application.Current.MainWindow.Left + left;
            subWindow.Top = Application.Current.MainWindow.Top + top;

            subWindow.Owner = OwnerWindow;
            // ShowDialog blocks until the dialog closes, so the owner is reactivated and
            // RefreshPanel is raised only after the user is done with the settings.
            subWindow.ShowDialog();
            subWindow = null;

            OwnerWindow.Activate();
            OwnerWindow.Focus();

            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // There is no confirmation step here; the parent is told through RefreshPanel so its
            // list can be rebuilt without this entry.
            DriverInstance.getInstance().DeleteAutoSwitchConfig(_template);
            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }
    }
}
