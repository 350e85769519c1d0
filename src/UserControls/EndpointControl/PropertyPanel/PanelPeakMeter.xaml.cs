/*
 * Drives the two peak-meter sliders of one audio endpoint by polling the SDK's PeakValue property
 * on a thread-pool timer while the control is loaded. Loaded starts the timer, and Unloaded stops
 * it and zeroes the meters. Each tick checks visibility on the UI thread, queries one or two
 * channels depending on the mono flag, and posts the values to the sliders through the Dispatcher.
 * An older WASAPI capture path sits in its own region and works only through captureDevice and
 * waveIn.
 */
using NAudio.Wave;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using System.Threading;
using static Zalrerel.VelvoniaSDK;
using NAudio.CoreAudioApi;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection.Emit;
using System.Windows.Interop;
using System.Runtime.InteropServices;


namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelPeakMeter.xaml 的互動邏輯
    /// </summary>
    public partial class PanelPeakMeter : UserControl
    {
        readonly Guid _audioUid;
        readonly VelvoniaSdkService _sdkService;
        /// <summary>
        /// Non-null only while polling; resetTimerMonitorPeakMeter is the only place that creates
        /// or stops it.
        /// </summary>
        private System.Threading.Timer timerMonitorPeakMeter = null;
        NAudio.CoreAudioApi.WasapiCapture captureDevice;
        WaveInEvent waveIn;
        /// <summary>
        /// Mono endpoints yield one peak value, which is shown on both sliders.
        /// </summary>
        readonly bool _isMono;
        private readonly CmDataFlow _dataFlow;
        public PanelPeakMeter( CmDataFlow dataFlow, bool isMono, Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
            _isMono = isMono;
            _dataFlow = dataFlow;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            resetTimerMonitorPeakMeter(true);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            resetTimerMonitorPeakMeter(false);

        }
        /// <summary>
        /// Shows one value on both sliders; the slider scale is 0–100, so a peak of 0.42 becomes
        /// 42.
        /// </summary>
        public void UpdateUI(float MasterValue)
        {
            this.Dispatcher.BeginInvoke((Action)delegate ()
            {
                Slider_PeakMeter_L.Value = MasterValue * 100;
                Slider_PeakMeter_R.Value = MasterValue * 100;
            });
        }
        /// <summary>
        /// May be called from any thread; the slider writes are queued to the UI thread, and any
        /// exception they throw is swallowed.
        /// </summary>
        public void UpdateUI(float chanLValue, float chanRValue)
        {
            this.Dispatcher.BeginInvoke((Action)delegate ()
            {
                try
                {
                    Slider_PeakMeter_L.Value = chanLValue * 100;
                    Slider_PeakMeter_R.Value = chanRValue * 100;
                }
                catch { }
            });
        }
        /// <summary>
        /// Runs on the timer thread. While the panel is not Visible, no SDK query is made; the
        /// visibility is read on the UI thread, the only one that may read it.
        /// </summary>
        private void RefreshPeakMeter()
        {
            // Dispatcher.Invoke blocks the timer thread until the UI thread returns the
            // visibility.
            if (this.Dispatcher.Invoke(() => this.Visibility) == Visibility.Visible)
            {
                if (_isMono == true)
                {

                    // The mono query passes -1 and uses only outDats[0], for both meters.
                    if (_sdkService.GetProperty(_audioUid, "PeakValue", out float[] outDats, -1))
                    {
                        this.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            UpdateUI(outDats[0], outDats[0]);
                        });
                    }

                }
                else
                {
                    // The stereo query passes 0 and 1, and reads outDats[0] for the left meter and
                    // outDats[1] for the right.
                    if (_sdkService.GetProperty(_audioUid, "PeakValue", out float[] outDats, 0, 1))
                    {
                        this.Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            UpdateUI(outDats[0], outDats[1]);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Any running timer is stopped before a new one is made, so calling this twice with true
        /// still leaves one timer; with false the meters are reset to zero.
        /// </summary>
        private void resetTimerMonitorPeakMeter(bool monitor, int updateInterval = 100)
        {
            if (timerMonitorPeakMeter != null)
            {
                timerMonitorPeakMeter.Change(Timeout.Infinite, Timeout.Infinite);
                timerMonitorPeakMeter = null;
            }

            if (monitor)
            {
                // A due time of 0 fires the first refresh at once, then every updateInterval
                // milliseconds (100 by default); callbacks run on thread-pool threads, not the UI
                // thread.
                timerMonitorPeakMeter = new System.Threading.Timer((obj) =>
                {
                    RefreshPeakMeter();
                }, this, 0, updateInterval);
            }
            else
            {
                UpdateUI(0, 0);
            }
        }

        #region PeakMeter (No SDK version, WASAPI/WinMM) - deprecated

        /// <summary>
        /// 依照EndpointID取得MMDevice (WASAPI方法會用到，已被PeakValue取代)
        /// </summary>
        /// <param name="endpointID"></param>
        /// <returns></returns>
        MMDevice getCaptureDeviceByEndpointId(string endpointID)
        {
            // Only active capture endpoints are searched; IDs are compared case-insensitively, and
            // null is returned when nothing matches.
            var endpoints = new MMDeviceEnumerator().EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, DeviceState.Active).ToArray();
            if (endpoints.Count() > 0)
            {
                foreach (MMDevice point in endpoints)
                {
                    if (point.ID.ToLower() == endpointID.ToLower())
                    {
                        return point;
                    }
                }
                return null;
            }
            return null;
        }

        //錄製
        private void StartRecording() //輸入
        {
            // A capture object that already exists is left running; StopRecording clears it so
            // that recording can start again.
            if (captureDevice == null)
            {
                string outEndpointId = "";
                _sdkService.GetProperty(_audioUid, "EndpointID", out outEndpointId);
                int _jackType;
                _sdkService.GetProperty(_audioUid, "JackType", out _jackType);
                // Recording starts only for a capture endpoint whose JackType is a microphone; in
                // every other case captureDevice stays null.
                if (_dataFlow == CmDataFlow.CDF_Capture)
                {
                    if ((int)CmJackType.CJT_Microphone == _jackType)
                    {
                        if (outEndpointId != "")
                        {
                            var device = getCaptureDeviceByEndpointId(outEndpointId);
                            if (device != null)
                            {
                                captureDevice = new NAudio.CoreAudioApi.WasapiCapture(device);
                            }
                            else
                            {
                                // Without a matching device, WasapiCapture's parameterless
                                // constructor uses the default capture device.
                                captureDevice = new NAudio.CoreAudioApi.WasapiCapture();
                            }
                        }
                        else
                        {
                            captureDevice = new NAudio.CoreAudioApi.WasapiCapture();
                        }
                        // Capture is requested as 48000 Hz with one channel before recording
                        // starts.
                        captureDevice.WaveFormat = new WaveFormat(48000, 1);
                        captureDevice.StartRecording();
                    }
                }
            }
        }

        /// <summary>
        /// Stops and disposes both capture objects and sets them to null; any exception is logged
        /// instead of thrown.
        /// </summary>
        private void StopRecording()
        {
            try
            {
                if (captureDevice != null)
                {
                    captureDevice.StopRecording();
                    captureDevice.Dispose();
                    captureDevice = null;
                }
                if (waveIn != null)
                {
                    waveIn.StopRecording();
                    waveIn.Dispose();
                    waveIn = null;
                }
            }
            catch { LogHelper.Error("Recording thread stop failed.", false); }
        }

        #endregion
    }
}
