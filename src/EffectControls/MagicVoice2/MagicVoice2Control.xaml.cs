/*
 * Drives a voice-changing panel for one audio endpoint. It builds a MagicVoice2Handler for the
 * endpoint and restores the last profile, listen state, master volume and target voice from the
 * shared ini helper. The enable toggle then starts or stops recording through the handler. Each
 * target button handler sets the handler's target, updates the pitch slider and stores LastTarget;
 * the AI targets also wait behind a loading overlay until the handler reports the change done.
 * Pitch edits go to a working copy in the Settings section and are compared with the selected
 * profile's section to decide whether Save is offered, while a 100 ms timer posts the endpoint's
 * peak value to two meter sliders.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// MagicVoice2Control.xaml 的交互逻辑
    /// </summary>
    public partial class MagicVoice2Control : UserControl
    {
        /// <summary>
        /// Identifies the endpoint whose properties are read and written through the SDK service,
        /// and is handed to the handler and to the pitch estimation dialog.
        /// </summary>
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Null only until the constructor assigns it; value-changed events raised before then must
        /// check for that.
        /// </summary>
        private MagicVoice2Handler magicVoice2Handler;
        /// <summary>
        /// Shared with the warning dialog and power settings controls; holds the Settings working
        /// copy plus one section per profile name.
        /// </summary>
        private IniFileHelper iniMagicVoice2;
        /// <summary>
        /// Created only when the handler reports no error, and enabled only while the effect is
        /// switched on.
        /// </summary>
        private System.Timers.Timer timerUpdateMicMeter;


        /// <summary>
        /// Puts the panel into a disabled state: the toggle, every target button and the three
        /// grids are switched off, and the handler's last error text is both traced and shown in
        /// the warning dialog.
        /// </summary>
        private void outputErrorString()
        {
            tbMagicVoice2Enable.IsEnabled = false;
            grdAiMagicVoice.Visibility = Visibility.Hidden;
            grdPeakMeter.Visibility = Visibility.Hidden;
            grdProfile.Visibility = Visibility.Hidden;
            rbManAi.IsEnabled = false;
            rbWomanAi.IsEnabled = false;
            rbBoyAi.IsEnabled = false;
            rbGirlAi.IsEnabled = false;
            rbCartoon.IsEnabled = false;
            rbMonster.IsEnabled = false;
            rbMan.IsEnabled = false;
            rbWoman.IsEnabled = false;
            Trace.WriteLine("[CM][MagicVoice2] " + magicVoice2Handler.GetLastErrorString());
            ucWarningDialog.SetErrorDescText(magicVoice2Handler.GetLastErrorString());
            ucWarningDialog.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Names both the selected combo box item and the ini section that holds that profile's
        /// saved target and pitches, e.g. "Profile 1".
        /// </summary>
        String currentProfileName = "";

        public MagicVoice2Control(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            // Named XAML elements exist only after this call, so the ini wiring below must follow
            // it.
            InitializeComponent();

            iniMagicVoice2 = DriverInstance.getInstance().iniMagicVoice2;
            ucWarningDialog.iniFile = iniMagicVoice2;
            ucPowerSettings.iniFile = iniMagicVoice2;
            // A non-zero error code from construction disables the panel, and returning here means
            // the timer is never created and no saved state is applied.
            magicVoice2Handler = new MagicVoice2Handler(_audioUid);
            if (magicVoice2Handler.GetLastErrorCode() != 0)
            {
                outputErrorString();
                return;
            }
            // Elapsed fires on a thread-pool thread every 100 ms; the timer stays disabled until
            // the enable handler turns it on.
            this.timerUpdateMicMeter = new System.Timers.Timer(100);
            this.timerUpdateMicMeter.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedUpdateMicMeter);
            this.timerUpdateMicMeter.AutoReset = true;
            this.timerUpdateMicMeter.Enabled = false;

            updateAllControls();
        }

        /// <summary>
        /// Runs only on a user click of the enable toggle. When the handler's system check fails, a
        /// modal warning is shown unless its do-not-show box was ticked earlier; the box's state is
        /// written back after the dialog closes, so ticking it suppresses every later warning.
        /// </summary>
        private void CheckHardwarePerformance()
        {
            bool result = magicVoice2Handler.IsSysCheckResultPass();
            PowerSettingsWindow psw = new PowerSettingsWindow();
            if(!result)
            {
                if (iniMagicVoice2.ReadString("SystemWarningWindow", "", "DoNotShowAgain") != "true")
                {
                    SystemWarningWindow sww = new SystemWarningWindow();
                    sww.ShowDialog();
                    String boolstr = sww.chkDoNotShowAgain.IsChecked == true ? "true" : "false";
                    iniMagicVoice2.Write("SystemWarningWindow", boolstr, "DoNotShowAgain");
                }
            }
        }

        /// <summary>
        /// Applies persisted state in a fixed order: profile, listen box, master volume, target,
        /// then enable state. The order matters because the final call to the enable handler
        /// dispatches on the target chosen here. Always returns 0.
        /// </summary>
        int updateAllControls()
        {
            //Initial Profile
            currentProfileName = iniMagicVoice2.ReadString("LastProfileName", "", "Settings");
            if ("" != currentProfileName)
            {
                // The profile number is the second word of the name: "Profile 3" splits to
                // {"Profile","3"} and selects index 2. A name with no space falls back to index 0,
                // and a non-numeric second word throws from Convert.ToInt32.
                string[] items = currentProfileName.Split(' ');
                if (items.Length >= 2)
                {
                    comboProfile.SelectedIndex = Convert.ToInt32(items[1]) - 1;
                }
                else
                {
                    comboProfile.SelectedIndex = 0;
                }
            }
            else
            {
                comboProfile.SelectedIndex = 0;
                // Without a stored name the first profile is assumed, matching index 0.
                currentProfileName = "Profile 1";
            }
            //Initial Listen checkbox state
            if ("Checked" == iniMagicVoice2.ReadString("ListenToYourVoice", "", "Settings"))
            {
                chkListen.IsChecked = true;
            }
            else
            {
                chkListen.IsChecked = false;
            }
            // The endpoint volume scalar is scaled to the slider's percent range, so 0.734 becomes
            // 73. The update is queued through the dispatcher, and setting the slider raises its
            // value-changed handler, which writes 73 / 100 = 0.73 back to the endpoint.
            if (_sdkService.GetProperty(_audioUid, "VolumeLevelScalar", out float[] volume, new int[] { -1 }))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { slMasterVolume.Value = Math.Round((volume[0] * 100), 0); }));
            }
            //Initial target
            string lastTarget = iniMagicVoice2.ReadString("LastTarget", "", "Settings");
            MagicVoice2Target target = MagicVoice2Target.None;
            // The stored text is matched against each enum name; an empty or unknown string leaves
            // None, which selects a default below.
            foreach (MagicVoice2Target e in Enum.GetValues(typeof(MagicVoice2Target)))
            {
                if (e.ToString() == lastTarget)
                {
                    target = e;
                    break;
                }
            }
            if (target != MagicVoice2Target.None)
            {
                magicVoice2Handler.SetTarget(target);
            }
            else
            {
                // The default target is ManAi when the handler reports AI voices available,
                // otherwise Cartoon.
                if (magicVoice2Handler.IsAIMagicVoiceAvailable())
                {
                    magicVoice2Handler.SetTarget(MagicVoice2Target.ManAi);
                }
                else
                {
                    magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                }
            }

            //Initial Enable or not
            tbMagicVoice2Enable.IsChecked = magicVoice2Handler.IsEnabled();
            // A null sender marks a programmatic call, which skips the hardware check and only
            // syncs the UI and recording to the toggle's state.
            MagicVoice2Enable_Click(null, null);
            return 0;
        }

        /// <summary>
        /// Records the slider value in the Settings working copy under the current target's key,
        /// then decides whether Save is offered by comparing against the current profile's section.
        /// Save is enabled whenever the profile stored a different target. Otherwise the saved
        /// pitch (-99 when none is stored, so it never matches) is compared with the slider rounded
        /// to one decimal: saved 2.5 with slider 2.54 rounds to 2.5 and disables Save, while 2.56
        /// rounds to 2.6, differs by 0.1 and enables it.
        /// </summary>
        private void Pitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise this while XAML sets its initial value, before the constructor
            // assigns the handler.
            if (null == magicVoice2Handler) return;
            magicVoice2Handler.SetPitchValue(slPitch.Value);
            MagicVoice2Target curTarget = magicVoice2Handler.GetTarget();
            // The "0.#" format keeps at most one decimal, so 2.46 is stored as "2.5".
            iniMagicVoice2.Write(curTarget.ToString() + "PitchValueFloat", slPitch.Value.ToString("0.#"), "Settings");
            if (curTarget.ToString() != iniMagicVoice2.ReadString("LastTarget", "", currentProfileName))
            {
                btnSaveProfile.IsEnabled = true;
            }
            else
            {
                double PitchValue = -99;
                string savedPitch = iniMagicVoice2.ReadString(curTarget.ToString() + "PitchValueFloat", "", currentProfileName);
                if (savedPitch != "")
                    PitchValue = Convert.ToDouble(savedPitch);
                if (Math.Abs(PitchValue - Math.Round(slPitch.Value, 1)) < 0.05)
                    btnSaveProfile.IsEnabled = false;
                else
                    btnSaveProfile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Brings the panel in line with the toggle. When on, it shows the grids and buttons that
        /// fit AI availability and re-runs the click handler for the current target so its button,
        /// slider and ini entry are applied. It then starts the meter timer and awaits recording,
        /// with status messages routed to statusUpdate. When off, it stops the timer and recording,
        /// disables and clears every target button, and turns the effect off in the handler.
        /// </summary>
        private async void MagicVoice2Enable_Click(object sender, RoutedEventArgs e)
        {
            bool bIsAIMagicVoiceAvailable = false;
            // A "true" ForceEnableAIMagicVoice entry in Settings overrides the handler's
            // availability check.
            if (iniMagicVoice2.ReadString("ForceEnableAIMagicVoice", "", "Settings") == "true")
            {
                bIsAIMagicVoiceAvailable = true;
            }
            else
            {
                bIsAIMagicVoiceAvailable = magicVoice2Handler.IsAIMagicVoiceAvailable();
            }
            if (tbMagicVoice2Enable.IsChecked == true)
            {
                if (null != sender)
                {
                    CheckHardwarePerformance();
                }

                // Checked after the hardware check, so an error reported by the handler stops the
                // enable path and shows the warning instead of starting recording.
                if (magicVoice2Handler.GetLastErrorCode() != 0)
                {
                    outputErrorString();
                    return;
                }

                if (!bIsAIMagicVoiceAvailable)
                {
                    grdPeakMeter.Visibility = Visibility.Visible;
                    grdAiMagicVoice.Visibility = Visibility.Hidden;
                    grdProfile.Visibility = Visibility.Hidden;
                    rbManAi.IsEnabled = false;
                    rbWomanAi.IsEnabled = false;
                    rbBoyAi.IsEnabled = false;
                    rbGirlAi.IsEnabled = false;
                    rbCartoon.IsEnabled = true;
                    rbMonster.IsEnabled = true;
                    rbMan.IsEnabled = true;
                    rbWoman.IsEnabled = true;
                    // When AI voices are unavailable, an AI target is redirected to Cartoon here.
                    if (MagicVoice2Target.ManAi == magicVoice2Handler.GetTarget() || MagicVoice2Target.WomanAi == magicVoice2Handler.GetTarget() ||
                        MagicVoice2Target.BoyAi == magicVoice2Handler.GetTarget() || MagicVoice2Target.GirlAi == magicVoice2Handler.GetTarget())
                    {
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                    }
                }
                else
                {
                    grdAiMagicVoice.Visibility = Visibility.Visible;
                    grdPeakMeter.Visibility = Visibility.Visible;
                    grdProfile.Visibility = Visibility.Visible;
                    rbManAi.IsEnabled = true;
                    rbWomanAi.IsEnabled = true;
                    rbBoyAi.IsEnabled = true;
                    rbGirlAi.IsEnabled = true;
                    rbCartoon.IsEnabled = true;
                    rbMonster.IsEnabled = true;
                    rbMan.IsEnabled = true;
                    rbWoman.IsEnabled = true;
                }
                // The click handlers are called with null arguments and use only their own named
                // controls, so this re-applies the target without a real click. No case handles
                // None, so no button is checked for it.
                switch (magicVoice2Handler.GetTarget())
                {
                    case MagicVoice2Target.ManAi:
                        {
                            ManAi_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.WomanAi:
                        {
                            WomanAi_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.BoyAi:
                        {
                            BoyAi_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.GirlAi:
                        {
                            GirlAi_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.Cartoon:
                        {
                            Cartoon_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.Monster:
                        {
                            Monster_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.Man:
                        {
                            Man_Click(null, null);
                            break;
                        }
                    case MagicVoice2Target.Woman:
                        {
                            Woman_Click(null, null);
                            break;
                        }
                }
                // The timer and listen flag are set before the await, so the meter and listening
                // follow recording as soon as it starts.
                this.timerUpdateMicMeter.Enabled = true;
                SoundRecorder.IsListenToMic = chkListen.IsChecked == true;
                await magicVoice2Handler.StartRecording(new Progress<string>(statusUpdate));
            }
            else
            {
                // A warning left open from an earlier error is dismissed when the effect is turned
                // off.
                if (ucWarningDialog.Visibility == Visibility.Visible)
                {
                    ucWarningDialog.Visibility = Visibility.Hidden;
                }
                this.timerUpdateMicMeter.Enabled = false;
                magicVoice2Handler.StopRecording();
                grdAiMagicVoice.Visibility = Visibility.Hidden;
                grdPeakMeter.Visibility = Visibility.Hidden;
                grdProfile.Visibility = Visibility.Hidden;
                rbManAi.IsEnabled = false;
                rbWomanAi.IsEnabled = false;
                rbBoyAi.IsEnabled = false;
                rbGirlAi.IsEnabled = false;
                rbCartoon.IsEnabled = false;
                rbMonster.IsEnabled = false;
                rbMan.IsEnabled = false;
                rbWoman.IsEnabled = false;

                rbManAi.IsChecked = false;
                rbWomanAi.IsChecked = false;
                rbBoyAi.IsChecked = false;
                rbGirlAi.IsChecked = false;
                rbCartoon.IsChecked = false;
                rbMonster.IsChecked = false;
                rbMan.IsChecked = false;
                rbWoman.IsChecked = false;
                magicVoice2Handler.SetEnable(false);
            }
        }

        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The AI pitch grid and the profile grid are editable only for AI targets. Enabling them
        /// re-runs the pitch handler, so the Save button reflects the new target against the
        /// current profile.
        /// </summary>
        private void EnableAiMagicVoiceControls(bool enable)
        {
            grdAiMagicVoice.IsEnabled = enable;
            grdProfile.IsEnabled = enable;
            if (enable)
            {
                Pitch_ValueChanged(null, null);
            }
        }

        /// <summary>
        /// Non-AI targets share one pattern: check the button, set and enable the target, reset
        /// pitch to 0 and lock the AI grids. The target is set before the slider changes, so the
        /// value-changed handler, if it fires, records 0 under this target's key. LastTarget in
        /// Settings is then updated for the next start.
        /// </summary>
        private void Monster_Click(object sender, RoutedEventArgs e)
        {
            rbMonster.IsChecked = true;
            magicVoice2Handler.SetTarget(MagicVoice2Target.Monster);
            magicVoice2Handler.SetEnable(true);
            slPitch.Value = 0;
            EnableAiMagicVoiceControls(false);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
        }

        /// <summary>
        /// Same steps as Monster_Click with the Cartoon target; Cartoon is also the target used
        /// when AI voices are unavailable.
        /// </summary>
        private void Cartoon_Click(object sender, RoutedEventArgs e)
        {
            rbCartoon.IsChecked = true;
            magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
            magicVoice2Handler.SetEnable(true);
            slPitch.Value = 0;
            EnableAiMagicVoiceControls(false);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
        }

        private void Man_Click(object sender, RoutedEventArgs e)
        {
            rbMan.IsChecked = true;
            magicVoice2Handler.SetTarget(MagicVoice2Target.Man);
            magicVoice2Handler.SetEnable(true);
            slPitch.Value = 0;
            EnableAiMagicVoiceControls(false);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
        }

        private void Woman_Click(object sender, RoutedEventArgs e)
        {
            rbWoman.IsChecked = true;
            magicVoice2Handler.SetTarget(MagicVoice2Target.Woman);
            magicVoice2Handler.SetEnable(true);
            slPitch.Value = 0;
            EnableAiMagicVoiceControls(false);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
        }
        /// <summary>
        /// Shows the loading overlay while a background task waits for the target change. A result
        /// of -1 skips waiting. A result of 0 polls IsChangeTargetDone once per second up to 5
        /// times: done on the third check hides the overlay after about 3 s, never done after about
        /// 5 s. Any other result sleeps once for 1 s, because the do-while body runs before its
        /// condition. The sleeps run inside Task.Run so the UI thread stays free, and the await
        /// resumes on the UI thread to hide the overlay.
        /// </summary>
        public async Task ShowProcessingOverlay(int setTargetResult)
        {
            LoadingOverlay.Visibility = Visibility.Visible;
            await Task.Run(() =>
            {
                if (-1 == setTargetResult)
                {
                    return;
                }
                bool bTargetChanged = false;
                int retryCount = 0;
                int maxRetryCount = 5; //wait up to 5 seconds
                do
                {
                    System.Threading.Thread.Sleep(1000);
                    bTargetChanged = magicVoice2Handler.IsChangeTargetDone();
                    retryCount++;
                } while ((0 == setTargetResult) && (false == bTargetChanged) && (retryCount < maxRetryCount));
            });
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// AI targets share one pattern, and the target is set first so its result can drive the
        /// overlay wait. The pitch comes from the Settings working copy, else from the current
        /// profile's section, else from the handler's default for this target. Setting the slider
        /// then rewrites the working copy under the new target through the value-changed handler.
        /// Enabling the AI controls refreshes the Save button before LastTarget is stored and the
        /// overlay waits.
        /// </summary>
        private async void ManAi_Click(object sender, RoutedEventArgs e)
        {
            int retTC = 0;//indicate SetTarget is success or not
            rbManAi.IsChecked = true;
            retTC = magicVoice2Handler.SetTarget(MagicVoice2Target.ManAi);
            String pitchValue = iniMagicVoice2.ReadString("ManAiPitchValueFloat", "", "Settings");
            if ("" == pitchValue)
            {
                pitchValue = iniMagicVoice2.ReadString("ManAiPitchValueFloat", "", currentProfileName);
            }
            if (pitchValue != "")
            {
                slPitch.Value = Convert.ToDouble(pitchValue);
            }
            else
            {
                slPitch.Value = magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(MagicVoice2Target.ManAi);
            }
            magicVoice2Handler.SetEnable(true);
            EnableAiMagicVoiceControls(true);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
            await ShowProcessingOverlay(retTC);
        }

        /// <summary>
        /// Same steps as ManAi_Click for WomanAi, using its own pitch key and default.
        /// </summary>
        private async void WomanAi_Click(object sender, RoutedEventArgs e)
        {
            int retTC = 0;//indicate SetTarget is success or not
            rbWomanAi.IsChecked = true;
            retTC = magicVoice2Handler.SetTarget(MagicVoice2Target.WomanAi);
            String pitchValue = iniMagicVoice2.ReadString("WomanAiPitchValueFloat", "", "Settings");
            if ("" == pitchValue)
            {
                pitchValue = iniMagicVoice2.ReadString("WomanAiPitchValueFloat", "", currentProfileName);
            }
            if (pitchValue != "")
            {
                slPitch.Value = Convert.ToDouble(pitchValue);
            }
            else
            {
                slPitch.Value = magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(MagicVoice2Target.WomanAi);
            }
            magicVoice2Handler.SetEnable(true);
            EnableAiMagicVoiceControls(true);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
            await ShowProcessingOverlay(retTC);
        }

        /// <summary>
        /// Same steps as ManAi_Click for BoyAi, using its own pitch key and default.
        /// </summary>
        private async void BoyAi_Click(object sender, RoutedEventArgs e)
        {
            int retTC = 0;//indicate SetTarget is success or not
            rbBoyAi.IsChecked = true;
            retTC = magicVoice2Handler.SetTarget(MagicVoice2Target.BoyAi);
            String pitchValue = iniMagicVoice2.ReadString("BoyAiPitchValueFloat", "", "Settings");
            if ("" == pitchValue)
            {
                pitchValue = iniMagicVoice2.ReadString("BoyAiPitchValueFloat", "", currentProfileName);
            }
            if (pitchValue != "")
            {
                slPitch.Value = Convert.ToDouble(pitchValue);
            }
            else
            {
                slPitch.Value = magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(MagicVoice2Target.BoyAi);
            }
            magicVoice2Handler.SetEnable(true);
            EnableAiMagicVoiceControls(true);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
            await ShowProcessingOverlay(retTC);
        }

        /// <summary>
        /// Same steps as ManAi_Click for GirlAi, using its own pitch key and default.
        /// </summary>
        private async void GirlAi_Click(object sender, RoutedEventArgs e)
        {
            int retTC = 0;//indicate SetTarget is success or not
            rbGirlAi.IsChecked = true;
            retTC = magicVoice2Handler.SetTarget(MagicVoice2Target.GirlAi);
            String pitchValue = iniMagicVoice2.ReadString("GirlAiPitchValueFloat", "", "Settings");
            if ("" == pitchValue)
            {
                pitchValue = iniMagicVoice2.ReadString("GirlAiPitchValueFloat", "", currentProfileName);
            }
            if (pitchValue != "")
            {
                slPitch.Value = Convert.ToDouble(pitchValue);
            }
            else
            {
                slPitch.Value = magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(MagicVoice2Target.GirlAi);
            }
            magicVoice2Handler.SetEnable(true);
            EnableAiMagicVoiceControls(true);
            iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), "Settings");
            await ShowProcessingOverlay(retTC);
        }


        /// <summary>
        /// Switches to the profile picked in the combo box. The item's text becomes
        /// currentProfileName and is stored as LastProfileName, then the profile's stored
        /// LastTarget is re-applied. For AI targets, the profile's saved pitch is first copied into
        /// the Settings working copy, because the AI click handlers read that copy before the
        /// profile section. When the profile stored no recognised target, only the name changes.
        /// </summary>
        private void Profile_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox curComboBox = sender as ComboBox;
            ComboBoxItem curItem = curComboBox.SelectedItem as ComboBoxItem;
            string sProfileSelected = curItem.Content as string;
            this.currentProfileName = sProfileSelected;
            this.iniMagicVoice2.Write("LastProfileName", this.currentProfileName, "Settings");
            String selectedTarget = this.iniMagicVoice2.ReadString("LastTarget", "", this.currentProfileName);
            if ("ManAi" == selectedTarget)
            {
                string pitchValue = iniMagicVoice2.ReadString("ManAiPitchValueFloat", "", currentProfileName);
                if ("" != pitchValue)
                {
                    iniMagicVoice2.Write("ManAiPitchValueFloat", pitchValue, "Settings");
                }
                ManAi_Click(null, null);
            }
            else if ("WomanAi" == selectedTarget)
            {
                string pitchValue = iniMagicVoice2.ReadString("WomanAiPitchValueFloat", "", currentProfileName);
                if ("" != pitchValue)
                {
                    iniMagicVoice2.Write("WomanAiPitchValueFloat", pitchValue, "Settings");
                }
                WomanAi_Click(null, null);
            }

            if ("BoyAi" == selectedTarget)
            {
                string pitchValue = iniMagicVoice2.ReadString("BoyAiPitchValueFloat", "", currentProfileName);
                if ("" != pitchValue)
                {
                    iniMagicVoice2.Write("BoyAiPitchValueFloat", pitchValue, "Settings");
                }
                BoyAi_Click(null, null);
            }
            else if ("GirlAi" == selectedTarget)
            {
                string pitchValue = iniMagicVoice2.ReadString("GirlAiPitchValueFloat", "", currentProfileName);
                if ("" != pitchValue)
                {
                    iniMagicVoice2.Write("GirlAiPitchValueFloat", pitchValue, "Settings");
                }
                GirlAi_Click(null, null);
            }
            else if ("Cartoon" == selectedTarget)
            {
                magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                Cartoon_Click(null, null);
            }
            else if ("Monster" == selectedTarget)
            {
                magicVoice2Handler.SetTarget(MagicVoice2Target.Monster);
                Monster_Click(null, null);
            }
            else if ("Man" == selectedTarget)
            {
                magicVoice2Handler.SetTarget(MagicVoice2Target.Man);
                Man_Click(null, null);
            }
            else if ("Woman" == selectedTarget)
            {
                magicVoice2Handler.SetTarget(MagicVoice2Target.Woman);
                Woman_Click(null, null);
            }
        }

        /// <summary>
        /// Blanks the pitch entry of every AI target in the current profile and clears the
        /// handler's pitch estimation. It then moves the slider to the handler's default for the
        /// current target, and that change writes the default into the Settings working copy and
        /// re-evaluates Save.
        /// </summary>
        private void ResetProfile_Click(object sender, RoutedEventArgs e)
        {
            foreach (MagicVoice2Target target in Enum.GetValues(typeof(MagicVoice2Target)))
            {
                if (isAiTarget(target))
                {
                    this.iniMagicVoice2.Write(target.ToString() + "PitchValueFloat", "", this.currentProfileName);
                }
            }
            magicVoice2Handler.ClearPitchEstimationResult();
            slPitch.Value = magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(magicVoice2Handler.GetTarget());
        }
        /// <summary>
        /// Stores the current target as the profile's LastTarget and, for AI targets only, the
        /// slider pitch with one decimal. The profile then matches the UI, so Save stays disabled
        /// until the next change.
        /// </summary>
        private void SaveProfile_Click(object sender, RoutedEventArgs e)
        {
            MagicVoice2Target curTarget = magicVoice2Handler.GetTarget();
            this.iniMagicVoice2.Write("LastTarget", magicVoice2Handler.GetTarget().ToString(), currentProfileName);
            if (isAiTarget(curTarget))
            this.iniMagicVoice2.Write(curTarget.ToString() + "PitchValueFloat",
                slPitch.Value.ToString("0.#"), currentProfileName);
            btnSaveProfile.IsEnabled = false;
        }
        /// <summary>
        /// A Progress&lt;string&gt; created on the UI thread posts these callbacks back to it.
        /// Messages tagged [NoLine] or [AudioData] are dropped, and the rest are traced with a
        /// prefix.
        /// </summary>
        private void statusUpdate(string updateMsg)
        {
            if (!updateMsg.Contains("[NoLine]")
                && !updateMsg.Contains("[AudioData]"))
                Trace.WriteLine("[CM][MagicVoice2Control]" + updateMsg);
        }

        /// <summary>
        /// Applies the listen choice to recording immediately and persists it as "Checked" or
        /// "Unchecked", the two strings that updateAllControls reads back.
        /// </summary>
        private void Btn_Listen_Click(object sender, RoutedEventArgs e)
        {
            SoundRecorder.IsListenToMic = this.chkListen.IsChecked == true ? true : false;
            if (null != this.iniMagicVoice2)
            {
                string listenLabel = this.chkListen.IsChecked == true ? "Checked" : "Unchecked";
                this.iniMagicVoice2.Write("ListenToYourVoice", listenLabel, "Settings");
            }
        }
        /// <summary>
        /// Treats the enum as bit flags: a target counts as AI when it shares any bit with ManAi.
        /// </summary>
        private bool isAiTarget(MagicVoice2Target target)
        {
            return (target & MagicVoice2Target.ManAi) != 0;
        }

        /// <summary>
        /// Recording is stopped and any earlier estimation cleared before the modal estimation
        /// dialog runs for this endpoint. If the handler reports the estimation done, each AI
        /// target's default pitch is read from the handler and written to the current profile with
        /// one decimal. The value matching the current target is put on the slider. Recording
        /// restarts afterwards whether or not the estimation finished.
        /// </summary>
        private async void PitchEstimation_Click(object sender, RoutedEventArgs e)
        {
            this.magicVoice2Handler.StopRecording();
            double pitchValue;
            this.magicVoice2Handler.ClearPitchEstimationResult();
            PitchEstimation pew = new PitchEstimation(this.magicVoice2Handler, _audioUid);
            pew.ShowDialog();
            if (this.magicVoice2Handler.IsPitchEstimationDone())
            {
                pitchValue = 0;
                foreach (MagicVoice2Target target in Enum.GetValues(typeof(MagicVoice2Target)))
                {
                    if(isAiTarget(target))
                    {
                        pitchValue = this.magicVoice2Handler.GetDefaultAIMagicVoicePitchValue(target);
                        this.iniMagicVoice2.Write(target.ToString() + "PitchValueFloat", pitchValue.ToString("0.#"), currentProfileName);
                    }
                    if (target == this.magicVoice2Handler.GetTarget())
                    {
                        slPitch.Value = pitchValue;
                    }

                }
            }
            // The listen flag is re-applied from the check box before recording restarts.
            SoundRecorder.IsListenToMic = this.chkListen.IsChecked == true ? true : false;
            await this.magicVoice2Handler.StartRecording(new Progress<string>(statusUpdate));
        }

        /// <summary>
        /// Runs on a timer thread; the peak value is read here, and UpdatePeakMeterValue marshals
        /// the slider update to the UI thread.
        /// </summary>
        void OnTimedUpdateMicMeter(Object source, System.Timers.ElapsedEventArgs e)
        {
            _sdkService.GetProperty(_audioUid, "PeakValue", out float[] volume, new int[] { -1 });
            UpdatePeakMeterValue(volume[0]);
        }

        /// <summary>
        /// Both meter sliders get the same value, scaled to percent, so a peak of 0.42 shows as 42.
        /// BeginInvoke queues the update without blocking the calling thread.
        /// </summary>
        public void UpdatePeakMeterValue(float MasterValue)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Slider_PeakMeter_L.Value = (double)MasterValue * 100;
                this.Slider_PeakMeter_R.Value = (double)MasterValue * 100;
            }));
        }

        private void MagicVoice2_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void MagicVoice2_Unloaded(object sender, RoutedEventArgs e)
        {
            // Recording and the meter timer are stopped when the control leaves the visual tree.
            // The handler is null-checked because Unloaded can occur without a handler being set,
            // and the timer because a handler error leaves it unmade.
            if (magicVoice2Handler != null)
            {
                magicVoice2Handler.StopRecording();
            }
            if (this.timerUpdateMicMeter != null)
            {
                this.timerUpdateMicMeter.Enabled = false;
            }
        }

        /// <summary>
        /// Converts the slider's percent back to the 0–1 scalar form read in updateAllControls,
        /// e.g. 73 becomes 0.73, and writes it with the same -1 channel argument that the read
        /// used.
        /// </summary>
        private void Slider_MasterVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            float newVolume = (float)e.NewValue / 100;
            _sdkService.SetProperty(_audioUid, "VolumeLevelScalar", new ChannelVolume { Channel = -1, Volume = newVolume});
        }
    }
}
