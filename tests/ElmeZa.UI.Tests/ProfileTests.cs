/*
 * Exercises the driver's profiles: capturing the jacks' current values into a named profile,
 * applying a profile to the device, matching current values to a profile after a device change,
 * and renaming, deleting, exporting and importing profiles. Each test writes straight into the
 * device's endpoint property dictionaries, calls the driver, then checks those dictionaries, the
 * HID reports sent, or the state of a reopened instance. The constructor rebuilds the device list
 * first, so the driver knows the render and capture jacks before any profile is made or applied.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using StandIn;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class ProfileTests : StandInFixture
    {
        /// <summary>
        /// Live property bag of the render endpoint; writing here changes what the driver reads
        /// from the device.
        /// </summary>
        private Dictionary<string, object> Headphones => device.AudioEndpoints[StandInDevice.RenderUid];
        private Dictionary<string, object> Mic => device.AudioEndpoints[StandInDevice.CaptureUid];

        public ProfileTests()
        {
            // Without this the driver has no jacks to capture values from or apply them to.
            driver.RebuildAllDeviceList();
        }

        /// <summary>
        /// A fresh instance over the same user folder, used to check what was saved to disk.
        /// </summary>
        private DriverInstance Reopen() => DriverInstance.createInstance(() => device, () => device, () => null, userFolder);

        [Fact]
        public void SelectingAProfile_WritesItsSettingsToTheJacksAndIsRemembered()
        {
            Headphones["Enable_EQ_GFX"] = 1;
            Headphones["SS_LF_ANGLE"] = 100;
            Headphones["SS_LF_DIST"] = 50;
            Mic["NR_Enable"] = 1;
            Mic[Constant.NRLevel] = 40;
            // The new profile takes the values written just above and becomes current.
            driver.AddNewProfile("Mine");
            Assert.Equal("Mine", driver.CurrentProfileName);

            // "Default" puts back the values of a new template: the left speaker at -45 degrees
            // (135 on the device) and gain -4 (distance 30).
            driver.ProfileChanged("Default");
            Assert.Equal(0, Headphones["Enable_EQ_GFX"]);
            Assert.Equal(135, Headphones["SS_LF_ANGLE"]);
            Assert.Equal(30, Headphones["SS_LF_DIST"]);
            Assert.Equal(15, Mic[Constant.NRLevel]);
            Assert.Equal(0, Mic["NR_Enable"]);

            driver.ProfileChanged("Mine");
            Assert.Equal(1, Headphones["Enable_EQ_GFX"]);
            Assert.Equal(100, Headphones["SS_LF_ANGLE"]);
            Assert.Equal(50, Headphones["SS_LF_DIST"]);
            Assert.Equal(40, Mic[Constant.NRLevel]);
            // Applying the profile also sends a HID report whose second byte names the
            // noise-reduction effect and whose third byte is 1, not only the endpoint property.
            Assert.Contains(device.HidReports, x => x.report[1] == HIDEffect.Effect_NoiseReduction && x.report[2] == 1);
            Assert.Equal("Mine", Reopen().CurrentProfileName);

            // An unknown name applies "Default".
            driver.ProfileChanged("Gone");
            // The fallback also moves the current name to Default, not only the values.
            Assert.Equal("Default", driver.CurrentProfileName);
            Assert.Equal(0, Headphones["Enable_EQ_GFX"]);
        }

        [Fact]
        public void ADeviceChange_MakesTheProfileThatMatchesCurrent()
        {
            driver.ProfileChanged("Default");
            Headphones["Enable_EQ_GFX"] = 1;
            driver.AddNewProfile("EQ on");

            Headphones["Enable_EQ_GFX"] = 0;
            // With EQ off the jacks equal Default again, so the check reports a switch and selects
            // Default.
            Assert.True(driver.CheckProfileChanged(StandInDevice.RenderUid, "Enable_EQ_GFX"));
            Assert.Equal("Default", driver.CurrentProfileName);
            // A property no profile holds changes nothing.
            Headphones["Enable_EQ_GFX"] = 1;
            // MutingState is in no profile, so the check returns false and the current profile is
            // kept, even though EQ now differs.
            Assert.False(driver.CheckProfileChanged(StandInDevice.RenderUid, "MutingState"));
            Assert.Equal("Default", driver.CurrentProfileName);

            // A profile made for another device holds no template for these jacks: it never matches.
            string other = Path.Combine(userFolder, "Other.json");
            // A template for a VendorID the device's jacks do not have.
            File.WriteAllText(other, "{ \"ProfileName\": \"Other\", \"Templates\": [ { \"VendorID\": 39321 } ] }");
            driver.ImportProfile(other);
            // With 'EQ on' gone, the only profile other than Default is the imported one, which
            // cannot match, so the check returns false and Default stays current.
            driver.DeleteProfile("EQ on");
            Assert.False(driver.CheckProfileChanged(StandInDevice.RenderUid, "Enable_EQ_GFX"));
            Assert.Equal("Default", driver.CurrentProfileName);
        }

        [Fact]
        public void RenameAndDelete_KeepBuiltInsAndCarryTheAutoSwitchRules()
        {
            driver.AddNewProfile("A");
            var rule = new AutoSwitchTemplate { widgetName = "Game", appPath = @"C:\game.exe", bindingProfileName = "A" };
            driver.AddNewAutoSwitchConfig(rule);

            // The built-in Default can neither be renamed nor be taken as a new name.
            Assert.False(driver.RenameProfile("Default", "X"));
            Assert.False(driver.RenameProfile("A", "Default"));
            Assert.True(driver.RenameProfile("A", "B"));
            // The rename rewrites the rule object already held by the driver, and the renamed
            // profile stays current.
            Assert.Equal("B", rule.bindingProfileName);
            Assert.Equal("B", driver.CurrentProfileName);

            Assert.False(driver.DeleteProfile("Default"));
            Assert.True(driver.DeleteProfile("B"));
            // Rules bound to the deleted B are rebound to Default; the reopen below shows the
            // change was saved.
            driver.BindProfileToDefault("B");
            Assert.Equal("Default", driver.CurrentProfileName);
            Assert.Equal(new[] { "Default" }, driver.ProfileCollection.Select(x => x.profileName));
            Assert.Equal("Default", Reopen().AutoSwitchCollection.Single().bindingProfileName);
        }

        [Fact]
        public void ExportThenImport_GivesTheProfileBackAndABadFileIsRefused()
        {
            Headphones["Enable_EQ_GFX"] = 1;
            driver.AddNewProfile("Shared");
            string file = Path.Combine(userFolder, "Shared.json");
            driver.ExportProfile("Shared", file);
            // Deleting first means the import below is the only source of a profile named Shared.
            driver.DeleteProfile("Shared");

            driver.ImportProfile(file);
            ProfileConfig imported = driver.ProfileCollection.Single(x => x.profileName == "Shared");
            // The EQ flag set before capture comes back as the Equalizer10Bands entry of the
            // template with vendor ID 0x0D8C.
            Assert.Equal(1, (int)imported.templates.Single(x => x.vendorID == 0x0D8C).playbackProperties["Equalizer10Bands"]);

            string bad = Path.Combine(userFolder, "bad.json");
            File.WriteAllText(bad, "{ \"Templates\": [] }");
            // A file with no ProfileName is refused.
            driver.ImportProfile(bad);
            File.WriteAllText(bad, "{ \"ProfileName\": \"NoTemplates\", \"Templates\": null }");
            // A file whose Templates is null is refused as well.
            driver.ImportProfile(bad);
            // Only Default and the re-imported Shared remain, so neither bad file added a profile.
            Assert.Equal(2, driver.ProfileCollection.Count);
        }
    }
}
