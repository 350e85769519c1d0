/*
 * Holds one auto-switch rule linking an app path to a binding profile name, with a widget name and
 * icon, as stored in AutoSwitches.json.
 */
using Newtonsoft.Json;

namespace ElmeZa.UI.Driver.Profiles
{
    public class AutoSwitchTemplate
    {
        [JsonProperty("WidgetName")]
        public string widgetName { get; set; }

        [JsonProperty("AppPath")]
        public string appPath { get; set; }

        [JsonProperty("BindingProfileName")]
        public string bindingProfileName { get; set; }

        [JsonProperty("Icon")]
        public string icon { get; set; }
        /// <summary>
        /// Starts every string empty rather than null, so absent JSON keys read as empty.
        /// </summary>
        public AutoSwitchTemplate()
        {
            widgetName = string.Empty;
            appPath = string.Empty;
            bindingProfileName = string.Empty;
            icon = string.Empty;
        }
    }
}
