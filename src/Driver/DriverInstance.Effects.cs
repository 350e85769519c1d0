using System;
using System.Collections.Generic;
using System.Linq;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The effects: which ones a jack shows, their SDK switches, and their state on the HID device.
    /// </summary>
    public partial class DriverInstance
    {
        /// <summary>
        /// The effects with a panel or a switch of their own, in the order the effect window stacks
        /// their panels. On capture, the compressor, noise gate, LDR and HD noise reduction are
        /// switched from the recording effect, so they have none.
        /// </summary>
        private static readonly CmLicenseCategory[] renderEffectOrder =
        {
            CmLicenseCategory.CLC_Equalizer10Bands,
            CmLicenseCategory.CLC_SpeakerShifter,
            CmLicenseCategory.CLC_VelvoniaSurroundHeadphone,
            CmLicenseCategory.CLC_EnvironmentEffects,
            CmLicenseCategory.CLC_VelvoniaSingFX_KeyShifting,
            CmLicenseCategory.CLC_VelvoniaSingFX_VocalFading,
            CmLicenseCategory.CLC_VelvoniaAudioBrilliant,
            CmLicenseCategory.CLC_VelvoniaDynamicBass,
            CmLicenseCategory.CLC_VelvoniaSmartVolume,
            CmLicenseCategory.CLC_VelvoniaVoiceClarity,
            CmLicenseCategory.CLC_SurroundMax,
            CmLicenseCategory.CLC_AINoiseReduction,
            CmLicenseCategory.CLC_HeadTracking,
            CmLicenseCategory.CLC_MCJT,
        };
        private static readonly CmLicenseCategory[] captureEffectOrder =
        {
            CmLicenseCategory.CLC_AIMagicVoice,
            CmLicenseCategory.CLC_Equalizer10Bands,
            CmLicenseCategory.CLC_VelvoniaSingFX_Echo,
            CmLicenseCategory.CLC_NoiseReduction,
            CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice,
            CmLicenseCategory.CLC_AINoiseReduction,
        };

        private const string propertyName_SpeakerShifter_Enable = "Enable_SS_LFX";

        public void GetOrderedSupportedEffectList(JackDeviceInfo devInfo, ref List<CmLicenseCategory> effectList)
        {
            CmLicenseCategory[] order = devInfo.dataFlow == CmDataFlow.CDF_Capture ? captureEffectOrder : renderEffectOrder;
            effectList.Clear();
            effectList.AddRange(order.Where(devInfo.licenseCategoryList.Contains));
        }

        /// <summary>
        /// The SDK property that switches the effect on and off. propName stays as it is for a
        /// category with no switch.
        /// </summary>
        public void GetPropertyKeyName(CmDataFlow dataFlow, CmLicenseCategory category, ref string propName)
        {
            bool capture = dataFlow == CmDataFlow.CDF_Capture;
            switch (category)
            {
                case CmLicenseCategory.CLC_Equalizer10Bands: propName = capture ? "MicEQ_Enable" : "Enable_EQ_GFX"; break;
                case CmLicenseCategory.CLC_AINoiseReduction: propName = capture ? "AI_NR_Enable" : "AI_Playback_NR_Enable"; break;
                case CmLicenseCategory.CLC_SpeakerShifter: propName = propertyName_SpeakerShifter_Enable; break;
                case CmLicenseCategory.CLC_VelvoniaSurroundHeadphone: propName = "Enable_CONLAB_HPSPK_LFX"; break;
                case CmLicenseCategory.CLC_EnvironmentEffects: propName = "Enable_RFX_GFX"; break;
                case CmLicenseCategory.CLC_VelvoniaSingFX_KeyShifting: propName = "Enable_KEYSHIFT_GFX"; break;
                case CmLicenseCategory.CLC_VelvoniaSingFX_VocalFading: propName = "Enable_VOCALCANCEL_GFX"; break;
                case CmLicenseCategory.CLC_VelvoniaAudioBrilliant: propName = "Enable_AUDIOBRILLIANT_LFX"; break;
                case CmLicenseCategory.CLC_VelvoniaDynamicBass: propName = "Enable_VIRTUALBASS_LFX"; break;
                case CmLicenseCategory.CLC_VelvoniaSmartVolume: propName = "Enable_ADAPTIVEVOLUME_GFX"; break;
                case CmLicenseCategory.CLC_VelvoniaVoiceClarity: propName = "Enable_VOICECLARITY_LFX"; break;
                case CmLicenseCategory.CLC_SurroundMax: propName = "Enable_Channel_COPY_LFX"; break;
                case CmLicenseCategory.CLC_HeadTracking: propName = "HeadTracking_Enable"; break;
                case CmLicenseCategory.CLC_MCJT: propName = "VigilanceMode"; break;
                case CmLicenseCategory.CLC_VelvoniaSingFX_Echo: propName = "Enable_MICECHO"; break;
                case CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice: propName = "Enable_MAGICVOICE"; break;
                case CmLicenseCategory.CLC_NoiseReduction: propName = "NR_Enable"; break;
                case CmLicenseCategory.CLC_HDNoiseReduction: propName = "HD_NR_Enable"; break;
                case CmLicenseCategory.CLC_Compressor: propName = "Compressor_Enable"; break;
                case CmLicenseCategory.CLC_NoiseGate: propName = "NoiseGate_Enable"; break;
                case CmLicenseCategory.CLC_AIMagicVoice: propName = "AI_MagicVoice_Enable"; break;
            }
        }

        /// <summary>
        /// Tells the HID device of the jack the effect's new state: report ID 0xED, the effect
        /// code, the value.
        /// </summary>
        public void SetHIDStatusByAudioUid(Guid audEndptUID, string propName, byte value)
        {
            JackDeviceInfo jack = jackDeviceList.Find(x => x.audEndptUID == audEndptUID);
            byte effectCode = HIDEffect.GetHIDEffectCodeByPropertyName(propName);
            if (jack == null || jack.CmHIDGuid == Guid.Empty || effectCode == 0) return;

            byte[] report = new byte[HIDEffect.ReportLength];
            report[0] = HIDEffect.CmHIDReportID;
            report[1] = effectCode;
            report[2] = value;
            HidSdkService.SetOutputReport(jack.CmHIDGuid, report);
        }

        /// <summary>
        /// The effect was switched on the device itself: its property follows on each jack of
        /// that HID device whose switch carries this code. The new state is the one the device
        /// reports when asked, else the opposite of the current one.
        /// </summary>
        public void OnHID_PropertyChanged(Guid hidUid, byte effectCode)
        {
            CmLicenseCategory? license = HIDEffect.GetRequiredLicenseByEffectCode(effectCode);
            if (license == null) return;

            int? reported = null;
            if (HidSdkService.GetInputReport(hidUid, new byte[] { HIDEffect.CmHIDReportID, effectCode }, out byte[] report)
                && report.Length > 2 && report[0] == HIDEffect.CmHIDReportID && report[1] == effectCode)
            {
                reported = report[2];
            }

            foreach (JackDeviceInfo jack in FindJacksByHID(hidUid).Where(x => x.licenseCategoryList.Contains(license.Value)))
            {
                string propName = "";
                GetPropertyKeyName(jack.dataFlow, license.Value, ref propName);
                if (HIDEffect.GetHIDEffectCodeByPropertyName(propName) != effectCode) continue;

                VelvoniaSdkService.GetProperty(jack.audEndptUID, propName, out int current);
                int value = reported ?? (current == 1 ? 0 : 1);
                LogHelper.Debug($"HID effect 0x{effectCode:X2}: {propName} = {value}");
                VelvoniaSdkService.SetProperty(jack.audEndptUID, propName, value);
            }
        }

        /// <summary>
        /// The device's 7.1 button: turns the speaker shifter over and tells the HID device.
        /// </summary>
        public void OnHID_PropertyControl(JackDeviceInfo jack)
        {
            VelvoniaSdkService.GetProperty(jack.audEndptUID, propertyName_SpeakerShifter_Enable, out int current);
            int value = current == 1 ? 0 : 1;
            if (VelvoniaSdkService.SetProperty(jack.audEndptUID, propertyName_SpeakerShifter_Enable, value))
            {
                SetHIDStatusByAudioUid(jack.audEndptUID, propertyName_SpeakerShifter_Enable, (byte)value);
            }
        }
    }
}
