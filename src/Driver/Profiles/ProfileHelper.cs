using System;
using System.Collections.Generic;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver.Profiles
{
    /// <summary>
    /// What a profile key of ProfileTemplate stands for on the device. A key that names a licence
    /// without "CLC_" (Equalizer10Bands) is that effect's switch; the other keys are its settings.
    /// </summary>
    public static class ProfileHelper
    {
        /// <summary>
        /// A speaker's gain step (-13..4) → the distance value the device stores. Each distance
        /// appears once, so the table also reads backwards.
        /// </summary>
        public static readonly Dictionary<int, int> GainDistance = new Dictionary<int, int>()
        {
            {  -13, 50 },
            {  -12, 47 },
            {  -11, 44 },
            {  -10, 42 },
            {  -9, 40 },
            {  -8, 37 },
            {  -7, 35 },
            {  -6, 33 },
            {  -5, 31 },
            {  -4, 30 },
            {  -3, 28 },
            {  -2, 26 },
            {  -1, 25 },
            {  0, 24 },
            {  1, 22 },
            {  2, 21 },
            {  3, 20 },
            {  4, 19 },
        };

        private static readonly Dictionary<string, (CmLicenseCategory license, string property)> settings = new Dictionary<string, (CmLicenseCategory, string)>
        {
            { "EnvironmentEffects_Mode", (CmLicenseCategory.CLC_EnvironmentEffects, "RFX_ENVIRONMENT") },
            { "EnvironmentEffects_Room", (CmLicenseCategory.CLC_EnvironmentEffects, "RFX_ROOMSIZE") },
            { "VelvoniaAudioBrilliant_Level", (CmLicenseCategory.CLC_VelvoniaAudioBrilliant, "AUDIOBRILLIANT_LEVEL") },
            { "VelvoniaDynamicBass_Level", (CmLicenseCategory.CLC_VelvoniaDynamicBass, "VIRTUALBASS_Level") },
            { "VelvoniaDynamicBass_Freq", (CmLicenseCategory.CLC_VelvoniaDynamicBass, "VIRTUALBASS_CutOffFrequency") },
            { "VelvoniaSingFX_KeyShifting_Level", (CmLicenseCategory.CLC_VelvoniaSingFX_KeyShifting, "KEYSHIFT_LEVEL") },
            { "VelvoniaSingFX_VocalFading_Level", (CmLicenseCategory.CLC_VelvoniaSingFX_VocalFading, "VOCALCANCEL_LEVEL") },
            { "VelvoniaSmartVolume_Level", (CmLicenseCategory.CLC_VelvoniaSmartVolume, "ADAPTIVEVOLUME_LEVEL") },
            { "VelvoniaSmartVolume_Mode", (CmLicenseCategory.CLC_VelvoniaSmartVolume, "ADAPTIVEVOLUME_MODE") },
            { "VelvoniaVoiceClarity_Level", (CmLicenseCategory.CLC_VelvoniaVoiceClarity, "VOICECLARITY_LEVEL") },
            { "VelvoniaVoiceClarity_NSLevel", (CmLicenseCategory.CLC_VelvoniaVoiceClarity, "VOICECLARITY_NOISESUPP_LEVEL") },
            { "HeadTracking_Reverb", (CmLicenseCategory.CLC_HeadTracking, "HeadTracking_Reverb_Enable") },
            { "VelvoniaSurroundHeadphone_Mode", (CmLicenseCategory.CLC_VelvoniaSurroundHeadphone, "CONLAB_HPSPK_MODE") },
            { "VelvoniaSurroundHeadphone_Room", (CmLicenseCategory.CLC_VelvoniaSurroundHeadphone, "CONLAB_HPSPK_ROOMSIZE") },
            { "NoiseReduction_Level", (CmLicenseCategory.CLC_NoiseReduction, Constant.NRLevel) },
            { "VelvoniaSingFX_Echo_Level", (CmLicenseCategory.CLC_VelvoniaSingFX_Echo, "MICECHO_Level") },
            { "VelvoniaSingFX_MagicVoice_Mode", (CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice, "MagicVoice_Selection") },
        };

        /// <summary>
        /// The licence a key belongs to, and its SDK property; property is null for a switch, whose
        /// name DriverInstance.GetPropertyKeyName gives. False for a key of no licence.
        /// </summary>
        public static bool TryGetProperty(CmDataFlow dataFlow, string key, out CmLicenseCategory license, out string property)
        {
            bool capture = dataFlow == CmDataFlow.CDF_Capture;
            property = null;
            if (settings.TryGetValue(key, out var setting))
            {
                (license, property) = setting;
                return true;
            }
            if (key.StartsWith("EqBnad"))
            {
                license = CmLicenseCategory.CLC_Equalizer10Bands;
                property = string.Format(capture ? Constant.MicEQBandGain : Constant.EQBandGain, key.Substring("EqBnad".Length));
                return true;
            }
            if (key == "AINoiseReduction_Level")
            {
                license = CmLicenseCategory.CLC_AINoiseReduction;
                property = capture ? Constant.AINRCaptureLevel : Constant.AINRPlaybackLevel;
                return true;
            }
            if (key.EndsWith("_ANGLE") || key.EndsWith("_DIST"))
            {
                license = CmLicenseCategory.CLC_SpeakerShifter;
                property = "SS_" + key;
                return true;
            }
            return Enum.TryParse("CLC_" + key, out license);
        }

        /// <summary>
        /// A profile value as the device takes it: a speaker's angle is stored half a turn on,
        /// kept within one turn, as SpeakerButton writes it, and its distance comes from its gain.
        /// </summary>
        public static int ToDevice(string key, int value)
        {
            if (key.EndsWith("_ANGLE"))
            {
                value += 180;
                if (value > 360) value -= 360;
                return value;
            }
            if (key.EndsWith("_DIST"))
            {
                return GainDistance.TryGetValue(value, out int distance) ? distance : value;
            }
            return value;
        }

        /// <summary>
        /// The profile value of a device value; a distance that is in no table entry reads as gain
        /// 0, as SpeakerButton reads it.
        /// </summary>
        public static int FromDevice(string key, int value)
        {
            if (key.EndsWith("_ANGLE"))
            {
                return value - 180;
            }
            if (key.EndsWith("_DIST"))
            {
                foreach (var item in GainDistance)
                {
                    if (item.Value == value) return item.Key;
                }
                return 0;
            }
            return value;
        }
    }
}
