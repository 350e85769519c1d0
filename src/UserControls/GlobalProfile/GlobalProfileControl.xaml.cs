/*
 * Shows the driver's current profile name in a label and passes clicks on the profile button to
 * the main window's Button_GlobalProfile_Click. Refresh posts the label update to the dispatcher.
 * When the label is resized, a marquee animation is switched on if the label is wider than its
 * Canvas parent and off otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// GlobalProfileControl.xaml 的交互逻辑
    /// </summary>
    public partial class GlobalProfileControl : UserControl
    {
        public GlobalProfileControl()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            RefreshCurrentProfile();
        }

        private void GlobalProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RefreshCurrentProfile()
        {
            // BeginInvoke queues the update on the UI thread, so Refresh can be called from any
            // thread and returns before the label changes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_ProfileName.Content = DriverInstance.getInstance().CurrentProfileName;
            }));
        }

        private void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Button_GlobalProfile_Click(this, e);
        }

        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Label label = sender as Label;
            if (label.Parent is Canvas)
            {
                // For example, a label 180 wide in a Canvas 150 wide passes true and scrolls,
                // while a label 120 wide passes false.
                UIEffect.MarqueeAnimation(label.ActualWidth > (label.Parent as Canvas).Width, label);
            }
        }
    }
}
