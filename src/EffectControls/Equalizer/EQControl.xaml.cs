/*
 * Hosts the equalizer view. The constructor builds an EQViewModel for the given audio endpoint id
 * and makes it the data context, and the public members only forward calls to that view model.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls.Equalizer
{
    /// <summary>
    /// EQControl.xaml 的互動邏輯
    /// </summary>
    public partial class EQControl : UserControl, IUsrCtrlProperty
    {
        private readonly EQViewModel _viewModel;
        /// <summary>
        /// Reads through to the view model's list, and any assignment is ignored.
        /// </summary>
        public List<string> propertyNames
        {
            get => _viewModel.propertyNames;
            set { }
        }
        public EQControl(Guid audEndptUID)
        {
            InitializeComponent();
            _viewModel = new EQViewModel(audEndptUID);
            this.DataContext = _viewModel;
        }
        private void EQControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        public void RefreshAllControls()
        {
            _viewModel.RefreshAllControls();
        }
        public void InitPropertyNames()
        {
            _viewModel.InitPropertyNames();
        }
    }
}
