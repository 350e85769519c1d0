/*
 * Keeps a chosen audio endpoint busy by playing silence to it through WASAPI.
 * PlaySilentAudioToDevice finds the active render device by ID, fills a buffer with one second of
 * zeroed 48 kHz 16-bit stereo PCM and starts a shared-mode output; Dispose stops and releases that
 * output.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public class SilentAudioPlayer : IDisposable
    {
        private WasapiOut _waveOut;
        private BufferedWaveProvider _silentProvider;

        public void PlaySilentAudioToDevice(string endpointID)
        {


            // 列舉裝置
            using var enumerator = new MMDeviceEnumerator();
            var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
            MMDevice device = null;
            foreach (var item in devices)
            {
                // IDs match case-insensitively because both sides are lowered.
                if (item.ID.ToLower() == endpointID.ToLower())
                {
                    device = item;
                    break;
                }
            }

            // When no active render device matches, the method returns before creating any output.
            if (device == null)
            {
                Console.WriteLine("Error: Failed to find the device.");
                return;
            }

            // 指定格式：48kHz、16-bit、2 ch
            WaveFormat formatPCM_48K_16 = new WaveFormat(48000, 16, 2);

            // 建立 BufferedWaveProvider
            _silentProvider = new BufferedWaveProvider(formatPCM_48K_16);

            // 塞一秒的靜音 (值 0，Byte)
            int oneSecBytes = formatPCM_48K_16.AverageBytesPerSecond;
            // AverageBytesPerSecond here is 48000 x 2 bytes x 2 channels = 192000 bytes.
            byte[] silence = new byte[oneSecBytes]; // 全 0
            _silentProvider.AddSamples(silence, 0, silence.Length);

            // 初始化 WasapiOut（Shared 模式）
            _waveOut = new WasapiOut(device, AudioClientShareMode.Shared, true, 100);
            _waveOut.Init(_silentProvider);
            _waveOut.Play();
        }


        /// <summary>
        /// Disposes only the output; the enumerator is released when the start ends.
        /// </summary>
        public void Dispose()
        {
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
        }
    }
}
