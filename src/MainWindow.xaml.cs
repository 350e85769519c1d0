/*
 * Creates the main window and handles its life cycle: launch arguments, load-time registration,
 * close-time teardown and width selection by the number of shown consoles. EventCallbackDispatcher
 * receives audio SDK events, finds this window through the handle passed as user data, converts
 * the data array, and queues the matching handler slot on the UI thread. Those handlers log and
 * hand the work to Task.Run, where the debouncers and refresh helpers of the other part take over.
 * HIDEventCallback parses raw HID byte reports: the report ID routes command, coordinate, battery
 * and property reports, and 5-byte reports feed a per-device button press detector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.Helpers.Keyboard;
using ElmeZa.UI.UserControls;
using ElmeZa.UI.UserControls.EndpointControl;
using ElmeZa.UI.UserControls.GlobalProfile;
using static Zalrerel.CmHidra;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Wires the window to the Velvonia and HID SDK services, creates the native window handle and
        /// keeps the SDK callback delegate. The SDK event settings are only handed over later, in
        /// Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            // Must run first so that the named XAML elements exist before anything uses them.
            this.InitializeComponent();

            // The title comes from the entry assembly's AssemblyTitleAttribute and is null when
            // that attribute is absent.
            this.Title = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().FirstOrDefault()?.Title;

            // Subscribe to the event
            App.OnSingleInstanceWakeUp += () => this.WakeUpBySingleInstance();

            _velvoniaSdkService = DriverInstance.getInstance().VelvoniaSdkService;
            _hidSdkService = DriverInstance.getInstance().HidSdkService;
               
            // EnsureHandle creates the native window before the window is shown, so hWnd is valid
            // for SDK user data and hotkey registration at load time.
            hWnd = new WindowInteropHelper(GetWindow(this)).EnsureHandle();

            EventCallbackFuncPtr = EventCallbackDispatcher;

            // Runs before Window_Loaded, so isSilent and the log level are already set when
            // loading starts.
            LaunchArguments();

        } //end of MainWindow

        /// <summary>
        /// Load order: license activation, SDK callback registration with this window's handle,
        /// handler slots, HID callback, tray, hotkeys, then the same device and console rebuild
        /// sequence used after device changes.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().ActivateGUIDLicense();
            // The SDK gets the callback before the next line fills the slots; events in between
            // reach null slots and are skipped by ?.Invoke.
            _velvoniaSdkService.SetEventSettings(CreateEventSettings(true));
            RegisterCallbackFunction();
            DriverInstance.getInstance().SetHIDEventCallback(HIDEventCallback);

            _systemTray = new SystemTray();
            _systemTray.ResumeWindowRequested += () =>
            {
                WindowState = WindowState.Normal;
                Show();
                Activate();
            };
            // This is the only path here that really closes the window; the close button only
            // hides it.
            _systemTray.CloseWindowRequested += () => this.Close();

            if (DriverInstance.getInstance().LoadHotKey())
            {
                registerHotKeyHelper = new RegisterHotKeyHelper();
                registerHotKeyHelper.RegisterHotKey(hWnd);
            }
               
            // The same rebuild order as AudioEndpointRemovalArrivalCallback, followed by the guide
            // and profile button.
            DriverInstance.getInstance().RebuildAllDeviceList();
            InitCM108ButtonState();
            RebuildEndpointConsoleList();
            RefreshCanvas();
            InitGuideControl();
            RefreshProfileButton();

            // 根據 AppSetting 決定是否最小化到系統托盤
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 0)
            {
                // 始終顯示系統托盤圖標
                _systemTray.ShowTray(true);
            }
            else
            {
                // 僅在偵測到設備時顯示系統托盤圖標
                RefreshSystemTray();
            }

            // Hides only after the tray is set up, so a silent start still leaves a tray icon when
            // one is shown.
            if (this.isSilent)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Unregisters hotkeys if any were registered, and hands the SDK null settings to stop
        /// callbacks. It then disposes the tray and shuts down the application.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (registerHotKeyHelper != null)
            {
                registerHotKeyHelper.UnregisterHotKey(hWnd);
            }
            _velvoniaSdkService.SetEventSettings(CreateEventSettings(false));

            _systemTray?.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Handles command-line arguments for the application.
        /// <para>Example: "-s -log:Debug"</para>
        /// </summary>
        private void LaunchArguments()
        {
            // The first element is the program path and matches neither option. Later arguments
            // override earlier ones of the same kind.
            string[] commandLineArgs = System.Environment.GetCommandLineArgs();
            foreach (string arg in commandLineArgs)
            {
                if (arg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                {
                    isSilent = true;
                }
                else if (arg.StartsWith("-log:", StringComparison.OrdinalIgnoreCase))
                {
                    // Extract the log level from the argument
                    string logLevelStr = arg.Substring("-log:".Length);
                    // Parsing ignores case, so "-log:debug" and "-log:Debug" both select the Debug
                    // level; an unknown name only logs a warning.
                    if (Enum.TryParse(logLevelStr, true, out LogHelper.LogLevel logLevel))
                    {
                        LogHelper.CurrentLevel = logLevel;
                        LogHelper.Info($"Log level set to {logLevel}");
                    }
                    else
                    {
                        LogHelper.Warning($"Invalid log level specified: {logLevelStr}");
                    }
                }
            }
        }

        /// <summary>
        /// Creates the dictionary on first use and empties it on every call. Per-device button
        /// states therefore start again at None after each device-list rebuild.
        /// </summary>
        private void InitCM108ButtonState()
        {
            if (_lastStateDict == null)
            {
                _lastStateDict = new Dictionary<Guid, ButtonState>();
            }
            _lastStateDict.Clear();
        }

        /// <summary>
        /// Setting DisableMainGuide to 1 in the config skips the guide entirely. Otherwise the
        /// guide is shown unless the driver's stored flag disables it, and removing it resizes the
        /// window.
        /// </summary>
        private void InitGuideControl()
        {
            if (DriverInstance.getInstance().configManager.jsonAppConfig.DisableMainGuide == 1)
            {
                return;
            }

            if (DriverInstance.getInstance().LoadIsDisableMainGuide() == false)
            {
                MainGuideControl mainGuideControl = new MainGuideControl();
                mainGuideControl.RequestRemoval += (s, e) =>
                {
                    Panel_GuideControl.Children.Remove((MainGuideControl)s);
                    AutoSize();
                };
                Panel_GuideControl.Children.Add(mainGuideControl);
            }
        }

        /// <summary>
        /// Chooses the window width: full when disabled or while the guide is present. Otherwise it
        /// depends on how many consoles in epConsoleList are shown: 0 to 2 give DualSize, 3 gives
        /// TripleSize, and 4 or more give FullSize.
        /// </summary>
        public void AutoSize(bool enable = true)
        {
            if (!enable)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.Width = MainWindow.FullSize;
                    Rect_Background.Width = MainWindow.FullSize;
                });
                return;
            }

            int countShown = 0;

            foreach (UIElement element in Panel_GuideControl.Children)
            {
                if (element is MainGuideControl)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Width = MainWindow.FullSize;
                        Rect_Background.Width = MainWindow.FullSize;
                    });
                    return;
                }
            }

            foreach (EndpointConsole epConsole in epConsoleList)
            {
                if (epConsole.isShow)
                {
                    countShown++;
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                if (countShown <= 2)
                {
                    this.Width = MainWindow.DualSize;
                    Rect_Background.Width = MainWindow.DualSize;
                    return;
                }

                if (countShown == 3)
                {
                    this.Width = MainWindow.TripleSize;
                    Rect_Background.Width = MainWindow.TripleSize;
                    return;
                }

                this.Width = MainWindow.FullSize;
                Rect_Background.Width = MainWindow.FullSize;
            });
        }

        #region Callback related

        // 定義事件
        private event EventHandler? PlaybackEndedTriggered;

        #region Unregister
        /// <summary>
        /// Each Unregister or Deregister method empties one handler slot, so the dispatcher then
        /// skips that event type.
        /// </summary>
        public void UnregisterEventDeviceState()
        {
            FnPtrDevState = null;
        }

        public void UnregisterEventDefaultDevice()
        {
            FnPtrDefaultDev = null;
        }

        public void UnregisterEventDefaultFormat()
        {
            FnPtrDefaultFmt = null;
        }

        public void UnregisterEventDeviceVolume()
        {
            FnPtrDevVol = null;
        }

        public void UnregisterEventEffectValue()
        {
            FnPtrEffectVal = null;
        }

        public void UnregisterEventAudioSession()
        {
            FnPtrAudSes = null;
        }

        public void DeregisterEventForegroundProcessInfo()
        {
            FnPtrForegndInfo = null;
        }

        public void DeregisterEventPlaybackEnded()
        {
            FnPtrPlaybackEnded = null;
        }
        #endregion Unregister

        #region Register
        /// <summary>
        /// Each Register method replaces one handler slot with a delegate wrapping the given one.
        /// </summary>
        public void RegisterEventDeviceState(FuncPtrDeviceState fnPtr)
        {
            FnPtrDevState = fnPtr.Invoke;
        }

        public void RegisterEventDefaultDevice(FuncPtrDefaultDevice fnPtr)
        {
            FnPtrDefaultDev = fnPtr.Invoke;
        }

        public void RegisterEventDefaultFormat(FuncPtrDefaultFormat fnPtr)
        {
            FnPtrDefaultFmt = fnPtr.Invoke;
        }

        public void RegisterEventDeviceVolume(FuncPtrDeviceVolume fnPtr)
        {
            FnPtrDevVol = fnPtr.Invoke;
        }

        public void RegisterEventEffectValue(FuncPtrEffectValue fnPtr)
        {
            FnPtrEffectVal = fnPtr.Invoke;
        }

        public void RegisterEventAudioSession(FuncPtrAudioSession fnPtr)
        {
            FnPtrAudSes = fnPtr.Invoke;
        }

        public void RegisterEventForegroundProcessInfo(FuncPtrForegroundProcessInfo fnPtr)
        {
            FnPtrForegndInfo = fnPtr.Invoke;
        }

        public void RegisterEventPlaybackEnded(FuncPtrPlaybackEnded fnPtr)
        {
            FnPtrPlaybackEnded = fnPtr.Invoke;
        }
        #endregion Register

        /// <summary>
        /// 建立 EventSettings 結構的實例，用於註冊或取消註冊事件回調。
        /// </summary>
        /// <param name="doReg">若要註冊事件，則為 true；若要取消註冊，則為 false。</param>
        /// <returns>已初始化的 EventSettings 結構。</returns>
        private EventSettings CreateEventSettings(bool doReg)
        {
            // With true, the SDK gets the callback and this window's handle. With false, it gets
            // null and IntPtr.Zero, which Window_Closing uses to stop events.
            return new EventSettings
            {
                Callback = doReg ? EventCallbackFuncPtr : null,
                UserData = doReg ? hWnd : IntPtr.Zero
            };
        }

        /// <summary>
        /// 註冊來自 CmVelvoniaMgrSDK 的事件回調函数指針
        /// </summary>
        private void RegisterCallbackFunction()
        {
            // Fills all eight slots, one handler each.
            RegisterEventDeviceState(OnDeviceStateChanged);
            RegisterEventDefaultDevice(OnDefaultDeviceChanged);
            RegisterEventDefaultFormat(OnDefaultFormatChanged);
            RegisterEventDeviceVolume(OnDeviceVolumeChanged);
            RegisterEventEffectValue(OnEffectValueChanged);
            RegisterEventAudioSession(OnAudioSessionChanged);
            RegisterEventForegroundProcessInfo(OnForegroundChanged);
            RegisterEventPlaybackEnded(OnPlaybackEnded);
        }

        /// <summary>
        /// 一個centralized callback 來處理來自 SDK 的事件
        /// </summary>
        /// <param name="cbType"></param>
        /// <param name="audEndptUID"></param>
        /// <param name="datType"></param>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="usrDat"></param>
        private void EventCallbackDispatcher(
            CmCallbackType cbType, 
            Guid audEndptUID, 
            CmDataType datType, 
            Int32 arrLen, 
            IntPtr arrDat, 
            IntPtr usrDat
        ) {
            // The user data is the window handle given at registration; a zero value cannot be
            // resolved and the event is dropped.
            if (usrDat == IntPtr.Zero) return;
   
            // Resolves the handle back to its WPF source, and ignores the event unless the root
            // visual is a MainWindow.
            if (HwndSource.FromHwnd(usrDat)?.RootVisual is not MainWindow mainWin)
                return;

            // Converts the native array into a managed array of the type given by datType; if
            // conversion fails, the event is dropped.
            if (!_velvoniaSdkService.ToCSWrappedArray(datType, arrLen, arrDat, out dynamic csArrDat))
                return;

            LogHelper.Debug("EventCallbackDispatcher(): " + cbType.ToString());

            // Each case queues its work with InvokeAsync and returns at once. The slot is read
            // when the lambda runs on the UI thread, so a slot emptied in the meantime is skipped.
            // Callback types without a case are ignored.
            switch (cbType)
            {
                case CmCallbackType.CCT_DeviceState:
                    {
                        // Only the first element of the converted int array is used, cast to
                        // CmDeviceState.
                        mainWin.Dispatcher.InvokeAsync(() => { FnPtrDevState?.Invoke(audEndptUID, (CmDeviceState)((int[])csArrDat)[0]); });
                        break;
                    }
                case CmCallbackType.CCT_DefaultDevice:
                    mainWin.Dispatcher.InvokeAsync(() => { FnPtrDefaultDev?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_DefaultFormat:
                    mainWin.Dispatcher.InvokeAsync(() => { FnPtrDefaultFmt?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_DeviceVolume:
                    mainWin.Dispatcher.InvokeAsync(() => { FnPtrDevVol?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_EffectValue:
                    {
                        mainWin.Dispatcher.InvokeAsync(() => { FnPtrEffectVal?.Invoke(audEndptUID, ((string[])csArrDat)[0]); });
                        break;
                    }
                case CmCallbackType.CCT_AudioSession:
                    mainWin.Dispatcher.InvokeAsync(() => { FnPtrAudSes?.Invoke(audEndptUID); });
                    break;
                case CmCallbackType.CCT_Foreground:
                    {
                        mainWin.Dispatcher.InvokeAsync(() => { FnPtrForegndInfo?.Invoke(((ProcessInfo[])csArrDat)[0]); });
                        break;
                    }
                case CmCallbackType.CCT_PlaybackEnded:
                    mainWin.Dispatcher.InvokeAsync(() => FnPtrPlaybackEnded?.Invoke(audEndptUID));
                    break;
            } // switch (cbType)
        } // EventCallbackDispatcher

        /// <summary>
        /// Closes the sub window synchronously first, then restarts the device debounce timer from
        /// a thread-pool task.
        /// </summary>
        private async void OnDeviceStateChanged(Guid audEndptUID, CmDeviceState state)
        {
            LogHelper.Debug($"[OnDeviceStateChanged] audEndptUID: {audEndptUID}, state: {state}");
            CloseSubWindowOnDeviceChange();
            // 去抖動
            await Task.Run(() => DeviceChangedDebouncer());
        }

        private async void OnDefaultDeviceChanged(Guid audEndptUID)
        {
            LogHelper.Debug($"[OnDefaultDeviceChanged] audEndptUID: {audEndptUID}");
            // 去抖動
            await Task.Run(() => DefaultDeviceDebouncer());
        }

        private async void OnDefaultFormatChanged(Guid audEndptUID)
        {
            LogHelper.Debug($"[OnDefaultFormatChanged] audEndptUID: {audEndptUID}");
            // RefreshSubWindow queues its work back onto the UI thread, so this task only does the
            // queuing.
            await Task.Run(() => RefreshSubWindow());
        }

        private async void OnDeviceVolumeChanged(Guid audEndptUID)
        {
            LogHelper.Debug($"[OnDeviceVolumeChanged] audEndptUID: {audEndptUID}");
            // RefreshEndpointControl marshals onto the UI thread itself with Dispatcher.Invoke.
            await Task.Run(() => RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_DeviceVolume));
        }

        private async void OnEffectValueChanged(Guid audEndptUID, string prop)
        {
            // Head-tracking orientation and speaker angle and distance properties are dropped
            // before logging, the profile check and the refreshes.
            if (IgnorePropertySet.Contains(prop))
                return;
            LogHelper.Debug($"[OnEffectValueChanged] audEndptUID: {audEndptUID}, prop: {prop}");
            // The pair is recorded on the UI thread before the refresh task starts.
            ProfileChangedDebouncer(audEndptUID, prop);
            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, prop);
                RefreshSubWindow(prop);
            });
        }

        private async void OnAudioSessionChanged(Guid audEndptUID)
        {
            LogHelper.Debug($"[OnAudioSessionChanged] audEndptUID: {audEndptUID}");
            await Task.Run(() => RefreshEndpointControl(audEndptUID, CmCallbackType.CCT_AudioSession));
        }

        private async void OnForegroundChanged(ProcessInfo info)
        {
            // The file name is used only in the log line.
            string fileName = Path.GetFileName(info.FilePath);
            LogHelper.Debug($"[OnForegroundChanged] Process Info: {fileName}, Process Path: {info.FilePath}");
            await Task.Run(() => CheckProfileAutoSwitch(info));
        }

        private async void OnPlaybackEnded(Guid audioUid)
        {
            LogHelper.Debug($"[OnPlaybackEnded] Uid: {audioUid}");
            // Subscribers run on a thread-pool thread, with this window as sender.
            await Task.Run(() => PlaybackEndedTriggered?.Invoke(this, EventArgs.Empty));
        }

        public void RegisterPlaybackEndedTriggered(EventHandler handler)
        {
            if (handler != null)
            {
                // Null is ignored. Adding the same handler twice makes it run twice per event.
                PlaybackEndedTriggered += handler;
            }
        }

        public void UnregisterPlaybackEndedTriggered(EventHandler handler)
        {
            if (handler != null)
            {
                PlaybackEndedTriggered -= handler;
            }
        }

        // Callback - HID

        /// <summary>
        /// Callback used by HID device
        /// </summary>
        /// <param name="devUid"></param>
        /// <param name="evtType"></param>
        /// <param name="datType"></param>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="usrDat"></param>
        private void HIDEventCallback(Guid devUid, CmEventType evtType, CmDataType2 datType, Int32 arrLen, IntPtr arrDat, IntPtr usrDat)
        {
            // Parses HID reports that arrive as byte arrays. Byte 0 selects the report kind and
            // byte 1 the sub-kind. Independently, every 5-byte report runs the button edge
            // detection for jacks bound to this HID device.
            HIDDeviceInfo? hidDev;
            dynamic csArrDat;
            StringBuilder sb;

            // When conversion fails, nothing is logged or handled.
            if (!_hidSdkService.ToCsWrapArray(datType, arrLen, arrDat, out csArrDat))
                return;
            // Only byte payloads are parsed; any other data type is just logged at the end.
            if (datType == CmDataType2.Byte)
            {
                if (csArrDat != null)
                {
                    // The device is looked up only to print its vendor and product IDs in the log.
                    hidDev = DriverInstance.getInstance().GetHIDDeviceList().Find(x => x.uid == devUid);

                    sb = new StringBuilder();
                    // hidDev comes from Find and is null for a device not in the list yet; its IDs
                    // are then left empty.
                    sb.Append($"[HIDCallback] uid: {devUid}, VID: 0x{hidDev?.usbVendorID:X4}, PID: 0x{hidDev?.usbProductID:X4}\ndata:");
                    // Writes every byte as two hex digits, which yields one debug line per report.
                    for (int i = 0; i < csArrDat.Length; i++)
                    {
                        sb.Append($" {csArrDat[i]:X2}");
                    }
                    LogHelper.Debug(sb.ToString());

                    // recv ReportID
                    if (csArrDat[0] == htReportID)
                    {
                        // Driver Command
                        if (csArrDat[1] == htCommandID)
                        {
                            // Byte 2 of a command report is always passed to UpdateDeviceStatus.
                            LogHelper.Debug($"Received HID response: 0x{csArrDat[2]:X2}");
                            DriverInstance.getInstance().UpdateDeviceStatus(csArrDat[2]);

                            // Only this exact pattern in bytes 2 to 4 also calls
                            // HeadTrackingReset, after the status update.
                            if (csArrDat[2] == 201 && csArrDat[3] == 255 && csArrDat[4] == 255) // recenter button pressed
                            {
                                LogHelper.Debug($"Received Recenter button command");
                                DriverInstance.getInstance().HeadTrackingReset();
                            }
                        }
                        // Head Tracking 
                        else if (csArrDat[1] == htCoordinateQ4 || csArrDat[1] == htCoordinateRAW)
                        {
                            DriverInstance.getInstance().lastHIDTime = Environment.TickCount;
                        }
                        // Battery value
                        else if (csArrDat[1] == htBatteryID)
                        {
                            LogHelper.Debug($"Received Battery: uid: {devUid}, Percentage: {csArrDat[2]:X2}, ChargingState: {csArrDat[3]:X2}");
                            // Byte 2 is passed as the percentage and byte 3 as the charging state.
                            UpdateBatteryInfoFromDevice(devUid, csArrDat[2], csArrDat[3]);
                        }
                    }
                    // HP & SL 
                    else if (csArrDat[0] == reportID_VelvoniaHID)
                    {
                        // Byte 1 of this report is passed to the driver along with the device uid.
                        DriverInstance.getInstance().OnHID_PropertyChanged(devUid, csArrDat[1]);
                    }

                    // parse HID for specify
                    if (arrLen == 5)
                    {
                        // Checked after, and separately from, the report-ID branches. If no jacks
                        // are linked to this HID device, nothing happens.
                        List<JackDeviceInfo>? jacks = DriverInstance.getInstance().FindJacksByHID(devUid);
                        if (jacks != null)
                        {
                            foreach (JackDeviceInfo jack in jacks)
                            {
                                // 手動偵測開關
                                if (jack.licenseCategoryList.Contains(CmLicenseCategory.CLC_SpeakerShifter))
                                {
                                    // The jack's string50 decides which bit of byte 2 carries the
                                    // button: mask 0x04 for this match and 0x01 for the next
                                    // branch.
                                    if (jack.string50.Contains("CMA130"))
                                    {
                                        byte b = csArrDat[2];
                                        ButtonState currState;
                                        if ((b & 0x04) == 0x04)
                                        {
                                            currState = ButtonState.Pressed;
                                        }
                                        else if ((b & 0x04) == 0x00)
                                        {
                                            currState = ButtonState.Released;
                                        }
                                        else
                                        {
                                            currState = ButtonState.None;
                                        }

                                        // 如果檢測到按下按鈕，則打開 7.1 VSS
                                        if (!_lastStateDict.ContainsKey(devUid))
                                        {
                                            // A device seen for the first time starts at None, so
                                            // its first press fires.
                                            _lastStateDict.Add(devUid, ButtonState.None);
                                        }

                                        // The control fires only on a change into Pressed.
                                        // Example: reports Released, Pressed, Pressed, Released,
                                        // Pressed fire on the second and fifth reports.
                                        if (_lastStateDict[devUid] == ButtonState.Released || _lastStateDict[devUid] == ButtonState.None)
                                        {
                                            if (currState == ButtonState.Pressed)
                                            {
                                                LogHelper.Debug($"Button pressed, Triggered 7.1 VSS");
                                                DriverInstance.getInstance().OnHID_PropertyControl(jack);
                                            }
                                        }

                                        // The state is stored per HID uid, so every jack under the
                                        // same device shares one state.
                                        _lastStateDict[devUid] = currState;
                                    }
                                    else if (jack.string50.Contains("CMA181") || jack.string50.Contains("CMA203"))
                                    {
                                        // Same edge detection as above, testing bit 0x01 of byte
                                        // 2.
                                        byte b = csArrDat[2];
                                        ButtonState currState;
                                        if ((b & 0x01) == 0x01)
                                        {
                                            currState = ButtonState.Pressed;
                                        }
                                        else if ((b & 0x01) == 0x00)
                                        {
                                            currState = ButtonState.Released;
                                        }
                                        else
                                        {
                                            currState = ButtonState.None;
                                        }

                                        // 如果檢測到按下按鈕，則打開 7.1 VSS
                                        if (!_lastStateDict.ContainsKey(devUid))
                                        {
                                            _lastStateDict.Add(devUid, ButtonState.None);
                                        }

                                        if (_lastStateDict[devUid] == ButtonState.Released || _lastStateDict[devUid] == ButtonState.None)
                                        {
                                            if (currState == ButtonState.Pressed)
                                            {
                                                LogHelper.Debug($"Button pressed, Triggered 7.1 VSS");
                                                DriverInstance.getInstance().OnHID_PropertyControl(jack);
                                            }
                                        }

                                        _lastStateDict[devUid] = currState;
                                    }
                                } // CmGetHIDDeviceLicense HIDDeviceLicense.SpeakerShifter
                            } // foreach jacks
                        } // if jacks != null
                    } // if arrLen == 5
                } // if csArrDat != nullptr
            } // if datType == CmDataType_Byte
            else
            {
                // Non-byte payloads are logged by type only.
                LogHelper.Debug($"HID Event callback datType: {datType}");
            }
        } // end of HIDEventCallback

        #endregion Callback Related

        #region Static members

        /// <summary>
        /// Window widths chosen by AutoSize according to the number of shown consoles.
        /// </summary>
        private const int FullSize = 1366;
        private const int TripleSize = 1042;
        private const int DualSize = 730;

        /// <summary>
        /// The horizontal step used by AlignConsole and by drag reordering when snapping consoles
        /// into slots.
        /// </summary>
        public readonly int ControlGap = 320;

        /// <summary>
        /// Pending endpoint and property pairs: ProfileChangedDebouncer appends to it and
        /// CheckProfileProperty empties it.
        /// </summary>
        private List<(Guid, string)> propertyChangedList = new List<(Guid, string)>();

        /// <summary>
        /// Rebuilt by RebuildEndpointConsoleList and drawn by RefreshCanvas, both while holding
        /// consoleListLock.
        /// </summary>
        private List<EndpointConsole> epConsoleList = new List<EndpointConsole>();
        private readonly object consoleListLock = new object();

        /// <summary>
        /// The drag snapshot taken in OnEndpointConsoleMoved. It holds the same console objects as
        /// the canvas.
        /// </summary>
        private List<EndpointConsole> tempConsoleList = new List<EndpointConsole>();

        // 忽略的屬性列表
        private static readonly List<string> IgnorePropertyList = new List<string>
        {
            "HeadTracking_OrientationYaw", "HeadTracking_OrientationPitch", "HeadTracking_OrientationRoll",
            "SS_LF_ANGLE", "SS_RF_ANGLE", "SS_LS_ANGLE", "SS_RS_ANGLE", "SS_LB_ANGLE", "SS_RB_ANGLE", "SS_C_ANGLE", "SS_LFE_ANGLE",
            "SS_LF_DIST", "SS_RF_DIST", "SS_LS_DIST", "SS_RS_DIST", "SS_LB_DIST", "SS_RB_DIST", "SS_C_DIST", "SS_LFE_DIST"
        };

        // 使用 HashSet 實現快速查找
        private static readonly HashSet<string> IgnorePropertySet = new HashSet<string>(IgnorePropertyList, StringComparer.Ordinal);

        #endregion Static members
    }
}
