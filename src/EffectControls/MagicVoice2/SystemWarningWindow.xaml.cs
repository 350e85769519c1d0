using ElmeZa.UI.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    public partial class SystemWarningWindow : Window
    {
        public SystemWarningWindow()
        {
            InitializeComponent();
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the borderless window be dragged by its title area.
        /// </summary>
        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e) // Allow Window to be dragged via mouse while the mouse keeps holding the left button.
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
