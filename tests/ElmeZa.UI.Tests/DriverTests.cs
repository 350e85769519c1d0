/*
 * Checks the driver layer on the device that StandInFixture provides: the settings files written
 * into the fixture's userFolder, VelvoniaSdkService when the SDK is absent, the jack and HID lists
 * built by RebuildAllDeviceList, HID callback registration, battery records and per-endpoint
 * visibility. The tests work on the fixture's driver and device. The device-list tests call
 * RebuildAllDeviceList before reading anything, because they read the jacks, links and callbacks
 * only after that rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Settings;
using StandIn;
using Xunit;
using static Zalrerel.CmHidra;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Tests
{
    public class DriverTests : StandInFixture
    {
        [Fact]
        public void ConfigManager_WritesDefaultsAndReadsBackTheConsoleOrder()
        {
            // Constructing a ConfigManager on the folder must create Settings.json with defaults,
            // such as Language "System". The second ConfigManager on the same folder then reads
            // the list back from there rather than from the first instance.
            var config = new ConfigManager(userFolder);
            Assert.Equal("System", config.jsonTempConfig.Language);
            Assert.True(File.Exists(Path.Combine(userFolder, "Settings.json")));

            // The order is kept as given, with b before a, so the list comes back unsorted.
            config.SaveEndpointListOrder(new List<string> { "b", "a", "c" });
            Assert.Equal(new[] { "b", "a", "c" }, new ConfigManager(userFolder).LoadEndpointListOrder());
        }

        [Fact]
        public void VelvoniaSdkService_WithoutTheSdk_ReturnsFalseAndEmptyResults()
        {
            // Both calls report failure through their return value but still set the out
            // parameter, to an empty array or an empty string, so the results can be used without
            // a null check.
            using (var service = new VelvoniaSdkService())
            {
                Assert.False(service.GetAudioEndpoints(out Guid[] uids));
                Assert.Empty(uids);
                Assert.False(service.GetProperty(Guid.NewGuid(), Constant.DisplayName, out string name));
                Assert.Equal(string.Empty, name);
            }
        }

        [Fact]
        public void RebuildAllDeviceList_ReadsTheJacksAndLinksThemToTheirHid()
        {
            driver.ActivateGUIDLicense();
            driver.RebuildAllDeviceList();

            List<JackDeviceInfo> jacks = driver.GetDeviceList();
            // There are three endpoints. The render and capture jacks share one HID and one CM108
            // HID. The plain endpoint has no HID, keeps only CLC_Public and leaves CmHIDGuid
            // empty.
            Assert.Equal(3, jacks.Count);
            JackDeviceInfo render = jacks.Single(x => x.audEndptUID == StandInDevice.RenderUid);
            JackDeviceInfo capture = jacks.Single(x => x.audEndptUID == StandInDevice.CaptureUid);
            JackDeviceInfo plain = jacks.Single(x => x.audEndptUID == StandInDevice.PlainUid);

            Assert.Equal(CmDataFlow.CDF_Render, render.dataFlow);
            Assert.Equal(CmDataFlow.CDF_Capture, capture.dataFlow);
            Assert.Equal(CmJackType.CJT_Headphone, render.jackType);
            Assert.Equal(0x0D8C, render.usbVendorID);
            Assert.Equal(StandInDevice.HeadsetInstanceID, capture.usbDeviceInstanceID);
            Assert.Equal(2, render.channelCount);
            Assert.Contains(CmLicenseCategory.CLC_HeadTracking, render.licenseCategoryList);
            foreach (JackDeviceInfo jack in new[] { render, capture })
            {
                Assert.Equal(StandInDevice.HidUid, jack.CmHIDGuid);
                Assert.Equal(StandInDevice.HidUid, jack.HeadTrackingHIDGuid);
                Assert.Equal(StandInDevice.Cm108Uid, jack.Cm108HIDGuid);
            }
            Assert.Equal(new List<CmLicenseCategory> { CmLicenseCategory.CLC_Public }, plain.licenseCategoryList);
            Assert.Equal(Guid.Empty, plain.CmHIDGuid);

            // Both headset jacks hang off the one CM108 HID, so looking them up by that uid
            // returns two.
            Assert.Equal(2, driver.FindJacksByHID(StandInDevice.Cm108Uid).Count);
            Assert.True(driver.GetHIDDeviceList().Single(x => x.uid == StandInDevice.Cm108Uid).isSupportCM108HID);
            Assert.True(driver.IsAnyZalreRelDevice());
        }

        [Fact]
        public void RebuildAllDeviceList_RegistersTheHidCallbackOnThePresentEndpoints()
        {
            var reports = new List<(Guid, int)>();
            // The callback records the HID uid and the length it is handed, in the parameter order
            // the driver uses.
            driver.SetHIDEventCallback((uid, evt, type, len, dat, usr) => reports.Add((uid, len)));
            driver.RebuildAllDeviceList();
            // The rebuild registers one callback per HID endpoint present. Both sides are sorted
            // because the registration order is not part of the check.
            Assert.Equal(new[] { StandInDevice.HidUid, StandInDevice.Cm108Uid }.OrderBy(x => x), device.HidCallbacks.Keys.OrderBy(x => x));

            device.SendHidReport(StandInDevice.Cm108Uid, 1, 0, 4, 0, 0);
            // Exactly one report reaches the callback, tagged with the CM108 uid. The length it
            // sees is 5 where SendHidReport was given 4.
            Assert.Equal(new[] { (StandInDevice.Cm108Uid, 5) }, reports);

            // After an HID endpoint is removed, a rebuild drops its callback. So registration
            // follows the endpoints present now rather than adding to the old set.
            device.HidEndpoints.Remove(StandInDevice.Cm108Uid);
            driver.RebuildAllDeviceList();
            Assert.Equal(new[] { StandInDevice.HidUid }, device.HidCallbacks.Keys);
        }

        [Fact]
        public void Battery_IsTheLastReportOrTheDefaults()
        {
            // Before any update, GetBattery gives defaults with a percentage of -1.
            // UpdateBatteryInfo stores percentage and charge status per HID uid, here 80 and 3,
            // while the CM108 HID keeps a default charge status of 26.
            Assert.Equal(-1, driver.GetBattery(StandInDevice.HidUid).BatteryPercentage);
            driver.UpdateBatteryInfo(StandInDevice.HidUid, 80, 3);
            BatteryStatus battery = driver.GetBattery(StandInDevice.HidUid);
            Assert.Equal(80, battery.BatteryPercentage);
            Assert.Equal(3, battery.BatteryChargeStatus);
            Assert.Equal(26, driver.GetBattery(StandInDevice.Cm108Uid).BatteryChargeStatus);
        }

        [Fact]
        public void EndpointShow_IsUnknownUntilSavedThenKept()
        {
            // LoadEndpointShow has three values: -1 for an id never saved, 0 for false and 1 for
            // true, with each id kept separately.
            Assert.Equal(-1, driver.LoadEndpointShow("id1"));
            driver.SaveEndpointShow("id1", false);
            driver.SaveEndpointShow("id2", true);
            Assert.Equal(0, driver.LoadEndpointShow("id1"));
            Assert.Equal(1, driver.LoadEndpointShow("id2"));
        }
    }
}
