/*
 * Runs a three-step guide laid over the main window. Each left click on the overlay advances
 * stepPhase, hides every message image, and shows the background and message for the new step; a
 * click past the last step raises RequestRemoval so the owner can take the guide away. The
 * checkbox saves the user's choice to disable the guide through the driver.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// MainGuideControl.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class MainGuideControl : UserControl
    {
        public event EventHandler RequestRemoval;

        int stepPhase;
        const int stepPhaseMin = 1;
        const int stepPhaseMax = 3;
        private MainWindow MW
        {
            get
            {
                return (MainWindow)Application.Current.MainWindow;
            }

        }
        public MainGuideControl()
        {
            InitializeComponent();

            // Step 1 uses whatever images the XAML shows at start, since the switch below only
            // handles steps 2 and 3.
            stepPhase = stepPhaseMin;
        }

        private void MainGuideControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window's auto-sizing is turned off when the guide loads, and nothing in
            // this control turns it back on.
            MW.AutoSize(false);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            stepPhase += 1;
            HideAllMsg();

            switch (stepPhase)
            {
                case 2:
                    Img_Main_Guide_Bg.Source = (System.Windows.Media.ImageSource)this.TryFindResource("Img_Guide_02");
                    Img_Main_Guide_Msg04.Visibility = Visibility.Visible;
                    break;

                case 3:
                    Img_Main_Guide_Bg.Source = (System.Windows.Media.ImageSource)this.TryFindResource("Img_Guide_03");
                    Img_Main_Guide_Msg05.Visibility = Visibility.Visible;
                    break;

            }

            // For example, the third click makes stepPhase 4, which matches no case, so all
            // messages are hidden and RequestRemoval fires; if the control is not removed, every
            // later click raises it again.
            if (stepPhase > stepPhaseMax)
            {
                RequestRemoval?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HideAllMsg()
        {
            Img_Main_Guide_Msg01.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg02.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg03.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg04.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg05.Visibility = Visibility.Hidden;
        }

        private void CheckBox_DisableGuide_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = CheckBox_DisableGuide.IsChecked.Value;

            // Saved on every click, checked or not, so unchecking also stores false.
            DriverInstance.getInstance().SaveIsDisableMainGuide(isChecked);
        }
    }
}
