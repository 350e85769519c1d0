/*
 * Puts the application in the Windows notification area and turns clicks on it into two events for
 * the owner to handle. ResumeWindowRequested fires on double-click and on the Open item, and
 * CloseWindowRequested fires on the Close item. The icon starts hidden, and ShowTray shows or
 * hides it. The right-click menu is filled on its first opening, and its labels are reread from
 * the WPF resources on every opening. Labels and tooltip text come from Application.Current, so
 * the class needs a running WPF application.
 */
using System;
using System.Drawing;
using Application = System.Windows.Application;
using System.Windows.Forms;
using System.ComponentModel;
using ElmeZa.UI.Properties;

namespace ElmeZa.UI
{
    public class SystemTray : IDisposable
    {
        private const string IconPath = @"Resources\Skin\Images\MainWindow\Icon.ico";
        #region Event
        public event Action ResumeWindowRequested;
        public event Action CloseWindowRequested;
        #endregion

        #region Member
        IContainer _components;
        NotifyIcon _notifyIcon;
        ToolStripMenuItem _OpenMenuItem;
        ToolStripMenuItem _exitMenuItem;

        #endregion

        #region Constructor
        public SystemTray()
        {
            this._components = new System.ComponentModel.Container();
            this._notifyIcon = new NotifyIcon(this._components)
            {
                ContextMenuStrip = new ContextMenuStrip(),
                Text = GetAppTitle(),
                Visible = false
            };
         
            // An icon file beside the executable takes precedence; the embedded resource icon is
            // used only when that file is absent.
            var iconPath = System.IO.Path.Combine(AppContext.BaseDirectory, IconPath);
            if (System.IO.File.Exists(iconPath))
            {        
                _notifyIcon.Icon = new Icon(iconPath);
            }
            else
            {
                _notifyIcon.Icon = Resources.Icon;
            }
            _notifyIcon.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            _notifyIcon.DoubleClick          += notifyIcon_DoubleClick;
            _notifyIcon.MouseUp += notifyIcon_MouseUp;

        }

        /// <summary>
        /// The finalizer runs the same cleanup as an explicit Dispose.
        /// </summary>
        ~SystemTray()
        {
            this.Dispose();
        }
        public void Dispose() {

            // Clean up the tray icon
            if (_notifyIcon != null)
            {
                // Nulling the field afterwards turns a second call, such as the finalizer after an
                // explicit Dispose, into a no-op.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }
        private string GetAppTitle() {
            // Falls back to "ElmeZa" when the resource is missing or is not a string.
            return (Application.Current.TryFindResource("ToolTip_TrayName") as string) ?? "ElmeZa";
        }
        

        #endregion
        public void ShowTray(bool isShow)
        {
            if (_notifyIcon == null)
            {
                return;
            }
            // Returning early when the state already matches avoids touching the icon or the menu
            // on a call that changes nothing.
            if (_notifyIcon.Visible == isShow)
            {
                return;
            }
            if (!isShow)
            {
                // An open menu is closed first so it does not stay on screen after its icon is
                // gone.
                _notifyIcon.ContextMenuStrip?.Hide(); // Then disappear.
            }
            _notifyIcon.Visible = isShow;
        }
        #region Event Handle
        private void ContextMenuStrip_Opening(object sender,
            CancelEventArgs e)
        {
            // A ContextMenuStrip with no items starts Opening cancelled; clearing Cancel lets this
            // first opening show the items added just below.
            e.Cancel = false;
            if (_notifyIcon.ContextMenuStrip.Items.Count == 0)
            {
                // On the first opening this builds Open, a separator and Close, each with a
                // tooltip made of its label plus the app title.
                var OpenStr = (Application.Current.TryFindResource("Label_TrayOpen") as string) ?? "Open";
                var CloseStr = (Application.Current.TryFindResource("Label_TrayClose") as string) ?? "Close";
                _OpenMenuItem = ToolStripMenuItemWithHandler(OpenStr, OpenStr + " " + GetAppTitle(), openItem_Click);
                _notifyIcon.ContextMenuStrip.Items.Add(_OpenMenuItem);
                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                _exitMenuItem = ToolStripMenuItemWithHandler(CloseStr, CloseStr + " " + GetAppTitle(), exitItem_Click);
                _notifyIcon.ContextMenuStrip.Items.Add(_exitMenuItem);
            }
            else
            {
                // Later openings only refresh the texts, so a change in the resource strings shows
                // up the next time the menu opens.
                var OpenStr = (Application.Current.TryFindResource("Label_TrayOpen") as string) ?? "Open";
                var CloseStr = (Application.Current.TryFindResource("Label_TrayClose") as string) ?? "Close";
                _OpenMenuItem.Text = OpenStr;
                _OpenMenuItem.ToolTipText = OpenStr + " " + GetAppTitle();
                _exitMenuItem.Text = CloseStr;
                _exitMenuItem.ToolTipText = CloseStr + " " + GetAppTitle();
            }
            _OpenMenuItem.Enabled = true;
            _exitMenuItem.Enabled = true;
        }
        void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ResumeWindow();
        }
        private void notifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // On right-button release, NotifyIcon's non-public ShowContextMenu is called
                // through reflection to show the menu, so this call depends on that private method
                // existing.
                typeof(NotifyIcon).GetMethod("ShowContextMenu",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(_notifyIcon, null);
            }
        }
        #endregion

        #region Method
        private ToolStripMenuItem ToolStripMenuItemWithHandler(
            string displayText, string tooltipText, EventHandler eventHandler)
        {
            var item = new ToolStripMenuItem(displayText);
            if (eventHandler != null) { item.Click += eventHandler; }
            item.ToolTipText = tooltipText;
            return item;
        }
        #endregion

        #region Event Handle
        private void openItem_Click(object sender, EventArgs e)
        {
            ResumeWindow();    
        }

        private void exitItem_Click(object sender, EventArgs e)
        {
            // Closing is only requested here; the subscriber decides what to do, and nothing in
            // this class exits the process.
            this.CloseWindowRequested?.Invoke();
        }
        #endregion
        #region Event Shooting

        private void ResumeWindow()
        {
            this.ResumeWindowRequested?.Invoke(); //  SHOW!
        }
        #endregion

    }
}
