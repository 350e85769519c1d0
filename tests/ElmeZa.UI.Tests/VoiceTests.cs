/*
 * Drives MagicVoice2Handler against the capture endpoint's properties and, for the AI voice,
 * against values under the RvcKey subkey of the current user's registry. The tests cover the
 * fallback when no voice server is found, where a classic target is written, how an AI target, its
 * enable and pitch reach both the registry and the device, and how a pitch-estimation result is
 * read. The tests that touch the registry delete the key in a finally block, so a failed assertion
 * leaves no values for the next run.
 */
using System.Collections.Generic;
using ElmeZa.UI.EffectControls.MagicVoice2;
using Microsoft.Win32;
using StandIn;
using Xunit;

namespace ElmeZa.UI.Tests
{
    /// <summary>
    /// Magic Voice II on the stand-in's capture jack, with no voice server installed. The two tests
    /// that reach the voice server's values write them under the current user's RVC key and delete
    /// that key alone afterwards.
    /// </summary>
    public class VoiceTests : StandInFixture
    {
        private const string RvcKey = @"Software\ZalreRel\RVC";

        private Dictionary<string, object> Mic => device.AudioEndpoints[StandInDevice.CaptureUid];

        [Fact]
        public void Handler_WithNoVoiceServer_FallsBackToTheClassicVoices()
        {
            // Set before construction, so the handler reads this selection when it is created.
            Mic["MagicVoice_Selection"] = 1;

            var handler = new MagicVoice2Handler(StandInDevice.CaptureUid);

            // Construction records an error code and reports the AI voice as unavailable, yet a
            // classic target is still returned from the device's selection.
            Assert.Equal(-991, handler.GetLastErrorCode());
            Assert.False(handler.IsAIMagicVoiceAvailable());
            Assert.Equal(MagicVoice2Target.Cartoon, handler.GetTarget());
        }

        [Fact]
        public void SettingsIni_WithNoPathIsTheOneBesideTheExe()
        {
            string settings = System.AppDomain.CurrentDomain.BaseDirectory + "Settings.ini";
            // A null path makes the helper fall back to Settings.ini in the app's base directory.
            Assert.Equal(settings, new ElmeZa.UI.Helpers.IniFileHelper(null).GetINIfilePath());
        }

        [Fact]
        public void ClassicTarget_ReachesTheDevice()
        {
            var handler = new MagicVoice2Handler(StandInDevice.CaptureUid);

            handler.SetTarget(MagicVoice2Target.Woman);

            // Enabling it switches the AI voice off, which reads the recording effect's ini
            // through kernel32: that part runs on Windows only.
            Assert.Equal(3, Mic["MagicVoice_Selection"]);
            Assert.Equal(MagicVoice2Target.Woman, handler.GetTarget());
        }

        [Fact]
        public void AiTarget_GoesToTheServerAndTheDeviceAndItsEnableTurnsTheClassicVoiceOff()
        {
            // The classic voice is on beforehand, so the test can see that enabling the AI voice
            // clears it.
            Mic["Enable_MAGICVOICE"] = 1;
            var handler = new MagicVoice2Handler(StandInDevice.CaptureUid);
            try
            {
                handler.SetTarget(MagicVoice2Target.GirlAi);
                handler.SetEnable(true);
                // Tenths, truncated toward zero.
                handler.SetPitchValue(-2.57);

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RvcKey))
                {
                    // The GirlAi target is stored in the registry as index 3.
                    Assert.Equal(3, key.GetValue("TargetVoiceIndex"));
                    // -2.57 is -25.7 tenths, truncated to -25; the same value goes to the device
                    // below.
                    Assert.Equal(-25, key.GetValue("Pitch"));
                }
                Assert.Equal(MagicVoice2Target.GirlAi, handler.GetTarget());
                Assert.Equal(0, Mic["Enable_MAGICVOICE"]);
                Assert.Equal(1, Mic["AI_MagicVoice_Enable"]);
                // Enabling the AI voice also turns on the device's AI noise reduction.
                Assert.Equal(1, Mic["AI_NR_Enable"]);
                Assert.Equal(-25, Mic["AI_MagicVoice_Pitch"]);
            }
            finally
            {
                // Passing false means no exception is thrown if the key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(RvcKey, false);
            }
        }

        [Fact]
        public void PitchEstimation_IsDoneWhenTheServerWritesZeroUntilCleared()
        {
            var handler = new MagicVoice2Handler(StandInDevice.CaptureUid);
            try
            {
                // Clearing first makes the result read as not done, whatever an earlier run left
                // behind.
                handler.ClearPitchEstimationResult();
                Assert.False(handler.IsPitchEstimationDone());

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RvcKey, true))
                {
                    // Writing 0 as a DWord does what the server does when it finishes an estimate.
                    key.SetValue("PitchEstResult", 0, RegistryValueKind.DWord);
                }
                Assert.True(handler.IsPitchEstimationDone());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(RvcKey, false);
            }
        }
    }
}
