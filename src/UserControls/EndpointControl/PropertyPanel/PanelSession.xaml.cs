/*
 * Shows which audio sessions are active on one endpoint as a single comma-separated label.
 * UpdateUI runs on Loaded. It reads the session instance IDs from the SDK, passes them back to get
 * the process descriptions, and joins the descriptions that are not idle; the label text is set
 * through the Dispatcher. Label_SizeChanged turns a marquee animation on when the label outgrows
 * its Canvas.
 */
using NAudio.CoreAudioApi;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelSession.xaml 的互動邏輯
    /// </summary>
    public partial class PanelSession : UserControl
    {
        readonly Guid _audioUid;
        readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Serialises UpdateUI so that two callers cannot clear and refill the shared collections
        /// at the same time.
        /// </summary>
        object _sessionLocker = new object();
        private readonly ObservableCollection<string> _SessionInstanceIDs = new ObservableCollection<string>();
        public const string PropertyName_SessionInstanceID = "SessionInstanceID";
        private readonly ObservableCollection<string> _SessionDescs = new ObservableCollection<string>();
        public const string PropertyName_SessionProcessDescription = "SessionProcessDescription";
        public PanelSession(Guid audioUid)
        {
            this._audioUid = audioUid;
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        public void UpdateUI()
        {
            lock (_sessionLocker)
            {
                // Set only when both SDK queries succeed; otherwise the label falls back to the
                // idle text.
                bool InitSessioAry = false;
                // The ID list is cleared before each query, so a failed query leaves it empty.
                _SessionInstanceIDs.Clear();

                if (_sdkService.GetProperty(_audioUid, PropertyName_SessionInstanceID, out string[] outDats))
                {
                    foreach (string id in outDats)
                    {
                        _SessionInstanceIDs.Add(id);
                    }

                    _SessionDescs.Clear();
                    // The description query takes the IDs as an array, in the order the SDK
                    // returned them.
                    string[] inDats = new string[_SessionInstanceIDs.Count];
                    for (int i = 0; i < _SessionInstanceIDs.Count; ++i)
                    {
                        inDats[i] = _SessionInstanceIDs[i];
                    }

                    if (_sdkService.GetProperty(_audioUid, PropertyName_SessionProcessDescription, out string[] outDats2, inDats))
                    {
                        foreach (var des in outDats2)
                        {
                            _SessionDescs.Add(des);
                        }
                        InitSessioAry = true;
                    }
                }

                if (InitSessioAry)
                {
                    StringBuilder SessionName = new StringBuilder();
                    for (int i = 0; i < _SessionDescs.Count; ++i)
                    {
                        // Descriptions containing "Idle" and empty ones are skipped, so "Game",
                        // "Idle", "", "Chat" produce "Game, Chat".
                        if (_SessionDescs[i].IndexOf("Idle") == -1 && _SessionDescs[i] != "")
                        {
                            if (SessionName.Length != 0)
                            {
                                SessionName.Append(string.Format(", {0}", _SessionDescs[i]));
                            }
                            else
                            {
                                SessionName.Append(string.Format("{0}", _SessionDescs[i]));

                            }
                        }

                    }
                    // The captured StringBuilder is finished on the UI thread; if every session
                    // was skipped, the label reads "Idle, ...".
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        if (SessionName.Length == 0)
                            SessionName.Append("Idle, ...");

                        Label_JackSession.Content = SessionName.ToString();
                    });
                }
                else
                {
                    // After a failed query the builder is always empty, so the label shows "Idle,
                    // ..." and the marquee is stopped.
                    StringBuilder SessionName = new StringBuilder();
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        if (SessionName.Length == 0)
                            SessionName.Append("Idle, ...");

                        Label_JackSession.Content = SessionName.ToString();
                        UIEffect.MarqueeAnimation(false, Label_JackSession);
                    });
                }
            }
        }
        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only labels placed directly in a Canvas are handled; the marquee runs while the
            // label's ActualWidth exceeds the Canvas Width.
            Label label = sender as Label;
            if (label.Parent is Canvas canvas)
            {
                if (label.ActualWidth > canvas.Width)
                {
                    UIEffect.MarqueeAnimation(true, label);
                    return;
                }
                else
                {
                    UIEffect.MarqueeAnimation(false, label);
                    return;
                }
            }
        }
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the border's layout space when it is not shown.
        /// </summary>
        public void ShowGamingBorder(bool show)
        {
            if (show) Border_IsCMDevice.Visibility = Visibility.Visible;
            else Border_IsCMDevice.Visibility = Visibility.Hidden;
        }
    }
}
