/*
 * Steps the user through a six-step head-tracking tutorial in a separate window while highlighting
 * parts of the shared HeadTrackingGuideControl. The stepPhase field drives the whole window: the
 * Next and Prev handlers move it, then OnPhaseChange picks the image, the overlay highlights, the
 * text resource and the test-sound state for that step. Step 1 keeps Next disabled until the
 * orientation switch is on. That state is read from the device on load and is later pushed in by
 * HeadTrackingControl through isEnableHeadTrackingPressed and CheckStepState. A looping test sound
 * plays only on step 5, and the overlay is hidden when the window is closed or unloaded.
 */
using NAudio.CoreAudioApi;
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using System.Windows.Media;
using System.IO.Pipes;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Helpers;
using System.IO;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    /// <summary>
    /// Interaction logic for GuideWindow.xaml
    /// </summary>
    public partial class GuideWindow : Window
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Current step, kept within 1..6 while the window is open; Next raises it to 7 only to
        /// close the window.
        /// </summary>
        private int stepPhase;
        private const int stepPhaseMin = 1;
        private const int stepPhaseMax = 6;

        /// <summary>
        /// Whether the orientation switch is on; set on load from the device and afterwards by
        /// HeadTrackingControl, and read only by CheckStepState.
        /// </summary>
        public bool isEnableHeadTrackingPressed { get; set; }

        /// <summary>
        /// Overlay passed in by the caller; this window only toggles its visibility and highlights
        /// and never creates it.
        /// </summary>
        private HeadTrackingGuideControl htGuide;
        private MediaPlayer mediaPlayer;

        public GuideWindow(HeadTrackingGuideControl guide, Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            InitializeComponent();

            htGuide = guide;
            stepPhase = stepPhaseMin;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the switch state is read, so step 1 first disables Next; CheckStepState
            // below re-enables it if the switch is already on.
            OnPhaseChange(this.stepPhase);

            htGuide.Visibility = Visibility.Visible;

            int enableStatus_HT = 1;
            // Reads the device's orientation switch so the user need not toggle it again when it
            // is already enabled.
            _sdkService.GetProperty(this._audioUid, "HeadTracking_Orientation_Enable", out enableStatus_HT);
            this.isEnableHeadTrackingPressed = enableStatus_HT == 1;

            CheckStepState();
            InitTestSound();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closing by the title bar's button hides the highlights too.
            htGuide.Visibility = Visibility.Hidden;
            mediaPlayer?.Stop();
            mediaPlayer?.Close();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            htGuide.Visibility = Visibility.Hidden;
            this.Close();
        }


        private void Button_StepNext_Click(object sender, RoutedEventArgs e)
        {
            if (stepPhase <= stepPhaseMax)
            {
                stepPhase++;
            }

            if (stepPhase > stepPhaseMin)
            {
                Button_Prev.IsEnabled = true;
            }

            // Reaching step 6 turns Next into a Finish button; pressing it there moves to 7, which
            // closes the window below.
            if (stepPhase == stepPhaseMax)
            {
                Button_Next.Style = (Style)this.FindResource("Button_StepFinish_Style");
            }
            if (stepPhase == (stepPhaseMax + 1))
            {
                Button_Close_Click(null, null);
            }

            // Still runs after a close from step 7: no case matches, so all highlights are hidden
            // and the step text is left unchanged.
            OnPhaseChange(stepPhase);
        }

        private void Button_StepPrev_Click(object sender, RoutedEventArgs e)
        {
            if (stepPhase > stepPhaseMin)
            {
                stepPhase--;
            }

            // Coming back from 6 to 5 restores the plain Next style that was replaced when step 6
            // was reached.
            if (stepPhase == stepPhaseMax-1)
            {
                Button_Next.Style = (Style)this.FindResource("Button_StepNext_Style");
            }

            if (stepPhase == stepPhaseMin)
            {
                Button_Prev.IsEnabled = false;
            }

            OnPhaseChange(stepPhase);
        }

        private void OnPhaseChange(int step)
        {
            label_Step.Content = step.ToString();
            bool isSwitch = false;
            bool isFrame = false;
            bool isReCenter = false;
            bool isWave = false;

            // Steps 4 and 5 share the Img_Step04 picture; 5 adds the wave highlight and starts the
            // test sound, while 4 and 6 stop it, so leaving step 5 in either direction silences
            // it.
            switch (step)
            {
                case 1:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step01");
                    isSwitch = true;
                    isFrame = false;
                    isReCenter = false;
                    isWave = false;
                    // Disabled on every entry to step 1, including via Prev; CheckStepState at the
                    // end turns it back on if the switch is already on.
                    Button_Next.IsEnabled = false;
                    break;
                case 2:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step02");
                    isSwitch = false;
                    isFrame = false;
                    isReCenter = true;
                    isWave = false;

                    // Recentres head tracking each time step 2 is entered, from either direction.
                    DriverInstance.getInstance().HeadTrackingReset();
                    break;
                case 3:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step03");
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = false;
                    break;
                case 4:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step04");
                    Label_Playing.Visibility = Visibility.Hidden;
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = false;

                    mediaPlayer?.Stop();
                    break;
                case 5:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step04");
                    Label_Playing.Visibility = Visibility.Visible;
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = true;

                    mediaPlayer?.Play();
                    break;
                case 6:
                    Img_Guide.Source = (ImageSource)this.FindResource("Img_Step05");
                    Label_Playing.Visibility = Visibility.Hidden;
                    isSwitch = false;
                    isFrame = false;
                    isReCenter = false;
                    isWave = false;

                    mediaPlayer?.Stop();
                    break;
            }

            CheckStepState();

            SetParameterToGuide(isSwitch, isFrame, isReCenter, isWave);
            if (stepPhaseMin <= step && step <= stepPhaseMax)
            {
                // The text comes from resources keyed by step, e.g. step 3 reads Text_Step_3.
                this.TextBlock_Content.Text = this.FindResource("Text_Step_" + step.ToString()).ToString();
            }
        }

        private void SetParameterToGuide(bool isSwitch, bool isFrame, bool isReCenter, bool isWave)
        {
            htGuide.Rect_Switch.Visibility = isSwitch ? Visibility.Visible : Visibility.Hidden;
            htGuide.Rect_Frame.Visibility = isFrame ? Visibility.Visible : Visibility.Hidden;
            htGuide.Rect_ReCenter.Visibility = isReCenter ? Visibility.Visible : Visibility.Hidden;
            htGuide.Img_Wave.Visibility = isWave ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only ever enables Next, and only on step 1; turning the switch off later does not
        /// disable it again.
        /// </summary>
        public void CheckStepState()
        {
            if ((stepPhase == stepPhaseMin)
                && isEnableHeadTrackingPressed)
            {
                Button_Next.IsEnabled = true;
            }
        }

        private void InitTestSound()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            // The file name comes from the driver and is looked up under
            // Resources\Sound\HeadTracking in the application folder; when the file is absent
            // mediaPlayer stays null, every ?. call on it is skipped, and the guide runs silently.
            string fullPath = System.IO.Path.Combine(basePath, @"Resources\Sound\HeadTracking\",
                DriverInstance.getInstance().LoadTestSoundFileName());

            if (File.Exists(fullPath))
            {
                mediaPlayer = new MediaPlayer();
                mediaPlayer.Open(new Uri(fullPath));

                mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            }
        }

        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            // Rewinds and replays, so the sound loops until step 4, step 6 or unloading stops it.
            mediaPlayer.Position = TimeSpan.Zero;
            mediaPlayer.Play();
        }
    }
}
