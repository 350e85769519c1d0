/*
 * Checks a typed profile name and adds it through the driver singleton. An empty name, or one
 * already in ProfileCollection, opens an error popup instead. On success it raises
 * RefreshProfileList so the owning list can rebuild, then asks the main window to refresh its
 * profile button. The error text waits in a field between ShowErrorText and the popup's Opened
 * handler, which copies it into the popup's child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileAddControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileAddControl : UserControl
    {
        public event EventHandler RefreshProfileList;

        /// <summary>
        /// Holds the latest error text until Popup_AddError opens. ShowErrorText sets it before the
        /// popup is opened.
        /// </summary>
        string errorMsg = string.Empty;
        public ProfileAddControl()
        {
            InitializeComponent();
        }

        private void ProfileAddControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_AddProfile_Click(object sender, RoutedEventArgs e)
        {
            string profileName = TextBox_ProfileName.Text;
            if (!string.IsNullOrEmpty(profileName))
            {
                // The == test is ordinal and case-sensitive, so "Game" and "game" count as
                // different names and both can be added.
                if (DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == profileName) == null)
                {
                    LogHelper.Info("Save Profile: " + profileName);
                    DriverInstance.getInstance().AddNewProfile(profileName);
                    if (RefreshProfileList != null)
                    {
                        RefreshProfileList.Invoke(this, EventArgs.Empty);
                    }
                    RefreshProfileButton();
                }
                else
                {
                    LogHelper.Warning("Profile already exist: " + profileName);
                    // TryFindResource gives null when the key is missing, and `as string` gives
                    // null for a non-string resource; either way the English fallback text is
                    // shown.
                    ShowErrorText(profileName + " " + (this.TryFindResource("Label_AddError_SameName") as string ?? "already exist !"));
                }
            }
            else
            {
                LogHelper.Warning("Profile name is empty");
                ShowErrorText(this.TryFindResource("Label_AddError_Empty") as string ?? "Name can NOT empty !");
            }
        }

        private void ShowErrorText(string errorMsg)
        {
            // The field is set before IsOpen so that the Opened handler finds this message and not
            // an older one.
            this.errorMsg = errorMsg;
            Popup_AddError.IsOpen = true;
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)Application.Current.MainWindow).RefreshProfileButton();
        }

        private void Popup_AddError_Opened(object sender, EventArgs e)
        {
            // The pattern match skips the copy if the popup's child is not an ErrorPopupControl.
            if (Popup_AddError.Child is ErrorPopupControl errorPopup)
            {
                errorPopup.ErrorMsg = errorMsg;
                errorPopup.RefreshMsg();
            }
        }
    }
}
