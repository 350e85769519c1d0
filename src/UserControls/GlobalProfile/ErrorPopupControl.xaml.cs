/*
 * Shows an error message in a popup: callers set ErrorMsg and then call RefreshMsg, which copies
 * it to the label through the dispatcher.
 */
using System;
using System.Windows.Controls;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ErrorPopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorPopupControl : UserControl
    {
        /// <summary>
        /// A plain field, so setting it alone changes nothing on screen.
        /// </summary>
        public string ErrorMsg;

        public ErrorPopupControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void RefreshMsg()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_AddError.Content = ErrorMsg;
            }));
        }
    }
}
