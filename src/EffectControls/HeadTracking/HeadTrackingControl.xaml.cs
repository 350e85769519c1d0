/*
 * Drives the head-tracking panel for one audio device, identified by _audioUid, through the
 * driver's SDK property service. Angle messages arrive from HeadTrackingPipeServer, are parsed on
 * the UI thread and written to the yaw, pitch and roll properties with a 180 offset. A 40 ms
 * redraw timer reads those properties back, removes the offset and turns the shared ThreeDViewer.
 * A second timer fires every second and shows the warning dialog when no HID report has arrived
 * for over 3 seconds. Loading starts both timers and the pipe server, and unloading stops them.
 * The toggles write their properties straight through; the orientation toggle also informs an open
 * GuideWindow.
 */
using NAudio.CoreAudioApi;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using ElmeZa.UI.Driver;
using System.IO.Pipes;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    /// <summary>
    /// Interaction logic for HeadTrackingControl.xaml
    /// </summary>
    public partial class HeadTrackingControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid _audioUid;
        private readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Exposed through IUsrCtrlProperty; filled once in the constructor with only the enable
        /// and reverb property names.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private const string propertyName_HeadTracking_Enable = "HeadTracking_Enable";
        private const string propertyName_HeadTracking_Reverb = "HeadTracking_Reverb_Enable";
        private const string propertyName_HeadTracking_Yaw = "HeadTracking_OrientationYaw";
        private const string propertyName_HeadTracking_Roll = "HeadTracking_OrientationRoll";
        private const string propertyName_HeadTracking_Pitch = "HeadTracking_OrientationPitch";
        private const string propertyName_HeadTracking_DetectTime = "HeadTracking_AutoReset_DetectTime";
        private const string propertyName_HeadTracking_Reset = "HeadTracking_Reset";
        private const string propertyName_HeadTracking_Orientation_Enable = "HeadTracking_Orientation_Enable";

        /// <summary>
        /// At most one guide is open at a time; the field is cleared when it closes.
        /// </summary>
        private GuideWindow guideWindow;

        // CONSTANTS
        private const int intervalRedraw = 40;
        private const int intervalCheckConnect = 1000;

        private HeadTrackingPipeServer pipeServer = null;

        /// <summary>
        /// The two toggles are mirrored in volatile fields because the redraw timer reads them on a
        /// thread-pool thread, where WPF controls cannot be touched.
        /// </summary>
        private volatile bool b3DAudioEnable = false;
        private volatile bool bHeadTrackingOrientationEnable = false;
        private System.Threading.Timer checkTimer;
        private System.Threading.Timer redrawTimer;

        public HeadTrackingControl(Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            InitializeComponent();

            InitPropertyNames();

            // ThreeDViewer is a single shared instance, so every panel puts the same viewer into
            // its host.
            windowsFormsHost.Child = ThreeDViewer.getInstance();
        }

        private void OnPipeMessageReceived(object sender, string message)
        {
            // Pipe messages are handled on the UI thread; Invoke blocks the calling thread until
            // the handler finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The expected angle form is HeadTracking,Angles,yaw,pitch,roll with dot decimals;
                // the other second fields handled separately are Calibration, StartSendingData and
                // StopSendingData.
                string[] messageSplit = message.Split(',');
                // A message without a comma is only shown as a status.
                if (messageSplit.Length < 2)
                {
                    statusUpdate(message);
                    return;
                }
                if (messageSplit[0] == "HeadTracking" && messageSplit[1] == "Angles")
                {
                    // With fewer than five fields, e.g. HeadTracking,Angles,10,5, the message
                    // cannot carry all three angles, so none is applied.
                    if (messageSplit.Length < 5)
                    {
                        statusUpdate(message);
                    }
                    else
                    {
                        try
                        {
                            // Values have a dot decimal whatever the culture, and are truncated
                            // toward zero, so "-12.7" becomes -12.
                            int yaw = (int)double.Parse(messageSplit[2], CultureInfo.InvariantCulture);
                            int pitch = (int)double.Parse(messageSplit[3], CultureInfo.InvariantCulture);
                            int roll = (int)double.Parse(messageSplit[4], CultureInfo.InvariantCulture);
                            SetHeadTrackingAngleProperties(yaw, pitch, roll);
                        }
                        catch (Exception)
                        {
                            // A field that fails to parse drops the whole message, so none of its
                            // angles is written.
                            statusUpdate("Error: message: " + message);
                        }
                    }
                }
                else if (messageSplit[0] == "HeadTracking" && messageSplit[1] == "Calibration")
                {
                    statusUpdate(message);
                }
                else if (messageSplit[0] == "HeadTracking" && messageSplit[1] == "StartSendingData")
                {
                }
                else if (messageSplit[0] == "HeadTracking" && messageSplit[1] == "StopSendingData")
                {
                }
                else
                {
                    statusUpdate(message);
                }
            });
        }

        private void statusUpdate(string msg)
        {
        }
        /// <summary>
        /// Stores each angle plus 180, e.g. yaw -12 is written as 168; OnRedrawTimeOut subtracts
        /// the same offset when reading back.
        /// </summary>
        private void SetHeadTrackingAngleProperties(int yaw, int pitch, int roll)
        {
            int value = 0;
            value = yaw + 180;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Yaw, value);

            value = pitch + 180;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Pitch, value);

            value = roll + 180;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Roll, value);
        }
        private void HeadTracking_Loaded(object sender, RoutedEventArgs e)
        {
            // Done on load, once the control has a window to take the scale from.
            ThreeDViewer.getInstance().UpdateScaleFactor(Window.GetWindow(this));

            // Runs before the timers start so the first redraw sees the current toggle states.
            RefreshAllControls();

            // Both timers have due time 0, so each fires immediately and then at its interval.
            resetTimerCheck(true, intervalCheckConnect);
            resetTimerRedraw(true, intervalRedraw);

            StartPipeServer_Click(null, null);
        }

        private void HeadTracking_Unloaded(object sender, RoutedEventArgs e)
        {
            if (pipeServer != null)
            {
                pipeServer.MessageReceived -= OnPipeMessageReceived;
                pipeServer.Stop();
            }

            // Stopping the redraw timer also levels the viewer to 0,0,0.
            resetTimerCheck(false, intervalCheckConnect);
            resetTimerRedraw(false, intervalRedraw);

            StopPipeServer_Click(null, null);
        }

        private void StartPipeServer_Click(object sender, RoutedEventArgs e)
        {
            // Defaults for values the recenter config does not supply; of these, only the timeout
            // is sent to the device.
            double recenterTimeout = 10;
            double recenterDistance = 1;
            double recenterInterval = 3;
            double recenterOffsetDegree = 20;
            bool enabled = false;
            DriverInstance.getInstance().LoadRecenterConfig(ref recenterTimeout, ref recenterDistance, ref recenterInterval, ref recenterOffsetDegree, ref enabled);

            // With auto recenter disabled, a detect time of 0 is written.
            if (!enabled)
            {
                recenterTimeout = 0;
            }
            // Truncated toward zero, e.g. 10.9 becomes 10.
            int timeout = (int)recenterTimeout;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_DetectTime, timeout);

            string endpointID = "";
            // The endpoint ID and the USB vendor and product IDs identify the device to the pipe
            // server.
            _sdkService.GetProperty(this._audioUid, "EndpointID", out endpointID);

            int vid;
            _sdkService.GetProperty(this._audioUid, "USBVendorID", out vid);

            int pid;
            _sdkService.GetProperty(this._audioUid, "USBProductID", out pid);

            // The server object is reused across loads; the handler added below is removed again
            // on unload, so a load followed by an unload leaves no subscription behind.
            if (pipeServer == null)
            {
                pipeServer = new HeadTrackingPipeServer();
            }

            pipeServer.MessageReceived += OnPipeMessageReceived;
            pipeServer.Start(endpointID, vid, pid);
        }

        private void StopPipeServer_Click(object sender, RoutedEventArgs e)
        {
            if (pipeServer != null)
            {
                pipeServer.MessageReceived -= OnPipeMessageReceived;
                pipeServer.Stop();
            }
        }

        public void RefreshAllControls()
        {
            int value = 0;

            // Each toggle is updated only when its read succeeds; on failure, the toggle and its
            // mirrored flag keep their current values.
            if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Enable, out value))
            {
                Btn_Enable.IsChecked = (value == 1);
                b3DAudioEnable = (bool)Btn_Enable.IsChecked;
            }

            if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Orientation_Enable, out value))
            {
                Btn_EnableHeadTracking.IsChecked = (value == 1);
                bHeadTrackingOrientationEnable = (bool)Btn_EnableHeadTracking.IsChecked;
            }

            int valueReverb = 0;
            if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Reverb, out valueReverb))
            {
                Btn_EnableReverb.IsChecked = (valueReverb == 1);
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_HeadTracking_Enable);
            propertyNames.Add(propertyName_HeadTracking_Reverb);
        }

        private void resetTimerCheck(bool monitor, int updateInterval = intervalCheckConnect)
        {
            checkTimer?.Change(-1, -1); // Stop the timer
            checkTimer = null; // Release the reference to allow garbage collection
            // Start a new timer
            if (monitor)
            {
                // Uses due time 0 and the given period; the callback runs on a thread-pool thread,
                // hence the dispatcher hop in OnCheckRxDeviceConnection.
                checkTimer = new System.Threading.Timer((object obj) => { OnCheckRxDeviceConnection(); }, this, 0, updateInterval);
            }
        }

        private void resetTimerRedraw(bool monitor, int updateInterval = intervalRedraw)
        {
            redrawTimer?.Change(-1, -1); // Stop the timer
            redrawTimer = null; // Release the reference to allow garbage collection
            // Start a new timer
            if (monitor)
            {
                redrawTimer = new System.Threading.Timer((object obj) => { OnRedrawTimeOut(); }, this, 0, updateInterval);
            }
            else
            {
                // When stopped, the viewer is reset to a level orientation rather than left at the
                // last angles.
                ThreeDViewer.getInstance().UpdateOrientation(0, 0, 0);
            }
        }

        private void OnCheckRxDeviceConnection()
        {
            LogHelper.Trace("", "OnCheckRxDeviceConnection");
            // Compares milliseconds from Environment.TickCount with the driver's last HID report
            // time. For example, a last report at 10000 and now at 13500 gives 3500, which is over
            // 3000, so the warning shows.
            bool show = (Environment.TickCount - DriverInstance.getInstance().lastHIDTime) > 3000;

            // BeginInvoke queues the change on the UI thread without waiting, since this runs on
            // the timer thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ucWarningDialog.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            }));
        }

        private void OnRedrawTimeOut()
        {
            int yaw = 0;
            int roll = 0;
            int pitch = 0;

            // Angles are read back only when both the 3D audio and orientation toggles are on;
            // otherwise the model is drawn level.
            if (this.b3DAudioEnable && this.bHeadTrackingOrientationEnable)
            {
                int value = 0;
                // Reads yaw, roll and pitch in turn and removes the 180 offset, e.g. 270 gives yaw
                // 90; any failed read returns at once, leaving the viewer at its previous
                // orientation for this tick.
                if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Yaw, out value))
                {
                    yaw = value - 180;
                }
                else
                {
                    return;
                }

                if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Roll, out value))
                {
                    roll = value - 180;
                }
                else
                {
                    return;
                }

                if (_sdkService.GetProperty(this._audioUid, propertyName_HeadTracking_Pitch, out value))
                {
                    pitch = value - 180;
                }
                else
                {
                    return;
                }
            }
            else
            {
                yaw = 0;
                pitch = 0;
                roll = 0;
            }

            // Update the orientation display
            ThreeDViewer.getInstance().UpdateOrientation(yaw, pitch, roll);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int value = (Btn_Enable.IsChecked == true) ? 1 : 0;
            this.b3DAudioEnable = Btn_Enable.IsChecked == true;
            // The same 0 or 1 is written to the SDK property and then sent to the device's HID
            // status.
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Enable, value);

            //hid
            DriverInstance.getInstance().SetHIDStatusByAudioUid(this._audioUid, propertyName_HeadTracking_Enable, (byte)value);
        }

        private void Btn_EnableReverb_Click(object sender, RoutedEventArgs e)
        {
            int value = (Btn_EnableReverb.IsChecked == true) ? 1 : 0;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Reverb, value);
        }

        private void Btn_EnableHeadTracking_Click(object sender, RoutedEventArgs e)
        {
            int value = (Btn_EnableHeadTracking.IsChecked == true) ? 1 : 0;
            this.bHeadTrackingOrientationEnable = Btn_EnableHeadTracking.IsChecked == true;
            _sdkService.SetProperty(this._audioUid, propertyName_HeadTracking_Orientation_Enable, value);

            // Forwards the new state to an open guide so its step 1 can enable Next;
            // CheckStepState does not disable Next when the switch is turned off.
            if (guideWindow != null)
            {
                guideWindow.isEnableHeadTrackingPressed = Btn_EnableHeadTracking.IsChecked.Value;
                guideWindow.CheckStepState();
            }
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // The same recentre call that the guide makes on entering step 2.
            DriverInstance.getInstance().HeadTrackingReset();
        }

        private void Btn_Guide_Click(object sender, RoutedEventArgs e)
        {
            // Further clicks do nothing while a guide is open.
            if (guideWindow == null)
            {
                this.guideWindow = new GuideWindow(htGuide, this._audioUid);

                // The guide is placed 10 units right of the first SubWindow found and 30 below its
                // top, and is owned by it; with no SubWindow, it keeps its default position and
                // has no owner.
                foreach (Window win in Application.Current.Windows)
                {
                    if (win.GetType() == typeof(ElmeZa.UI.ControlWindow.SubWindow))
                    {
                        this.guideWindow.Left = win.Left + win.Width + 10;
                        this.guideWindow.Top = win.Top + 30;

                        this.guideWindow.Owner = win;
                        break;
                    }
                }

                // Clearing the field on close lets the next click open a fresh guide.
                this.guideWindow.Closed += (s, ev) => { guideWindow = null; };
                this.guideWindow.Show();
            }
        }
    }
}
