/*
 * Hosts one user control in a window with its own title bar. The window is as wide as the control
 * and 40 pixels taller. Its owner is the application's main window: when isRegisterCallback is
 * set, the window registers refresh callbacks with that owner when loaded and unregisters them
 * when closing. Both UpdateUI overloads queue their work through the dispatcher. The parameterless
 * overload reaches direct children that implement IUsrCtrlProperty, and the string overload
 * reaches a hosted EffectControl. The title text is a resource looked up from the hosted control's
 * Name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.ControlWindow.Content.LED;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.EffectControls;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls;
using static ElmeZa.UI.ControlWindow.Content.WindowConstantDefinition;

namespace ElmeZa.UI.ControlWindow
{
    /// <summary>
    /// SubWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindow : Window
    {
        /// <summary>
        /// Set from the constructor, whose default is true. It decides whether Loaded and Closing
        /// touch the owner's refresh registrations.
        /// </summary>
        private bool isRegisterCallback = false;

        public SubWindow(UserControl userControl, bool isRegisterCallback = true)
        {
            InitializeComponent();

            // set parent window reference
            this.Owner = Application.Current.MainWindow;

            //set usting element
            DataContext = this;

            //Load languege resource
            RefreshLang();

            this.currentControl = userControl;
            // RefreshLang above queues its lookup with BeginInvoke, so the lookup runs after this
            // assignment and sees the control's name instead of the empty default.
            _controlName = userControl.Name;

            this.Width = userControl.Width;
            // The window is 40 pixels taller than the hosted control; for example, a 600-pixel
            // control gives a 640-pixel window.
            this.Height = userControl.Height + 40;

            Grid_Content.Children.Add(userControl);
            this.isRegisterCallback = isRegisterCallback;
        }
        private UserControl? currentControl;

        #region property To Window UI
        private string _controlName = string.Empty;
        #endregion

        #region Initialization stage
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Do when window load finish.
            if (isRegisterCallback)
            {
                // The owner is cast to MainWindow, which the constructor set as Owner. Both
                // registrations are queued with InvokeAsync and run after the Loaded handler
                // returns, each passing the UpdateUI overload that matches its delegate type.
                var MW = (MainWindow)this.Owner;
                //Register all changed handle for all subwindow.
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    MW.RegisterEventRefresh(UpdateUI);
                }));
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    MW.RegisterEventRefreshEffect(UpdateUI);
                }));
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (isRegisterCallback)
            {
                // The unregister calls are also queued with InvokeAsync, so they run after this
                // Closing handler returns rather than inside it.
                var MW = (MainWindow)this.Owner;
                //Cancel Register all changed handle for all subwindow.
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    MW.UnregisterEventRefresh();
                }));
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    MW.UnregisterEventRefreshEffect();
                }));
            }
        }


        public void UpdateUI()
        {
            Console.WriteLine("SubWindow UpdateUI()");
            this.Dispatcher.BeginInvoke(() =>
            {
                // Only the direct children of Grid_Content are examined, which here is the control
                // added in the constructor; nested controls are not searched.
                var cnt = VisualTreeHelper.GetChildrenCount(Grid_Content);
                for (int i = 0; i < cnt; i++)
                {
                    if (VisualTreeHelper.GetChild(Grid_Content, i) is WindowConstantDefinition.IUsrCtrlProperty page)
                    {
                        page.UpdateUI();
                    }
                }
            });
        }

        public void UpdateUI(string prop)
        {
            Console.WriteLine("SubWindow UpdateUI(" + prop + ")");
            this.Dispatcher.BeginInvoke(() =>
            {
                var cnt = VisualTreeHelper.GetChildrenCount(Grid_Content);
                for (int i = 0; i < cnt; i++)
                {
                    if (VisualTreeHelper.GetChild(Grid_Content, i) is EffectControl effectControl)
                    {
                        effectControl.UpdateUI(prop);
                    }
                }
            });
        }

        public void RefreshLang()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // If the resource is missing, the raw control name is shown; for example, an
                // EndpointList without a "Label_WindowTitle_EndpointList" resource is titled
                // "EndpointList".
                WindowTitle.Content = (TryFindResource("Label_WindowTitle_" + _controlName) as string) ?? _controlName;
            });
        }
        #endregion

        /// <summary>
        /// Compares exact runtime types, so a subclass of EffectControl, JackSetting or LEDControl
        /// does not count; returns false when none of the hosted elements matches.
        /// </summary>
        public bool IsNeedToClosed()
        {
            foreach (var element in Grid_Content.Children)
            {
                if (element.GetType() == typeof(EffectControl) ||
                    element.GetType() == typeof(JackSetting) ||
                    element.GetType() == typeof(LEDControl))
                {
                    return true;
                }
            }
            return false;
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape does nothing while a FirmwareUpdate control is hosted; the close button
                // still closes the window.
                if (!(currentControl is FirmwareUpdate))
                {
                    CloseWindow();
                }
            }
        }

        private void CloseWindow()
        {
            // The owner gets focus back after the window closes.
            this.Close();
            // Set parent window focus
            this.Owner.Focus();
            return;
        }

    }
}
