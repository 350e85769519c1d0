/*
 * Static microphone recorder built on NAudio's WASAPI capture. StartRecordingAsync sets
 * IsRecording and then, on a pool thread, opens the chosen or default capture device at 16 kHz
 * mono. It can play the input to the default output, write it to a WAV file and report per-buffer
 * levels as "[AudioData]" strings. It blocks on a TaskCompletionSource until StopRecording
 * completes it, then tears everything down and clears IsRecording. StopRecording blocks the caller
 * while it polls that flag, and all state is shared statics, so only one recording runs at a time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Windows;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    class SoundRecorder
    {
        /// <summary>
        /// Returns the first active capture device whose value at property index 4 contains the
        /// given ID and whose value at index 11, or else 16, contains the key string; both tests
        /// ignore case. Values that are not wide strings count as empty, and null is returned when
        /// nothing matches.
        /// </summary>
        static MMDevice GetCaptureAudioEndpointByDeviceId(string targetDeviceID)
        {
            string keyProp_EndpointName = "{DFF21BE1-F70F-11D0-B917-00A0C9223196}";
            var captureDevices = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToArray();
            if (captureDevices.Count() > 0)
            {
                foreach (MMDevice device in captureDevices)
                {
                    string redeployAudioendpoint = "";
                    string endpointName = "";
                    var pv1 = device.Properties.GetValue(4);
                    var pv2 = device.Properties.GetValue(11);
                    var pv3 = device.Properties.GetValue(16);
                    if (pv1.DataType == System.Runtime.InteropServices.VarEnum.VT_LPWSTR)
                    {
                        redeployAudioendpoint = pv1.Value.ToString();
                    }
                    if (pv2.DataType == System.Runtime.InteropServices.VarEnum.VT_LPWSTR)
                    {
                        endpointName = pv2.Value.ToString();
                    }
                    else if (pv3.DataType == System.Runtime.InteropServices.VarEnum.VT_LPWSTR)
                    {
                        endpointName = pv3.Value.ToString();
                    }

                    if ((redeployAudioendpoint.ToUpper().Contains(targetDeviceID.ToUpper())) && (endpointName.ToUpper().Contains(keyProp_EndpointName.ToUpper())))
                    {
                        return device;
                    }
                }
                return null;
            }
            return null;
        }

        public static MMDevice GetCaptureDeviceByEndpointId(string endpointID)
        {
            var captureDevices = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToArray();
            if (captureDevices.Count() > 0)
            {
                foreach (MMDevice device in captureDevices)
                {
                    // Whole-ID match that ignores case; null when there is no active capture
                    // device or none has this ID.
                    if (device.ID.ToLower()== endpointID.ToLower())
                    {
                        return device;
                    }
                }
                return null;
            }
            return null;
        }

        //Progress callback
        static IProgress<string> AsrProgress = null;
        //export rvc audio
        public static string OutputFolder = "";
        /// <summary>
        /// Set before the background task starts and cleared as its last step; StartRecording,
        /// StartPitchEstimation and StopRecording all rely on it.
        /// </summary>
        public static bool IsRecording = false;
        public static string TargetName = "";
        public static float PitchValue = -99f;
        public static bool IsListenToMic = true;

        /// <summary>
        /// Recreated by each StartRecordingAsync; StopRecording completes it to release the blocked
        /// capture thread.
        /// </summary>
        static TaskCompletionSource<int> taskStopRecording = null; //to stop recording
        public static async Task StartRecordingAsync(IProgress<string> _asrProgress, string endpointID, bool outputRecordingFile = false, bool drawWaveForm = false)
        {
            IsRecording = true;

            // Asynchronous continuations keep TrySetResult from running awaiting code inline on
            // the stopping thread.
            taskStopRecording = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            await Task.Run(() =>
            {
                AsrProgress = _asrProgress;

                IWavePlayer playBack = null;
                WasapiCapture captureDevice = null;
                try
                {
                    // An empty ID, or one that matches no active device, falls back to
                    // WasapiCapture's default capture device.
                    if (endpointID != "")
                    {
                        var mmDevice = GetCaptureDeviceByEndpointId(endpointID);
                        if (mmDevice!=null)
                        {
                            captureDevice = new WasapiCapture(mmDevice);
                        }
                        else
                        {
                            captureDevice = new WasapiCapture();
                        }
                    }
                    else
                    {
                        captureDevice = new WasapiCapture();
                    }

                }
                catch (Exception)
                {
                    // If the device cannot be created, the failure is reported and the flag is
                    // cleared before anything else is set up.
                    AsrProgress.Report("[StartRecordingAsync][Task.Run][OUT]===> Error when creating WasapiCapture!!!");
                    IsRecording = false;
                    return;
                }
                // A failure while the devices and the file are set up is reported, and the teardown
                // below still releases what was made and clears IsRecording.
                WaveFileWriter writer_rvc = null;
                try
                {
                    // The WaveFormat constructor makes 16-bit samples here, which the level math
                    // below relies on.
                    var captureFormat = new WaveFormat(16000, 1);
                    captureDevice.WaveFormat = captureFormat;

                    BufferedWaveProvider provider_recording = new BufferedWaveProvider(captureDevice.WaveFormat);
                    playBack = new WaveOut();
                    playBack.Init(provider_recording);

                    string filePath_rvc = "";
                    if (outputRecordingFile)
                    {
                        OutputFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "AIMagicVoice");
                        System.IO.Directory.CreateDirectory(OutputFolder);

                        // Files go under CommonApplicationData\AIMagicVoice, named with a
                        // timestamp, TargetName and PitchValue to one decimal, so a pitch of 2.5
                        // appears as "_Pitch_2.5".
                        filePath_rvc = Path.Combine(OutputFolder, ("RVC_" + string.Format("{0:yyy-MM-dd_HH-mm-ss}_", DateTime.Now) + TargetName + "_Pitch_" + PitchValue.ToString("0.#") + ".wav"));
                        writer_rvc = new WaveFileWriter(filePath_rvc, captureDevice.WaveFormat);
                    }

                    // Without this, AddSamples throws once playback falls behind and the buffer
                    // fills; with it, the extra audio is dropped.
                    provider_recording.DiscardOnBufferOverflow = true;
                    captureDevice.DataAvailable += (s, e) =>
                    {
                        if (IsListenToMic == true)
                        {
                            provider_recording.AddSamples(e.Buffer, 0, e.BytesRecorded);
                        }

                        //Draw rms,peak
                        float maxLevel = 0;
                        float minLevel = 0;

                        if (writer_rvc != null)
                        {
                            writer_rvc.Write(e.Buffer, 0, e.BytesRecorded);
                        }

                        if (drawWaveForm == true)
                        {
                            ////caculate rms,peak
                            int samplesRecorded = e.BytesRecorded * 8 / captureDevice.WaveFormat.BitsPerSample; // 8 bit= 1 byte
                            float[] tmpSamples = new float[samplesRecorded];
                            for (int index = 0; index < samplesRecorded; index++)
                            {
                                // Little-endian 16-bit sample; dividing by 32768 maps it to -1..1.
                                var sample = (short)((e.Buffer[index * 2 + 1] << 8) | e.Buffer[index * 2 + 0]);
                                // to floating point
                                tmpSamples[index] = sample / 32768f;
                                // Both start at 0, so the reported maximum is never negative and
                                // the minimum is never positive; each is formatted to one decimal.
                                if (tmpSamples[index] > maxLevel) maxLevel = tmpSamples[index];
                                if (tmpSamples[index] < minLevel) minLevel = tmpSamples[index];
                            }

                            AsrProgress.Report("[AudioData] " + maxLevel.ToString("0.0") + " " + minLevel.ToString("0.0"));
                        }
                    };

                    captureDevice.StartRecording();
                    if (playBack != null)
                        playBack.Play();
                    // Holds this pool thread until StopRecording completes the task.
                    Task.WaitAny(taskStopRecording.Task);
                }
                catch (Exception)
                {
                    AsrProgress.Report("[StartRecordingAsync][Task.Run][OUT]===> Error when starting the recording!!!");
                }

                // Capture is stopped before the writer is disposed, so no more buffers reach the
                // DataAvailable handler's Write after the file closes.
                if (captureDevice != null)
                {
                    captureDevice.StopRecording();
                    captureDevice.Dispose();
                    captureDevice = null;
                }
                if (writer_rvc != null)
                {
                    writer_rvc?.Dispose();
                    writer_rvc = null;
                }
                if (playBack != null)
                {
                    playBack.Stop();
                    playBack.Dispose();
                    playBack = null;
                }

                // StopRecording waits for this to turn false.
                IsRecording = false;
            });
        }

        public static void StopRecording()
        {
            // Nothing to stop, and the TaskCompletionSource may not exist yet.
            if (!IsRecording) return;
            taskStopRecording.TrySetResult(0);

            // Polls every 10 ms and gives up after 3000 polls, about 30 seconds, leaving
            // IsRecording as it is.
            int recordingWaitCount = 0;
            while (IsRecording)
            {
                Thread.Sleep(10);
                recordingWaitCount++;
                if (recordingWaitCount >= 30 * 100)
                {
                    Trace.WriteLine("[CM][StopRecordingAsync] Error: 30-second timeout. IsRecording is still true.");
                    break;
                }
            }
        }

    }
}
