/*
 * Lists the auto-switch templates held by the driver instance as item controls and opens a modal
 * window for adding a new template. Loading the control, closing the add dialog and an item's
 * RefreshPanel event all lead to RefreshPanel, which rebuilds the whole list from the current
 * collection rather than patching it.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls;

namespace ElmeZa.UI.ControlWindow.Content.AutoSwitch
{
    /// <summary>
    /// AutoSwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class AutoSwitchControl : UserControl
    {
        public AutoSwitchControl()
        {
            InitializeComponent();
            this.Name = nameof(AutoSwitchControl);
        }
        private void AutoSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Trace();
            RefreshPanel();
        }
        private void Button_AddAutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            Window parent = Window.GetWindow(this);

            AutoSwitchSettingControl autoSwitchSettingControl = new AutoSwitchSettingControl(new AutoSwitchTemplate(), true);
            SubWindow subWindow = new SubWindow(autoSwitchSettingControl, false);

            // Centres the dialog over the main window by offsetting it by half the size
            // difference, e.g. a 1000-wide main window and a 400-wide dialog give 300 added to the
            // main window's Left.
            double newLeft = (Application.Current.MainWindow.Width - subWindow.Width) / 2;
            double newTop = (Application.Current.MainWindow.Height - subWindow.Height) / 2;

            subWindow.Left = Application.Current.MainWindow.Left + newLeft;
            subWindow.Top = Application.Current.MainWindow.Top + newTop;
            subWindow.Owner = parent;
            // ShowDialog blocks until the dialog closes, so the RefreshPanel call below sees any
            // template the dialog added.
            subWindow.ShowDialog();
            subWindow = null;
            parent.Activate();
            parent.Focus();
            RefreshPanel();
        }
        private void RefreshPanel()
        {
            // Old item controls are dropped and new ones built from the collection, so the panel
            // always matches it in order and count.
            Panel_Apps.Children.Clear();
            foreach (AutoSwitchTemplate template in UI.Driver.DriverInstance.getInstance().AutoSwitchCollection)
            {
                AutoSwitchItemControl autoSwitchItemControl = new AutoSwitchItemControl(template);
                // Items raise RefreshPanel to ask this parent to rebuild the list, for example
                // after a template changes.
                autoSwitchItemControl.RefreshPanel += RefreshEvent;
                Panel_Apps.Children.Add(autoSwitchItemControl);
            }
        }
        private void RefreshEvent(object sender, System.EventArgs e)
            => RefreshPanel();
    }
}
