/*
 * Puts one front over two voice effects on the same audio endpoint, the AI one and the traditional
 * one, and keeps curMagicVoice pointing at whichever is active. The constructor starts on the AI
 * effect unless it reports an error. SetTarget moves curMagicVoice by the target's 0x80 bit, and
 * SetEnable turns the other effect off before turning the active one on. Pitch estimation and
 * recording call the AI effect and the static SoundRecorder, using the endpoint ID that the
 * constructor reads from the SDK.
 */
using System.Windows;
using System;
using System.Threading.Tasks;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    public class MagicVoice2Handler
    {
        /// <summary>
        /// Both implementations are created in the constructor and never reassigned, so the members
        /// below call them without null checks; every assignment puts one of the two into
        /// curMagicVoice.
        /// </summary>
        AiMagicVoice aiMagicVoice;
        TradMagicVoice tradMagicVoice;
        IMagicVoice curMagicVoice;

        public int GetLastErrorCode()
        {
            // The AI effect's code wins when both are nonzero, and 0 means neither has an error.
            if (aiMagicVoice!=null && aiMagicVoice.GetLastErrorCode()!=0)
            {
                return aiMagicVoice.GetLastErrorCode();
            }
            if (tradMagicVoice!=null && tradMagicVoice.GetLastErrorCode() != 0)
            {
                return tradMagicVoice.GetLastErrorCode();
            }
            return 0;
        }

        public string GetLastErrorString()
        {
            // An empty string means no error, and the AI message is checked first, as in
            // GetLastErrorCode.
            if (aiMagicVoice != null && aiMagicVoice.GetLastErrorString() != "")
            {
                return aiMagicVoice.GetLastErrorString();
            }
            if (tradMagicVoice != null && tradMagicVoice.GetLastErrorString() != "")
            {
                return tradMagicVoice.GetLastErrorString();
            }
            return "";
        }

        /// <summary>
        /// Passed to SoundRecorder, which records from the default capture device when this is
        /// empty or matches no active device.
        /// </summary>
        string endpointID = "";
        public MagicVoice2Handler(Guid audioEndpointUID)
        {
            aiMagicVoice = new AiMagicVoice(audioEndpointUID);
            tradMagicVoice = new TradMagicVoice(audioEndpointUID);
            if (aiMagicVoice.GetLastErrorCode()==0)
            {
                curMagicVoice = aiMagicVoice;
            }
            else
            {
                curMagicVoice = tradMagicVoice;
            }

            // The result is discarded; for the traditional effect the call runs IsEnabled, which
            // sets its error code if the enable property cannot be read.
            curMagicVoice.IsAvailable();

            DriverInstance.getInstance().VelvoniaSdkService.GetProperty(audioEndpointUID, "EndpointID", out endpointID);
        }


        // MagicVoice2 Beta function list
        public bool IsEnabled()
        {
            bool isAiMagicVoiceEnabled = aiMagicVoice.IsEnabled();
            bool isTradMagicVoiceEnabled = tradMagicVoice.IsEnabled();
            // Reports enabled if either effect is on, whichever one is current.
            return (isAiMagicVoiceEnabled || isTradMagicVoiceEnabled);
        }

        public int SetEnable(bool enable)
        {
            int result = -1;
            // The inactive effect is switched off first, so enabling through this method leaves at
            // most one of the two on; the returned value is that of the final SetEnable(true)
            // call.
            if (enable)
            {
                if (curMagicVoice == tradMagicVoice)
                {
                    result = aiMagicVoice.SetEnable(false);
                }
                else if (curMagicVoice == aiMagicVoice)
                {
                    result = tradMagicVoice.SetEnable(false);
                }
                result = curMagicVoice.SetEnable(true);
            }
            else
            {
                result = aiMagicVoice.SetEnable(false);
                result = tradMagicVoice.SetEnable(false);
            }
            return result;
        }

        public int SetTarget(MagicVoice2Target toTarget)
        {
            int result = -1;
            // The 0x80 bit routes the target: a value such as 0x83 goes to the AI effect and 3
            // goes to the traditional one. When the effect already has that target, no write is
            // made and -1 is returned, but curMagicVoice still switches.
            if (((int)toTarget & 0x80) != 0)
            {
                if (toTarget != aiMagicVoice.GetTarget())
                {
                    result = aiMagicVoice.SetTarget(toTarget); 
                }
                curMagicVoice = aiMagicVoice;
            }
            else
            {
                if (toTarget != tradMagicVoice.GetTarget())
                {
                    result = tradMagicVoice.SetTarget(toTarget);
                }
                curMagicVoice = tradMagicVoice;
            }
            return result;
        }

        public MagicVoice2Target GetTarget()
        {
            return curMagicVoice.GetTarget();
        }

        public int SetPitchValue(double pitchValue)
        {
            return aiMagicVoice.SetPitchValue(pitchValue);
        }

        public double GetDefaultAIMagicVoicePitchValue(MagicVoice2Target target)
        {
            // The AI default is looked up by the target with its 0x80 routing bit masked off, so
            // 0x83 & 0x7F gives 3.
            return aiMagicVoice.GetDefaultPitchValue((int)target & 0x7F/*originalTarget*/, 1);
        }

        public bool IsPitchEstimationDone()
        {
            return aiMagicVoice.IsPitchEstimationDone();
        }

        /// <summary>
        /// Refuses to start while SoundRecorder is already recording. Otherwise it starts the AI
        /// estimation, then records without monitoring or a file and with level reports on. The
        /// await ends only after StopPitchEstimation stops the recorder, and then the
        /// "[PitchEstimationResult] code value" line is reported for the window to parse.
        /// </summary>
        public async Task StartPitchEstimation(IProgress<string> _asrProgress)
        {
            if (SoundRecorder.IsRecording)
            {
                _asrProgress.Report("Error: Unable start pitch estimation because the microphone is being used.");
                return;
            }
            aiMagicVoice.StartPitchEstimation();

            SoundRecorder.TargetName = "PitchEst";
            SoundRecorder.PitchValue = 0;
            SoundRecorder.IsListenToMic = false;
            await SoundRecorder.StartRecordingAsync(_asrProgress, endpointID, false, true);

            int pitchEstResult = aiMagicVoice.GetPitchEstimationResult();
            float pitchEstValue = aiMagicVoice.GetPitchEstimationValue();
            _asrProgress.Report("[PitchEstimationResult] "+ pitchEstResult + " " + pitchEstValue);
        }

        /// <summary>
        /// StopRecording blocks until the capture task ends, for up to 30 seconds, so the debug
        /// settings are reset only after recording has stopped.
        /// </summary>
        public void StopPitchEstimation()
        {
            aiMagicVoice.StopPitchEstimation();
            SoundRecorder.StopRecording();

            aiMagicVoice.SetDebugModePropertyDefaultSetting();
        }

        public async Task StartRecording(IProgress<string> _asrProgress)
        {
            if (SoundRecorder.IsRecording)
            {
                _asrProgress.Report("Error: Unable start recording because the microphone is being used.");
                return;
            }
            // Monitoring follows whatever SoundRecorder.IsListenToMic holds at this point; no file
            // is written and no level lines are sent.
            await SoundRecorder.StartRecordingAsync(_asrProgress, endpointID, false, false);
        }

        public void StopRecording()
        {
            SoundRecorder.StopRecording();
        }

        public int ClearPitchEstimationResult()
        {
            return aiMagicVoice.ClearPitchEstimationResult();
        }





        public bool IsAIMagicVoiceAvailable()
        {
            return aiMagicVoice.IsAvailable();
        }

        public bool IsSysCheckResultPass()
        {
            // Only the NPU result decides a pass here; the CPU and GPU results are checked by the
            // two methods below.
            int cpu = 0;
            int gpu = 0;
            int npu = 0;
            aiMagicVoice.GetCheckResults(ref cpu, ref gpu, ref npu);
            if (npu == 0)
            {
                return false;
            }
            return true;
        }

        public bool IsCpuCheckResultPass()
        {
            int cpu = 0;
            int gpu = 0;
            int npu = 0;
            aiMagicVoice.GetCheckResults(ref cpu, ref gpu, ref npu);
            return (cpu != 0);
        }

        public bool IsGpuCheckResultPass()
        {
            int cpu = 0;
            int gpu = 0;
            int npu = 0;
            aiMagicVoice.GetCheckResults(ref cpu, ref gpu, ref npu);
            return (gpu != 0);
        }

        public bool IsChangeTargetDone()
        {
            return aiMagicVoice.IsChangeTargetDone();
        }

    }

}
