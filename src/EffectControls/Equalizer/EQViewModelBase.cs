using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.Equalizer
{
    /// <summary>
    /// One band of an equalizer. The old layout uses only the gain.
    /// </summary>
    public class EQBand : INotifyPropertyChanged
    {
        private readonly Action<EQBand, string> _changed;
        private int _gain, _frequency, _q, _filter;

        public EQBand(int no, Action<EQBand, string> changed)
        {
            No = no;
            _changed = changed;
        }

        public int No { get; }
        public int Gain { get => _gain; set => Set(ref _gain, value); }
        public int Frequency { get => _frequency; set => Set(ref _frequency, value); }
        public int Q { get => _q; set => Set(ref _q, value); }
        public int Filter { get => _filter; set => Set(ref _filter, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set(ref int field, int value, [CallerMemberName] string name = "")
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            _changed(this, name);
        }
    }

    /// <summary>
    /// What both equalizer panels share: the switch, the ten bands on the device, the presets as
    /// radio buttons (PresetIndex, -1 when the bands match none) and the user's custom sets. The
    /// derived constructor reads the device once its presets are loaded.
    /// </summary>
    public abstract class EQViewModelBase : INotifyPropertyChanged
    {
        protected const int BandCount = 10;

        protected readonly Guid _audioUid;
        protected readonly VelvoniaSdkService _sdkService;
        protected readonly ConfigManager _configManager;
        private readonly string _enableName;
        /// <summary>
        /// While the device values are read, the band changes they cause are not written back.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// While a preset or a set is applied band by band, the preset match and the curve wait
        /// for the last band.
        /// </summary>
        private bool _isApplying;
        private bool _enable;
        private int _presetIndex = -1;
        private string _name = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> propertyNames { get; } = new List<string>();
        public List<EQBand> Bands { get; }
        public RelayCommand SaveCommand { get; }

        protected EQViewModelBase(Guid audEndptUID, string enableName)
        {
            _audioUid = audEndptUID;
            _enableName = enableName;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            _configManager = DriverInstance.getInstance().configManager;
            Bands = Enumerable.Range(1, BandCount).Select(no => new EQBand(no, OnBandChanged)).ToList();
            SaveCommand = new RelayCommand(_ => SaveCustom());
            InitPropertyNames();
        }

        public bool Enable
        {
            get => _enable;
            set
            {
                _enable = value;
                OnPropertyChanged();
                if (_isRefreshing) return;
                _sdkService.SetProperty(_audioUid, _enableName, value ? 1 : 0);
                DriverInstance.getInstance().SetHIDStatusByAudioUid(_audioUid, _enableName, (byte)(value ? 1 : 0));
            }
        }

        /// <summary>
        /// Choosing a preset applies its bands.
        /// </summary>
        public int PresetIndex
        {
            get => _presetIndex;
            set
            {
                if (_presetIndex == value) return;
                _presetIndex = value;
                OnPropertyChanged();
                if (!_isRefreshing && value >= 0) ApplyPreset(value);
            }
        }

        /// <summary>
        /// The name the current bands are saved under.
        /// </summary>
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The SDK properties of a band, the gain first.
        /// </summary>
        protected abstract string[] BandPropertyNames(int no);
        protected abstract void ApplyPreset(int index);
        /// <summary>
        /// The index of the preset that holds the current bands, or -1.
        /// </summary>
        protected abstract int FindPreset();
        protected abstract void SaveCustom();

        public void InitPropertyNames()
        {
            propertyNames.Clear();
            propertyNames.Add(_enableName);
            foreach (EQBand band in Bands)
            {
                propertyNames.AddRange(BandPropertyNames(band.No));
            }
        }

        public void RefreshAllControls()
        {
            _isRefreshing = true;
            if (_sdkService.GetProperty(_audioUid, _enableName, out int enable)) Enable = enable == 1;
            foreach (EQBand band in Bands)
            {
                string[] names = BandPropertyNames(band.No);
                if (_sdkService.GetProperty(_audioUid, names[0], out int gain)) band.Gain = gain;
                if (names.Length > 1)
                {
                    if (_sdkService.GetProperty(_audioUid, names[1], out int frequency)) band.Frequency = frequency;
                    if (_sdkService.GetProperty(_audioUid, names[2], out int q)) band.Q = q;
                    if (_sdkService.GetProperty(_audioUid, names[3], out int filter)) band.Filter = filter;
                }
            }
            PresetIndex = FindPreset();
            _isRefreshing = false;
            OnBandsRefreshed();
        }

        /// <summary>
        /// Writes the band values in one go, as a preset or a custom set gives them.
        /// </summary>
        protected void ApplyBands(IList<int> gains, IList<int> frequencies = null, IList<int> qs = null, IList<int> filters = null)
        {
            _isApplying = true;
            for (int i = 0; i < BandCount; i++)
            {
                if (frequencies != null)
                {
                    Bands[i].Frequency = frequencies[i];
                    Bands[i].Q = qs[i];
                    Bands[i].Filter = filters[i];
                }
                if (i < gains.Count) Bands[i].Gain = gains[i];
            }
            _isApplying = false;
            OnBandsChanged();
        }

        protected virtual void OnBandsRefreshed()
        {
        }

        private void OnBandChanged(EQBand band, string property)
        {
            if (_isRefreshing) return;
            string[] names = BandPropertyNames(band.No);
            switch (property)
            {
                case nameof(EQBand.Gain): _sdkService.SetProperty(_audioUid, names[0], band.Gain); break;
                case nameof(EQBand.Frequency): _sdkService.SetProperty(_audioUid, names[1], band.Frequency); break;
                case nameof(EQBand.Q): _sdkService.SetProperty(_audioUid, names[2], band.Q); break;
                case nameof(EQBand.Filter): _sdkService.SetProperty(_audioUid, names[3], band.Filter); break;
            }
            if (!_isApplying) OnBandsChanged();
        }

        private void OnBandsChanged()
        {
            _presetIndex = FindPreset();
            OnPropertyChanged(nameof(PresetIndex));
            OnBandsRefreshed();
        }

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
