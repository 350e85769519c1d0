/*
 * Keeps the main window's view of audio endpoints in step with events from the audio and HID SDKs.
 * Per-event handler slots are filled at load time, and the dispatcher in the other part of the
 * class invokes them on the UI thread. Bursts of device-state, default-device and effect-property
 * events go through one-shot 500 ms timers, so each burst ends in a single refresh or profile
 * check. RebuildEndpointConsoleList turns the driver's device list, plus the saved order and
 * visibility, into epConsoleList under consoleListLock. RefreshCanvas then lays the visible
 * consoles out left to right and resizes the window. Dragging first takes a snapshot with
 * OnEndpointConsoleMoved; OnEndpointConsoleOrderChanged then swaps order values with a neighbour
 * and saves the new order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Zalrerel.VelvoniaSDK;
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

namespace ElmeZa.UI
{
    public partial class MainWindow : Window
    {
        #region Function Pointers

            #region Params
            /// <summary>
            /// Handler shapes, one per SDK callback type. Where an event carries a payload, the
            /// dispatcher passes the first element of the converted data array: the device state,
            /// the effect property name or the foreground process info.
            /// </summary>
            public delegate void FuncPtrDeviceState(Guid audEndptUID, CmDeviceState state);
            public delegate void FuncPtrDefaultDevice(Guid audEndptUID);
            public delegate void FuncPtrDefaultFormat(Guid audEndptUID);
            public delegate void FuncPtrDeviceVolume(Guid audEndptUID);
            public delegate void FuncPtrEffectValue(Guid audEndptUID, string prop);
            public delegate void FuncPtrAudioSession(Guid audEndptUID);
            public delegate void FuncPtrForegroundProcessInfo(ProcessInfo info);
            public delegate void FuncPtrPlaybackEnded(Guid audEndptUID);
            #endregion Params

            /// <summary>
            /// One slot per event kind. Registering replaces the previous handler instead of adding
            /// to it, and a null slot makes the dispatcher skip that event through ?.Invoke.
            /// </summary>
            private FuncPtrDeviceState FnPtrDevState = null;
            private FuncPtrDefaultDevice FnPtrDefaultDev = null;
            private FuncPtrDefaultFormat FnPtrDefaultFmt = null;
            private FuncPtrDeviceVolume FnPtrDevVol = null;
            private FuncPtrEffectValue FnPtrEffectVal = null;
            private FuncPtrAudioSession FnPtrAudSes = null;
            private FuncPtrForegroundProcessInfo FnPtrForegndInfo = null;
            private FuncPtrPlaybackEnded FnPtrPlaybackEnded = null;
            /// <summary>
            /// Assigned once in the constructor and handed to the SDK by CreateEventSettings(true).
            /// Keeping it in a field means one delegate object is used for registration and stays
            /// referenced by the window.
            /// </summary>
            private readonly CmFuncPtrCallback EventCallbackFuncPtr;
            /// <summary>
            /// Created lazily and set back to null when they fire. Every restart within 500 ms
            /// pushes the elapsed event further out, so a burst of calls ends in one refresh on a
            /// thread-pool thread.
            /// </summary>
            private System.Timers.Timer deviceChangedDebouncer;
            private System.Timers.Timer defaultDeviceDebouncer;
            private System.Timers.Timer profileChangedDebouncer;

        #endregion Function Pointers

        #region HID Function Pointers

            #region HID Params

            /// <summary>
            /// Compared against the first byte (the report ID) of byte arrays received in
            /// HIDEventCallback.
            /// </summary>
            const byte reportID_VelvoniaHID = 0xED;
            const byte reportID_XSH = 0x02;

            /// <summary>
            /// Reports that start with htReportID are split further by their second byte into
            /// command, coordinate and battery kinds.
            /// </summary>
            const byte htReportID = 0x55;           //(85)
            const byte htCommandID = 0x6F;          // (111)
            const byte htBatteryID = 0x65;          // (101)

            /// <summary>
            /// Either coordinate kind only stamps the driver's lastHIDTime; the coordinate bytes
            /// themselves are not read here.
            /// </summary>
            const byte htCoordinateQ4 = 0x87;       // (135)
            const byte htCoordinateRAW = 0x88;      // (136)

            /// <summary>
            /// Last seen button state per HID device uid, so a toggle fires only on a change into
            /// Pressed. InitCM108ButtonState clears it on every device-list rebuild.
            /// </summary>
            private Dictionary<Guid, ButtonState> _lastStateDict;
            /// <summary>
            /// None is the starting state for a device seen for the first time. Both None and
            /// Released count as "not held" when a press is detected.
            /// </summary>
            private enum ButtonState
            {
                None = 0,
                Pressed = 1,
                Released = 2
            }

            #endregion HID Params

        #endregion HID Function Pointers

        /// <summary>
        /// The modal sub window that is open, or null. OpenSubWindow sets it and clears it once
        /// ShowDialog returns; the refresh, close and language helpers read it.
        /// </summary>
        private SubWindow subWindow;

        #region UI Function Pointers
        /// <summary>
        /// Hooks that the content of an open sub window can register so SDK events refresh it.
        /// There is one handler each, replaced on every register call.
        /// </summary>
        public delegate void FuncPtrRefresh();
        public delegate void FuncPtrRefreshEffect(string prop);
        private FuncPtrRefresh FnPtrRefresh = null;
        private FuncPtrRefreshEffect FnPtrRefreshEffect = null;

        public void RegisterEventRefresh(FuncPtrRefresh fnPtr)
        {
            // Replaces any earlier handler. RefreshSubWindow() calls it later through the
            // dispatcher.
            FnPtrRefresh = fnPtr.Invoke;
        }

        public void UnregisterEventRefresh()
        {
            FnPtrRefresh = null;
        }

        public void RegisterEventRefreshEffect(FuncPtrRefreshEffect fnPtr)
        {
            // Receives the effect property name queued by RefreshSubWindow(string).
            FnPtrRefreshEffect = fnPtr.Invoke;
        }

        public void UnregisterEventRefreshEffect()
        {
            FnPtrRefreshEffect = null;
        }
        #endregion UI Function Pointers

        #region Audio Endpoint Control Methods
        /// <summary>
        /// Created in the constructor. It is passed to the SDK as user data so
        /// EventCallbackDispatcher can find this window again, and it is also used to register and
        /// unregister hotkeys.
        /// </summary>
        IntPtr hWnd = IntPtr.Zero;
        /// <summary>
        /// Set by the -s launch argument; Window_Loaded hides the window after setup when it is
        /// true.
        /// </summary>
        bool isSilent = false;
        /// <summary>
        /// Created only when LoadHotKey returns true, so it stays null otherwise, and
        /// Window_Closing checks for that.
        /// </summary>
        RegisterHotKeyHelper registerHotKeyHelper;
        /// <summary>
        /// Stays null until Window_Loaded creates it.
        /// </summary>
        private SystemTray _systemTray;
        /// <summary>
        /// Both services are taken from the DriverInstance singleton in the constructor.
        /// </summary>
        private readonly VelvoniaSdkService _velvoniaSdkService;
        private readonly HidSdkService _hidSdkService;
        #endregion

        #region Open SubWindow
        /// <summary>
        /// Shows the given content in a modal SubWindow placed over the centre of the application's
        /// main window, and returns only after that window closes.
        /// </summary>
        public void OpenSubWindow(UserControl userControl)
        {
            subWindow = new SubWindow(userControl, true);

            // Calculate the position for the new window to be at the center of the main window
            var mainWindow = System.Windows.Application.Current.MainWindow;
            // Example: a main window at Left 100 and Width 1366 with a 600-wide sub window gives
            // left = 100 + (1366 - 600) / 2 = 483.
            var left = mainWindow.Left + (mainWindow.Width - subWindow.Width) / 2;
            var top = mainWindow.Top + (mainWindow.Height - subWindow.Height) / 2;

            // Ensure the new window stays within the screen bounds
            var workArea = SystemParameters.WorkArea;
            // The left and top edges are clamped first, then the right and bottom edges. Example:
            // in a 1920-wide work area, left 1500 with width 600 overruns to 2100, so left becomes
            // 1920 - 600 = 1320.
            if (left < workArea.Left)
                left = workArea.Left;
            if (top < workArea.Top)
                top = workArea.Top;
            if (left + subWindow.Width > workArea.Right)
                left = workArea.Right - subWindow.Width;
            if (top + subWindow.Height > workArea.Bottom)
                top = workArea.Bottom - subWindow.Height;

            subWindow.Left = left;
            subWindow.Top = top;
            // Owner = this keeps the dialog above the main window.
            subWindow.Owner = this;
            // ShowDialog blocks here until the sub window closes, so the lines after it run on
            // close.
            subWindow.ShowDialog();
            // Once cleared, the refresh and close helpers see no sub window.
            subWindow = null;

            // Gives focus back to the main window after the dialog closes.
            Activate();
            this.Focus();
        }

        /// <summary>
        /// InvokeAsync queues the registered refresh on the UI thread and returns without waiting.
        /// Callers running on thread-pool tasks therefore do not block on the UI.
        /// </summary>
        private void RefreshSubWindow()
        {
            // 不能用Task，否則內容會消失
            this.Dispatcher.InvokeAsync(() => { FnPtrRefresh?.Invoke(); });
        }

        /// <summary>
        /// Same as the overload above, but passes the effect property name to the registered effect
        /// handler.
        /// </summary>
        private void RefreshSubWindow(string prop)
        {
            // 不能用Task，否則內容會消失
            this.Dispatcher.InvokeAsync(() => { FnPtrRefreshEffect?.Invoke(prop); });
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It closes the open sub window only when the window
        /// itself reports that it needs closing, and does nothing when no sub window is open.
        /// </summary>
        private void CloseSubWindowOnDeviceChange()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (subWindow != null)
                {
                    if (subWindow.IsNeedToClosed())
                    {
                        subWindow.Close();
                    }
                }
            });
        }
        #endregion

        #region System Tray
        /// <summary>
        /// 更新 tray 要顯示或隱藏
        /// </summary>
        public void RefreshSystemTray()
        {
            // Acts only when HideAppWhenNoDeviceDetected is 1. With any other value, the tray
            // stays as Window_Loaded set it.
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 1) {
                if (DriverInstance.getInstance().IsAnyZalreRelDevice())
                {
                    _systemTray.ShowTray(true);
                }
                else
                {
                    // Only a window in the Normal state is hidden; a minimized window is left as
                    // it is while the tray icon is removed.
                    if (WindowState == WindowState.Normal)
                    {
                        this.Hide();
                    }

                    _systemTray.ShowTray(false);
                }
            }
        }

        /// <summary>
        /// 透過 Starup Launch Argument 呼叫時，檢查是否現有 Tray 則喚醒應用程式視窗
        /// </summary>
        public void WakeUpBySingleInstance()
        {
            // Reached through App.OnSingleInstanceWakeUp, which the constructor subscribes to. In
            // hide-when-no-device mode, the window is restored only if a device is present;
            // otherwise the call does nothing.
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 1)
            {
                if (DriverInstance.getInstance().IsAnyZalreRelDevice())
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        WindowState = WindowState.Normal;
                        Show();
                        Activate();
                    });
                }
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    WindowState = WindowState.Normal;
                    Show();
                    Activate();
                });
            }

        }
        #endregion

        #region Profile Control

        /// <summary>
        /// Redraws the global profile button from the driver's profile state.
        /// </summary>
        public void RefreshProfileButton()
        {
            Button_Profile.Refresh();
        }

        public void RefreshLang()
        {
            // Only consoles currently on the canvas, that is the shown ones, get the new language;
            // the snapshot from ToList is iterated.
            this.Dispatcher.Invoke(() =>
            {
                foreach (EndpointConsole epConsole in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    epConsole.RefreshLang();
                }

                if (subWindow != null)
                {
                    subWindow.RefreshLang();
                }
            });
        }

        #endregion Profile Control

        #region Battery Info Control
        /// <summary>
        /// Stores the values in the driver first, then redraws the battery display of every canvas
        /// console whose HeadTrackingHIDGuid equals the HID uid. HIDEventCallback passes bytes 2
        /// and 3 of a battery report.
        /// </summary>
        private void UpdateBatteryInfoFromDevice(Guid uid, int percentage, int charging)
        {
            DriverInstance.getInstance().UpdateBatteryInfo(uid, percentage, charging);

            this.Dispatcher.Invoke(() =>
            {
                foreach (EndpointConsole epConsole in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList().FindAll(x => x.devInfo.HeadTrackingHIDGuid == uid))
                {
                    epConsole.RefreshPanelBattery();
                }
            });
        }
        #endregion Battery Info Control

        #region Endpoint Console Control

        /// <summary>
        /// Rebuilds epConsoleList with new console objects from the driver's device list under
        /// consoleListLock; it does not touch the canvas, which is RefreshCanvas's job. With no
        /// saved order, devices keep list order, and a device is shown if it, or another device
        /// with the same usbDeviceInstanceID, has more than one license category. With a saved
        /// order, known devices take their saved index, new devices are appended, and visibility
        /// comes from the saved show state.
        /// </summary>
        private void RebuildEndpointConsoleList()
        {
            // 獲取 consoleListLock 鎖，以確保在修改 epConsoleList 時不會出現競爭條件
            lock (consoleListLock)
            {
                // First-run example: two devices share one usbDeviceInstanceID and only the second
                // has two license categories. Both are shown, because the first inherits
                // visibility from its sibling. Both choices and the new order are then saved.
                epConsoleList.Clear();

                // 從 DriverInstance 獲取設備列表
                var deviceList = DriverInstance.getInstance().GetDeviceList();
                // 從 DriverInstance 加載所有順序
                var order = DriverInstance.getInstance().LoadAllOrder();
                // 如果加載的順序為空
                if (order.Count == 0)
                {
                    // 遍歷設備列表
                    for (int i = 0; i < deviceList.Count(); i++)
                    {
                        // 創建一個新的 EndpointConsole 並將設備作為參數傳遞
                        EndpointConsole epConsole = new EndpointConsole(deviceList[i]);
                        // 設置 UI 上的順序為當前迭代
                        epConsole.orderInCanvas = i;
                        // 如果設備有多個許可類別
                        if (deviceList[i].licenseCategoryList.Count > 1)
                        {
                            // 在 UI 上顯示該設備
                            epConsole.isShow = true;
                        }
                        else
                        {
                            // 獲取當前設備的 USB 設備實例 ID
                            string usbDeviceInstanceID = deviceList[i].usbDeviceInstanceID;
                            // 遍歷設備列表
                            for (int j = 0; j < deviceList.Count(); j++)
                            {
                                // 如果迭代中的設備與當前設備不同
                                if (j != i)
                                {
                                    // 如果當前迭代中的設備的 USB 設備實例 ID 與當前設備相同
                                    if (deviceList[j].usbDeviceInstanceID.Equals(usbDeviceInstanceID))
                                    {
                                        // 如果當前迭代中的設備具有多個許可類別
                                        if (deviceList[j].licenseCategoryList.Count > 1)
                                        {
                                            // 在 UI 上顯示該設備
                                            epConsole.isShow = true;
                                            // 跳出內部循環
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // 將該設備在 UI 上的顯示屬性保存到 DriverInstance
                        DriverInstance.getInstance().SaveEndpointShow(deviceList[i].instanceID, epConsole.isShow);
                        // 將設備添加到 UI 設備列表
                        epConsoleList.Add(epConsole);
                        // 將當前設備的實例 ID 添加到所有順序中
                        order.Add(deviceList[i].instanceID);
                    }
                    // 將所有順序保存到 DriverInstance
                    DriverInstance.getInstance().SaveAllOrder(order);
                }
                else
                {
                    // 遍歷設備列表
                    for (int i = 0; i < deviceList.Count; i++)
                    {
                        // 創建一個新的 EndpointConsole 並將設備作為參數傳遞
                        EndpointConsole epConsole = new EndpointConsole(deviceList[i]);
                        // 檢查列表中是否包含設備實例的 ID
                        if (!order.Contains(deviceList[i].instanceID))
                        {
                            // 設置 UI 上的設備顯示順序為列表的元素數量
                            epConsole.orderInCanvas = order.Count;
                            // 將設備實例的 ID 添加到列表中
                            order.Add(deviceList[i].instanceID);
                        }
                        else
                        {
                            // 遍歷設備列表
                            epConsole.orderInCanvas = order.FindIndex(x => x.Equals(deviceList[i].instanceID));
                        }

                        // A value of -1 means nothing is saved for this device yet. In that case a
                        // default is computed and saved; 0 means hidden, and any other value means
                        // shown.
                        int showState = DriverInstance.getInstance().LoadEndpointShow(deviceList[i].instanceID);
                        if (showState == -1)
                        {
                            // This default looks only at the device's own license categories,
                            // unlike the first-run path, which also checks siblings that share the
                            // USB instance ID.
                            if (deviceList[i].licenseCategoryList.Count > 1)
                            {
                                epConsole.isShow = true;
                            }
                            else
                            {
                                epConsole.isShow = false;
                            }
                            DriverInstance.getInstance().SaveEndpointShow(epConsole.devInfo.instanceID, epConsole.isShow);
                        }
                        else if (showState == 0)
                        {
                            epConsole.isShow = false;
                        }
                        else
                        {
                            epConsole.isShow = true;
                        }

                        epConsoleList.Add(epConsole);
                    }

                    // Saves the order with any newly appended IDs. Example: saved [A, B] with
                    // devices B and C gives B index 1, appends C at index 2, and saves [A, B, C].
                    // A keeps its slot even though it is absent.
                    DriverInstance.getInstance().SaveAllOrder(order);

                    // Sorting by orderInCanvas puts the list in saved order. Indices of absent
                    // devices leave gaps, but the relative order holds.
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                }
            }
        }

        /// <summary>
        /// The whole body runs synchronously on the UI thread. It empties the canvas, re-sorts
        /// epConsoleList, then places each shown console at the running width, advancing by the
        /// console's Width plus 10. Example: three shown consoles 310 wide land at x 0, 320 and
        /// 640, and the canvas ends 960 wide.
        /// </summary>
        public void RefreshCanvas()
        {
            this.Dispatcher.Invoke(() =>
            {
                EndpointControlCanvas.Children.Clear();
                // Resetting to 0 leaves the canvas with no width when no console is shown.
                EndpointControlCanvas.Width = 0;

                // 鎖定 consoleListLock，以確保在修改 epConsoleList 時不會出現競爭條件
                lock (consoleListLock)
                {
                    int sortedCanvasWidth = 0;

                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();

                    for (int i = 0; i < epConsoleList.Count; i++)
                    {
                        if (epConsoleList[i].isShow)
                        {
                            // 設置 UI 上的設備顯示順序為當前迭代
                            Canvas.SetLeft(epConsoleList[i], sortedCanvasWidth);
                            Canvas.SetTop(epConsoleList[i], 0);
                            EndpointControlCanvas.Children.Add(epConsoleList[i]);
                            // Hidden consoles add nothing, so shown ones close up with no gap.
                            sortedCanvasWidth += (int)epConsoleList[i].Width + 10;

                            EndpointControlCanvas.Width = sortedCanvasWidth;
                        }
                    }
                }

                // 自動調整大小
                AutoSize();
            });
        } // RefreshCanvas


        /// <summary>
        /// Finds the console by audio endpoint uid in epConsoleList, saves its visibility under its
        /// instanceID (which RebuildEndpointConsoleList reads back as the show state), and redraws
        /// the canvas.
        /// </summary>
        public void ShowDevice(bool isShow, Guid audEndptUID)
        {
            EndpointConsole epConsole = epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
            epConsole.isShow = isShow;
            DriverInstance.getInstance().SaveEndpointShow(epConsole.devInfo.instanceID, epConsole.isShow);
            RefreshCanvas();
        }

        /// <summary>
        /// Snaps the consoles on the canvas to i * ControlGap, in orderInCanvas order, regardless
        /// of their actual widths. Example: orders 0, 1 and 2 end at x 0, 320 and 640.
        /// </summary>
        public void AlignConsole()
        {
            List<EndpointConsole> list = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            list = list.OrderBy(child => child.orderInCanvas).ToList();

            for (int i = 0; i < list.Count; i++)
            {
                Canvas.SetLeft(list[i], i * ControlGap);
            }
        }

        // 當拖拽開始時保存當前編號，並根據當前編號重置次數
        public void OnEndpointConsoleMoved()
        {
            // Replaces the drag snapshot with the canvas children sorted by their Left positions.
            // OnEndpointConsoleOrderChanged treats neighbours in this list as the ones to swap
            // with, so the snapshot must be taken before order changes arrive in a drag.
            tempConsoleList.Clear();

            // 將 DevicePanelCanvas 轉換為 EndpointConsole 列表
            tempConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();

            // 基於子元素的左邊位置對列表進行排序
            tempConsoleList = tempConsoleList.OrderBy(child => Canvas.GetLeft(child)).ToList();
        }

        /// <summary>
        /// Called while a console is dragged. When the dragged console's Left passes its
        /// neighbour's Left, the two consoles swap orderInCanvas values, the others snap to fixed
        /// slots, and the order is saved. A console not in the snapshot is ignored.
        /// </summary>
        public void OnEndpointConsoleOrderChanged(EndpointConsole epConsole, double movedPixel)
        {
            if (tempConsoleList.Contains(epConsole))
            {
                EndpointConsole nowConsole = tempConsoleList.Find(x => x == epConsole);

                // 獲取當前元素在列表中的索引
                int index = tempConsoleList.FindIndex(x => x == epConsole);

                bool change = false;

                // A single console has no neighbour to swap with.
                if (tempConsoleList.Count == 1)
                {
                    return;
                }

                // 如果當前元素是列表的第一個元素
                if (index == 0)
                {
                    // The first console can only move right, so only a positive movedPixel is
                    // considered.
                    if (movedPixel > 0)
                    {
                        if (Canvas.GetLeft(nowConsole) > Canvas.GetLeft(tempConsoleList[index + 1]))
                        {
                            // Swap example: the dragged console has order 0 and its right
                            // neighbour has order 1; afterwards the dragged console has 1 and the
                            // neighbour has 0.
                            int now = nowConsole.orderInCanvas;

                            nowConsole.orderInCanvas = tempConsoleList[index + 1].orderInCanvas;

                            tempConsoleList[index + 1].orderInCanvas = now;

                            change = true;
                        }
                    }
                }
                // 如果當前元素是列表的最後一個元素
                else if (index == tempConsoleList.Count - 1)
                {
                    // The last console can only move left, so only a negative movedPixel is
                    // considered.
                    if (movedPixel < 0)
                    {
                        if (Canvas.GetLeft(tempConsoleList[index - 1]) > Canvas.GetLeft(nowConsole))
                        {
                            int now = nowConsole.orderInCanvas;

                            nowConsole.orderInCanvas = tempConsoleList[index - 1].orderInCanvas;

                            tempConsoleList[index - 1].orderInCanvas = now;

                            change = true;
                        }
                    }
                }
                // 如果當前元素既不是第一個也不是最後一個元素
                else
                {
                    // 檢查當前元素是否在下一個元素之後
                    if (Canvas.GetLeft(nowConsole) > Canvas.GetLeft(tempConsoleList[index + 1]))
                    {
                        // A middle console ignores the sign of movedPixel and checks the right
                        // neighbour before the left one, so at most one swap happens per call.
                        int now = nowConsole.orderInCanvas;

                        nowConsole.orderInCanvas = tempConsoleList[index + 1].orderInCanvas;

                        tempConsoleList[index + 1].orderInCanvas = now;

                        change = true;
                    }
                    // 檢查當前元素是否在前一個元素之前
                    else if (Canvas.GetLeft(tempConsoleList[index - 1]) > Canvas.GetLeft(nowConsole))
                    {
                        int now = nowConsole.orderInCanvas;

                        nowConsole.orderInCanvas = tempConsoleList[index - 1].orderInCanvas;

                        tempConsoleList[index - 1].orderInCanvas = now;

                        change = true;
                    }
                }

                if (change)
                {
                    // Re-sorting by the new orders keeps snapshot indices in step with the order,
                    // so the next call in the same drag compares against the right neighbours.
                    tempConsoleList = tempConsoleList.OrderBy(child => child.orderInCanvas).ToList();

                    for (int i = 0; i < tempConsoleList.Count; i++)
                    {
                        // The dragged console is skipped so it stays under the pointer, while the
                        // others snap to i * ControlGap.
                        if (tempConsoleList[i] != nowConsole)
                        {
                            Canvas.SetLeft(tempConsoleList[i], i * ControlGap);
                        }
                    }

                    // The snapshot holds the same console objects as epConsoleList, so the swapped
                    // orders are seen here. Each console writes its instanceID into the saved list
                    // at its order index, and indices beyond the saved list are skipped. Example:
                    // saved [A, B] with A and B swapped gives [B, A].
                    List<string> order = DriverInstance.getInstance().LoadAllOrder();

                    foreach (EndpointConsole listedConsole in epConsoleList)
                    {
                        if (listedConsole.orderInCanvas < order.Count)
                        {
                            order[listedConsole.orderInCanvas] = listedConsole.devInfo.instanceID;
                        }
                    }

                    DriverInstance.getInstance().SaveAllOrder(order);
                }
            }
        }

        public EndpointConsole GetEndpointConsole(Guid audEndptUID)
        {
            // List.Find returns null when no console has this endpoint uid; hidden consoles are
            // included.
            return epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
        }
        #endregion Endpoint Console Control

        #region UI Events
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides the window; the tray's CloseWindowRequested handler is what calls
            // Close.
            this.Hide();
        }

        private void Btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Grid_Main_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 點擊並拖動視窗
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove moves the borderless window with the mouse while the left button is
                // held.
                DragMove();
            }
        }

        private void Btn_AddDevice_Click(object sender, RoutedEventArgs e)
        {
            EndpointList endpointList = new EndpointList();
            OpenSubWindow(endpointList);
        }

        private void Btn_Info_Click(object sender, RoutedEventArgs e)
        {
            ControlWindow.Content.Information informationControl = new ControlWindow.Content.Information();
            OpenSubWindow(informationControl);
        }

        public void Button_GlobalProfile_Click(object sender, RoutedEventArgs e)
        {
            // Opening the popup raises ProfilePopup_Opened, which refreshes its content.
            ProfilePopup.IsOpen = true;
        }

        private void Button_AutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            ControlWindow.Content.AutoSwitch.AutoSwitchControl autoSwitchControl = new ControlWindow.Content.AutoSwitch.AutoSwitchControl();
            OpenSubWindow(autoSwitchControl);
        }

        private void ProfilePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace();
            // Refreshes the popup content only when its child is a ProfilePopupControl.
            if (this.ProfilePopup.Child is ProfilePopupControl profilePopupControl)
            {
                profilePopupControl.Refresh();
            }
        }

        private void ProfilePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }

        private void Btn_Test_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Event Callback
        /// <summary>
        /// Reached from the device-change debounce timer, so it runs on a thread-pool thread. It
        /// blocks for 100 ms, then performs the full rebuild synchronously on the UI thread.
        /// </summary>
        private void AudioEndpointRemovalArrivalCallback()
        {
            Task.Delay(100).Wait();

            this.Dispatcher.Invoke(() =>
            {
                // The steps run in a fixed order: the console list is built from the refreshed
                // driver list, the canvas draws from that console list, and the tray check asks
                // the driver whether any device is present.
                DriverInstance.getInstance().RebuildAllDeviceList();
                InitCM108ButtonState();
                RebuildEndpointConsoleList();
                RefreshCanvas();
                RefreshSubWindow();
                RefreshSystemTray();
            });
        }

        private void CheckProfileAutoSwitch(ProcessInfo info)
        {
            LogHelper.Trace();
            // Matches the foreground process path against each auto-switch entry by exact,
            // case-sensitive string equality, and takes the first match.
            AutoSwitchTemplate autoSwitchTemplate = DriverInstance.getInstance().AutoSwitchCollection.Find(x => x.appPath == info.FilePath);

            if (autoSwitchTemplate != null)
            {
                LogHelper.Debug($"FilePath Matched, Auto Switch.");
                DriverInstance.getInstance().ProfileChanged(autoSwitchTemplate.bindingProfileName);
                RefreshProfileButton();
            }
        }

        /// <summary>
        /// Example: calls at 0, 200 and 400 ms each restart the 500 ms interval, so RefreshDevice
        /// runs once, at about 900 ms.
        /// </summary>
        private void DeviceChangedDebouncer()
        {
            if (deviceChangedDebouncer == null)
            {
                deviceChangedDebouncer = new System.Timers.Timer(500);
                // Elapsed runs on a thread-pool thread because no synchronizing object is set.
                deviceChangedDebouncer.Elapsed += (s, e) => RefreshDevice();
                deviceChangedDebouncer.AutoReset = false; // Trigger only once per start
            }

            // Stop followed by Start restarts the full interval.
            deviceChangedDebouncer.Stop();
            deviceChangedDebouncer.Start();
        }

        /// <summary>
        /// Setting the field to null makes the next device event create a fresh timer.
        /// </summary>
        private void RefreshDevice()
        {
            deviceChangedDebouncer?.Stop();
            deviceChangedDebouncer = null;
            AudioEndpointRemovalArrivalCallback();
        }


        /// <summary>
        /// Same debounce pattern as DeviceChangedDebouncer, but ending in RefreshDefaultDeviceIcon.
        /// </summary>
        private void DefaultDeviceDebouncer()
        {
            if (defaultDeviceDebouncer == null)
            {
                defaultDeviceDebouncer = new System.Timers.Timer(500);
                defaultDeviceDebouncer.Elapsed += (s, e) => RefreshDefaultDevice();
                defaultDeviceDebouncer.AutoReset = false; // Trigger only once per start
            }

            defaultDeviceDebouncer.Stop();
            defaultDeviceDebouncer.Start();
        }

        private void RefreshDefaultDevice()
        {
            defaultDeviceDebouncer?.Stop();
            defaultDeviceDebouncer = null;
            RefreshDefaultDeviceIcon();
        }

        /// <summary>
        /// Collects every changed endpoint and property pair during the quiet period; only the
        /// timer's restart is debounced, not the collection.
        /// </summary>
        private void ProfileChangedDebouncer(Guid audEndptUID, string propertyName)
        {
            if (profileChangedDebouncer == null)
            {
                profileChangedDebouncer = new System.Timers.Timer(500);
                profileChangedDebouncer.Elapsed += (s, e) => CheckProfileProperty();
                profileChangedDebouncer.AutoReset = false; // Trigger only once per start
            }

            propertyChangedList.Add((audEndptUID, propertyName));

            profileChangedDebouncer.Stop();

            profileChangedDebouncer.Start();
        }

        /// <summary>
        /// Checks the pending pairs in arrival order and stops at the first one the driver reports
        /// as a profile change. Example: if the second of three pairs reports a change, the profile
        /// button refreshes once and the third pair is not checked. The list is emptied in every
        /// case.
        /// </summary>
        private void CheckProfileProperty()
        {
            LogHelper.Trace();
            profileChangedDebouncer?.Stop();
            profileChangedDebouncer = null;
            LogHelper.Debug($"propertyChangedList Count: {propertyChangedList.Count}");
            foreach ((Guid, string) property in propertyChangedList)
            {
                LogHelper.Debug($"Check Property Name: {property.Item2}");
                if (DriverInstance.getInstance().CheckProfileChanged(property.Item1, property.Item2))
                {
                    RefreshProfileButton();
                    propertyChangedList.Clear();
                    break;
                }
            }
            propertyChangedList.Clear();

        }

        /// <summary>
        /// 主視窗如果先啟動會偵測不到 default device
        /// </summary>
        private void RefreshDefaultDeviceIcon()
        {
            // Queues the sub window refresh asynchronously first, then synchronously updates the
            // jack icons of the consoles on the canvas.
            RefreshSubWindow();

            this.Dispatcher.Invoke(() =>
            {
                foreach (EndpointConsole epConsole in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    // 更新 DefaultRender 和 DefaultCapture的 Icon
                    epConsole.RefreshPanelJackInformation();
                }
            });
        }

        // Partial Refresh
        private void RefreshEndpointControl(Guid audEndptUID, CmCallbackType eventID = CmCallbackType.CCT_Unknown)
        {
            // Does nothing when the canvas is empty. Only the volume and audio-session event types
            // are handled; any other type, including the default CCT_Unknown, leaves the consoles
            // unchanged.
            Dispatcher.Invoke(() =>
            {
                if (EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList().Count == 0)
                {
                    return;
                }

                if (eventID == CmCallbackType.CCT_DeviceVolume)
                {
                    // The lookup searches epConsoleList, so a hidden console is refreshed too; an
                    // unknown endpoint is skipped.
                    EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
                    if (epConsole != null)
                    {
                        epConsole.RefreshPanelMute();
                        epConsole.RefreshPanelVolume();
                    }
                }
                // Refresh Audio Session
                else if (eventID == CmCallbackType.CCT_AudioSession)
                {
                    EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
                    if (epConsole != null)
                    {
                        epConsole.RefreshPanelSession();
                    }
                }   
            });
        }

        private void RefreshEndpointControl(Guid audEndptUID, string propName)
        {
            // Passes the property name to the matching console, hidden ones included; does nothing
            // when no console has this endpoint uid.
            EndpointConsole epConsole = GetEndpointConsole(audEndptUID);
            if (epConsole != null)
            {
                epConsole.RefreshPanelEffect(propName);
            }
        }

        #endregion
    } // end of MainWindow
}
