/*
 * Wraps the AI voice effect for one audio device. The constructor reads a target voice list from a
 * JSON file in a work folder named in the registry, checks the voice files and starts a server
 * process if it is not running. Later calls turn effect settings into SDK property writes and
 * registry values. Errors are not thrown; they go into a shared code and message pair that
 * IsAvailable checks. Pitch values pass through the SDK and the registry as integers in tenths.
 * Pitch estimation is driven by debug-mode writes and polled through registry results, which
 * GetDefaultPitchValue then uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using ElmeZa.UI.EffectControls.RecordingEffect;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using System.Windows.Documents;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// All file and process setup happens in the constructor, and every later call addresses the
    /// device id given to it.
    /// </summary>
    class AiMagicVoice : IMagicVoice
    {
        /// <summary>
        /// Device id passed as the first argument of every SDK property read and write.
        /// </summary>
        readonly Guid _audioUid;
        readonly VelvoniaSdkService _sdkService;
        /// <summary>
        /// Deserialized target voice list, which stays null when the JSON file is missing; its
        /// order defines the indexes used by GetTargetVoiceTargetName and GetDefaultPitchValue.
        /// </summary>
        Root targetVoiceList;
        /// <summary>
        /// Registry subkey shared by every registry read and write in this class, including the
        /// pitch-estimation and check results read back here.
        /// </summary>
        private const string RVC_REG_SUB_KEY = @"Software\ZalreRel\RVC\";
        /// <summary>
        /// Zero means no error. The constructor, IsEnabled and GetDefaultPitchValue set it, and
        /// IsAvailable reports unavailable while it is nonzero.
        /// </summary>
        private int lastErrorCode = 0;

        //----------------------------------------------------------
        // For debug trace
        //----------------------------------------------------------
        public int GetLastErrorCode() { return lastErrorCode; }
        public string GetLastErrorString() { return lastErrorString; }

        private void DebugMessageWriteLine(string message)
        {
        }

        /// <summary>
        /// Filled in JSON order before the target count is checked, so it is populated even when
        /// construction stops with fewer than four targets.
        /// </summary>
        private List<string> targetVoiceFriendlyNames = new List<string>();
        /// <summary>
        /// Some getters update only this message and leave the code unchanged. GetDefaultPitchValue
        /// also stores status text here when it succeeds.
        /// </summary>
        private string lastErrorString = "";

        public AiMagicVoice(Guid audioUid)
        {
            _audioUid = audioUid;

            // The SDK service comes from the shared driver instance, so every instance uses the
            // same service.
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            string rvcWorkFolder = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "RvcWorkFolder");
            // The JSON file and every voice file it names are expected in the pretrain_target
            // folder beneath the work folder.
            string targetVoicesJsonFile = rvcWorkFolder + @"\pretrain_target\TargetVoices.json";

            if (!File.Exists(targetVoicesJsonFile))
            {
                // Each failure returns at once and skips the later checks and the server start;
                // -991, -992 and -995 mark the file checks, and -993 and -994 mark the server
                // start.
                lastErrorCode = -991;
                lastErrorString = "Error: Unable to find TargetVoices.json file in pretrain_target folder!";
                return;
            }

            string targetVoicesJsonContent = File.ReadAllText(targetVoicesJsonFile);

            targetVoiceList = JsonConvert.DeserializeObject<Root>(targetVoicesJsonContent);

            foreach (TargetVoice targetVoice in targetVoiceList.TargetVoices)
            {
                targetVoiceFriendlyNames.Add(targetVoice.friendlyName);
            }

            // At least four targets are required; five or more pass this check.
            if (targetVoiceList.TargetVoices.Count < 4)
            {
                lastErrorCode = -995;
                lastErrorString = "TargetVoices.json does Not have 4 targets.";
                DebugMessageWriteLine("Error: " + lastErrorString);
                return;
            }

            foreach (TargetVoice targetVoice in targetVoiceList.TargetVoices)
            {
                // Stops at the first missing voice file, so only that file's name ends up in the
                // message.
                if (!File.Exists(rvcWorkFolder + @"\pretrain_target\" + targetVoice.fileName))
                {
                    lastErrorCode = -992;
                    lastErrorString = "Unable to find the target voice file: " + targetVoice.fileName;
                    return;
                }
            }

            string rvcServerCppExecutable = @"CmRVCServerCpp";
            // GetProcessesByName takes the name without the .exe extension, which is why the start
            // path below adds it.
            var runningProcesses = Process.GetProcessesByName(rvcServerCppExecutable);
            if (runningProcesses.Length == 0)
            {
                DebugMessageWriteLine("CmRVCServerCpp is NOT running. Starting CmRVCServerCpp.exe...");

                try
                {
                    // The name is looked up again right after starting, with no wait; an empty
                    // result records -993, and an exception from starting records -994.
                    Process.Start(rvcWorkFolder + @"\CmRVCServerCpp.exe");
                    runningProcesses = Process.GetProcessesByName(rvcServerCppExecutable);
                    if (runningProcesses.Length == 0)
                    {
                        lastErrorCode = -993;
                        lastErrorString = "Unable to find CmRVCServerCpp running.";
                    }
                }
                catch
                {
                    lastErrorCode = -994;
                    lastErrorString = "Unable to run CmRVCServerCpp.";
                }
            }
        }

        //----------------------------------------------------------

        public List<string> GetTargetVoiceFriendlyNames()
        {
            // Returns the field itself, not a copy, so changes made by a caller show up here too.
            return targetVoiceFriendlyNames;
        }

        public string GetTargetVoiceTargetName(int index)
        {
            // The index follows JSON order; an index outside the list makes the indexer throw
            // ArgumentOutOfRangeException.
            return targetVoiceList.TargetVoices[index].targetName;
        }

        public int SetTarget(MagicVoice2Target target)
        {
            // The mask keeps the low seven bits as the index, and GetTarget adds 0x80 back. An
            // enum value of 0x82 is written as 2 and read back as 0x82.
            int value = (int)target & 0x7f;
            ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "TargetVoiceIndex", value);
            // Returns 0 when the SDK write succeeds and 1 otherwise; the result of the registry
            // write does not affect it.
            return _sdkService.SetProperty(_audioUid, "AI_MagicVoice_TargetIndex", value) ? 0 : 1;
        }

        public MagicVoice2Target GetTarget()
        {
            int value;
            if (_sdkService.GetProperty(_audioUid, "AI_MagicVoice_TargetIndex", out value))
            {
                return (MagicVoice2Target)(0x80 | value);
            }
            lastErrorString = "Unable to get AI_MagicVoice_TargetIndex property.";
            // On a failed read, Monster is the fallback and only the message changes.
            return MagicVoice2Target.Monster;
        }

        public double GetDefaultPitchValue(int targetVoiceIndex, int speakerGender)
        {
            // An estimation result of 0 together with a nonempty PitchEstAll string selects the
            // estimated pitch. Any other combination goes to the gender table.
            int pitchEstimationResult = GetPitchEstimationResult();

            string PitchEstAllRegRaw = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "PitchEstAll");

            if (pitchEstimationResult == 0 && PitchEstAllRegRaw != "")
            {
                Dictionary<string, int> PitchEstAllDict = new Dictionary<string, int>();

                // PitchEstAll holds name,value pairs in tenths. For example "A,35,B,-20" gives
                // A=35 and B=-20, so a target named B yields -2.0.
                string[] splitWords = PitchEstAllRegRaw.Split(',');

                if (splitWords.Length % 2 == 0)
                {
                    for (int i = 0; i < splitWords.Length; i = i + 2)
                    {
                        // A repeated name makes Add throw ArgumentException, and a value that is
                        // not an integer makes Convert.ToInt32 throw FormatException.
                        PitchEstAllDict.Add(splitWords[i], System.Convert.ToInt32(splitWords[i + 1]));
                    }

                    // A target name missing from the pairs makes this lookup throw
                    // KeyNotFoundException.
                    int targetPitchResult = PitchEstAllDict[targetVoiceList.TargetVoices[targetVoiceIndex].targetName];

                    lastErrorCode = 0;
                    lastErrorString = "Return default pitch according pitch estimation.";

                    return (double)targetPitchResult / 10;
                }
                else
                {
                    // An odd field count sets -1 and then reaches the final return of 0; it does
                    // not fall back to the gender table.
                    lastErrorCode = -1;
                    lastErrorString = "PitchEstAll registry data string is Not valid!";
                }
            }
            else
            {
                lastErrorCode = 0;
                lastErrorString = "Pitch estimation is Not available, just use default pitch according speaker gender and target gender.";

                // Gender 1 with a Female target raises pitch by 8, and gender 0 with a Male target
                // lowers it by 8. A matching pair gives 0. The string comparisons are
                // case-sensitive.
                string targetGender = targetVoiceList.TargetVoices[targetVoiceIndex].gender;

                if ((speakerGender == 1) && (targetGender == "Male"))
                {
                    return 0;
                }

                if ((speakerGender == 1) && (targetGender == "Female"))
                {
                    return 8;
                }

                if ((speakerGender == 0) && (targetGender == "Male"))
                {
                    return -8;
                }

                if ((speakerGender == 0) && (targetGender == "Female"))
                {
                    return 0;
                }
            }

            // Reached for an odd-length PitchEstAll string, for gender codes other than 0 and 1,
            // and for gender strings other than exactly "Male" or "Female".
            return 0;
        }

        public double GetPitch()
        {
            int value;
            if (_sdkService.GetProperty(_audioUid, "AI_MagicVoice_Pitch", out value))
            {
                // Stored in tenths, so a stored 25 reads as 2.5.
                return ((float)value / 10);
            }
            lastErrorString = "Unable to get AI_MagicVoice_Pitch property.";
            return 0.0;
        }

        public int SetEnable(bool enable)
        {
            int value = (enable == true) ? 1 : 0;

            bool onOffResult = _sdkService.SetProperty(_audioUid, "AI_MagicVoice_Enable", value);

            // Enabling also switches AI_NR_Enable on, and the result of that write is not checked.
            if (enable == true)
            {
                value = 1;
                _sdkService.SetProperty(_audioUid, "AI_NR_Enable", value);
            }
            else
            {
                // On disable, noise reduction is switched off unless the recording effect is
                // enabled with AINR as its last mode. In that case it stays on so that effect
                // keeps working.
                bool keepNROn = true;
                RecordingEffectHandler recordingEffectHandler = new RecordingEffectHandler(_audioUid);

                if (!(recordingEffectHandler.IsEnabled()))
                {
                    keepNROn = false;
                }
                else if (recordingEffectHandler.GetLastMode() != RecordingEffectMode.AINR)
                {
                    keepNROn = false;
                }

                if (keepNROn == false)
                {
                    value = 0;
                    _sdkService.SetProperty(_audioUid, "AI_NR_Enable", value);
                }
            }

            // Reflects only the AI_MagicVoice_Enable write: 0 on success and 1 on failure.
            return (onOffResult == true) ? 0 : 1;
        }

        public bool IsEnabled()
        {
            bool isEnabledFlag = false;

            int value;
            // A failed read sets code -1 as well as the message, and IsAvailable relies on that
            // code.
            bool isSdkGetPropertyOk = _sdkService.GetProperty(_audioUid, "AI_MagicVoice_Enable", out value);
            if (!isSdkGetPropertyOk)
            {
                lastErrorCode = -1;
                lastErrorString = "Unable to get AI Magic Voice Enable property.";
                return isEnabledFlag;
            }

            // Only a value of exactly 1 counts as enabled.
            isEnabledFlag = (value == 1 ? true : false);
            return isEnabledFlag;
        }

        public bool GetAutoPitchEnable()
        {
            // Any value other than 1, including 0, reads as off.
            int value = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Enable");

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public int SetPitchValue(double pitchValue)
        {
            // The cast truncates toward zero, so 2.57 becomes 25 and -1.27 becomes -12. The SDK
            // write result is ignored; only the registry write result is returned.
            int properPitch = (int)(pitchValue * 10);
            _sdkService.SetProperty(_audioUid, "AI_MagicVoice_Pitch", properPitch);
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "Pitch", properPitch);
        }

        private int GetGPUInfo(ref string gpuName, ref string videoMemory, ref string systemMemory, ref string hardwareCheck)
        {
            // Reads entries GPUInfo0 up to GPUInfo(count-1). The first entry whose fourth field is
            // nonzero fills all four outputs and ends the loop.
            int GPUInfoCount = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "GPUInfoCount");

            gpuName = "";
            videoMemory = "";
            systemMemory = "";
            hardwareCheck = "";

            for (int i = 0; i < GPUInfoCount; i++)
            {
                string GPUInfo = "GPUInfo" + i.ToString();

                string[] splitWords = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, GPUInfo).Split(',');

                // Entries with fewer than five fields are skipped.
                if (splitWords.Length >= 5)
                {
                    try
                    {
                        if (System.Convert.ToInt32(splitWords[3]) != 0)
                        {
                            gpuName = splitWords[0];
                            videoMemory = splitWords[1];
                            systemMemory = splitWords[2];
                            hardwareCheck = splitWords[4];

                            int videoPeriodIndex = videoMemory.IndexOf(".");
                            int systemPeriodIndex = systemMemory.IndexOf(".");

                            // Truncation happens only when both memory strings contain a period.
                            if ((videoPeriodIndex != -1) && (systemPeriodIndex != -1))
                            {
                                if ((videoMemory.Length >= (videoPeriodIndex + 2)) && (systemMemory.Length >= (systemPeriodIndex + 2)))
                                {
                                    //Only get 1 digit after the decimal point.
                                    videoMemory = videoMemory.Substring(0, videoPeriodIndex + 2);
                                    // For example, "7.96" becomes "7.9", and "16.0" stays "16.0".
                                    systemMemory = systemMemory.Substring(0, systemPeriodIndex + 2);
                                }
                            }

                            break;
                        }
                    }
                    catch
                    {
                        // A fourth field that is not an integer aborts the whole scan with -1.
                        return (-1);
                    }
                }
            }

            if ((gpuName == "") || (videoMemory == "") || (systemMemory == "") || (hardwareCheck == ""))
            {
                // Returns -2 when no entry qualified or when a chosen field was empty.
                return (-2);
            }

            return 0;
        }

        public bool IsAvailable()
        {
            // The result is not used; a failed read sets the error code, so the code check below
            // sees it as well as errors from construction and GetDefaultPitchValue.
            IsEnabled();

            if (lastErrorCode != 0)
            {
                return false;
            }

            // Besides a zero error code, availability needs dummy_check_result to be exactly 1.
            int dummyCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result");

            if (dummyCheckResult != 1)
            {
                return false;
            }

            return true;
        }

        public float GetAutoPitchValue(ref bool autoPitchFinish)
        {
            int debugModeVar = 4;
            // Writes debug mode 4 on every call before reading the registry values; the result of
            // the SDK write is ignored.
            _sdkService.SetProperty(_audioUid, "AI_MagicVoice_DebugMode", debugModeVar);

            int iAutoPitchFinish = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Finish");
            // Any nonzero AutoF0Finish counts as finished. AutoF0Value is in tenths, so 42 reads
            // as 4.2.
            autoPitchFinish = iAutoPitchFinish == 0 ? false : true;

            return ((float)(ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Value")) / 10);
        }

        public bool IsPitchEstimationDone()
        {
            int pitchEstResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult");

            // A PitchEstResult of 0 counts as done, the same value GetDefaultPitchValue needs
            // before it uses estimated pitches.
            if (pitchEstResult == 0)
            {
                return true;
            }

            return false;
        }

        public int StartPitchEstimation()
        {
            // Enables the effect first, which also switches noise reduction on, and then writes
            // debug mode 2; only the debug-mode write decides the return value.
            SetEnable(true);

            int debugModeVar = 2;
            return (_sdkService.SetProperty(_audioUid, "AI_MagicVoice_DebugMode", debugModeVar) == true) ? 0 : 1;
        }

        public int StopPitchEstimation()
        {
            int debugModeVar = 3;
            // Uses the same 0-or-1 return convention as StartPitchEstimation, writing 3 instead of
            // 2.
            return (_sdkService.SetProperty(_audioUid, "AI_MagicVoice_DebugMode", debugModeVar) == true) ? 0 : 1;
        }

        public int SetDebugModePropertyDefaultSetting()
        {
            int debugModeVar = 0;
            // Writes debug mode 0, with the same 0-or-1 return convention.
            return (_sdkService.SetProperty(_audioUid, "AI_MagicVoice_DebugMode", debugModeVar) == true) ? 0 : 1;
        }

        public int GetPitchEstimationResult()
        {
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult");
        }

        public float GetPitchEstimationValue()
        {
            return ((float)(ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstValue")) / 10);
        }

        public int ClearPitchEstimationResult()
        {
            // Writes 1, so IsPitchEstimationDone reports false and GetDefaultPitchValue uses the
            // gender table until 0 is written again.
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult", 1);
        }

        public int SetAiNrRecordingMode(int mode)
        {
            int AI_NR_Enable = 0;
            int AI_AEC_Enable = 0;

            // Mode 0 turns both flags off, 1 turns on only AI_NR_Enable, and 2 turns on only
            // AI_AEC_Enable. Any other mode writes nothing. Every path returns 0, whatever the SDK
            // writes report.
            if (mode == 0)
            {
                AI_NR_Enable = 0;
                _sdkService.SetProperty(_audioUid, "AI_NR_Enable", AI_NR_Enable);

                AI_AEC_Enable = 0;
                _sdkService.SetProperty(_audioUid, "AI_AEC_Enable", AI_AEC_Enable);

                return 0;
            }
            else {
                if (mode == 1)
                {
                    AI_NR_Enable = 1;
                    _sdkService.SetProperty(_audioUid, "AI_NR_Enable", AI_NR_Enable);

                    AI_AEC_Enable = 0;
                    _sdkService.SetProperty(_audioUid, "AI_AEC_Enable", AI_AEC_Enable);

                    return 0;
                }
                else
                {
                    if (mode == 2)
                    {
                        AI_NR_Enable = 0;
                        _sdkService.SetProperty(_audioUid, "AI_NR_Enable", AI_NR_Enable);

                        AI_AEC_Enable = 1;
                        _sdkService.SetProperty(_audioUid, "AI_AEC_Enable", AI_AEC_Enable);
                    }
                }
            }

            return 0;
        }

        public int GetAiNrRecordingMode()
        {
            int AI_NR_Enable = 0;
            int AI_AEC_Enable = 0;

            int value;
            // A failed read of either flag returns mode 0 and updates only the message.
            bool isSdkGetNrPropertyOk = _sdkService.GetProperty(_audioUid, "AI_NR_Enable", out value);
            AI_NR_Enable = value;
            if (!isSdkGetNrPropertyOk)
            {
                lastErrorString = "Unable to find AI_NR_Enable property.";
                return 0;
            }

            bool isSdkGetAecPropertyOk = _sdkService.GetProperty(_audioUid, "AI_AEC_Enable", out value);
            AI_AEC_Enable = value;
            if (!isSdkGetAecPropertyOk)
            {
                lastErrorString = "Unable to find AI_AEC_Enable property.";
                return 0;
            }

            // AI_NR_Enable takes precedence, so both flags at 1 map to mode 1. A flag value other
            // than 0 or 1, with the other flag at 0, also maps to 0.
            if (AI_NR_Enable == 0 && AI_AEC_Enable == 0)
            {
                return 0;
            }
            else {
                if (AI_NR_Enable == 1)
                {
                    return 1;
                }
                else
                {
                    if (AI_AEC_Enable == 1)
                    {
                        return 2;
                    }
                }
            }
            return 0;
        }

        public int GetSpeakerGender()
        {
            // The stored code is passed on unchanged; GetDefaultPitchValue treats 1 and 0 as its
            // two genders and gives pitch 0 for any other value.
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender");
        }

        public int SetSpeakerGender(int gender)
        {
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender", gender);
        }

        public int GetCheckResults(ref int cpuCheckResult, ref int gpuCheckResult, ref int dummyCheckResult)
        {
            // Fills the three outputs from the registry and always returns 0, so callers learn
            // results only from the values.
            cpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "cpu_check_result");
            gpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "gpu_check_result");
            dummyCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result");
            return 0;
        }

        public bool IsChangeTargetDone()
        {
            // Only a value of exactly 1 counts as done.
            int isChangeTargetDone = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "IsChangeTargetDone");

            if (isChangeTargetDone == 1)
            {
                return true;
            }

            return false;
        }
    }
}
