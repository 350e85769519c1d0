/*
 * Reads and writes the app's JSON settings files, split between two roots: a Configs folder under
 * the executable's base directory for app settings, defaults and EQ presets, and a caller-supplied
 * temp path for per-user state. Every load and save in ConfigManager goes through one
 * JsonConfigHelper, and most paths are built from a file-name constant plus one of the two roots.
 * The temp Settings.json is wrapped in AutoSave, which creates the file with defaults if it is
 * missing and writes it back after each update, while head-tracking settings are read lazily once
 * and cached. The remaining classes are the serialized shapes, some with range checks or colour
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Windows.Media;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.Driver.DeviceInfo;

namespace ElmeZa.UI.Driver.Settings
{
    public class ConfigManager
    {
        /// <summary>
        /// The empty dictionary is replaced in the constructor by whatever LoadLangDisplay returns.
        /// </summary>
        Dictionary<string, string> dictLangDisplay = new Dictionary<string, string>();

        // app config path
        private readonly JsonConfigHelper configHelper;
        /// <summary>
        /// Base directory plus Configs; every GetAppConfigPath result lives here.
        /// </summary>
        private readonly string appConfigPath;
        private const string configSubfolderName = "Configs";
        /// <summary>
        /// Root for per-user files, taken as-is from the constructor argument.
        /// </summary>
        private readonly string appTempPath;
        private const string autoSwitchIconSubfolderName = "AutoSwitchIcon";
        /// <summary>
        /// Loaded once in the constructor; nothing in this class writes it back.
        /// </summary>
        public JsonAppConfig jsonAppConfig { get; set; }
        /// <summary>
        /// Public, so callers can also call its Save or Reload directly.
        /// </summary>
        public AutoSave<JsonTempConfig> jsonTempConfigAutoSave;
        public JsonTempConfig jsonTempConfig
        {
            get => jsonTempConfigAutoSave.Value;
            // Copies only Language, DisableMainGuide and CurrentProfileName into the existing
            // instance and saves at once; the assigned object itself is not kept, so later changes
            // to it are not tracked. Changes made to the object returned by the getter reach the
            // file only on the next Update or Save.
            set
            {
                jsonTempConfigAutoSave.Update(tempConfig =>
                {
                    tempConfig.Language = value.Language;
                    tempConfig.DisableMainGuide = value.DisableMainGuide;
                    tempConfig.CurrentProfileName = value.CurrentProfileName;
                });
            }
        }
        private JsonHeadTrackingConfig _jsonHeadTrackingConfig;
        public JsonHeadTrackingConfig jsonHeadTrackingConfig
        {
            // Loads HeadTracking.json on first read and keeps it; with no setter and no reload,
            // later edits to the file are not seen by this instance.
            get
            {
                if (_jsonHeadTrackingConfig == null)
                {
                    _jsonHeadTrackingConfig = configHelper.Load<JsonHeadTrackingConfig>(GetAppConfigPath(headTrackingConfigFileName));
                }
                return _jsonHeadTrackingConfig;
            }
        }

        /// <summary>
        /// Returns the field itself, not a copy, so changes made by callers show up in later calls.
        /// </summary>
        public Dictionary<string, string> GetLangDisplay()
        {
            return dictLangDisplay;
        }

        // app config file name
        private const string appConfigFileName = "Settings.json";
        private const string headTrackingConfigFileName = "HeadTracking.json";
        private const string defaultProfilesFileName = "DefaultProfiles.json";
        private const string eqPresetFileName = "EQPreset.json";
        private const string eqPreset2FileName = "EQ2Preset.json";
        private const string ledDefaultConfigFileName = "LEDDefaultConfig.json";
        private const string ledColorArrayFileName = "LEDColorArrayConfig.json";

        // temp config file name
        private const string tempConfigFileName = "Settings.json";
        private const string endpointListOrderFileName = "EndpointListOrder.json";
        private const string endpointListShowFileName = "EndpointListShow.json";
        private const string profilesFileName = "Profiles.json";
        private const string autoSwitchesFileName = "AutoSwitches.json";
        private const string eqCustomFileName = "EQCustom.json";
        private const string eqCustom2FileName = "EQ2Custom.json";
        private const string ledFileName = "LEDConfig.json";
        private const string langDisplayName = "LanguageDisplayName.json";

        /// <summary>
        /// Language display names sit beside the executable under Resources/Language, outside both
        /// Configs and the temp path.
        /// </summary>
        private string GetLangDisplayNamePath()
        {
            var baseDir = System.AppContext.BaseDirectory;
            return Path.Combine(baseDir, "Resources", "Language", langDisplayName);
        }

        private string GetAppConfigPath(string fileName) => Path.Combine(appConfigPath, fileName);
        private string GetTempConfigPath(string fileName) => Path.Combine(appTempPath, fileName);

        public string GetDefaultProfilePath()
        {
            return Path.Combine(appConfigPath, defaultProfilesFileName);
        }

        /// <summary>
        /// Old and new EQ files coexist: the Old methods use the single-list JsonEQPresetOld and
        /// JsonEQCustomOld shapes, the others the per-band JsonEQPreset and JsonEQCustom shapes in
        /// the EQ2 files.
        /// </summary>
        public string GetEQPresetPathOld()
        {
            return Path.Combine(appConfigPath, eqPresetFileName);
        }

        public string GetEQPresetPath()
        {
            return Path.Combine(appConfigPath, eqPreset2FileName);
        }

        public string GetLEDDefaultConfigPath()
        {
            return Path.Combine(appConfigPath, ledDefaultConfigFileName);
        }

        public string GetLEDColorArrayConfigPath()
        {
            return Path.Combine(appConfigPath, ledColorArrayFileName);
        }

        /// <summary>
        /// Profiles, auto-switch rules, custom EQ, LED settings and effect status all live under
        /// appTempPath, while presets and defaults stay in Configs.
        /// </summary>
        public string GetProfileConfigPath()
        {
            return Path.Combine(appTempPath, profilesFileName);
        }

        public string GetAutoSwitchConfigPath()
        {
            return Path.Combine(appTempPath, autoSwitchesFileName);
        }

        /// <summary>
        /// Returns a folder path, not a file.
        /// </summary>
        public string GetAutoSwitchIconPath()
        {
            return Path.Combine(appTempPath, autoSwitchIconSubfolderName);
        }

        public string GetEQCustomPathOld()
        {
            return Path.Combine(appTempPath, eqCustomFileName);
        }

        public string GetEQCustomPath()
        {
            return Path.Combine(appTempPath, eqCustom2FileName);
        }

        /// <summary>
        /// One file per device and jack type in an EffectStatus subfolder; X4 pads each ID to at
        /// least four uppercase hex digits, so vendor 0x1A2B, product 0x3C4D and a jackType
        /// printing as Line give EffectStatus_0x1A2B_0x3C4D_Line.json.
        /// </summary>
        public string GetEffectStatusPath(JackDeviceInfo devInfo)
        {
            return Path.Combine(appTempPath, "EffectStatus", $"EffectStatus_0x{devInfo.usbVendorID:X4}_0x{devInfo.usbProductID:X4}_{devInfo.jackType}.json");
        }

        public string GetLEDConfigPath()
        {
            return Path.Combine(appTempPath, ledFileName);
        }

        /// <summary>
        /// Order matters: appConfigPath and configHelper must be set before the loads below, since
        /// GetAppConfigPath and every load depend on them. Construction does file I/O for the app
        /// settings, the temp settings (creating them if absent) and the language names.
        /// </summary>
        public ConfigManager(string tempPath)
        {
            string appFolder = System.AppContext.BaseDirectory;
            LogHelper.Debug($"App Folder: {appFolder}");
            appConfigPath = Path.Combine(appFolder, configSubfolderName);
            appTempPath = tempPath;
            configHelper = new JsonConfigHelper();
            jsonAppConfig = configHelper.Load<JsonAppConfig>(GetAppConfigPath(appConfigFileName));
            // The loader and saver are passed as method groups, so AutoSave works only through
            // these delegates and the fixed path.
            jsonTempConfigAutoSave = new AutoSave<JsonTempConfig>(GetTempConfigPath(tempConfigFileName), configHelper.Load<JsonTempConfig>, configHelper.Save);
            dictLangDisplay = LoadLangDisplay();
        }

        /// <summary>
        /// Stores positions as Device00, Device01, ... keys, so order survives as key names rather
        /// than depending on JSON member order; LoadEndpointListOrder reverses it.
        /// </summary>
        public void SaveEndpointListOrder(List<string> deviceList)
        {
            Dictionary<string, string> deviceDict = ListToIndexedDict(deviceList, "Device");
            configHelper.Save(GetTempConfigPath(endpointListOrderFileName), deviceDict);
        }
        /// <summary>
        /// IndexedDictToList needs a non-null dictionary from the load.
        /// </summary>
        public List<string> LoadEndpointListOrder()
        {
            Dictionary<string, string> deviceDict = configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(endpointListOrderFileName));
            return IndexedDictToList(deviceDict, "Device");
        }

        /// <summary>
        /// Stored as a plain string-to-int JSON object with no conversion either way.
        /// </summary>
        public void SaveEndpointListShow(Dictionary<string, int> deviceList)
        {
            configHelper.Save(GetTempConfigPath(endpointListShowFileName), deviceList);
        }

        public Dictionary<string, int> LoadEndpointListShow()
        {
            return configHelper.Load<Dictionary<string, int>>(GetTempConfigPath(endpointListShowFileName));
        }

        public void SaveEQPreset(List<JsonEQPreset> eqPreset)
        {
            configHelper.Save(GetEQPresetPath(), eqPreset);
        }

        public List<JsonEQPreset> LoadEQPreset()
        {
            return configHelper.Load<List<JsonEQPreset>>(GetEQPresetPath());
        }

        public void SaveEQCustom(List<JsonEQCustom> eqCustom)
        {
            configHelper.Save(GetEQCustomPath(), eqCustom);
        }

        public List<JsonEQCustom> LoadEQCustom()
        {
            return configHelper.Load<List<JsonEQCustom>>(GetEQCustomPath());
        }
        
        /// <summary>
        /// Import and export use any caller-given path; no IsValid check is made here.
        /// </summary>
        public JsonEQCustom ImportEQCustom(string importPath)
        {
            return configHelper.Load<JsonEQCustom>(importPath);
        }

        public void ExportEQCustom(JsonEQCustom custom, string exportPath)
        {
            configHelper.Save(exportPath, custom);
        }

        public void SaveEQPresetOld(List<JsonEQPresetOld> eqPreset)
        {
            configHelper.Save(GetEQPresetPathOld(), eqPreset);
        }

        public List<JsonEQPresetOld> LoadEQPresetOld()
        {
            return configHelper.Load<List<JsonEQPresetOld>>(GetEQPresetPathOld());
        }

        public void SaveEQCustomOld(List<JsonEQCustomOld> eqCustom)
        {
            configHelper.Save(GetEQCustomPathOld(), eqCustom);
        }

        public List<JsonEQCustomOld> LoadEQCustomOld()
        {
            return configHelper.Load<List<JsonEQCustomOld>>(GetEQCustomPathOld());
        }

        public JsonEQCustomOld ImportEQCustomOld(string importPath)
        {
            return configHelper.Load<JsonEQCustomOld>(importPath);
        }

        public void ExportEQCustomOld(JsonEQCustomOld custom, string exportPath)
        {
            configHelper.Save(exportPath, custom);
        }

        private Dictionary<string, string> LoadLangDisplay()
        {
            return configHelper.Load<Dictionary<string, string>>(GetLangDisplayNamePath());
        }



        /// <summary>
        /// DefaultProfiles.json is in Configs, so SaveDefaultProfile writes into the application
        /// folder, whereas LoadProfile and SaveProfile use Profiles.json under the temp path.
        /// </summary>
        public List<ProfileConfig> LoadDefaultProfile()
        {
            return configHelper.Load<List<ProfileConfig>>(GetDefaultProfilePath());
        }

        public void SaveDefaultProfile(List<ProfileConfig> profileConfigs)
        {
            configHelper.Save(GetDefaultProfilePath(), profileConfigs);
        }

        public void SaveProfile(List<ProfileConfig> profileConfigs)
        {
            configHelper.Save(GetProfileConfigPath(), profileConfigs);
        }
        public List<ProfileConfig> LoadProfile()
        {
            return configHelper.Load<List<ProfileConfig>>(GetProfileConfigPath());
        }

        /// <summary>
        /// Exports a single ProfileConfig rather than a list, so ImportProfile reads one object per
        /// file.
        /// </summary>
        public void ExportProfile(ProfileConfig profile, string exportPath)
        {
            configHelper.Save(exportPath, profile);
        }

        public ProfileConfig ImportProfile(string importPath)
        {
            return configHelper.Load<ProfileConfig>(importPath);
        }

        /// <summary>
        /// Rewrites the whole AutoSwitches.json list each time; there is no per-entry update.
        /// </summary>
        public void SaveAutoSwitch(List<AutoSwitchTemplate> autoSwitchTemplates)
        {
            configHelper.Save(GetAutoSwitchConfigPath(), autoSwitchTemplates);
        }

        public List<AutoSwitchTemplate> LoadAutoSwitch()
        {
            return configHelper.Load<List<AutoSwitchTemplate>>(GetAutoSwitchConfigPath());
        }

        public void SaveEffectStatus(JackDeviceInfo devInfo, JsonEffectStatus effectStatus)
        {
            configHelper.Save(GetEffectStatusPath(devInfo), effectStatus);
        }

        /// <summary>
        /// Path comes from GetEffectStatusPath, so each device and jack type keeps separate effect
        /// state.
        /// </summary>
        public JsonEffectStatus LoadEffectStatus(JackDeviceInfo devInfo)
        {   
            return configHelper.Load<JsonEffectStatus>(GetEffectStatusPath(devInfo));
        }

        public void SaveLEDConfig(List<JsonLEDConfig> ledConfigs)
        {
            configHelper.Save(GetLEDConfigPath(), ledConfigs);
        }


        /// <summary>
        /// Unlike the other loaders, checks for the file first, so a missing LEDConfig.json yields
        /// an empty list instead of being left to the helper.
        /// </summary>
        public List<JsonLEDConfig> LoadLEDConfig()
        {
            if (File.Exists(GetLEDConfigPath()))
                return configHelper.Load<List<JsonLEDConfig>>(GetLEDConfigPath());
            else
                return new List<JsonLEDConfig>();
        }

        /// <summary>
        /// Reads LEDDefaultConfig.json on every call; nothing is cached.
        /// </summary>
        public JsonLEDConfig CreateDefaultLEDConfig()
        {
            return configHelper.Load<JsonLEDConfig>(GetLEDDefaultConfigPath());
        }

        public JsonLEDColorArray LoadLEDColorArray()
        {
            return configHelper.Load<JsonLEDColorArray>(GetLEDColorArrayConfigPath());
        }

        // 工具函数：List<string> -> Dictionary<"Device01", string>
        private Dictionary<string, string> ListToIndexedDict(List<string> list, string prefix = "Device")
        {
            // Keys use the index padded to two digits: ["A","B"] gives
            // {"Device00":"A","Device01":"B"}, and from index 100 the key grows to Device100.
            // Duplicate items are fine since keys come from positions; a null list makes Select
            // throw.
            return list
                .Select((item, index) => new KeyValuePair<string, string>($"{prefix}{index:00}", item))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        // 工具函数：Dictionary<"Device01", string> -> List<string>
        private List<string> IndexedDictToList(Dictionary<string, string> dict, string prefix = "Device")
        {
            // Walks Device00, Device01, ... in order and stops at the first missing key, so a gap
            // drops every later entry and unrelated keys are ignored; dict must not be null.
            var resultList = new List<string>();

            int index = 0;
            while (true)
            {
                string key = $"{prefix}{index:00}";
                if (!dict.ContainsKey(key)) break;

                resultList.Add(dict[key]);
                index++;
            }

            return resultList;
        }


    }

    /// <summary>
    /// Keeps one in-memory T paired with its file; the class and new() constraints let it create a
    /// default T when the file does not exist.
    /// </summary>
    public class AutoSave<T> where T : class, new()
    {
        private readonly string _filePath;
        private readonly Func<string, T> _loader;
        private readonly Action<string, T> _saver;

        private T _instance;
        public T Value => _instance;

        public AutoSave(string filePath, Func<string, T> loader, Action<string, T> saver)
        {
            _filePath = filePath;
            _loader = loader;
            _saver = saver;

            // Writes a default T first so the loader finds a file, then loads so Value reflects
            // what was actually written.
            if (!File.Exists(filePath))
                _saver(filePath, new T());

            _instance = loader(filePath);
        }

        /// <summary>
        /// Mutates the live instance and then rewrites the whole file; if saving throws, memory
        /// already holds the change.
        /// </summary>
        public void Update(Action<T> modifyAction)
        {
            modifyAction(_instance);
            _saver(_filePath, _instance);
        }

        public void Save() => _saver(_filePath, _instance);

        /// <summary>
        /// Replaces the instance, so references taken earlier from Value no longer follow the
        /// file's state.
        /// </summary>
        public void Reload() => _instance = _loader(_filePath);
    }
    /// <summary>
    /// Properties without JsonProperty attributes use their own names as keys; constructor values
    /// remain for keys absent from the file.
    /// </summary>
    public class JsonAppConfig
    {
        public int DisableMainGuide { get; set; }
        public int HideAppWhenNoDeviceDetected { get; set; }
        public string LEDControlDevice_VID { get; set; }
        public JsonAppConfig()
        {
            DisableMainGuide = 0;
            HideAppWhenNoDeviceDetected = 1;
            LEDControlDevice_VID = "0D8C";
        }
    }

    public class JsonHeadTrackingConfig
    {
        public int HotKey { get; set; }
        public double DetectionTime { get; set; }
        public double FadingTime { get; set; }
        public double YawShiftThreshold { get; set; }
        public double YawPathThreshold { get; set; }
        public int AutoReset { get; set; }
        public string TestSound { get; set; }
        public int BatteryThreshold { get; set; }
        public string FWVid { get; set; }
        public string FWPid { get; set; }
        public JsonHeadTrackingConfig()
        {
            HotKey = 0;
            DetectionTime = 10;
            FadingTime = 1;
            YawShiftThreshold = 3;
            YawPathThreshold = 20;
            AutoReset = 1;
            TestSound = "Wav_Guitar.wav";
            BatteryThreshold = 50;
            FWVid = "0x0D8C"; // Default Firmware VID
            FWPid = "0x0337"; // Default Firmware PID
        }
    }
    /// <summary>
    /// Shape of the per-user Settings.json behind AutoSave; the jsonTempConfig setter copies
    /// exactly these three properties.
    /// </summary>
    public class JsonTempConfig
    {
        public string Language { get; set; }
        public int DisableMainGuide { get; set; }
        public string CurrentProfileName { get; set; }
        public JsonTempConfig()
        {
            Language = "System";
            DisableMainGuide = 0;
            CurrentProfileName = "Default";
        }
    }

    /// <summary>
    /// One per-band EQ preset; the attributes fix JSON keys that contain spaces, such as Quality
    /// Factor.
    /// </summary>
    public class JsonEQPreset
    {
        [JsonProperty("Index")]
        public int index { get; set; }

        [JsonProperty("Gain")]
        public List<int> eqGains { get; set; }

        [JsonProperty("Frequency")]
        public List<int> eqFreqs { get; set; }

        [JsonProperty("Quality Factor")]
        public List<int> eqQValues { get; set; }

        [JsonProperty("Filter Type")]
        public List<int> eqFilters { get; set; }

        public JsonEQPreset() { }

        /// <summary>
        /// Checks in order and returns the first failure: index 0 to 11, no null lists, exactly 10
        /// frequency, Q and filter entries, gains -20 to 20, frequencies 20 to 20000, Q 5 to 100,
        /// filter types 0 to 5. For example, a Q list containing 3 passes the earlier checks and
        /// fails at the Q range; a fully valid preset sets reason to OK.
        /// </summary>
        public bool IsValid(out string reason)
        {
            if (index < 0 || index > 11)
            {
                reason = "Index is out of range.";
                return false;
            }

            if (eqGains == null || eqFreqs == null || eqQValues == null || eqFilters == null)
            {
                reason = "One or more EQ parameter lists are null.";
                return false;
            }

            int expectedBandCount = 10;
            if (eqFreqs.Count != expectedBandCount ||
                eqQValues.Count != expectedBandCount ||
                eqFilters.Count != expectedBandCount)
            {
                // Reports all four list counts so the mismatching list can be seen.
                reason = $"EQ parameter list lengths are inconsistent: " +
                         $"Gain={eqGains.Count}, Freq={eqFreqs.Count}, Q={eqQValues.Count}, Filter={eqFilters.Count}.";
                return false;
            }

            if (eqGains.Any(g => g < -20 || g > 20))
            {
                reason = "Gain values out of expected range (-15 ~ +15).";
                return false;
            }

            if (eqFreqs.Any(f => f < 20 || f > 20000))
            {
                reason = "Frequency contains non-positive values.";
                return false;
            }

            if (eqQValues.Any(q => q < 5 || q > 100))
            {
                reason = "Quality Factor contains non-positive values.";
                return false;
            }

            if (eqFilters.Any(f => f < 0 || f > 5))
            {
                reason = "Filter Type values out of expected range (0~5).";
                return false;
            }

            reason = "OK";
            return true;
        }
    }
    /// <summary>
    /// Same parameter shape as JsonEQPreset but identified by name instead of index.
    /// </summary>
    public class JsonEQCustom
    {
        [JsonProperty("Gain")]
        public List<int> eqGains { get; set; }

        [JsonProperty("Frequency")]
        public List<int> eqFreqs { get; set; }

        [JsonProperty("Quality Factor")]
        public List<int> eqQValues { get; set; }

        [JsonProperty("Filter Type")]
        public List<int> eqFilters { get; set; }

        [JsonProperty("Name")]
        public string name { get; set; } = "";


        public JsonEQCustom() { }

        /// <summary>
        /// Same sequence of checks as JsonEQPreset.IsValid, except the first requires a non-blank
        /// name instead of an index range; whitespace-only names fail.
        /// </summary>
        public bool IsValid(out string reason)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                reason = "Name is missing or empty.";
                return false;
            }

            if (eqGains == null || eqFreqs == null || eqQValues == null || eqFilters == null)
            {
                reason = "One or more EQ parameter lists are null.";
                return false;
            }

            int expectedBandCount = 10;
            if (eqFreqs.Count != expectedBandCount ||
                eqQValues.Count != expectedBandCount ||
                eqFilters.Count != expectedBandCount)
            {
                reason = $"EQ parameter list lengths are inconsistent: " +
                         $"Gain={eqGains.Count}, Freq={eqFreqs.Count}, Q={eqQValues.Count}, Filter={eqFilters.Count}.";
                return false;
            }

            if (eqGains.Any(g => g < -20 || g > 20))
            {
                reason = "Gain values out of expected range (-15 ~ +15).";
                return false;
            }

            if (eqFreqs.Any(f => f < 20 || f > 20000))
            {
                reason = "Frequency contains non-positive values.";
                return false;
            }

            if (eqQValues.Any(q => q < 5 || q > 100))
            {
                reason = "Quality Factor contains non-positive values.";
                return false;
            }

            if (eqFilters.Any(f => f < 0 || f > 5))
            {
                reason = "Filter Type values out of expected range (0~5).";
                return false;
            }

            reason = "OK";
            return true;
        }
    }

    /// <summary>
    /// Single-list EQ format read from EQPreset.json; JsonEQCustomOld is its named counterpart in
    /// EQCustom.json.
    /// </summary>
    public class JsonEQPresetOld
    {
        [JsonProperty("Index")]
        public int index { get; set; }

        [JsonProperty("EQValues")]
        public List<int> eqValues { get; set; }

        public JsonEQPresetOld() { }
    }

    public class JsonEQCustomOld
    {
        [JsonProperty("EQValues")]
        public List<int> eqValues { get; set; }

        [JsonProperty("Name")]
        public string name { get; set; } = "";

        public JsonEQCustomOld() { }
    }

    /// <summary>
    /// Per-device effect state; properties keeps each value as a raw JToken so any JSON type
    /// round-trips without a fixed schema.
    /// </summary>
    public class JsonEffectStatus
    {
        [JsonProperty("Properties")]
        public Dictionary<string, JToken> properties { get; set; }  

        [JsonProperty("Enable")]
        public bool enable { get; set; } = true;

        public JsonEffectStatus()
        {
            enable = true;
            properties = new Dictionary<string, JToken>();
        }
    }

    public class JsonLEDColorArray
    {
        [JsonProperty("ColorArray")]
        public List<string> colorArray { get; set; }

        public JsonLEDColorArray()
        {
            colorArray = new List<string>();
        }

        /// <summary>
        /// A null list gives an empty array and null entries are skipped, so the result can be
        /// shorter than colorArray. Each string is parsed by the WPF ColorConverter, for example
        /// #FF0000 or a named colour, and an unparsable string throws instead of being skipped.
        /// </summary>
        public Color[] GetColorArrayOrDefault()
        {
            if (colorArray == null)
                return Array.Empty<Color>();

            var result = new List<Color>(colorArray.Count);

            foreach (var colorString in colorArray)
            {
                if (colorString != null)
                {
                    result.Add((Color)ColorConverter.ConvertFromString(colorString));
                }
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Per-device LED settings matched by integer VID and PID; the colour is kept as a string under
    /// the Color1 key.
    /// </summary>
    public class JsonLEDConfig
    {
        [JsonProperty("VID")]
        public int vid { get; set; }
        

        [JsonProperty("PID")]
        public int pid { get; set; }
        [JsonProperty("Enable")]
        public int enable { get; set; }
        [JsonProperty("Mode")]
        public int mode { get; set; }
        [JsonProperty("DwellTime")]
        public int dwellTime { get; set; }
        [JsonProperty("Color1")]
        public string RawRgbColorCode { get; set; }


        public JsonLEDConfig()
        {
            vid = 0;
            pid = 0;
            enable = 1;
            mode = 0;
            dwellTime = 50;
            RawRgbColorCode = "#FE0303";
        }

        /// <summary>
        /// A null code returns default(Color), with all channels zero; a non-null code is parsed
        /// and throws if it cannot be.
        /// </summary>
        public Color GetColorOrDefault()
        {
            if (RawRgbColorCode != null)
            {
                return (Color)ColorConverter.ConvertFromString(RawRgbColorCode);
            }

            return default;
        }

        /// <summary>
        /// Null clears the stored code; otherwise stores Color.ToString(), which for an sRGB colour
        /// is #AARRGGBB, so Colors.Red becomes #FFFF0000 and parses back through GetColorOrDefault.
        /// </summary>
        public string SetColor(Color? color)
        {
            if (color == null)
            {
                RawRgbColorCode = null;
                return null;
            }

            string parsedColor = color.Value.ToString();
            RawRgbColorCode = parsedColor;

            return parsedColor;
        }
    }


}
