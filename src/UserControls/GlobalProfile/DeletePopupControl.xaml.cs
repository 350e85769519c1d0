/*
 * Asks the user to confirm a deletion and reports the answer through Confirmed, true for OK and
 * false for Cancel; the control does not close itself, so the subscriber must act on the answer
 * and remove it.
 */
using System.Windows.Controls;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// DeletePopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class DeletePopupControl : UserControl
    {
        public event System.EventHandler<bool> Confirmed;

        public DeletePopupControl()
        {
            InitializeComponent();
        }

        private void Button_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, true);
        }

        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, false);
        }
    }
}
