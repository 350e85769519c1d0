/*
 * Holds one LED device's on/off switch, colour, mode and speed, loaded from the stored LED config
 * entry whose vendor and product ids match the device. Each bindable setter raises change
 * notifications and calls ScheduleApply, which restarts a 200 ms one-shot timer. When the timer
 * fires, ApplyToDevice copies the state into _jsonLEDConfig, sends it to the driver and merges it
 * into the saved config list. _suspendDeviceApply blocks scheduling while bindings are refreshed
 * or a stored config is loaded. _suspendColorNotifications skips the per-channel brush sync while
 * several channels are written as one change.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Settings;

namespace ElmeZa.UI.ControlWindow.Content.LED
{
    /// <summary>
    /// VM for a single LED device: manages color/mode/speed/switch, syncs with device config.
    /// </summary>
    public sealed class LEDViewModel : INotifyPropertyChanged, System.IDisposable
    {
        /// <summary>
        /// Device id taken from the constructor argument; it is used both to look the device up and
        /// to send it LED status.
        /// </summary>
        private readonly System.Guid _guid;
        public System.Collections.ObjectModel.ObservableCollection<LedModeItem> AvailableModes { get; } = new System.Collections.ObjectModel.ObservableCollection<LedModeItem>();
        /// <summary>
        /// One-shot 200 ms debounce: each change restarts it, so a burst of slider moves ends in a
        /// single device write.
        /// </summary>
        private readonly System.Timers.Timer _applyDebounce = new System.Timers.Timer(200) { AutoReset = false };
        /// <summary>
        /// Config entry for this device; Initialize always sets it, and ApplyToDevice overwrites
        /// its fields before sending.
        /// </summary>
        private ElmeZa.UI.Driver.Settings.JsonLEDConfig _jsonLEDConfig;

        /// <summary>
        /// Sequential disables the colour controls, and Solid or AudioReactive disable speed.
        /// </summary>
        public bool IsColorControlEnabled => ModeIndex != (int)LEDMode.Sequential;
        /// <summary>
        /// Both flags are derived from ModeIndex, whose setter raises change notifications for
        /// them.
        /// </summary>
        public bool IsSpeedControlEnabled => ModeIndex != (int)LEDMode.Solid && ModeIndex != (int)LEDMode.AudioReactive;

        #region Bindable Properties

        private bool _isEnable = true;
        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                // The equality guard stops binding echoes of the same value from raising
                // notifications or scheduling a write.
                if (_isEnable == value) return;
                _isEnable = value;
                OnPropertyChanged(nameof(IsEnable));
                ScheduleApply();
            }
        }

        private byte _colorR = 255;
        public byte ColorR
        {
            get => _colorR;
            set
            {
                if (_colorR == value) return;
                _colorR = value;
                OnPropertyChanged(nameof(ColorR));
                // While SelectedColor sets all three channels, the brush sync is left to that
                // setter so it runs once.
                if (!_suspendColorNotifications)
                    SyncColorRelatedProperties(false);   // 单通道拖动 → 不需要刷新 rgb 绑定
                ScheduleApply();
            }
        }

        private byte _colorG;
        public byte ColorG
        {
            get => _colorG;
            set
            {
                if (_colorG == value) return;
                _colorG = value;
                OnPropertyChanged(nameof(ColorG));
                if (!_suspendColorNotifications)
                    SyncColorRelatedProperties(false);
                ScheduleApply();
            }
        }

        private byte _colorB;
        public byte ColorB
        {
            get => _colorB;
            set
            {
                if (_colorB == value) return;
                _colorB = value;
                OnPropertyChanged(nameof(ColorB));
                if (!_suspendColorNotifications)
                    SyncColorRelatedProperties(false);
                ScheduleApply();
            }
        }

        /// <summary>
        /// Atomically replace color and push once. Used by external color picker.
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            // Built on demand from the three channel fields, so it always agrees with ColorR,
            // ColorG and ColorB.
            get => System.Windows.Media.Color.FromRgb(_colorR, _colorG, _colorB);
            set
            {
                // An unchanged colour, such as the echo back from the picker's two-way binding,
                // does nothing.
                if (value.R == _colorR && value.G == _colorG && value.B == _colorB) return;
                // Fields are written directly, not through the channel setters, so one
                // ScheduleApply covers the whole colour.
                _suspendColorNotifications = true;
                _colorR = value.R;
                _colorG = value.G;
                _colorB = value.B;
                _suspendColorNotifications = false;

                // 通知 R/G/B，让 solider 与 RGB 数字框联动
                OnPropertyChanged(nameof(ColorR));
                OnPropertyChanged(nameof(ColorG));
                OnPropertyChanged(nameof(ColorB));
                SyncColorRelatedProperties(false);
                ScheduleApply();
            }
        }

        /// <summary>
        /// A single brush instance whose Color is changed in place, so bindings to it keep the same
        /// object.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _selectedColorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        public System.Windows.Media.SolidColorBrush SelectedColorBrush => _selectedColorBrush;

        private LEDMode _mode;
        public int ModeIndex
        {
            get => (int)_mode;
            set
            {
                if ((int)_mode == value) return;
                _mode = (LEDMode)value;
                // Mode affects which controls are enabled, so both dependent flags are notified
                // along with ModeIndex.
                OnPropertyChanged(nameof(IsColorControlEnabled));
                OnPropertyChanged(nameof(IsSpeedControlEnabled));
                OnPropertyChanged(nameof(ModeIndex));
                ScheduleApply();
            }
        }

        private int _speed = 50;
        public int Speed
        {
            get => _speed;
            set
            {
                if (_speed == value) return;
                _speed = value;
                OnPropertyChanged(nameof(Speed));
                ScheduleApply();
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        #endregion

        #region Color/mode helpers

        private bool _suspendColorNotifications;
        private bool _suspendDeviceApply;
        /// <summary>
        /// Seven preset colours addressed by index in ApplyDefColor.
        /// </summary>
        private static readonly IReadOnlyList<Color> s_defColorList = new List<Color>()
        {
            Color.FromRgb(254, 003, 003), //Red
            Color.FromRgb(255, 160,003),  // Orage
            Color.FromRgb(254, 246, 005), // Yellow
            Color.FromRgb(003, 255, 004), // Green
            Color.FromRgb(004, 193, 255), // Sky
            Color.FromRgb(004, 102, 217), // blue
            Color.FromRgb(253, 059, 232), // Purple
        };

        #endregion
        public LEDViewModel(JackDeviceInfo devInfo)
        {
            // The timer's Elapsed event is the only path that triggers ApplyToDevice, apart from
            // Dispose.
            _applyDebounce.Elapsed += (_, __) => ApplyToDevice();
            _guid = devInfo.CmLEDGuid;
            // Modes must be filled before Initialize, because BatchUpdate checks the stored mode
            // against AvailableModes.
            InitializeModes(devInfo.string50);
            Initialize();
            SyncColorRelatedProperties(false);
        }
        /// <summary>
        /// Unloaded calls this and a later Loaded reuses the view model, so the timer is only
        /// stopped, and a change still waiting for it is applied now.
        /// </summary>
        public void Dispose()
        {
            // Only a pending change is flushed; with no timer running there is nothing to write.
            if (!_applyDebounce.Enabled) return;
            _applyDebounce.Stop();
            ApplyToDevice();
        }

        /// <summary>
        /// Adds four modes with values 0 to 3, each labelled by the name of a resource key.
        /// </summary>
        private void InitializeModes(string string50)
        {
            AvailableModes.Clear();
            AvailableModes.Add(new LedModeItem(0, nameof(Properties.Resources.Combobox_Mode_0)));
            AvailableModes.Add(new LedModeItem(1, nameof(Properties.Resources.Combobox_Mode_1)));
            AvailableModes.Add(new LedModeItem(2, nameof(Properties.Resources.Combobox_Mode_2)));
            AvailableModes.Add(new LedModeItem(3, nameof(Properties.Resources.Combobox_Mode_3)));

            if (string50.Contains("201"))
            {
                var modeToRemove = AvailableModes.FirstOrDefault(m => m.Value == (int)LEDMode.AudioReactive);
                if (modeToRemove != null)
                {
                    AvailableModes.Remove(modeToRemove);
                }
                // Keeps the current selection inside the list after AudioReactive is removed by
                // falling back to Solid.
                if (ModeIndex == (int)LEDMode.AudioReactive)
                    ModeIndex = (int)LEDMode.Solid;
            }
        }
        /// <summary>
        /// Finds this device's stored entry by vendor and product id; if there is none, a default
        /// is created, added and saved at once so later saves can find it.
        /// </summary>
        private void Initialize()
        {
            var devInfo = DriverInstance.getInstance().GetLEDDevice(_guid);
            var configManager = DriverInstance.getInstance().configManager;
            var ledConfigInfos = configManager.LoadLEDConfig();
            _jsonLEDConfig = ledConfigInfos.Find(x => x.vid == devInfo.USBVendorID && x.pid == devInfo.USBProductID);
            if (_jsonLEDConfig != null)
            {
                BatchUpdate(_jsonLEDConfig);
            }
            else
            {
                _jsonLEDConfig = configManager.CreateDefaultLEDConfig();
                _jsonLEDConfig.vid = devInfo.USBVendorID;
                _jsonLEDConfig.pid = devInfo.USBProductID;
                ledConfigInfos.Add(_jsonLEDConfig);
                BatchUpdate(_jsonLEDConfig);
                configManager.SaveLEDConfig(ledConfigInfos);
            }
        }
        public void InitializeOrRefresh()
        {
            // Notifications below may make bindings write values back; this flag keeps those
            // writes from scheduling a device update, and finally clears it even if a handler
            // throws.
            _suspendDeviceApply = true;
            try
            {
                SyncColorRelatedProperties(true);  // 强制刷新 ColorR/G/B 一次，让 UI 显示当前值
                #region Refresh switch and mode bindings.
                OnPropertyChanged(nameof(IsEnable));
                OnPropertyChanged(nameof(ModeIndex));
                OnPropertyChanged(nameof(IsColorControlEnabled));
                OnPropertyChanged(nameof(IsSpeedControlEnabled));
                #endregion
            }
            finally
            {
                _suspendDeviceApply = false;
            }
        }
        /// <summary>
        /// Stop then Start restarts the 200 ms countdown from zero.
        /// </summary>
        private void ScheduleApply()
        {
            if (_suspendDeviceApply) return;
            _applyDebounce.Stop();
            _applyDebounce.Start();
        }
        /// <summary>
        /// Runs when the timer fires: it copies the current state into the entry, sends it to the
        /// driver, then saves.
        /// </summary>
        private void ApplyToDevice()
        {
            _jsonLEDConfig.enable = IsEnable ? 1 : 0;
            _jsonLEDConfig.mode = (int)_mode;
            _jsonLEDConfig.dwellTime = _speed;
            _jsonLEDConfig.SetColor(SelectedColor);
            DriverInstance.getInstance().SetLEDStatus(_guid, _jsonLEDConfig);
            SaveConfig();
        }
        /// <summary>
        /// Reloads the list and copies only the four edited fields into the matching entry, keeping
        /// other entries and other fields as stored; if the entry is missing, this one is added.
        /// </summary>
        private void SaveConfig()
        {
            var configManager = DriverInstance.getInstance().configManager;
            var ledConfigInfos = configManager.LoadLEDConfig();
            var jsonLedConfigInfo = ledConfigInfos.Find(x => x.vid == _jsonLEDConfig.vid && x.pid == _jsonLEDConfig.pid);
            if (jsonLedConfigInfo != null)
            {
                jsonLedConfigInfo.enable = _jsonLEDConfig.enable;
                jsonLedConfigInfo.mode = _jsonLEDConfig.mode;
                jsonLedConfigInfo.dwellTime = _jsonLEDConfig.dwellTime;
                jsonLedConfigInfo.RawRgbColorCode = _jsonLEDConfig.RawRgbColorCode;
            }
            else
            {
                ledConfigInfos.Add(_jsonLEDConfig);
            }
            configManager.SaveLEDConfig(ledConfigInfos);
        }

        //Color Event
        public void ApplyDefColor(int index)
        {
            // Indexes outside the seven presets are ignored.
            if (index < 0 || index >= s_defColorList.Count) return;
            // Fields are set directly, so SyncColorRelatedProperties(true) must raise the channel
            // notifications the setters would have raised.
            _colorR = s_defColorList[index].R;
            _colorG = s_defColorList[index].G;
            _colorB = s_defColorList[index].B;
            SyncColorRelatedProperties(true);
            ScheduleApply();
        }

        /// <summary>
        /// Called once during init when device/config has changed.
        /// </summary>
        public void BatchUpdate(JsonLEDConfig ledConfig)
        {
            // Both flags hold during the direct field writes so nothing is scheduled, and finally
            // clears them even on failure.
            _suspendDeviceApply = true;
            _suspendColorNotifications = true;
            try
            {
                _isEnable = ledConfig.enable == 1;

                // Mode validation against current AvailableModes (fallback to Solid if missing).
                if (!AvailableModes.Any(m => m.Value == ledConfig.mode))
                {
                    // A stored mode missing from AvailableModes, for example one removed for this
                    // device, falls back to Solid.
                    _mode = LEDMode.Solid;
                }
                else
                {
                    _mode = (LEDMode)ledConfig.mode;
                }
                _colorR = ledConfig.GetColorOrDefault().R;
                _colorG = ledConfig.GetColorOrDefault().G;
                _colorB = ledConfig.GetColorOrDefault().B;
                _speed = ledConfig.dwellTime;
            }
            finally
            {
                _suspendColorNotifications = false;
                _suspendDeviceApply = false;
            }

            // Notifications are raised after the flags are cleared; echoed values hit the setters'
            // equality guards, so they do not schedule a write.
            OnPropertyChanged(nameof(IsEnable));
            OnPropertyChanged(nameof(ModeIndex));
            OnPropertyChanged(nameof(ColorR));
            OnPropertyChanged(nameof(ColorG));
            OnPropertyChanged(nameof(ColorB));
            OnPropertyChanged(nameof(Speed));
            OnPropertyChanged(nameof(IsColorControlEnabled));
            OnPropertyChanged(nameof(IsSpeedControlEnabled));
            SyncColorRelatedProperties(false);
        }
        /// <summary>
        /// 将色相状态判断与SelectedColor整合
        /// </summary>
        private void SyncColorRelatedProperties(bool raiseRgb)
        {
            // Updates the shared brush in place before notifying, so listeners read the new
            // colour.
            _selectedColorBrush.Color = System.Windows.Media.Color.FromRgb(_colorR, _colorG, _colorB);

            OnPropertyChanged(nameof(SelectedColorBrush));
            OnPropertyChanged(nameof(SelectedColor));
            // Callers whose channel setters already raised notifications pass false to avoid
            // raising them twice.
            if (raiseRgb)
            {
                OnPropertyChanged(nameof(ColorR));
                OnPropertyChanged(nameof(ColorG));
                OnPropertyChanged(nameof(ColorB));
            }
        }
    }
}
