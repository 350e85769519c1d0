/*
 * Hosts the profile list popup. Refresh clears Panel_Profiles and rebuilds it with one
 * ProfileItemControl per entry in the driver's ProfileCollection, then a trailing
 * ProfileAddControl. It subscribes to each child's RefreshProfileList, so an add, delete or rename
 * in any row triggers another full rebuild. Import lets the user pick a JSON file, passes it to
 * the driver and rebuilds the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfilePopupControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProfilePopupControl : UserControl
    {
        public ProfilePopupControl()
        {
            InitializeComponent();
        }

        private void ProfilePopupControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Refresh()
        {
            LogHelper.Trace();
            // The old rows are dropped and new controls are created on each call rather than
            // reused.
            Panel_Profiles.Children.Clear();

            foreach (var item in DriverInstance.getInstance().ProfileCollection)
            {
                ProfileItemControl itemControl = new ProfileItemControl(item.profileName);
                itemControl.RefreshProfileList += RefreshProfileList;
                Panel_Profiles.Children.Add(itemControl);
            }

            ProfileAddControl profileAddControl = new ProfileAddControl();
            profileAddControl.RefreshProfileList += RefreshProfileList;
            // The add row is added after all profile rows, so it is the last child of the panel.
            Panel_Profiles.Children.Add(profileAddControl);
        }

        private void RefreshProfileList(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            string importPath = string.Empty;

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = Environment.CurrentDirectory,
                Filter = "json files |*.json",
            };
            if (openFileDialog.ShowDialog() == true)
            {
                importPath = openFileDialog.FileName;
            }
            else
            {
                return;
            }

            if (!string.IsNullOrEmpty(importPath))
            {
                DriverInstance.getInstance().ImportProfile(importPath);
            }

            // Reached only when the dialog returns true, because cancelling returns earlier.
            Refresh();            
        }
    }
}
