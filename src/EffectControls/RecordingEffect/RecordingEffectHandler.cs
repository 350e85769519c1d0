/*
 * Translates recording-effect modes into device properties for one audio endpoint through the SDK
 * service, and keeps the on/off state, last mode and a snapshot of the six compressor parameters
 * in an ini file. SetMode writes a fixed set of enable flags per mode and records the mode.
 * GetProperty and SetProperty wrap the SDK calls, returning 0 for success and 5 for failure.
 * SaveCompressorSettings and RestoreCompressorSettings copy the compressor parameters between the
 * device and the CompressorSettings section.
 */
using System;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    internal class RecordingEffectHandler
    {
        private readonly Guid _audioUid;

        private readonly VelvoniaSdkService _sdkService;

        private int lastErrorCode;

        private IniFileHelper iniRecordingEffect;

        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public string GetLastErrorString()
        {
            return lastErrorString;
        }

        private string lastErrorString = "";

        /// <summary>
        /// Holds the last mode passed to SetMode; GetLastMode reads the ini instead of this field.
        /// </summary>
        private RecordingEffectMode noiseReductionMode = RecordingEffectMode.None;

        public RecordingEffectHandler(Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
        }

        /// <summary>
        /// Only the exact text "true" counts as enabled; a missing entry reads as empty and gives
        /// false.
        /// </summary>
        public bool IsEnabled()
        {
            string text = iniRecordingEffect.ReadString("IsEnabled", "", "Settings");
            if (text == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the stored text to a mode; anything other than the three names, including an empty
        /// entry, gives None.
        /// </summary>
        public RecordingEffectMode GetLastMode()
        {
            string text = iniRecordingEffect.ReadString("LastMode", "", "Settings");
            if (text == "Compressor")
            {
                return RecordingEffectMode.Compressor;
            }
            if (text == "AINR")
            {
                return RecordingEffectMode.AINR;
            }
            if (text == "LDR")
            {
                return RecordingEffectMode.LDR;
            }
            return RecordingEffectMode.None;
        }

        /// <summary>
        /// Each mode writes its own set of device flags and then records itself. Compressor enables
        /// the compressor and NR_Enable and clears HD_NR and AI_NR, leaving the compressor
        /// parameters and noise gate as they are. LDR enables the compressor with fixed parameters
        /// and HD_NR only, and AINR enables only AI_NR. None clears all five flags and writes
        /// IsEnabled false without touching LastMode, so the previous mode survives switching off.
        /// The result is 0 whatever the individual writes return.
        /// </summary>
        public int SetMode(RecordingEffectMode mode)
        {
            int inValue = 0;
            if (mode == RecordingEffectMode.Compressor)
            {
                inValue = 1;
                SetProperty("Compressor_Enable", inValue);
                inValue = 1;
                SetProperty("NR_Enable", inValue);
                inValue = 0;
                SetProperty("HD_NR_Enable", inValue);
                inValue = 0;
                SetProperty("AI_NR_Enable", inValue);
                iniRecordingEffect.Write("LastMode", "Compressor", "Settings");
                iniRecordingEffect.Write("IsEnabled", "true", "Settings");
            }
            else if (mode == RecordingEffectMode.LDR)
            {
                inValue = 1;
                SetProperty("Compressor_Enable", inValue);
                inValue = 0;
                SetProperty("NoiseGate_Enable", inValue);
                // LDR overwrites the compressor parameters, which is why callers save them before
                // switching to it.
                inValue = 24;
                SetProperty("Compressor_Threshold", inValue);
                inValue = 10;
                SetProperty("Compressor_KneeWidth", inValue);
                inValue = 8;
                SetProperty("Compressor_Ratio", inValue);
                inValue = 21;
                SetProperty("Compressor_MakeUpGain", inValue);
                inValue = 2;
                SetProperty("Compressor_AttackTime", inValue);
                inValue = 100;
                SetProperty("Compressor_ReleaseTime", inValue);
                inValue = 0;
                SetProperty("AI_NR_Enable", inValue);
                inValue = 0;
                SetProperty("NR_Enable", inValue);
                inValue = 1;
                SetProperty("HD_NR_Enable", inValue);
                iniRecordingEffect.Write("LastMode", "LDR", "Settings");
                iniRecordingEffect.Write("IsEnabled", "true", "Settings");
            }
            else if (mode == RecordingEffectMode.AINR)
            {
                inValue = 1;
                SetProperty("AI_NR_Enable", inValue);
                inValue = 0;
                SetProperty("Compressor_Enable", inValue);
                inValue = 0;
                SetProperty("NoiseGate_Enable", inValue);
                inValue = 0;
                SetProperty("NR_Enable", inValue);
                inValue = 0;
                SetProperty("HD_NR_Enable", inValue);
                iniRecordingEffect.Write("LastMode", "AINR", "Settings");
                iniRecordingEffect.Write("IsEnabled", "true", "Settings");
            }
            else if (mode == RecordingEffectMode.None)
            {
                inValue = 0;
                SetProperty("NoiseGate_Enable", inValue);
                inValue = 0;
                SetProperty("Compressor_Enable", inValue);
                inValue = 0;
                SetProperty("AI_NR_Enable", inValue);
                inValue = 0;
                SetProperty("NR_Enable", inValue);
                inValue = 0;
                SetProperty("HD_NR_Enable", inValue);
                iniRecordingEffect.Write("IsEnabled", "false", "Settings");
            }
            noiseReductionMode = mode;
            return 0;
        }

        /// <summary>
        /// On failure, outValue keeps whatever the caller passed in, and 5 is returned instead of
        /// 0.
        /// </summary>
        public int GetProperty(string key, ref int outValue)
        {
            if (_sdkService.GetProperty(_audioUid, key, out int value))
            {
                outValue = value;
                return 0;
            }
            return 5;
        }

        /// <summary>
        /// Returns 0 when the SDK accepts the value and 5 when it does not.
        /// </summary>
        public int SetProperty(string key, int inValue)
        {
            _sdkService.SetProperty(_audioUid, key, inValue);
            if (!_sdkService.SetProperty(_audioUid, key, inValue))
            {
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// Copies the six compressor parameters from the device, not from the sliders, into
        /// CompressorSettings as decimal text; a parameter that fails to read keeps its previously
        /// saved entry.
        /// </summary>
        public void SaveCompressorSettings()
        {
            int outValue = 0;
            outValue = 0;
            if (GetProperty("Compressor_Threshold", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_Threshold", outValue.ToString(), "CompressorSettings");
            }
            outValue = 0;
            if (GetProperty("Compressor_Ratio", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_Ratio", outValue.ToString(), "CompressorSettings");
            }
            outValue = 0;
            if (GetProperty("Compressor_KneeWidth", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_KneeWidth", outValue.ToString(), "CompressorSettings");
            }
            outValue = 0;
            if (GetProperty("Compressor_AttackTime", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_AttackTime", outValue.ToString(), "CompressorSettings");
            }
            outValue = 0;
            if (GetProperty("Compressor_ReleaseTime", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_ReleaseTime", outValue.ToString(), "CompressorSettings");
            }
            outValue = 0;
            if (GetProperty("Compressor_MakeUpGain", ref outValue) == 0)
            {
                iniRecordingEffect.Write("Compressor_MakeUpGain", outValue.ToString(), "CompressorSettings");
            }
        }

        /// <summary>
        /// Writes each saved parameter back to the device in the same order; empty entries are
        /// skipped, so with nothing saved the device is left as it is. Convert.ToInt32 throws on
        /// non-numeric or out-of-range text, and the empty catch ends the restore there, leaving
        /// later parameters at their device values.
        /// </summary>
        public void RestoreCompressorSettings()
        {
            string text = "";

            try
            {
                text = iniRecordingEffect.ReadString("Compressor_Threshold", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_Threshold", Convert.ToInt32(text));
                }

                text = iniRecordingEffect.ReadString("Compressor_Ratio", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_Ratio", Convert.ToInt32(text));
                }

                text = iniRecordingEffect.ReadString("Compressor_KneeWidth", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_KneeWidth", Convert.ToInt32(text));
                }

                text = iniRecordingEffect.ReadString("Compressor_AttackTime", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_AttackTime", Convert.ToInt32(text));
                }

                text = iniRecordingEffect.ReadString("Compressor_ReleaseTime", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_ReleaseTime", Convert.ToInt32(text));
                }

                text = iniRecordingEffect.ReadString("Compressor_MakeUpGain", "", "CompressorSettings");
                if (text != "")
                {
                    SetProperty("Compressor_MakeUpGain", Convert.ToInt32(text));
                }
            }
            catch
            {
            }
        }
    }
}
