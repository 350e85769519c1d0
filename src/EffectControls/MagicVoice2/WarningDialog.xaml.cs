/*
 * Warning banner control that hides itself on close and, when an IniFileHelper is supplied,
 * records its do-not-show-again checkbox as the string true or false.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// Interaction logic for WarningDialog.xaml
    /// </summary>
    public partial class WarningDialog : UserControl
    {
        public IniFileHelper iniFile { get; set; }

        public WarningDialog()
        {
            InitializeComponent();
        }

        public void SetErrorDescText(string desc)
        {
            // The title is always set to Error, whatever the description.
            this.lblTitle.Content = "Error";
            this.lblDesc.Content = desc;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void DoNotShow_Click(object sender, RoutedEventArgs e)
        {
            string chkResult = (this.chkDoNotShowAgain.IsChecked == true) ? "true" : "false";

            // Without an ini helper, the checkbox choice is not stored.
            if (iniFile != null)
            {
                iniFile.Write("WarningDialog", chkResult, "DoNotShowAgain");
            }
        }
    }
}
