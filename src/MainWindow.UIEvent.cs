using System.Windows;

namespace ElmeZa.UI
{
    public partial class MainWindow : Window
    {
      
    }
} // namespace ElmeZa.UI
