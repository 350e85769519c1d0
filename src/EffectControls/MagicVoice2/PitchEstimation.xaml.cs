/*
 * A window that runs a ten-second pitch estimation recording and shows its outcome. Next starts
 * the estimation through the handler, and a 100 ms timer drives the progress bar, then calls Stop
 * when time is up. Stop ends the estimation on a background thread while a one-second timer adds
 * dots to the result text. Text reported by the handler and recorder arrives in statusUpdate on
 * the UI thread, which scrolls level pairs into the waveform and shows the clamped pitch result. A
 * slider reads and writes the endpoint's volume.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using System.Diagnostics;
using System.Threading;
using static Zalrerel.VelvoniaSDK;
using ElmeZa.UI.Driver;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Timers;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    public partial class PitchEstimation : Window
    {
        Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        private Stopwatch swRecordingTime = new Stopwatch();
        private System.Timers.Timer timerPitchProgress;
        private System.Timers.Timer timerPitchComputing;

        /// <summary>
        /// Holds ten value pairs; each "[AudioData]" message pushes in one pair and drops the
        /// oldest.
        /// </summary>
        const int AudioHistoryDataCount = 20;
        double[] audioData;
        // rms, peak


        bool isPitchEstSuccess = false;
        public bool IsPitchEstSuccess()
        {
            return isPitchEstSuccess;
        }

        MagicVoice2Handler magicVoice2Handler;
        public PitchEstimation(MagicVoice2Handler handler, Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            InitializeComponent();

            magicVoice2Handler = handler;


            audioData = new double[AudioHistoryDataCount];

            // Both timers fire on pool threads, so their handlers marshal to the dispatcher before
            // they touch controls.
            timerPitchProgress = new System.Timers.Timer(100);
            // Hook up the Elapsed event for the timer. 
            timerPitchProgress.Elapsed += OnTimedEventPitchProgress;
            timerPitchProgress.AutoReset = true;
            timerPitchProgress.Enabled = false;

            timerPitchComputing = new System.Timers.Timer(1000);
            // Hook up the Elapsed event for the timer. 
            timerPitchComputing.Elapsed += OnTimedEventPitchComputing;
            timerPitchComputing.AutoReset = true;
            timerPitchComputing.Enabled = false;
            

            // Channel -1 is used when reading and writing the volume, and the 0..1 scalar is shown
            // as a percentage, so 0.456 becomes 46.
            if (_sdkService.GetProperty(
                    _audioUid, "VolumeLevelScalar",
                    out float[] volume, -1))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.slMasterVolume.Value = Math.Round(volume[0] * 100);
                }));
            }
        }

        private void DrawWaveform()
        {
            // just scrolling from right to left
            if (audioData == null || audioData.Length == 0)
                return;
            double canvasWidth = waveformCanvas.ActualWidth;
            double canvasHeight = waveformCanvas.ActualHeight;
            // With a 200-pixel canvas and 20 values, xScale is 10, and each point sits at the
            // centre of its slot, so point 0 is at x = 5.
            double xScale = canvasWidth / audioData.Length;
            Polyline polyline = new Polyline();
            polyline.Stroke = Brushes.Blue;
            polyline.StrokeThickness = 1;
            for (int i = 0; i < audioData.Length; i++)
            {
                double x = i * xScale + xScale / 2;
                // Zero is drawn on the centre line, and because WPF's y grows downward, 0.5 on a
                // 100-pixel canvas lands at y = 75, below the centre.
                double y = canvasHeight / 2 + audioData[i] * (canvasHeight / 2);
                polyline.Points.Add(new Point(x, y));
            }
            waveformCanvas.Children.Clear();
            waveformCanvas.Children.Add(polyline);
        }

        private void statusUpdate(string updateMsg)
        {
            if (updateMsg.Contains("[NoLine]"))
                return;
            if (updateMsg.Contains("[AudioData]"))
            {
                //<MsgType>.rms.peak.
                char[] delimiters = { ' ' };
                string[] msgList = updateMsg.Split(delimiters);
                // Messages are split on spaces, so "[AudioData] 0.4 -0.3" gives the tag and two
                // numbers; messages with fewer than three parts are ignored.
                if (msgList.Count() < 3)
                    return;
                double rms = System.Convert.ToDouble(msgList[1]);
                double peak = System.Convert.ToDouble(msgList[2]);

                // Shift existing elements to the left
                for (int i = 0; i < audioData.Length - 2; i++)
                {
                    // Moves every pair two slots left, dropping the first pair, so the two newest
                    // values can go into the last two slots.
                    audioData[i] = audioData[i + 2];
                }
                audioData[audioData.Length - 2] = rms;
                audioData[audioData.Length - 1] = peak;

                DrawWaveform();
            }
            else if (updateMsg.Contains("[PitchEstimationResult]"))
            {
                char[] delimiters = { ' ' };
                string[] msgList = updateMsg.Split(delimiters);
                if (msgList.Count() < 3)
                    return;

                int pitchEstResult = System.Convert.ToInt32(msgList[1]);
                // Code 0 means success, 1 is shown as "NG" and any other code as "Fail"; only code
                // 0 sets isPitchEstSuccess.
                if (pitchEstResult==0)
                {
                    isPitchEstSuccess = true;
                    double targetValue = 0;
                    try
                    {
                        targetValue = Convert.ToDouble(msgList[2]);
                    }
                    catch{ }
                    // If the value cannot be parsed it stays 0; otherwise it is clamped to
                    // -16..16, so 20.3 shows as "16" and 3.27 shows as "3.3".
                    if (targetValue>16)
                        targetValue = 16;
                    if (targetValue < -16)
                        targetValue = -16;
                    txtPitchResult.Text = targetValue.ToString("0.#");
                    txtPitchResult.Foreground = new SolidColorBrush(Colors.Green);
                }
                else if (pitchEstResult == 1)
                {
                    isPitchEstSuccess = false;
                    txtPitchResult.Text = "NG";
                    txtPitchResult.Foreground = new SolidColorBrush(Colors.Blue);
                }
                else
                {
                    isPitchEstSuccess = false;
                    txtPitchResult.Text = "Fail";
                    txtPitchResult.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        private void OnTimedEventPitchProgress(Object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // After 10 seconds the bar is pinned at 100%, the timer is stopped, and Stop_Click
                // is called as if the user had pressed Stop.
                if (swRecordingTime.ElapsedMilliseconds >= 10000)
                {
                    progressRecordingTime.Value = 100;
                    txtProgress.Text = "100%";
                    timerPitchProgress.Enabled = false;
                    Stop_Click(null, null);
                    return;
                }

                // For example, 2500 ms elapsed gives 25, shown as "25%".
                double progressPercent = (swRecordingTime.ElapsedMilliseconds / 10000.0) * 100;
                progressRecordingTime.Value = progressPercent;
                txtProgress.Text = progressPercent.ToString("##") + "%";
            });
        }

        private void OnTimedEventPitchComputing(Object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                txtPitchResult.Text = txtPitchResult.Text + ".";
            });
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            // After a finished estimation the button acts as Exit and just closes the window.
            if (magicVoice2Handler.IsPitchEstimationDone())
            {
                this.Close();
                return;
            }

            // A disabled Next button is how Stop_Click tells that an estimation is running, and
            // Close stays disabled for the same span.
            btnNext.IsEnabled = false;
            Btn_Close.IsEnabled = false;
            timerPitchProgress.Enabled = true;
            swRecordingTime.Restart();

            // Progress<string> is created on the UI thread, so statusUpdate runs there; this await
            // returns only after the recorder has been stopped.
            await magicVoice2Handler.StartPitchEstimation( new Progress<string>(statusUpdate) );

            //Update Next Button
            if (magicVoice2Handler.IsPitchEstimationDone())
            {
                btnNext.Content = FindResource("MagicVoiceII_PersonalizedVoiceSetup_Exit");
            }

            btnNext.IsEnabled = true;
            Btn_Close.IsEnabled = true;
        }

        private async void Stop_Click(object sender, RoutedEventArgs e)
        {
            timerPitchProgress.Enabled = false;
            // Does nothing while no estimation is running. StopPitchEstimation can block for up to
            // 30 seconds, so it runs off the UI thread while the dots timer shows that it is
            // working.
            if (btnNext.IsEnabled == false)
            {
                txtPitchResult.Text = ".";
                timerPitchComputing.Enabled = true;
                await Task.Run(() => // Execute the entire condition logic on a background thread
                {
                    magicVoice2Handler.StopPitchEstimation();
                });
                timerPitchComputing.Enabled = false;
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Close is ignored while the stop is still in progress, which is the only time the
            // computing timer is on.
            if (timerPitchComputing.Enabled)
                return;
            this.Close();
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e) // Allow Window to be dragged via mouse while the mouse keeps holding the left button.
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's 0..100 value is written back as a 0..1 scalar on channel -1.
            float volumeValue = (float)e.NewValue;
            _sdkService.SetProperty(
                _audioUid, "VolumeLevelScalar",
                new ChannelVolume() { Channel = -1, Volume = volumeValue / 100 });
        }
    }
}
