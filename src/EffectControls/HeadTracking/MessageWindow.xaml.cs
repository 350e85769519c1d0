/*
 * Hosts the MessageWindow XAML content, and the constructor only loads the markup.
 */
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : UserControl
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
