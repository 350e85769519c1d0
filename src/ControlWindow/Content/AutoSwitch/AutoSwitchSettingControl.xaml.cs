/*
 * Provides the editor for one auto-switch entry, binding a program path and display name to a
 * profile and an icon. The constructor copies the template's name and path and keeps them as
 * originals. On load, the profile list and stored icon are filled in. The browse and icon buttons
 * change the path, name and picture in memory. Save validates the input, writes it back into the
 * same template object, stores the icon as a PNG and adds the template to the driver's collection
 * only for a new entry. It then persists the collection and closes the host window.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.ControlWindow.Content.AutoSwitch
{
    /// <summary>
    /// AutoSwitchSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class AutoSwitchSettingControl : UserControl
    {
        /// <summary>
        /// Edited in place: Save writes its fields directly, and InitBindingProfile may already
        /// reset its profile name on load.
        /// </summary>
        private AutoSwitchTemplate template;
        private bool isNewConfig;
        public string widgetName { get; set; }
        public string appPath { get; set; }
        /// <summary>
        /// Snapshot of the values at construction, so validation skips the duplicate check when the
        /// name or path is unchanged.
        /// </summary>
        private string oldWidgetName = "";
        private string oldAppPath = "";

        public AutoSwitchSettingControl(AutoSwitchTemplate template, bool isNewConfig = false)
        {
            InitializeComponent();
            this.Name = "AutoSwitchSettingControl";
            // Binds the XAML to this control, so bindings can reach widgetName and appPath.
            this.DataContext = this;

            this.template = template;
            this.widgetName = template.widgetName;
            this.appPath = template.appPath;
            this.isNewConfig = isNewConfig;

            oldWidgetName = this.widgetName;
            oldAppPath = this.appPath;
        }

        private void AutoSwitchSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Profile
            InitBindingProfile();

            //Icon
            string iconFullPath = DriverInstance.getInstance().LoadAutoSwitchIcon(this.template.icon);
            // When the stored icon file is missing, Image_Icon keeps whatever the XAML gives it.
            if (File.Exists(iconFullPath))
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the file fully at EndInit instead of keeping it open, and
                // IgnoreImageCache forces a fresh read, so a PNG overwritten by a later Save shows
                // its new content.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;//快取無效
                bitmap.UriSource = new Uri(iconFullPath, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();

                this.Image_Icon.Source = bitmap;
            }
        }

        private void Button_Browser_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog
            {
                Title = "選擇執行檔",
                Filter = "Executable (*.exe)|*.exe|All files (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
            };

            if (openFile.ShowDialog() == true)
            {
                string fullPath = openFile.FileName;
                // Normalises the chosen path, so the duplicate-path check compares canonical
                // forms.
                fullPath = System.IO.Path.GetFullPath(fullPath);
                // Pre-fills the name, e.g. C:\Apps\Foo.exe gives "Foo"; the name is committed only
                // when Save reads the text box, but appPath is updated right away.
                this.TextBox_WidgetName.Text = Path.GetFileNameWithoutExtension(fullPath);
                this.Label_AppPath.Content = fullPath;
                this.appPath = fullPath;
                //Icon
                Image_Icon.Source = IconHelper.GetExeIcon(fullPath, true);
            }
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // The name is taken from the text box only here, so validation sees whatever the user
            // typed last.
            this.widgetName = TextBox_WidgetName.Text;
            if (!ValidateInputs())
                return;

            this.template.widgetName = this.widgetName;
            this.template.appPath = this.appPath;
            // With no profile selected, the entry is bound to "Default".
            if (ComboBox_Profile.SelectedItem != null)
            {
                var item = ComboBox_Profile.SelectedItem as ProfileConfig;
                this.template.bindingProfileName = item.profileName;
            }
            else
            {
                this.template.bindingProfileName = "Default";
            }
            // The icon file is named after the executable, e.g. C:\Apps\Foo.exe becomes Foo.png;
            // the current picture is saved under that name.
            this.template.icon = Path.GetFileName(Path.ChangeExtension(this.appPath, "png"));
            DriverInstance.getInstance().SaveAutoSwitchIconAsPng(this.Image_Icon.Source, this.template.icon);

            // An existing entry is already the object being edited, so it is only persisted, not
            // added again.
            if (isNewConfig)
            {
                DriverInstance.getInstance().AddNewAutoSwitchConfig(this.template);
            }
            DriverInstance.getInstance().SaveAutoSwitchConfig();
            Window.GetWindow(this).Close();
        }

        private void Button_Icon_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "選擇檔案",
                Filter = "所有檔案 (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true
            };
            // Cancelling the dialog leaves the current icon untouched.
            if (dialog.ShowDialog() != true) return;

            string path = dialog.FileName;
            // Lower-cased so that ".PNG" or ".Jpg" still match the image list.
            string ext = Path.GetExtension(path).ToLower();

            string[] imgExtensions =
            {
                ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".ico"
            };

            ImageSource src = null;

            // Image files are loaded as the picture itself; any other file contributes its
            // shell-associated icon instead.
            if (Array.Exists(imgExtensions, x => x == ext))
            {
                // 圖片檔案：直接用路徑載入
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(path, UriKind.Absolute);
                bmp.EndInit();
                bmp.Freeze();
                src = bmp;
            }
            else
            {
                // 其他檔案（exe, dll, md...）：取出關聯圖示
                using (var icon = Icon.ExtractAssociatedIcon(path))
                {
                    src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions()
                    );
                }
            }

            if (src != null)
                this.Image_Icon.Source = src;
        }

        #region Profile
        private void InitBindingProfile()
        {
            // Items show profileName, and SelectedValue is matched by profileName too.
            this.ComboBox_Profile.ItemsSource = DriverInstance.getInstance().ProfileCollection;
            this.ComboBox_Profile.DisplayMemberPath = "profileName";
            this.ComboBox_Profile.SelectedValuePath = "profileName";
            // An unknown or missing bound profile falls back to "Default", and the template is
            // changed at once, even if Save is never pressed.
            if (DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == this.template.bindingProfileName) != null)
            {
                this.ComboBox_Profile.SelectedValue = this.template.bindingProfileName;
            }
            else
            {
                this.ComboBox_Profile.SelectedValue = "Default";
                this.template.bindingProfileName = "Default";
            }
        }
        #endregion

        #region 驗證
        private bool ValidateInputs()
        {
            // Both error markers are cleared first, so only the failure found on this pass is
            // shown.
            this.Border_ErrorWidgetName.Visibility = Visibility.Hidden;
            this.Border_ErrorAppLocation.Visibility = Visibility.Hidden;

            // Null-safe, trimmed copies used only for the empty and unchanged tests; the
            // uniqueness helpers compare the untrimmed fields.
            var newW = (this.widgetName ?? string.Empty).Trim();
            var oldW = (this.oldWidgetName ?? string.Empty).Trim();
            var newP = (this.appPath ?? string.Empty).Trim();
            var oldP = (this.oldAppPath ?? string.Empty).Trim();

            // 先檢查空白
            if (string.IsNullOrWhiteSpace(newW))
            {
                this.Border_ErrorWidgetName.Visibility = Visibility.Visible;
                return false;
            }
            if (string.IsNullOrWhiteSpace(newP))
            {
                this.Border_ErrorAppLocation.Visibility = Visibility.Visible;
                return false;
            }

            // 驗證1: 名稱是否重複（忽略大小寫）
            bool dupName = !string.Equals(oldW, newW, StringComparison.OrdinalIgnoreCase) && !IsWidgetNameUnique();
            if (dupName)
            {
                this.Border_ErrorWidgetName.Visibility = Visibility.Visible;
                return false;
            }

            // 驗證2: 檔案位置是否重複（忽略大小寫）
            bool dupPath = !string.Equals(oldP, newP, StringComparison.OrdinalIgnoreCase) && !IsAppUnique();
            if (dupPath)
            {
                this.Border_ErrorAppLocation.Visibility = Visibility.Visible;
                return false;
            }

            // 通過
            return true;
        }

        /// <summary>
        /// Case-insensitive scan of the whole auto-switch collection, including the entry being
        /// edited.
        /// </summary>
        private Boolean IsWidgetNameUnique()
        {
            //Widget Name Check
            if (DriverInstance.getInstance().AutoSwitchCollection.Find(x => string.Equals(x.widgetName, widgetName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return false;
            }
            return true;
        }

        private Boolean IsAppUnique()
        {
            //App Location Check
            if (DriverInstance.getInstance().AutoSwitchCollection.Find(x => string.Equals(x.appPath, appPath, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Label
        private void Label_AppPath_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Label label = (sender as Label);
            Canvas canvas = label.Parent as Canvas;
            if (canvas != null)
            {
                // Scrolling is turned on only when the label is wider than the canvas holding it.
                UIEffect.MarqueeAnimation((label.ActualWidth > canvas.Width), label);
            }
        }
        #endregion
    }
}
