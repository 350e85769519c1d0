/*
 * Default settings profile for one device, keyed by vendor and product id, with separate playback
 * and capture property tables. Json.NET maps the properties to the names VendorID, ProductID,
 * PlaybackProperties and CaptureProperties when the object is read or written as JSON. Each table
 * maps a property name to a JToken, so a value can be a number or any other JSON value. The
 * constructor fills both tables with defaults, most of them 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ElmeZa.UI.Driver.Profiles
{
    public class ProfileTemplate
    {
        [JsonProperty("VendorID")]
        public int vendorID { get; set; }
        [JsonProperty("ProductID")]
        public int productID { get; set; }
        [JsonProperty("PlaybackProperties")]
        public Dictionary<string, JToken> playbackProperties { get; set; }
        [JsonProperty("CaptureProperties")]
        public Dictionary<string, JToken> captureProperties { get; set; }
        /// <summary>
        /// vendorID and productID start at 0. Under Json.NET's default object-creation handling,
        /// deserializing adds the file's entries into these pre-filled dictionaries, so keys absent
        /// from the JSON keep the defaults below.
        /// </summary>
        public ProfileTemplate() {
            vendorID = 0x00;
            productID = 0x00;
            // Each int literal becomes a JToken through its implicit conversion. The *_ANGLE pairs
            // mirror in sign (LF_ANGLE -45 and RF_ANGLE 45, LB_ANGLE -135 and RB_ANGLE 135),
            // C_ANGLE is 0, LFE_ANGLE is 15, and every *_DIST entry is -4.
            playbackProperties = new Dictionary<string, JToken>{
                { "AINoiseReduction" , 0x00 },
                { "AINoiseReduction_Level" , 0x00 },
                { "EnvironmentEffects" , 0x00 },
                { "EnvironmentEffects_Mode" , 0x00 },
                { "EnvironmentEffects_Room" , 0x00 },
                { "Equalizer10Bands" , 0x00 },
                { "EqBnad1" , 0x00 },
                { "EqBnad2" , 0x00 },
                { "EqBnad3" , 0x00 },
                { "EqBnad4" , 0x00 },
                { "EqBnad5" , 0x00 },
                { "EqBnad6" , 0x00 },
                { "EqBnad7" , 0x00 },
                { "EqBnad8" , 0x00 },
                { "EqBnad9" , 0x00 },
                { "EqBnad10" , 0x00 },
                { "SpeakerShifter" , 0x00 },
                { "LF_ANGLE" , -45 },
                { "RF_ANGLE" , 45 },
                { "LS_ANGLE" , -90 },
                { "RS_ANGLE" , 90 },
                { "LB_ANGLE" , -135 },
                { "RB_ANGLE" , 135 },
                { "C_ANGLE" , 0x00 },
                { "LFE_ANGLE" , 15 },
                { "LF_DIST" , -4 },
                { "RF_DIST" , -4 },
                { "LS_DIST" , -4 },
                { "RS_DIST" , -4 },
                { "LB_DIST" , -4 },
                { "RB_DIST" , -4 },
                { "C_DIST" , -4 },
                { "LFE_DIST" , -4 },
                { "SurroundMax" , 0x00 },
                { "VelvoniaAudioBrilliant" , 0x00 },
                { "VelvoniaAudioBrilliant_Level" , 0x03 },
                { "VelvoniaDynamicBass" , 0x00 },
                { "VelvoniaDynamicBass_Level" , 0x05 },
                { "VelvoniaDynamicBass_Freq" , 200 },
                { "VelvoniaSingFX_KeyShifting" , 0x00 },
                { "VelvoniaSingFX_KeyShifting_Level" , 0x00 },
                { "VelvoniaSingFX_VocalFading" , 0x00 },
                { "VelvoniaSingFX_VocalFading_Level" , 50 },
                { "VelvoniaSmartVolume" , 0x00 },
                { "VelvoniaSmartVolume_Level" , 70 },
                { "VelvoniaSmartVolume_Mode" , 0x00 },
                { "VelvoniaVoiceClarity" , 0x00 },
                { "VelvoniaVoiceClarity_Level" , 0x03 },
                { "VelvoniaVoiceClarity_NSLevel" , 0x00 },
                { "HeadTracking" , 0x00 },
                { "HeadTracking_Reverb" , 0x1 },
                { "VelvoniaSurroundHeadphone" , 0x00 },
                { "VelvoniaSurroundHeadphone_Mode" , 0x00 },
                { "VelvoniaSurroundHeadphone_Room" , 0x1 }
            };
            // Capture keeps its own entries for shared names such as AINoiseReduction and the
            // EqBnad keys, so changing a value in one table leaves the other unchanged.
            // NoiseReduction_Level defaults to 0x0F, which is 15.
            captureProperties = new Dictionary<string, JToken>() {
                { "NoiseReduction" , 0x00 },
                { "NoiseReduction_Level" , 0x0F },
                { "HDNoiseReduction" , 0x00 },
                { "AINoiseReduction" , 0x00 },
                { "AINoiseReduction_Level" , 0x00 },
                { "Equalizer10Bands" , 0x00 },
                { "EqBnad1" , 0x00 },
                { "EqBnad2" , 0x00 },
                { "EqBnad3" , 0x00 },
                { "EqBnad4" , 0x00 },
                { "EqBnad5" , 0x00 },
                { "EqBnad6" , 0x00 },
                { "EqBnad7" , 0x00 },
                { "EqBnad8" , 0x00 },
                { "EqBnad9" , 0x00 },
                { "EqBnad10" , 0x00 },
                { "Compressor" , 0x00 },
                { "NoiseGate" , 0x00 },
                { "LDR" , 0x00 },
                { "VelvoniaSingFX_Echo" , 0x00 },
                { "VelvoniaSingFX_Echo_Level" , 0x00 },
                { "VelvoniaSingFX_MagicVoice" , 0x00 },
                { "VelvoniaSingFX_MagicVoice_Mode" , 0x00 },
                { "AIMagicVoice" , 0x00 }
            };
        }
    }
}
