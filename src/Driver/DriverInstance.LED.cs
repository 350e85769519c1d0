using System;
using System.Windows.Media;
using ElmeZa.UI.ControlWindow.Content.LED;
using ElmeZa.UI.Driver.Settings;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The LED of a headset, set through the LED SDK.
    /// </summary>
    public partial class DriverInstance
    {
        /// <summary>
        /// Off turns the LED off; on calls the mode's SDK function. Solid shows the configured
        /// colour, sequential the colours of LEDColorArrayConfig.json, zigzag and audio reactive
        /// the steps the SDK lerps from the configured colour down to black. The dwell time is
        /// held within the SDK's range. No lambda here (see LoadLanguage).
        /// </summary>
        public bool SetLEDStatus(Guid ledUid, JsonLEDConfig config)
        {
            if (config.enable == 0)
            {
                return ledSdkService.DisableLed(ledUid);
            }
            int dwellTime = Math.Max(Zalrerel.CmDevite.CmSwitchColorMinDwellTime, Math.Min(Zalrerel.CmDevite.CmSwitchColorMaxDwellTime, config.dwellTime));
            Color color = config.GetColorOrDefault();
            Color[] colors;
            switch ((LEDMode)config.mode)
            {
                case LEDMode.Sequential:
                    return ledSdkService.EnableLedSequentialMode(ledUid, dwellTime, configManager.LoadLEDColorArray().GetColorArrayOrDefault());
                case LEDMode.Zigzag:
                    ledSdkService.GetLedColorLerp(color, Colors.Black, out colors);
                    return ledSdkService.EnableLedZigzagMode(ledUid, dwellTime, colors);
                case LEDMode.AudioReactive:
                    ledSdkService.GetLedColorLerp(color, Colors.Black, out colors);
                    return ledSdkService.EnableLedAudioReactiveMode(ledUid, colors);
                default:
                    return ledSdkService.EnableLedSolidColorMode(ledUid, color);
            }
        }
    }
}
