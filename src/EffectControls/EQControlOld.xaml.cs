/*
 * Hosts an equalizer view model built for the given audio endpoint id and makes it the
 * DataContext, so bindings read and write through it. Property names, loading and refreshing are
 * all passed on to that view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using Newtonsoft.Json;

namespace ElmeZa.UI.EffectControls
{
    public partial class EQControlOld : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// The setter discards any assignment, so the list always comes from the view model.
        /// </summary>
        public List<string> propertyNames { get => _viewModel.propertyNames; set { } }

        private readonly EQViewModelOld _viewModel;

        public EQControlOld(Guid audEndptUID)
        {
            InitializeComponent();

            _viewModel = new EQViewModelOld(audEndptUID);

            DataContext = _viewModel;
        }
        private void EQControlOld_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.RefreshAllControls();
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
