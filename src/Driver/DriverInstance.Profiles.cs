using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using Newtonsoft.Json.Linq;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// Global profiles: "Default" (every setting at the value a new ProfileTemplate holds), the
    /// built-in profiles of DefaultProfiles.json and the user's of Profiles.json; and the
    /// auto-switch rules that apply a profile when a program comes to the foreground.
    /// </summary>
    public partial class DriverInstance
    {
        private const string DefaultProfileName = "Default";

        private List<ProfileConfig> builtInProfiles;
        private List<ProfileConfig> userProfiles;

        public List<ProfileConfig> ProfileCollection { get; private set; }
        public List<AutoSwitchTemplate> AutoSwitchCollection { get; private set; }

        public string CurrentProfileName => configManager.jsonTempConfig.CurrentProfileName;

        private void LoadProfiles()
        {
            builtInProfiles = configManager.LoadDefaultProfile();
            userProfiles = configManager.LoadProfile();
            AutoSwitchCollection = configManager.LoadAutoSwitch();
            RefreshProfileCollection();
        }

        private void RefreshProfileCollection()
        {
            ProfileCollection = new[] { new ProfileConfig { profileName = DefaultProfileName } }.Concat(builtInProfiles).Concat(userProfiles).ToList();
        }

        /// <summary>
        /// The names of the built-in profiles.
        /// </summary>
        public List<string> LoadDefaultProfile()
        {
            return builtInProfiles.Select(x => x.profileName).ToList();
        }

        private bool IsBuiltInProfile(string profileName)
        {
            return profileName == DefaultProfileName || builtInProfiles.Any(x => x.profileName == profileName);
        }

        private void SaveCurrentProfileName(string profileName)
        {
            configManager.jsonTempConfigAutoSave.Update(x => x.CurrentProfileName = profileName);
        }

        /// <summary>
        /// The template of the profile for the jack's device: "Default" holds a new one for every
        /// device, another profile none for a device it was not made with.
        /// </summary>
        private static ProfileTemplate FindTemplate(ProfileConfig profile, JackDeviceInfo jack)
        {
            ProfileTemplate template = profile.templates.Find(x => x.vendorID == jack.usbVendorID && x.productID == jack.usbProductID);
            return template ?? (profile.profileName == DefaultProfileName ? new ProfileTemplate() : null);
        }

        private static Dictionary<string, JToken> JackSettings(ProfileTemplate template, JackDeviceInfo jack)
        {
            return jack.dataFlow == CmDataFlow.CDF_Capture ? template.captureProperties : template.playbackProperties;
        }

        /// <summary>
        /// The SDK property a profile key stands for on this jack; null when the jack has no such
        /// licence or the key no property.
        /// </summary>
        private string ProfilePropertyName(JackDeviceInfo jack, string key)
        {
            if (!ProfileHelper.TryGetProperty(jack.dataFlow, key, out CmLicenseCategory license, out string property)
                || !jack.licenseCategoryList.Contains(license))
            {
                return null;
            }
            if (property == null)
            {
                property = "";
                GetPropertyKeyName(jack.dataFlow, license, ref property);
            }
            return property == "" ? null : property;
        }

        /// <summary>
        /// Writes the profile's settings to every jack it has a template for, and makes it the
        /// current one. An unknown name applies "Default".
        /// </summary>
        public void ProfileChanged(string profileName)
        {
            ProfileConfig profile = ProfileCollection.Find(x => x.profileName == profileName) ?? ProfileCollection[0];
            foreach (JackDeviceInfo jack in jackDeviceList)
            {
                ProfileTemplate template = FindTemplate(profile, jack);
                if (template == null) continue;
                foreach (KeyValuePair<string, JToken> setting in JackSettings(template, jack))
                {
                    string property = ProfilePropertyName(jack, setting.Key);
                    if (property == null) continue;
                    int value = ProfileHelper.ToDevice(setting.Key, (int)setting.Value);
                    if (VelvoniaSdkService.SetProperty(jack.audEndptUID, property, value))
                    {
                        SetHIDStatusByAudioUid(jack.audEndptUID, property, (byte)value);
                    }
                }
            }
            SaveCurrentProfileName(profile.profileName);
        }

        /// <summary>
        /// After a setting changed on the device: the first profile that holds what every jack now
        /// has becomes the current one. True when that changed the current name.
        /// </summary>
        public bool CheckProfileChanged(Guid audEndptUID, string propName)
        {
            JackDeviceInfo changed = jackDeviceList.Find(x => x.audEndptUID == audEndptUID);
            if (changed == null || !JackSettings(new ProfileTemplate(), changed).Keys.Any(x => ProfilePropertyName(changed, x) == propName))
            {
                return false;
            }

            ProfileConfig match = ProfileCollection.Find(IsOnDevice);
            if (match == null || match.profileName == CurrentProfileName) return false;
            SaveCurrentProfileName(match.profileName);
            return true;
        }

        private bool IsOnDevice(ProfileConfig profile)
        {
            bool held = false;
            foreach (JackDeviceInfo jack in jackDeviceList)
            {
                ProfileTemplate template = FindTemplate(profile, jack);
                if (template == null) continue;
                held = true;
                foreach (KeyValuePair<string, JToken> setting in JackSettings(template, jack))
                {
                    if (TryReadSetting(jack, setting.Key, out int value) && value != (int)setting.Value) return false;
                }
            }
            return held;
        }

        private bool TryReadSetting(JackDeviceInfo jack, string key, out int value)
        {
            value = 0;
            string property = ProfilePropertyName(jack, key);
            if (property == null || !VelvoniaSdkService.GetProperty(jack.audEndptUID, property, out int deviceValue)) return false;
            value = ProfileHelper.FromDevice(key, deviceValue);
            return true;
        }

        /// <summary>
        /// A new profile holding what the devices have now, saved and made current.
        /// </summary>
        public void AddNewProfile(string profileName)
        {
            ProfileConfig profile = new ProfileConfig { profileName = profileName };
            foreach (JackDeviceInfo jack in jackDeviceList)
            {
                ProfileTemplate template = profile.templates.Find(x => x.vendorID == jack.usbVendorID && x.productID == jack.usbProductID);
                if (template == null)
                {
                    template = new ProfileTemplate { vendorID = jack.usbVendorID, productID = jack.usbProductID };
                    profile.templates.Add(template);
                }
                Dictionary<string, JToken> settings = JackSettings(template, jack);
                foreach (string key in settings.Keys.ToList())
                {
                    if (TryReadSetting(jack, key, out int value)) settings[key] = value;
                }
            }
            userProfiles.Add(profile);
            SaveUserProfiles();
            SaveCurrentProfileName(profileName);
        }

        private void SaveUserProfiles()
        {
            configManager.SaveProfile(userProfiles);
            RefreshProfileCollection();
        }

        /// <summary>
        /// Built-in profiles keep their names; a new name must be free. The auto-switch rules
        /// follow the profile.
        /// </summary>
        public bool RenameProfile(string oldName, string newName)
        {
            ProfileConfig profile = userProfiles.Find(x => x.profileName == oldName);
            if (profile == null || string.IsNullOrWhiteSpace(newName) || ProfileCollection.Any(x => x.profileName == newName)) return false;
            profile.profileName = newName;
            SaveUserProfiles();
            RebindAutoSwitch(oldName, newName);
            if (CurrentProfileName == oldName) SaveCurrentProfileName(newName);
            return true;
        }

        /// <summary>
        /// Built-in profiles stay. The current profile, when deleted, falls back to "Default".
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            if (userProfiles.RemoveAll(x => x.profileName == profileName) == 0) return false;
            SaveUserProfiles();
            if (CurrentProfileName == profileName) ProfileChanged(DefaultProfileName);
            return true;
        }

        /// <summary>
        /// The auto-switch rules of a deleted profile apply "Default" instead.
        /// </summary>
        public void BindProfileToDefault(string profileName)
        {
            RebindAutoSwitch(profileName, DefaultProfileName);
        }

        private void RebindAutoSwitch(string oldName, string newName)
        {
            foreach (AutoSwitchTemplate rule in AutoSwitchCollection.Where(x => x.bindingProfileName == oldName))
            {
                rule.bindingProfileName = newName;
            }
            SaveAutoSwitchConfig();
        }

        public void ExportProfile(string profileName, string exportPath)
        {
            configManager.ExportProfile(ProfileCollection.Find(x => x.profileName == profileName), exportPath);
        }

        /// <summary>
        /// A file that holds no profile or no template list, or one named as a built-in profile, is
        /// refused; a user profile of the same name is replaced.
        /// </summary>
        public void ImportProfile(string importPath)
        {
            ProfileConfig profile = configManager.ImportProfile(importPath);
            if (string.IsNullOrWhiteSpace(profile.profileName) || profile.templates == null || IsBuiltInProfile(profile.profileName)) return;
            userProfiles.RemoveAll(x => x.profileName == profile.profileName);
            userProfiles.Add(profile);
            SaveUserProfiles();
        }

        #region Auto switch

        public void AddNewAutoSwitchConfig(AutoSwitchTemplate template)
        {
            AutoSwitchCollection.Add(template);
        }

        public void SaveAutoSwitchConfig()
        {
            configManager.SaveAutoSwitch(AutoSwitchCollection);
        }

        public void DeleteAutoSwitchConfig(AutoSwitchTemplate template)
        {
            AutoSwitchCollection.Remove(template);
            SaveAutoSwitchConfig();
        }

        /// <summary>
        /// The full path of an icon file of the auto-switch rules.
        /// </summary>
        public string LoadAutoSwitchIcon(string iconFile)
        {
            return Path.Combine(configManager.GetAutoSwitchIconPath(), iconFile);
        }

        /// <summary>
        /// Nothing is written when there is no picture.
        /// </summary>
        public void SaveAutoSwitchIconAsPng(ImageSource source, string iconFile)
        {
            if (!(source is BitmapSource bitmap)) return;
            Directory.CreateDirectory(configManager.GetAutoSwitchIconPath());
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(LoadAutoSwitchIcon(iconFile)))
            {
                encoder.Save(stream);
            }
        }

        #endregion Auto switch
    }
}
