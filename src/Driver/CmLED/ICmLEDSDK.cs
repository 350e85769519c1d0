/*
 * Declares an LED device layer: Initialize takes an int vid, and GetDevice lists device Guids.
 * Those Guids then pick the target for property reads, for switching into one of four lighting
 * modes, or for DisableLed.
 */
using System;
using System.Media;
using System.Windows.Media;

namespace ElmeZa.UI.Driver.CmLED
{
    public interface ICmLEDSDK
    {
        bool Initialize(int vid);
        bool Deinitialize();

        bool GetDevice(out Guid[] devUid);
        bool DisableLed(Guid devUid);
        bool GetProperty(Guid devUid, string prop, out int[] dat);
        bool GetProperty(Guid devUid, string prop, out string[] dat);
        bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat);
        bool EnableLedSolidColorMode(Guid devUid, Color color);
        bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] color);
        bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] color);
        bool EnableLedAudioReactiveMode(Guid devUid, Color[] color);

        /// <summary>
        /// Needs no device Guid and works only on the two colors given.
        /// </summary>
        bool GetLedColorLerp(Color color1, Color color2, out Color[] colors);

    }
}
