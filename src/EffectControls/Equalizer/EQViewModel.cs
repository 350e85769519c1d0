/*
 * Serves the microphone equalizer, where each band has four device properties: gain, frequency, Q
 * and filter. Presets are loaded once and custom sets are kept through ConfigManager. Import and
 * Export pass sets through the same validity check before they are added or written. The
 * constructor must load the presets before RefreshAllControls, because FindPreset reads them.
 * After every refresh, and after each change that is not part of an apply, the base class calls
 * OnBandsRefreshed, which rebuilds the curve data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.Helpers;
using Microsoft.Win32;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.EffectControls.Equalizer
{
    /// <summary>
    /// The microphone equalizer: filter, frequency, gain and Q per band with their curve, the
    /// presets of EQ2Preset.json, the custom sets of EQ2Custom.json, and sets imported from and
    /// exported to files.
    /// </summary>
    public class EQViewModel : EQViewModelBase
    {
        private readonly List<JsonEQPreset> _presets;
        private JsonEQCustom _selectedCustom;
        private EqBandSettings _eqDatas;

        public ObservableCollection<JsonEQCustom> Customs { get; }
        /// <summary>
        /// The filter types the SDK takes.
        /// </summary>
        public List<int> FilterTypes { get; } = Enumerable.Range(0, 6).ToList();
        public RelayCommand ImportCommand { get; }
        public RelayCommand ExportCommand { get; }

        /// <summary>
        /// "MicEQ_Enable" is the switch property; the base constructor has already built the ten
        /// bands and the property name list.
        /// </summary>
        public EQViewModel(Guid audEndptUID) : base(audEndptUID, "MicEQ_Enable")
        {
            _presets = _configManager.LoadEQPreset();
            Customs = new ObservableCollection<JsonEQCustom>(_configManager.LoadEQCustom());
            ImportCommand = new RelayCommand(_ => Import());
            ExportCommand = new RelayCommand(_ => Export());
            RefreshAllControls();
        }

        public JsonEQCustom SelectedCustom
        {
            get => _selectedCustom;
            set
            {
                _selectedCustom = value;
                OnPropertyChanged();
                if (value == null) return;
                Name = value.name;
                // ApplyBands indexes the frequency, Q and filter lists for all ten bands, while a
                // shorter gain list leaves the remaining gains unchanged.
                ApplyBands(value.eqGains, value.eqFreqs, value.eqQValues, value.eqFilters);
            }
        }

        /// <summary>
        /// The bands for the curve. A new instance on each change, since the curve redraws only
        /// when the value itself changes.
        /// </summary>
        public EqBandSettings EQDatas
        {
            get => _eqDatas;
            private set { _eqDatas = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The order matters: the base class reads and writes names[0] through names[3] as gain,
        /// frequency, Q and filter.
        /// </summary>
        protected override string[] BandPropertyNames(int no) => new[]
        {
            string.Format(Constant.MicEQBandGain, no),
            string.Format(Constant.MicEQBandFrequency, no),
            string.Format(Constant.MicEQBandQ, no),
            string.Format(Constant.MicEQBandFilter, no),
        };

        protected override void ApplyPreset(int index)
        {
            JsonEQPreset preset = _presets.Find(x => x.index == index);
            if (preset != null) ApplyBands(preset.eqGains, preset.eqFreqs, preset.eqQValues, preset.eqFilters);
        }

        protected override int FindPreset()
        {
            // The first preset whose four lists all equal the bands wins; one differing value in
            // any band gives -1.
            JsonEQPreset preset = _presets.Find(x => Matches(x.eqGains, x.eqFreqs, x.eqQValues, x.eqFilters));
            return preset?.index ?? -1;
        }

        private bool Matches(List<int> gains, List<int> freqs, List<int> qs, List<int> filters)
        {
            // SequenceEqual also compares lengths, so a preset list without exactly ten entries
            // never matches.
            return gains.SequenceEqual(Bands.Select(b => b.Gain)) && freqs.SequenceEqual(Bands.Select(b => b.Frequency))
                && qs.SequenceEqual(Bands.Select(b => b.Q)) && filters.SequenceEqual(Bands.Select(b => b.Filter));
        }

        /// <summary>
        /// The values are copied into new lists, so later band edits leave a saved or exported set
        /// unchanged.
        /// </summary>
        private JsonEQCustom CurrentBands()
        {
            return new JsonEQCustom
            {
                name = Name,
                eqGains = Bands.Select(b => b.Gain).ToList(),
                eqFreqs = Bands.Select(b => b.Frequency).ToList(),
                eqQValues = Bands.Select(b => b.Q).ToList(),
                eqFilters = Bands.Select(b => b.Filter).ToList(),
            };
        }

        protected override void SaveCustom()
        {
            if (string.IsNullOrWhiteSpace(Name)) return;
            AddCustom(CurrentBands());
        }

        private void AddCustom(JsonEQCustom custom)
        {
            // Names are compared with ==, so case counts; a set with the same name is replaced in
            // its position, and the whole list is rewritten on each save.
            int existing = Customs.ToList().FindIndex(x => x.name == custom.name);
            if (existing >= 0) Customs[existing] = custom;
            else Customs.Add(custom);
            _configManager.SaveEQCustom(Customs.ToList());
        }

        /// <summary>
        /// A valid file becomes a custom set and is applied; an invalid one is refused with the
        /// reason.
        /// </summary>
        private void Import()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "EQ (*.json)|*.json" };
            if (dialog.ShowDialog() != true) return;

            JsonEQCustom custom = _configManager.ImportEQCustom(dialog.FileName);
            // On failure the reason is shown and nothing is added or applied.
            if (!custom.IsValid(out string reason))
            {
                MessageBox.Show(reason);
                return;
            }
            AddCustom(custom);
            // Selecting the imported set applies its bands and puts its name in the name box.
            SelectedCustom = custom;
        }

        private void Export()
        {
            JsonEQCustom custom = CurrentBands();
            // This is the same check Import applies, so only sets that pass it are written.
            if (!custom.IsValid(out string reason))
            {
                MessageBox.Show(reason);
                return;
            }
            // The suggested file name is the current name.
            SaveFileDialog dialog = new SaveFileDialog { Filter = "EQ (*.json)|*.json", FileName = Name };
            if (dialog.ShowDialog() == true) _configManager.ExportEQCustom(custom, dialog.FileName);
        }

        protected override void OnBandsRefreshed()
        {
            _sdkService.GetProperty(_audioUid, "DefaultFormat", out AudioFormat format);
            // The device's default sample rate is carried with the band values for the curve.
            EqBandSettings settings = new EqBandSettings { SamplingRate = format.SampleRate };
            foreach (EQBand band in Bands)
            {
                settings.BandParams.Add(new EqBandSettings.EqBandParam { No = band.No, Gain = band.Gain, Frequency = band.Frequency, Q = band.Q, Filter = band.Filter });
            }
            // A new instance each time raises PropertyChanged, so the curve redraws.
            EQDatas = settings;
        }
    }
}
