/*
 * A small window laid over a SubWindow's title area and owned by it, showing the effect control
 * window title. Dragging the cover moves the parent along with it and undoes the 2-pixel inset
 * that EffectControl applied. The close button and Escape both close the cover and its parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeZa.UI.ControlWindow
{
    /// <summary>
    /// SubWindowTitleCover.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindowTitleCover : Window
    {
        private Window parentWindow;

        public SubWindowTitleCover(Window parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            this.Owner = parentWindow;
            Label_Title.Content = this.FindResource("Label_WindowTitle_EffectControl");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent follows the cover only from load onward.
            this.LocationChanged += Window_LocationChanged;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // The parent is closed first and the main window gets focus before the cover closes
            // itself; the Escape path closes the cover first and sets no focus.
            parentWindow.Close();
            Application.Current.MainWindow.Focus();
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                parentWindow.Close();
            }
        }
        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if(parentWindow != null)
            {
                // Moving the cover to Left 102, Top 52 puts the parent at Left 100, Top 50,
                // matching the inset used when the cover was placed.
                parentWindow.Left = this.Left - 2;
                parentWindow.Top = this.Top - 2;
            }
        }
    }
}
