/*
 * Controls a recording-effect panel for one audio endpoint: an on/off toggle and three exclusive
 * modes, Compressor, LDR and AINR, which a RecordingEffectHandler applies and persists. On load,
 * the toggle and mode buttons are restored from the handler's stored state. In Compressor mode,
 * six sliders edit the compressor parameters: each slider change is sent to the device and the
 * preset buttons are re-checked against three fixed value rows. Checking a preset writes its row
 * into the sliders, which raises those same slider events. Leaving Compressor mode saves the
 * device's compressor values so they can be restored when Compressor is chosen again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.RecordingEffect
{
	public partial class RecordingEffectControl : UserControl, IUsrCtrlProperty
	{
		private readonly Guid _audioUid;

		private readonly VelvoniaSdkService _sdkService;

		/// <summary>
		/// A non-zero error code from it right after construction disables the toggle and ends
		/// initialisation.
		/// </summary>
		private RecordingEffectHandler recordingEffectHandler;

		public RecordingEffectControl(Guid audioUid)
		{
			_audioUid = audioUid;
			_sdkService = DriverInstance.getInstance().VelvoniaSdkService;
			InitializeComponent();
			// Property names are collected before the handler exists, because they depend only on
			// the fixed name arrays below.
			InitPropertyNames();
			recordingEffectHandler = new RecordingEffectHandler(_audioUid);
			if (recordingEffectHandler.GetLastErrorCode() != 0)
			{
				outputErrorString();
				return;
			}
		}

		private void outputErrorString()
		{
			tbNoiseReductionEnable.IsEnabled = false;
			tbNoiseReductionEnable.IsChecked = false;
			Trace.WriteLine("[CM][RecordingEffect] " + recordingEffectHandler.GetLastErrorString());
		}

		private void RecordingEffectControl_Loaded(object sender, RoutedEventArgs e)
		{
			RefreshAllControls();
		}

		/// <summary>
		/// Mirrors the stored state. When the effect is enabled, it checks the stored mode's button
		/// and enables the compressor grid only for Compressor, where the sliders are also reloaded
		/// from the device. When disabled, all mode buttons and the grid are disabled. An enabled
		/// state with no stored mode checks nothing.
		/// </summary>
		public void RefreshAllControls()
		{
			if (recordingEffectHandler.IsEnabled())
			{
				tbNoiseReductionEnable.IsChecked = true;
				RecordingEffectMode lastMode = recordingEffectHandler.GetLastMode();
				if (lastMode == RecordingEffectMode.Compressor)
				{
					rbCompressor.IsChecked = true;
					grdNoiseGateDetails.IsEnabled = true;
					updateCompressorSliders();
					return;
				}
				if (lastMode == RecordingEffectMode.LDR)
				{
					rbLDR.IsChecked = true;
					grdNoiseGateDetails.IsEnabled = false;
					return;
				}
				if (lastMode == RecordingEffectMode.AINR)
				{
					rbAINR.IsChecked = true;
					grdNoiseGateDetails.IsEnabled = false;
					return;
				}
			}
			else
			{
				rbCompressor.IsEnabled = false;
				rbLDR.IsEnabled = false;
				rbAINR.IsEnabled = false;
				grdNoiseGateDetails.IsEnabled = false;
			}
		}

		/// <summary>
		/// Filled by InitPropertyNames with the six slider names followed by the three preset
		/// button names.
		/// </summary>
		public List<string> propertyNames { get; set; } = new List<string>();

		/// <summary>
		/// The slider order here is the column order of CompressorPresetValues.
		/// </summary>
		private readonly string[] CompressorSliders = new string[6] {
			"slCompressorThreshold",
			"slCompressorRatio",
			"slCompressorWidth",
			"slCompressorAttackTime",
			"slCompressorReleaseTime",
			"slCompressorGain"
		};

		private readonly string[] CompressorPresetNames = new string[3]
		{
			"RadioButtonCompressorMax",
			"RadioButtonCompressorDefault",
			"RadioButtonCompressorLow"
		};

		/// <summary>
		/// One row per preset in CompressorPresetNames order (Max, Default, Low) and one column per
		/// slider; the Default row sets threshold 31, ratio 4, width 20, attack 2, release 100 and
		/// gain 18.
		/// </summary>
		private readonly int[,] CompressorPresetValues = new int[3, 6]
		{
			{ 40, 6, 20, 2, 100, 26 },
			{ 31, 4, 20, 2, 100, 18 },
			{ 17, 4, 20, 2, 100, 10 }
		};

		public void InitPropertyNames()
		{
			foreach (string compressorPropertyName in CompressorSliders)
			{
				propertyNames.Add(compressorPropertyName);
			}
			foreach (string compressorPresetName in CompressorPresetNames)
			{
				propertyNames.Add(compressorPresetName);
			}
		}

		/// <summary>
		/// Turning off saves the compressor values from the device when Compressor was the last
		/// mode, then switches every effect off. SetMode(None) leaves LastMode stored, so turning
		/// on again returns to that mode. With no stored mode, the Default preset is written into
		/// the sliders and then Compressor is entered.
		/// </summary>
		private void NoiseReductionEnable_Click(object sender, RoutedEventArgs e)
		{
			if (tbNoiseReductionEnable.IsChecked == false)
			{
				if (recordingEffectHandler.GetLastMode() == RecordingEffectMode.Compressor)
				{
					recordingEffectHandler.SaveCompressorSettings();
				}
				recordingEffectHandler.SetMode(RecordingEffectMode.None);
				rbCompressor.IsEnabled = false;
				rbLDR.IsEnabled = false;
				rbAINR.IsEnabled = false;
				rbCompressor.IsChecked = false;
				rbLDR.IsChecked = false;
				rbAINR.IsChecked = false;
				grdNoiseGateDetails.IsEnabled = false;
				return;
			}
			rbCompressor.IsEnabled = true;
			rbLDR.IsEnabled = true;
			rbAINR.IsEnabled = true;
			RecordingEffectMode lastMode = recordingEffectHandler.GetLastMode();
			if (lastMode == RecordingEffectMode.Compressor)
			{
				rbCompressor.IsChecked = true;
				Compressor_Click(null, null);
				return;
			}
			if (lastMode == RecordingEffectMode.LDR)
			{
				rbLDR.IsChecked = true;
				grdNoiseGateDetails.IsEnabled = false;
				recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
				return;
			}
			if (lastMode == RecordingEffectMode.AINR)
			{
				rbAINR.IsChecked = true;
				grdNoiseGateDetails.IsEnabled = false;
				recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
				return;
			}
			// The preset's slider changes reach the device, but Compressor_Click then restores any
			// saved compressor values over them, so the Default row only stands when nothing was
			// saved.
			CompressorPreset_Checked(RadioButtonCompressorDefault, null);
			rbCompressor.IsChecked = true;
			Compressor_Click(null, null);
		}

		/// <summary>
		/// Saved values are restored to the device first, and the sliders are reloaded from the
		/// device before the mode is enabled. Setting the slider values raises
		/// Compressor_ValueChanged, which writes the same values back and re-checks the presets.
		/// </summary>
		private void Compressor_Click(object sender, RoutedEventArgs e)
		{
			grdNoiseGateDetails.IsEnabled = true;
			recordingEffectHandler.RestoreCompressorSettings();
			updateCompressorSliders();
			recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
		}

		/// <summary>
		/// Compressor values are saved first because SetMode(LDR) overwrites the compressor
		/// parameters with fixed ones.
		/// </summary>
		private void LDR_Click(object sender, RoutedEventArgs e)
		{
			if (recordingEffectHandler.GetLastMode() == RecordingEffectMode.Compressor)
			{
				recordingEffectHandler.SaveCompressorSettings();
			}
			grdNoiseGateDetails.IsEnabled = false;
			recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
		}

		private void AINR_Click(object sender, RoutedEventArgs e)
		{
			if (recordingEffectHandler.GetLastMode() == RecordingEffectMode.Compressor)
			{
				recordingEffectHandler.SaveCompressorSettings();
			}
			grdNoiseGateDetails.IsEnabled = false;
			recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
		}

		/// <summary>
		/// A parameter that fails to read leaves its slider unchanged; outValue is reset to 0
		/// before each read.
		/// </summary>
		private void updateCompressorSliders()
		{
			int outValue = 0;
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_Threshold", ref outValue) == 0)
			{
				slCompressorThreshold.Value = outValue;
			}
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_Ratio", ref outValue) == 0)
			{
				slCompressorRatio.Value = outValue;
			}
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_KneeWidth", ref outValue) == 0)
			{
				slCompressorWidth.Value = outValue;
			}
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_AttackTime", ref outValue) == 0)
			{
				slCompressorAttackTime.Value = outValue;
			}
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_ReleaseTime", ref outValue) == 0)
			{
				slCompressorReleaseTime.Value = outValue;
			}
			outValue = 0;
			if (recordingEffectHandler.GetProperty("Compressor_MakeUpGain", ref outValue) == 0)
			{
				slCompressorGain.Value = outValue;
			}
		}

		/// <summary>
		/// The slider name picks the device key (slCompressorWidth maps to Compressor_KneeWidth,
		/// slCompressorGain to Compressor_MakeUpGain). The value is truncated, so 17.8 is sent as
		/// 17.
		/// </summary>
		private void Compressor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Slider values set by XAML can raise this before the constructor assigns the handler.
			if (recordingEffectHandler == null)
				return;

			int value = 0;

			Slider slider = sender as Slider;
			if (slider.Name == "slCompressorThreshold")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_Threshold", value);
			}
			else if (slider.Name == "slCompressorRatio")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_Ratio", value);
			}
			else if (slider.Name == "slCompressorWidth")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_KneeWidth", value);
			}
			else if (slider.Name == "slCompressorAttackTime")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_AttackTime", value);
			}
			else if (slider.Name == "slCompressorReleaseTime")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_ReleaseTime", value);
			}
			else if (slider.Name == "slCompressorGain")
			{
				value = (int)slider.Value;
				recordingEffectHandler.SetProperty("Compressor_MakeUpGain", value);
			}

			// Update the presets
			updateCompressorPresetButtonStatus();
		}

		/// <summary>
		/// Reads the six sliders, rounding each to the nearest integer, and checks the first preset
		/// row that is equal in every column. For example, 31, 4, 20, 2, 100, 18 checks the Default
		/// button; with no match, every preset button is unchecked. A slider not found by name
		/// counts as 0.
		/// </summary>
		private void updateCompressorPresetButtonStatus()
		{
			bool equal = false;
			int selectedItem = -1;

			// Read current slider values.
			int[] CompressorCurrentValues = new int[CompressorSliders.Length];
			for (int i = 0; i < CompressorSliders.Length; i++)
			{
				Slider slider = FindName(CompressorSliders[i]) as Slider;
				if (slider is not null)
				{
					CompressorCurrentValues[i] = Convert.ToInt32(slider.Value);
				}
			}

			// Select a preset that matches the current slider values if any.
			for (int p = 0; p < CompressorPresetNames.Length; p++)
			{
				equal = true;
				for (int i = 0; i < CompressorSliders.Length; i++)
				{
					if (CompressorPresetValues[p, i] != CompressorCurrentValues[i])
					{
						equal = false;
						break;
					}
				}
				if (equal)
				{
					selectedItem = p;
					break;
				}
			}
			if (selectedItem >= 0 && selectedItem < CompressorPresetNames.Length)
			{
				// Update the preset buttons
				foreach (string buttonName in CompressorPresetNames)
				{
					RadioButton button = FindName(buttonName) as RadioButton;
					if (button is not null)
					{
						if (buttonName == CompressorPresetNames[selectedItem])
						{
							// The Checked handler is detached around this assignment, so checking
							// the matching button does not write its row back into the sliders and
							// re-enter this method.
							button.Checked -= new RoutedEventHandler(CompressorPreset_Checked);
							button.IsChecked = true;
							button.Checked += new RoutedEventHandler(CompressorPreset_Checked);
						}
						else
						{
							button.IsChecked = false;
						}
					}
				}
			}
			else
			{
				// If we don't find a preset matching the slider values, uncheck all preset buttons
				foreach (string buttonName in CompressorPresetNames)
				{
					RadioButton button = FindName(buttonName) as RadioButton;
					if (button is not null)
					{
						button.IsChecked = false;
					}
				}
			}
		}

		/// <summary>
		/// The button's name gives the preset row, whose six values are written into the sliders in
		/// CompressorSliders order. Each assignment raises Compressor_ValueChanged, which sends the
		/// value to the device and re-syncs the preset buttons.
		/// </summary>
		private void CompressorPreset_Checked(object sender, RoutedEventArgs e)
		{
			RadioButton radioButton = sender as RadioButton;

			// Match to preset based on name
			int i = 0;
			for (i = 0; i < CompressorPresetNames.Length; i++)
			{
				if (CompressorPresetNames[i] == radioButton.Name)
				{
					break;
				}
			}

			for (int s = 0; s < CompressorSliders.Length; s++)
			{
				Slider slider = FindName(CompressorSliders[s]) as Slider;
				if (slider is not null)
				{
					slider.Value = CompressorPresetValues[i, s];
				}
			}
		}
	}
}
