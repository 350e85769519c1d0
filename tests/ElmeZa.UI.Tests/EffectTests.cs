/*
 * Checks how the driver maps effect panels to jacks, property keys and HID reports, reading and
 * writing the property dictionaries of the fixture's device directly. The constructor rebuilds the
 * device list first, since Jack, Effects and the HID links all read from it. Effects lists a
 * jack's panels through GetOrderedSupportedEffectList, and Key turns a data flow and category into
 * a property name through GetPropertyKeyName. The tests set properties through those keys and then
 * inspect the device's dictionaries or the HID reports it recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.EffectControls;
using StandIn;
using Xunit;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Tests
{
    public class EffectTests : StandInFixture
    {
        /// <summary>
        /// These properties read the dictionaries at each use, so they show every change the driver
        /// makes.
        /// </summary>
        private Dictionary<string, object> Headphones => device.AudioEndpoints[StandInDevice.RenderUid];
        private Dictionary<string, object> Mic => device.AudioEndpoints[StandInDevice.CaptureUid];

        public EffectTests()
        {
            driver.RebuildAllDeviceList();
        }

        private JackDeviceInfo Jack(Guid uid) => driver.GetDeviceList().Single(x => x.audEndptUID == uid);

        private List<CmLicenseCategory> Effects(Guid uid)
        {
            // The list starts non-empty, with CLC_MCJT. Because Effects(PlainUid) must come back
            // empty, the ref call has to replace what it is given rather than append to it.
            var list = new List<CmLicenseCategory> { CmLicenseCategory.CLC_MCJT };
            driver.GetOrderedSupportedEffectList(Jack(uid), ref list);
            return list;
        }

        private string Key(CmDataFlow flow, CmLicenseCategory category)
        {
            string name = "";
            driver.GetPropertyKeyName(flow, category, ref name);
            return name;
        }

        [Fact]
        public void EffectList_IsTheJacksPanelsInTheirFixedOrder()
        {
            // The comparison covers order as well as content, so the same panels in another order
            // fail.
            Assert.Equal(new List<CmLicenseCategory> { CmLicenseCategory.CLC_Equalizer10Bands, CmLicenseCategory.CLC_SpeakerShifter,
                CmLicenseCategory.CLC_VelvoniaSurroundHeadphone, CmLicenseCategory.CLC_AINoiseReduction, CmLicenseCategory.CLC_HeadTracking }, Effects(StandInDevice.RenderUid));
            // The recording effect switches the compressor, noise gate and LDR.
            Assert.Equal(new List<CmLicenseCategory> { CmLicenseCategory.CLC_AIMagicVoice, CmLicenseCategory.CLC_Equalizer10Bands, CmLicenseCategory.CLC_NoiseReduction,
                CmLicenseCategory.CLC_VelvoniaSingFX_MagicVoice, CmLicenseCategory.CLC_AINoiseReduction }, Effects(StandInDevice.CaptureUid));
            Assert.Empty(Effects(StandInDevice.PlainUid));
        }

        [Fact]
        public void KeyNames_FollowTheDataFlow()
        {
            // One category maps to different keys per data flow. For example, CLC_Equalizer10Bands
            // is Enable_EQ_GFX for render but MicEQ_Enable for capture, and a category with no
            // key, such as CLC_LDR on capture, gives an empty string.
            Assert.Equal("Enable_EQ_GFX", Key(CmDataFlow.CDF_Render, CmLicenseCategory.CLC_Equalizer10Bands));
            Assert.Equal("MicEQ_Enable", Key(CmDataFlow.CDF_Capture, CmLicenseCategory.CLC_Equalizer10Bands));
            Assert.Equal("AI_Playback_NR_Enable", Key(CmDataFlow.CDF_Render, CmLicenseCategory.CLC_AINoiseReduction));
            Assert.Equal("AI_NR_Enable", Key(CmDataFlow.CDF_Capture, CmLicenseCategory.CLC_AINoiseReduction));
            Assert.Equal("", Key(CmDataFlow.CDF_Capture, CmLicenseCategory.CLC_LDR));
            // Every listed effect has a switch on the stand-in's endpoint.
            foreach (CmLicenseCategory category in Effects(StandInDevice.CaptureUid))
            {
                Assert.Contains(Key(CmDataFlow.CDF_Capture, category), Mic.Keys);
            }
        }

        [Fact]
        public void QuickSwitch_SetsThePropertyAndTellsTheHid()
        {
            string key = Key(CmDataFlow.CDF_Render, CmLicenseCategory.CLC_AINoiseReduction);
            // Setting the property and informing the HID are separate calls.
            // SetHIDStatusByAudioUid finds the jack's HID and sends one report of
            // HIDEffect.ReportLength bytes, starting 0xED, Effect_AINR and the new value.
            Assert.True(driver.VelvoniaSdkService.SetProperty(StandInDevice.RenderUid, key, 1));
            driver.SetHIDStatusByAudioUid(StandInDevice.RenderUid, key, 1);

            Assert.Equal(1, Headphones[key]);
            var (uid, report) = Assert.Single(device.HidReports);
            Assert.Equal(StandInDevice.HidUid, uid);
            Assert.Equal(HIDEffect.ReportLength, report.Length);
            Assert.Equal(new byte[] { 0xED, HIDEffect.Effect_AINR, 1 }, report.Take(3));

            // No report for a property without an effect code, nor for a jack without an HID.
            driver.SetHIDStatusByAudioUid(StandInDevice.RenderUid, "CONLAB_HPSPK_MODE", 1);
            driver.SetHIDStatusByAudioUid(StandInDevice.PlainUid, "Enable_EQ_GFX", 1);
            Assert.Single(device.HidReports);
        }

        [Fact]
        public void HidEffectReport_TurnsThePropertyOverOnTheJacksWithThatCode()
        {
            // MainWindow hands on byte 1 of a 0xED report from the device.
            driver.OnHID_PropertyChanged(StandInDevice.HidUid, HIDEffect.Effect_AINR);
            // One HID code toggles the property on every jack that maps to it, so Effect_AINR
            // switches AI noise reduction on for both the render and capture jacks.
            Assert.Equal(1, Headphones["AI_Playback_NR_Enable"]);
            Assert.Equal(1, Mic["AI_NR_Enable"]);

            // The playback equalizer's code leaves the microphone equalizer alone.
            driver.OnHID_PropertyChanged(StandInDevice.HidUid, HIDEffect.Effect_Equalizer);
            Assert.Equal(1, Headphones["Enable_EQ_GFX"]);
            Assert.Equal(0, Mic["MicEQ_Enable"]);

            // A second report with the same code switches it back to 0, so each report flips the
            // value rather than setting a fixed one.
            driver.OnHID_PropertyChanged(StandInDevice.HidUid, HIDEffect.Effect_AINR);
            Assert.Equal(0, Headphones["AI_Playback_NR_Enable"]);
        }

        [Fact]
        public void SpeakerShifterButton_TurnsTheShifterOverAndTellsTheHid()
        {
            // Each call toggles Enable_SS_LFX on the given jack and sends one report. Byte 1 of
            // the report is Effect_SpeakerShifter and byte 2 the new value, giving the sequence 1
            // then 0.
            driver.OnHID_PropertyControl(Jack(StandInDevice.RenderUid));
            Assert.Equal(1, Headphones["Enable_SS_LFX"]);
            driver.OnHID_PropertyControl(Jack(StandInDevice.RenderUid));
            Assert.Equal(0, Headphones["Enable_SS_LFX"]);

            Assert.Equal(new[] { 1, 0 }, device.HidReports.Select(x => (int)x.report[2]));
            Assert.All(device.HidReports, x => Assert.Equal(HIDEffect.Effect_SpeakerShifter, x.report[1]));
        }

        [Fact]
        public void EqViewModel_AppliesAPresetAndSavesACustomSet()
        {
            // EQViewModelOld starts on preset 0. Choosing preset 1 writes all ten band gains at
            // once, for example band 1 to 6 and band 10 to 0, under Constant.EQBandGain keys
            // numbered from 1.
            var eq = new EQViewModelOld(StandInDevice.RenderUid);
            Assert.Equal(0, eq.PresetIndex);

            eq.PresetIndex = 1;
            Assert.Equal(6, Headphones[string.Format(Constant.EQBandGain, 1)]);
            Assert.Equal(0, Headphones[string.Format(Constant.EQBandGain, 10)]);

            // Changing one band writes only that band and moves PresetIndex to -1, marking the set
            // as custom. Bands is 0-based, so Bands[9] is key band 10.
            eq.Bands[9].Gain = 3;
            Assert.Equal(3, Headphones[string.Format(Constant.EQBandGain, 10)]);
            Assert.Equal(-1, eq.PresetIndex);

            // SaveCommand stores the name with the ten current gains: the preset 1 values with
            // band 10 changed to 3.
            eq.Name = "Mine";
            eq.SaveCommand.Execute(null);
            var saved = driver.configManager.LoadEQCustomOld().Single();
            Assert.Equal("Mine", saved.name);
            Assert.Equal(new[] { 6, 5, 4, 2, 0, 0, 0, 0, 0, 3 }, saved.eqValues);

            // Saving again under the name replaces the set.
            eq.Bands[0].Gain = 0;
            eq.SaveCommand.Execute(null);
            Assert.Equal(0, driver.configManager.LoadEQCustomOld().Single().eqValues[0]);
        }
    }
}
