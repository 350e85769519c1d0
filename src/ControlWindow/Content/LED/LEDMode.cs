/*
 * Four LED lighting modes, one per EnableLed call in ICmLEDSDK.
 */
namespace ElmeZa.UI.ControlWindow.Content.LED
{
    public enum LEDMode
    {
        Solid,
        Sequential,
        Zigzag,
        AudioReactive
    }
}
