using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.Properties;

namespace ElmeZa.UI.ControlWindow.Content.LED
{
    /// <summary>
    /// LEDControl.xaml 的互動邏輯
    /// </summary>
    public partial class LEDControl : UserControl, WindowConstantDefinition.IUsrCtrlProperty
    {
        private readonly LEDViewModel _viewModel;
        public LEDControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.Name = nameof(LEDControl);
            _viewModel = new LEDViewModel(devInfo);
            this.DataContext = _viewModel;
        }
        /// <summary>
        /// Dispatcher.Invoke marshals the refresh onto the UI thread, because callers may be on
        /// other threads.
        /// </summary>
        void WindowConstantDefinition.IUsrCtrlProperty.UpdateUI()
        {
            Dispatcher.Invoke(() =>
            {
                _viewModel.InitializeOrRefresh();
            });
        }
        private void LEDControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.InitializeOrRefresh();
        }
        private void LEDControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded fires when the control leaves the tree; a change still waiting for the
            // debounce timer is applied now. A later reload still uses this same view model.
            _viewModel?.Dispose();
        }
        private void Button_DefColor_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;

            // The Tag holds the preset index, which must match the order of s_defColorList in
            // LEDViewModel.
            if (int.TryParse(btn.Tag?.ToString(), out int index))
            {
                _viewModel.ApplyDefColor(index);
            }
        }
    }
}
