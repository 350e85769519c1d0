using static Zalrerel.VelvoniaSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// HID Effect Definitions - Maps Effect codes to Feature property names
    /// 
    /// IMPORTANT: A single Effect value (0x01-0x16) can correspond to MULTIPLE property names!
    /// For example, Effect 0x0E (AINR) includes both "AI_NR_Enable" and "AI_Playback_NR_Enable".
    /// The GetHIDEffectCodeByPropertyName method handles this by providing reverse lookup.
    /// </summary>
    public static class HIDEffect
    {
        /// <summary>
        /// Full HID report size in bytes.
        /// </summary>
        public const int ReportLength = 16;
        public const int EffectCmdLength = 2;
        public const byte CmHIDReportID = 0xED;

        /// <summary>
        /// Keys compare ordinally, so names are case-sensitive. Two keys may share one code, as
        /// with the two AI noise-reduction names under 0x0E. Effect codes 0x08, 0x0A-0x0C, 0x13 and
        /// 0x14 have no property name here.
        /// </summary>
        private static readonly Dictionary<string, byte> _propertyToEffectMap = new Dictionary<string, byte>(StringComparer.Ordinal)
        {
            { "Enable_EQ_GFX", Effect_Equalizer },
            { "Enable_CONLAB_HPSPK_LFX", Effect_VelvoniaSurroundHeadphone },
            { "Enable_AUDIOBRILLIANT_LFX", Effect_VelvoniaAudioBrilliant },
            { "Enable_VIRTUALBASS_LFX", Effect_VelvoniaDynamicBass },
            { "Enable_ADAPTIVEVOLUME_GFX", Effect_VelvoniaSmartVolume },
            { "Enable_VOICECLARITY_LFX", Effect_VelvoniaVoiceClarity },
            { "Enable_Channel_COPY_LFX", Effect_VelvoniaSurroundMax },
            { "Enable_MAGICVOICE", Effect_MagicVoice },
            { "NR_Enable", Effect_NoiseReduction },
            { "AI_NR_Enable", Effect_AINR },
            { "AI_Playback_NR_Enable", Effect_AINR },
            { "AI_MagicVoice_Enable", Effect_AIMagicVoice },
            { "MicEQ_Enable", Effect_MicEqualizer },
            { "Compressor_Enable", Effect_Compressor },
            { "NoiseGate_Enable", Effect_NoiseGate },
            { "HeadTracking_Enable", Effect_HeadTracking },
            { "Enable_SS_LFX", Effect_SpeakerShifter }
        };

        /// <summary>
        /// This initializer must stay below _propertyToEffectMap, because static fields initialize
        /// in text order and the source map would otherwise still be null. Where several names
        /// share a code, the name enumerated first becomes the primary one, so 0x0E maps back to
        /// only one of its two names.
        /// </summary>
        private static readonly Dictionary<byte, string> _effectToPrimaryPropertyMap = _propertyToEffectMap
            .GroupBy(kv => kv.Value)
            .ToDictionary(g => g.Key, g => g.First().Key); // Take first mapping when duplicates exist

        /// <summary>
        /// Get HID Effect code by property name.
        /// </summary>
        /// <param name="propertyName">Feature name string of <see cref="Constant"/></param>
        /// <returns>HID effect code</returns>
        public static byte GetHIDEffectCodeByPropertyName(string propertyName)
        {
            // 0 means "no effect", since no effect code uses 0x00. Null, empty and unknown names
            // all return it.
            if (string.IsNullOrEmpty(propertyName)) return 0;
            return _propertyToEffectMap.TryGetValue(propertyName, out var code) ? code : (byte)0;
        }

        /// <summary>
        /// Get the primary property name by its Effect.
        /// </summary>
        /// <param name="effectCode">HID effect code</param>
        /// <returns>Primary property name of the effect (string)</returns>
        public static string GetPropertyNameByHIDEffectCode(byte effectCode)
        {
            // Returns an empty string for any code that has no mapped name, including 0 and the
            // unmapped codes 0x08, 0x0A-0x0C, 0x13 and 0x14.
            return _effectToPrimaryPropertyMap.TryGetValue(effectCode, out var propertyName) ? propertyName : string.Empty;
        }

        /// <summary>
        /// Get SDK license type enumeration by Effect code.
        /// </summary>
        /// <param name="effectCode">HID effect code</param>
        /// <returns>License type (<see cref="CmLicenseCategory"/>)</returns>
        public static CmLicenseCategory? GetRequiredLicenseByEffectCode(byte effectCode)
        {
            // Stays null for any code with no licence case below, for example 0x0A or 0x0B.
            // Callers must handle a null result.
            CmLicenseCategory? lic = null;

            switch (effectCode)
            {
                case Effect_Equalizer: lic = CmLicenseCategory.CLC_Equalizer10Bands; break;
                case Effect_VelvoniaSurroundHeadphone: lic = CmLicenseCategory.CLC_VelvoniaSurroundHeadphone; break;
                case Effect_VelvoniaAudioBrilliant: lic = CmLicenseCategory.CLC_VelvoniaAudioBrilliant; break;
                case Effect_VelvoniaDynamicBass: lic = CmLicenseCategory.CLC_VelvoniaDynamicBass; break;
                case Effect_VelvoniaSmartVolume: lic = CmLicenseCategory.CLC_VelvoniaSmartVolume; break;
                case Effect_VelvoniaVoiceClarity: lic = CmLicenseCategory.CLC_VelvoniaVoiceClarity; break;
                case Effect_VelvoniaSurroundMax: lic = CmLicenseCategory.CLC_SurroundMax; break;
                case Effect_MagicVoice: lic = CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice; break;
                case Effect_NoiseReduction: lic = CmLicenseCategory.CLC_NoiseReduction; break;
                case Effect_AINR: lic = CmLicenseCategory.CLC_AINoiseReduction; break;
                case Effect_AIMagicVoice: lic = CmLicenseCategory.CLC_AIMagicVoice; break;
                // The mic equalizer and the playback equalizer (0x01) both need the same 10-band
                // equalizer licence.
                case Effect_MicEqualizer: lic = CmLicenseCategory.CLC_Equalizer10Bands; break;
                case Effect_Compressor: lic = CmLicenseCategory.CLC_Compressor; break;
                case Effect_NoiseGate: lic = CmLicenseCategory.CLC_NoiseGate; break;
                case Effect_HeadTracking: lic = CmLicenseCategory.CLC_HeadTracking; break;
                case Effect_SpeakerShifter: lic = CmLicenseCategory.CLC_SpeakerShifter; break;
            }

            return lic;
        }

        /// <summary>
        /// Effect_Equalizer
        /// </summary>
        public const byte Effect_Equalizer = 0x01;

        /// <summary>
        /// Effect_VelvoniaSurroundHeadphone
        /// </summary>
        public const byte Effect_VelvoniaSurroundHeadphone = 0x02;

        /// <summary>
        /// Effect_VelvoniaAudioBrilliant
        /// </summary>
        public const byte Effect_VelvoniaAudioBrilliant = 0x03;

        /// <summary>
        /// Effect_VelvoniaDynamicBass
        /// </summary>
        public const byte Effect_VelvoniaDynamicBass = 0x04;

        /// <summary>
        /// Effect_VelvoniaSmartVolume
        /// </summary>
        public const byte Effect_VelvoniaSmartVolume = 0x05;

        /// <summary>
        /// Effect_VelvoniaVoiceClarity
        /// </summary>
        public const byte Effect_VelvoniaVoiceClarity = 0x06;

        /// <summary>
        /// Effect_VelvoniaSurroundMax
        /// </summary>
        public const byte Effect_VelvoniaSurroundMax = 0x07;

        /// <summary>
        /// Effect_ENC
        /// </summary>
        public const byte Effect_ENC = 0x08;

        /// <summary>
        /// Effect_MagicVoice
        /// </summary>
        public const byte Effect_MagicVoice = 0x09;

        /// <summary>
        /// Effect_ProfileControl
        /// </summary>
        public const byte Effect_ProfileControl = 0x0A;

        /// <summary>
        /// Effect_LED
        /// </summary>
        public const byte Effect_LED = 0x0B;

        /// <summary>
        /// Effect_LEDMode
        /// </summary>
        public const byte Effect_LEDMode = 0x0C;

        /// <summary>
        /// Effect_NoiseReduction
        /// </summary>
        public const byte Effect_NoiseReduction = 0x0D;

        /// <summary>
        /// Effect_AINR
        /// </summary>
        public const byte Effect_AINR = 0x0E;

        /// <summary>
        /// Effect_AIMagicVoice
        /// </summary>
        public const byte Effect_AIMagicVoice = 0x0F;

        /// <summary>
        /// Effect_MicEqualizer
        /// </summary>
        public const byte Effect_MicEqualizer = 0x10;

        /// <summary>
        /// Effect_Compressor
        /// </summary>
        public const byte Effect_Compressor = 0x11;

        /// <summary>
        /// Effect_NoiseGate
        /// </summary>
        public const byte Effect_NoiseGate = 0x12;

        /// <summary>
        /// Effect_LDR
        /// </summary>
        public const byte Effect_LDR = 0x13;

        /// <summary>
        /// Effect_HighPassFilter
        /// </summary>
        public const byte Effect_HighPassFilter = 0x14;

        /// <summary>
        /// Effect_HeadTracking
        /// </summary>
        public const byte Effect_HeadTracking = 0x15;

        /// <summary>
        /// Effect_SpeakerShifter
        /// </summary>
        public const byte Effect_SpeakerShifter = 0x16;
    }
}
