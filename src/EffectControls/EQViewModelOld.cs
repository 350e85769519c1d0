using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.EffectControls.Equalizer;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// The playback equalizer: ten band gains, the presets of EQPreset.json and the custom sets of
    /// EQCustom.json.
    /// </summary>
    public class EQViewModelOld : EQViewModelBase
    {
        private readonly List<JsonEQPresetOld> _presets;
        private JsonEQCustomOld _selectedCustom;

        public ObservableCollection<JsonEQCustomOld> Customs { get; }

        public EQViewModelOld(Guid audEndptUID) : base(audEndptUID, "Enable_EQ_GFX")
        {
            _presets = _configManager.LoadEQPresetOld();
            Customs = new ObservableCollection<JsonEQCustomOld>(_configManager.LoadEQCustomOld());
            RefreshAllControls();
        }

        /// <summary>
        /// Choosing a custom set applies it and puts its name in the name box.
        /// </summary>
        public JsonEQCustomOld SelectedCustom
        {
            get => _selectedCustom;
            set
            {
                _selectedCustom = value;
                OnPropertyChanged();
                if (value == null) return;
                Name = value.name;
                ApplyBands(value.eqValues);
            }
        }

        protected override string[] BandPropertyNames(int no) => new[] { string.Format(Constant.EQBandGain, no) };

        protected override void ApplyPreset(int index)
        {
            JsonEQPresetOld preset = _presets.Find(x => x.index == index);
            if (preset != null) ApplyBands(preset.eqValues);
        }

        protected override int FindPreset()
        {
            JsonEQPresetOld preset = _presets.Find(x => x.eqValues.SequenceEqual(Bands.Select(b => b.Gain)));
            return preset?.index ?? -1;
        }

        /// <summary>
        /// Saves the bands under the name, in place of a set of the same name.
        /// </summary>
        protected override void SaveCustom()
        {
            if (string.IsNullOrWhiteSpace(Name)) return;
            var custom = new JsonEQCustomOld { name = Name, eqValues = Bands.Select(b => b.Gain).ToList() };
            int existing = Customs.ToList().FindIndex(x => x.name == Name);
            if (existing >= 0) Customs[existing] = custom;
            else Customs.Add(custom);
            _configManager.SaveEQCustomOld(Customs.ToList());
        }
    }
}
