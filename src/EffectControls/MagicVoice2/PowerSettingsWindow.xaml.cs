/*
 * A panel that checks whether the machine runs on AC power with the maximum-performance power
 * plan, hides itself on Close, and saves the "do not show again" choice to an INI file when one
 * has been assigned.
 */
using ElmeZa.UI.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    public partial class PowerSettingsWindow : UserControl
    {
        public IniFileHelper iniFile { get; set; }
        public PowerSettingsWindow()
        {
            InitializeComponent();

            PowerManagerHelper powerManagerHelper = new PowerManagerHelper();
        }

        public bool IsPowerSettingCorrect() //Best performance 
        {
            PowerManagerHelper powerManagerHelper = new PowerManagerHelper();

            byte ACLineStatus = 0;
            byte BatteryFlag = 0;

            powerManagerHelper.GetSystemPowerStatus(ref ACLineStatus, ref BatteryFlag);

            // Any nonzero AC line status counts as plugged in.
            bool isAcLine = (ACLineStatus != 0);
            bool isPerformance = powerManagerHelper.IsCurrentPlanMaximumPerformance();
            if (isAcLine==false)
            {
                System.Diagnostics.Trace.WriteLine($"[CM] IsPowerSettingCorrect() ==> AC is Not Plugged in.");
            }
            if (isPerformance == false)
            {
                System.Diagnostics.Trace.WriteLine($"[CM] IsPowerSettingCorrect() ==> Power Plan is Not best performance.");
            }
            // Both conditions must hold; each failing one is traced first.
            return (isAcLine && isPerformance);
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than removed, so the same control can be shown again.
            this.Visibility = Visibility.Hidden;
        }

        private void DoNotShow_Click(object sender, RoutedEventArgs e)
        {
            string setValue = (chkDoNotShowAgain.IsChecked == true) ? "true" : "false";
            // Without an INI file assigned, the choice is not saved.
            if (iniFile != null)
            {
                iniFile.Write("PowerSettingsWindow", setValue, "DoNotShowAgain");
            }
        }
    }
}
