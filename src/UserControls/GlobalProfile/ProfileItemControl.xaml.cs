/*
 * One row of the profile list, with itself as DataContext. The constructor marks built-in profiles
 * ("Default" or any name returned by LoadDefaultProfile) and hides their export and delete
 * buttons. It also flags the row that matches CurrentProfileName, and Loaded then checks that
 * row's radio button. Pressing the radio button switches the driver's profile, and double-clicking
 * a checked row opens an inline rename box that commits when it loses focus. Export goes through a
 * save dialog and delete through a confirmation popup. Delete and rename raise RefreshProfileList
 * so the owner can rebuild all rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileItemControl : UserControl
    {
        /// <summary>
        /// This is the key for every driver call here. It is set in the constructor and replaced
        /// only after a successful rename.
        /// </summary>
        public string profileName { get; set; }
        public bool isDefaultProfile { get; set; }
        public bool isCurrentProfile { get; set; }

        public event EventHandler RefreshProfileList;
        public ProfileItemControl(string _profileName)
        {
            InitializeComponent();
            this.DataContext = this;
            profileName = _profileName;

            // Both checks use exact string equality, so a name that differs from "Default" only in
            // case is not treated as built in.
            if (profileName.Equals("Default") || DriverInstance.getInstance().LoadDefaultProfile().Any(x => x == profileName))
            {
                isDefaultProfile = true;
                Button_Export.Visibility = Visibility.Hidden;
                Button_Delete.Visibility = Visibility.Hidden;
            }

            // 是否当前配置
            if (profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                isCurrentProfile = true;
            }
        }

        private void ProfileItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher, so the check runs after the Loaded handler returns rather
            // than inside it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isCurrentProfile)
                {
                    RadioButton_Profile.IsChecked = true;
                }
            }));
        }

        /// <summary>
        /// The preview handler runs before the radio button handles the press. The current row is
        /// skipped, so pressing it again does not call ProfileChanged again.
        /// </summary>
        private void RadioButton_Profile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 切换配置
            if (!profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                DriverInstance.getInstance().ProfileChanged(profileName);
                RefreshProfileButton();
            }
        }

        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            string exportPath = string.Empty;
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = Environment.CurrentDirectory,
                FileName = profileName,
                Filter = "json files |*.json",
            };
            // ShowDialog returns a bool?; cancelling or closing gives false or null, and the
            // method returns without exporting.
            if (saveFileDialog.ShowDialog() == true)
            {
                exportPath = saveFileDialog.FileName;
            }
            else
            {
                return;
            }

            if (!string.IsNullOrEmpty(exportPath))
            {
                DriverInstance.getInstance().ExportProfile(profileName, exportPath);
            }
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeletePopup.IsOpen = true;
        }

        private void DeletePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace();
            if (DeletePopup.Child is DeletePopupControl deletePopupControl)
            {
                // Opened fires each time the popup opens. Removing the handler before adding it
                // keeps a single subscription, so one confirmation does not run the delete once
                // for every earlier open.
                deletePopupControl.Confirmed -= DeletePopupControl_Confirmed;
                deletePopupControl.Confirmed += DeletePopupControl_Confirmed;
            }
        }

        private void DeletePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }

        private void DeletePopupControl_Confirmed(object sender, bool isOk)
        {
            if (isOk)
            {
                // If the driver refuses the delete, the method returns before the button refresh
                // and before the popup closes, so the popup stays open.
                if (!DriverInstance.getInstance().DeleteProfile(profileName))
                {
                    return;
                }
                // This runs only after a successful delete, with the name of the profile just
                // removed.
                DriverInstance.getInstance().BindProfileToDefault(profileName);
                if (RefreshProfileList != null)
                {
                    RefreshProfileList.Invoke(this, EventArgs.Empty);
                }
            }
            // Reached on both confirm and cancel, so cancelling still refreshes the main window's
            // button and closes the popup.
            RefreshProfileButton();                   
            DeletePopup.IsOpen = false;
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)Application.Current.MainWindow).RefreshProfileButton();
        }

        // 双击重命名
        private void RadioButton_Profile_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Rename is offered only on a checked row; on an unchecked row the double-click does
            // nothing here.
            if ((sender as RadioButton).IsChecked == true)
            {
                TextBox_ProfileName.Text = profileName;
                TextBox_ProfileName.Visibility = Visibility.Visible;
            }
        }

        // 编辑完成
        private void TextBox_ProfileName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so RenameProfile is called only for changed text; leaving
            // "Game" as "Game" just hides the box. A false result from RenameProfile keeps the old
            // name and also just hides the box.
            if (!(profileName).Equals(TextBox_ProfileName.Text) && DriverInstance.getInstance().RenameProfile(profileName, TextBox_ProfileName.Text))
            {
                // The field is updated before ProfileChanged so that the switch uses the new name.
                profileName = TextBox_ProfileName.Text;
                // 设为当前配置
                DriverInstance.getInstance().ProfileChanged(profileName);
                TextBox_ProfileName.Visibility = Visibility.Hidden;
                if (RefreshProfileList != null)
                {
                    RefreshProfileList.Invoke(this, EventArgs.Empty);
                }
                RefreshProfileButton();
            }
            TextBox_ProfileName.Visibility = Visibility.Hidden;
        }
    }
}
