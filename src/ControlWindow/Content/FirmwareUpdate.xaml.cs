/*
 * Lets the user pick a firmware file, compares it with the TX and RX parts of the one connected
 * device, and flashes it through FirmwareUpdateSDK. The constructor picks an IFirmwareAdapter for
 * the chip family and sets the vendor and product IDs. The Loaded handler then initializes the
 * SDK, parses the chosen file and reads the device while the host window stays hidden. The window
 * is shown only if every step succeeds. The update button runs confirmations and adapter checks,
 * then StartFirmwareUpdate calls the SDK on a worker thread with an event callback registered, and
 * EventCallbackDispatcher turns SDK state and progress events into label and progress bar updates;
 * the SDK is deinitialized when the control unloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using Zalrerel;
using static Zalrerel.FirmwareUpdateSDK;
using ElmeZa.UI.Helpers;
namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// FirmwareUpdate.xaml 的互動邏輯
    /// </summary>
    public partial class FirmwareUpdate : UserControl
	{
		/// <summary>
		/// Model identifiers stored as the first item of each ModelMap entry.
		/// </summary>
		public enum ModelType
		{
			CM2206_Zalrerel_Gaming,
			CM2026_PELVIRIO_G9_V2
		}

		/// <summary>
		/// Maps a (vendor ID, product ID) pair, as matched against the driver's device list in the
		/// constructor, to the model, its display name and the two project GUIDs that CM2206Adapter
		/// treats as the dongle (item 3) and headset (item 4) firmware.
		/// </summary>
		private static readonly ReadOnlyDictionary<ValueTuple<int, int>, ValueTuple<ModelType, string, Guid, Guid>> _ModelMap = new ReadOnlyDictionary<ValueTuple<int, int>, ValueTuple<ModelType, string, Guid, Guid>>(new Dictionary<ValueTuple<int, int>, ValueTuple<ModelType, string, Guid, Guid>>
		{
		{
			new ValueTuple<int, int>(3468, 850),
			new ValueTuple<ModelType, string, Guid, Guid>(ModelType.CM2206_Zalrerel_Gaming, "CM2206 Gaming", new Guid("454DB434-ACCF-4965-B912-052C434BE817"), new Guid("377110D3-2DB4-4A7C-BDEA-44439568B2AC"))
		},
		{
			new ValueTuple<int, int>(14391, 24581),
			new ValueTuple<ModelType, string, Guid, Guid>(ModelType.CM2026_PELVIRIO_G9_V2, "PELVIRIO G9 V2", new Guid("2B1E4CD8-7C96-4356-B3C0-EC6274BD2D0B"), new Guid("FD47D1C5-A07D-4618-8574-5B5DC776D35D"))
		}
		});

		/// <summary>
		/// Read-only view of _ModelMap; the ReadOnlyDictionary wrapper gives callers no way to add
		/// or change entries.
		/// </summary>
		public static IReadOnlyDictionary<ValueTuple<int, int>, ValueTuple<ModelType, string, Guid, Guid>> ModelMap
		{
			get
			{
				return FirmwareUpdate._ModelMap;
			}
		}

		/// <summary>
		/// Chooses the adapter and the IDs used later by TryReadDevice. For CM2025 the vendor ID,
		/// product ID and battery threshold come from driver settings; for CM2206 they come from
		/// the first enumerated device whose ID pair is in ModelMap.
		/// </summary>
		public FirmwareUpdate(CmFirmwareIC cmFirmwareIC)
		{
			this.InitializeComponent();
			this.Name = "FirmwareUpdate";
			this.cmFirmwareIC = cmFirmwareIC;

			if (cmFirmwareIC == CmFirmwareIC.CFI_CM2025)
			{
				batteryThreshold = ElmeZa.UI.Driver.DriverInstance.getInstance().LoadBatteryThreshold();
				deviceVid = Driver.DriverInstance.getInstance().LoadFWUpdateVid();
				devicePid = Driver.DriverInstance.getInstance().LoadFWUpdatePid();
				_adapter = new CM2025Adapter();
			}
			else if (cmFirmwareIC == CmFirmwareIC.CFI_CM2206)
			{
				var devices = ElmeZa.UI.Driver.DriverInstance.getInstance().GetDeviceList();
				// The first matching device wins; the break stops the scan, so later devices in
				// the list are not examined.
				foreach (var device in devices)
				{
					int vid = device.usbVendorID;
					int pid = device.usbProductID;
					if (ModelMap.TryGetValue(new ValueTuple<int, int>(vid, pid), out var model))
					{
						string modelName = model.Item2;
						Guid dongleId = model.Item3;
						Guid headsetId = model.Item4;
						deviceVid = vid;
						devicePid = pid;
						_adapter = new CM2206Adapter(modelName, dongleId, headsetId);
						break;
					}
				}
				// With no known device attached the adapter gets empty GUIDs and deviceVid and
				// devicePid stay 0, so TryParseBin can only give such a file FirmwareType 0.
				if (_adapter == null)
				{
					_adapter = new CM2206Adapter("Unknown Device", Guid.Empty, Guid.Empty);
				}
			}
		}

		/// <summary>
		/// Runs the whole set-up before the user sees anything: the host window is hidden first and
		/// shown at the end only when SDK initialization, file selection, parsing and device
		/// reading all succeed; any failure or a cancelled dialog closes it instead.
		/// </summary>
		private void FirmwareUpdate_Loaded(object sender, RoutedEventArgs e)
		{
			bool succeeded = false;
			this.window = Window.GetWindow(this);
			// EnsureHandle creates the native handle even though the window is hidden; that handle
			// is later registered as callback user data and used to filter incoming events.
			this.hWnd = new WindowInteropHelper(this.window).EnsureHandle();
			this.window.Hide();
			CmErr cmErr;
			if (!FirmwareUpdateSDK.Initialize(out cmErr))
			{
				FirmwareUpdate.ShowMsg("Update SDK Failed.", "SDK Error", MessageBoxImage.Hand);
			}
			else
			{
				// Kept in a field so the delegate handed to native code stays reachable for as
				// long as the SDK may call it.
				this.EventCallbackFuncPtr = new CmFuncPtrCallback(this.EventCallbackDispatcher);
				OpenFileDialog openFileDialog = new OpenFileDialog
				{
					InitialDirectory = Environment.CurrentDirectory,
					Filter = this._adapter!.FileDialogFilter
				};
				bool? dialogResult = openFileDialog.ShowDialog();
				// Focus returns to the host window once the dialog closes, whatever its result.
				this.window.Activate();
				this.window.Focus();
				// GetValueOrDefault treats a null result like a cancel, which leaves succeeded
				// false and closes the window.
				if (dialogResult.GetValueOrDefault())
				{
					this.fwFullpath = openFileDialog.FileName;
					string parseError;
					if (!this._adapter.TryParseBin(this.fwFullpath, out this.binFile, out parseError))
					{
						FirmwareUpdate.ShowMsg(parseError ?? "Parse file failed.", "Bin File Error", MessageBoxImage.Hand);
					}
					else
					{
						string deviceError;
						if (!this._adapter.TryReadDevice(this.deviceVid, this.devicePid, out this.deviceGuid, out this.devInfo, out deviceError))
						{
							FirmwareUpdate.ShowMsg(deviceError ?? "Get device info failed.", "Device Error", MessageBoxImage.Exclamation);
						}
						else
						{
							this.UpdateBinLabels(this.binFile);
							this.UpdateDevLabels(this.devInfo);
							this.Button_Update.IsEnabled = true;
							succeeded = true;
						}
					}
				}
			}
			if (!succeeded)
			{
				this.CloseWindow();
				return;
			}
			this.window.Show();
		}

		/// <summary>
		/// Pairs with the Initialize call in the Loaded handler; a failure here is only logged.
		/// </summary>
		private void FirmwareUpdate_UnLoaded(object sender, RoutedEventArgs e)
		{
			CmErr cmErr;
			if (!FirmwareUpdateSDK.Deinitialize(out cmErr))
			{
				LogHelper.Error("FirmwareUpdateSDK Deinitialize Failed!", false);
			}
		}

		/// <summary>
		/// Two confirmations guard the update: the general one, and a second one only when the
		/// file's ProjectID differs from the device part it targets. For example, a file with
		/// FirmwareType 3 is compared with devInfo[1], the part shown as RX; any other type is
		/// compared with devInfo[0].
		/// </summary>
		private void Button_Update_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result = MessageBox.Show("Are you sure you want to update the firmware?", "Update Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result != MessageBoxResult.Yes)
			{
				this.window.Activate();
				this.window.Focus();
				return;
			}
			if (this.binFile.ProjectID != this.devInfo[this._adapter!.DecideUpdateTargetIndex(this.binFile)].ProjectID)
			{
				result = MessageBox.Show("This firmware may not be compatible with this device. Are you sure you want to update?", "Update Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result != MessageBoxResult.Yes)
				{
					this.window.Activate();
					this.window.Focus();
					return;
				}
			}
			string blockingMessage;
			// Adapter checks can still block after both confirmations; the progress display is
			// reset only once they pass.
			if (!this._adapter.PreUpdateChecks(this.binFile, this.deviceGuid, this.batteryThreshold, this.window, out blockingMessage))
			{
				FirmwareUpdate.ShowMsg(blockingMessage ?? "Pre-check failed.", "Warning", MessageBoxImage.Exclamation);
				return;
			}
			this.PgBar.Value = 0.0;
			this.Label_Percentage.Content = "0%";
			this.StartFirmwareUpdate();
		}

		/// <summary>
		/// Builds the SDK event settings on the UI thread through Invoke, which blocks the worker
		/// until it returns. With doReg true it carries the stored callback and the window handle
		/// as user data; with false both are empty, which StartFirmwareUpdate sends after the
		/// update ends.
		/// </summary>
		private FirmwareUpdateSDK.EventSettings CreateEventSettings(bool doReg)
		{
			return base.Dispatcher.Invoke<FirmwareUpdateSDK.EventSettings>(() => new FirmwareUpdateSDK.EventSettings
			{
				Callback = (doReg ? this.EventCallbackFuncPtr : null),
				UserData = (doReg && this.window != null) ? this.hWnd : IntPtr.Zero
			});
		}

		/// <summary>
		/// Runs the update on a thread-pool thread so the UI stays responsive while StartUpdating
		/// blocks. The UI is locked first, the callback is registered only around the StartUpdating
		/// call, and a final dispatcher block hides the warning and reports errors.
		/// </summary>
		private async void StartFirmwareUpdate()
		{
            await Task.Run(delegate ()
            {
                // BeginInvoke queues this lock-out without waiting, so it may run after the SDK
                // calls below have started.
                base.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    this.Button_SelectFile.IsEnabled = false;
                    this.Button_Update.IsEnabled = false;
                    this.Grid_UpdateWarning.Visibility = Visibility.Visible;
                    SubWindow subWindow = this.window as SubWindow;
                    if (subWindow == null)
                    {
                        return;
                    }
                    subWindow.Btn_Close.IsEnabled = false;
                }), Array.Empty<object>());
                CmErr cmErr = CmErr.CE_UpdateError;
                CmErr settingsErr;
                FirmwareUpdateSDK.SetEventSettings(this.CreateEventSettings(true), out settingsErr);
                // cmErr is captured by the closure below, so the final UI block reads the result
                // of this call.
                FirmwareUpdateSDK.StartUpdating(this.deviceGuid, this.fwFullpath, 120000, out cmErr);
                FirmwareUpdateSDK.SetEventSettings(this.CreateEventSettings(false), out settingsErr);
                base.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    this.Grid_UpdateWarning.Visibility = Visibility.Hidden;
                    // Only these two error codes produce a message; any other result, success
                    // included, shows none here, and success is shown by the Finished state
                    // callback instead.
                    if (cmErr == CmErr.CE_UpdateError || cmErr == CmErr.CE_DeviceError)
                    {
                        FirmwareUpdate.ShowMsg("Update Failed! Please check device status and bin file.", "Update Error", MessageBoxImage.Exclamation);
                    }
                    // An update that did not finish gives the buttons back, so the user can close
                    // the window or try again.
                    if (this.Button_Done.Visibility != Visibility.Visible)
                    {
                        this.Button_SelectFile.IsEnabled = true;
                        this.Button_Update.IsEnabled = true;
                        if (this.window is SubWindow subWindow)
                        {
                            subWindow.Btn_Close.IsEnabled = true;
                        }
                    }
                }), Array.Empty<object>());
            });
		}

		/// <summary>
		/// Handles SDK events, which may arrive off the UI thread, so each case marshals its UI
		/// work through BeginInvoke. Events whose user data is zero or not this control's window
		/// handle are ignored, so only events registered through CreateEventSettings(true) reach
		/// the UI; data is converted to a managed array before use.
		/// </summary>
		private void EventCallbackDispatcher(CmCallbackType cbType, Guid reserved, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
		{
			if (!(usrDat != IntPtr.Zero) || !(usrDat == this.hWnd))
			{
				return;
			}
			object csArrDat;
			if (FirmwareUpdateSDK.ToCSWrappedArray(datType, arrLen, arrDat, out csArrDat))
			{
				switch (cbType)
				{
				case CmCallbackType.CCT_FirmwareUpdatingState:
					base.Dispatcher.BeginInvoke(new Action(delegate ()
					{
						// The state's enum name is cut after its first underscore to form a
						// resource key: CFUS_Finished gives Finished and the key
						// Label_UpdatingState_Finished. A name without an underscore stays whole,
						// since IndexOf returns -1 and the substring starts at 0.
						string stateName = ((CmFirmwareUpdatingState[])csArrDat)[0].ToString();
						string stateSuffix = stateName.Substring(stateName.IndexOf('_') + 1);
						try
						{
							this.Label_Status.Content = (string)this.FindResource("Label_UpdatingState_" + stateSuffix);
						}
						catch
						{
							this.Label_Status.Content = stateSuffix;
						}
						// Finished swaps Update for Done; StartFirmwareUpdate's final block then
						// sees Done visible and leaves the update buttons disabled.
						if (((CmFirmwareUpdatingState[])csArrDat)[0] == CmFirmwareUpdatingState.CFUS_Finished)
						{
							this.Button_Update.Visibility = Visibility.Hidden;
							this.Button_Done.Visibility = Visibility.Visible;
							this.Grid_UpdateWarning.Visibility = Visibility.Hidden;
							SubWindow subWindow = this.window as SubWindow;
							if (subWindow == null)
							{
								return;
							}
							subWindow.Btn_Close.IsEnabled = true;
						}
					}), Array.Empty<object>());
					return;
				case CmCallbackType.CCT_FirmwareDataTransmittedRatio:
					base.Dispatcher.BeginInvoke(new Action(delegate ()
					{
						// The SDK reports a fraction: 0.5 puts the bar at 50 and the label at 50%,
						// and the int cast drops decimals, so 42.7 shows 42%.
						this.PgBar.Value = ((float[])csArrDat)[0] * 100f;
						this.Label_Percentage.Content = string.Format("{0}%", (int)this.PgBar.Value);
					}), Array.Empty<object>());
					return;
				default:
					return;
				}
			}
		}

		/// <summary>
		/// Fills the file panel from the parsed file info and the chosen path, queued to the
		/// dispatcher.
		/// </summary>
		private void UpdateBinLabels(FirmwareUpdate.FirmwareInfo bin)
		{
			base.Dispatcher.BeginInvoke(new Action(delegate ()
			{
				this.Label_BinName.Content = new TextBlock
				{
					Text = Path.GetFileName(this.fwFullpath)
				};
				this.Label_BinDeviceName.Content = new TextBlock
				{
					Text = bin.ModelName
				};
				// FirmwareType 3 is labeled RX, 2 TX, and anything else blank.
				this.Label_BinType.Content = ((bin.FirmwareType == 3) ? "RX" : ((bin.FirmwareType == 2) ? "TX" : ""));
				this.Label_BinFwVer.Content = new TextBlock
				{
					Text = bin.FirmwareVersion
				};
			}), Array.Empty<object>());
		}

		/// <summary>
		/// Expects devInfos[0] to be the TX part and devInfos[1] the RX part, which the two-entry
		/// result of a successful TryReadDevice provides.
		/// </summary>
		private void UpdateDevLabels(List<FirmwareUpdate.FirmwareInfo> devInfos)
		{
			base.Dispatcher.BeginInvoke(new Action(delegate ()
			{
				this.Label_DevTxName.Content = new TextBlock
				{
					Text = devInfos[0].ModelName
				};
				this.Label_DevTxFwVer.Content = new TextBlock
				{
					Text = devInfos[0].FirmwareVersion
				};
				// An empty RX name, or an empty or all-zero RX version string, is shown as N/A.
				string rxName = string.IsNullOrEmpty(devInfos[1].ModelName) ? this.notAvailable : devInfos[1].ModelName;
				string rxFwVer;
				if (!string.IsNullOrEmpty(devInfos[1].FirmwareVersion) && !(devInfos[1].FirmwareVersion == "0.0.0.0_0000000000"))
				{
					rxFwVer = devInfos[1].FirmwareVersion;
				}
				else
				{
					rxFwVer = this.notAvailable;
				}
				this.Label_DevRxName.Content = new TextBlock
				{
					Text = rxName
				};
				this.Label_DevRxFwVer.Content = new TextBlock
				{
					Text = rxFwVer
				};
			}), Array.Empty<object>());
		}

		private static void ShowMsg(string text, string caption, MessageBoxImage icon)
		{
			MessageBox.Show(text, caption, MessageBoxButton.OK, icon, MessageBoxResult.OK);
		}

		private void CloseWindow()
		{
			this.window.Close();
		}

		private void Btn_Close_Click(object sender, RoutedEventArgs e)
		{
			this.CloseWindow();
		}

		private void Button_SelectFile_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Reads the battery level off the UI thread and writes it to the console, only when
		/// exactly one device matches the stored IDs.
		/// </summary>
		private async void Button_Test_Click(object sender, RoutedEventArgs e)
		{
            await Task.Run(delegate ()
            {
                Guid[] devices;
                CmErr cmErr;
                if (FirmwareUpdateSDK.GetDevices(this.deviceVid, this.devicePid, out devices, out cmErr) && devices.Length == 1)
                {
                    float batteryLevel;
                    FirmwareUpdateSDK.GetProperty(devices[0], "BatteryLevel", out batteryLevel, out cmErr);
                    Console.WriteLine(string.Format("BatteryLevel: {0}", batteryLevel));
                }
            });
		}

		/// <summary>
		/// Static initializers run in declaration order, so each of these four fields can use the
		/// ones above it; the SDK path is resolved next to the running assembly and its file
		/// version parsed into a Version.
		/// </summary>
		public static readonly string DemoAppPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;

		public static readonly string DemoAppDir = Path.GetDirectoryName(FirmwareUpdate.DemoAppPath);

		public static readonly string FirmwareUpdateSDKPath = Path.Combine(FirmwareUpdate.DemoAppDir, FirmwareUpdateSDK.DLLPath);

		public static readonly Version FirmwareUpdateSDKVersion = new Version(FileVersionInfo.GetVersionInfo(FirmwareUpdate.FirmwareUpdateSDKPath).FileVersion);

		/// <summary>
		/// Host window found in the Loaded handler; null until then.
		/// </summary>
		private System.Windows.Window? window;

		/// <summary>
		/// Full path of the chosen file; passed to StartUpdating and shown by file name only.
		/// </summary>
		private string fwFullpath = string.Empty;

		/// <summary>
		/// SDK identifier of the single connected device, set by TryReadDevice and passed to
		/// StartUpdating and PreUpdateChecks.
		/// </summary>
		private Guid deviceGuid = Guid.Empty;

		private readonly string notAvailable = "N/A";

		/// <summary>
		/// Percent at or below which an RX update is blocked; 30 unless the CM2025 driver setting
		/// replaces it.
		/// </summary>
		private int batteryThreshold = 30;

		/// <summary>
		/// Holds the TX entry at index 0 and the RX entry at index 1 once TryReadDevice succeeds.
		/// </summary>
		private List<FirmwareUpdate.FirmwareInfo> devInfo = new List<FirmwareUpdate.FirmwareInfo>();

		private CmFirmwareIC cmFirmwareIC;

		private FirmwareUpdate.IFirmwareAdapter? _adapter;

		private int deviceVid;

		private int devicePid;

		/// <summary>
		/// Zero until the Loaded handler stores the window handle, which then serves as the
		/// callback user data token.
		/// </summary>
		private IntPtr hWnd = IntPtr.Zero;

		private FirmwareUpdate.FirmwareInfo binFile;

		private CmFuncPtrCallback EventCallbackFuncPtr;

		/// <summary>
		/// Describes either a firmware file or one device part. FirmwareType 2 is shown as TX and 3
		/// as RX; CM2206Adapter gives 0 to a file whose ProjectID matches neither known GUID.
		/// </summary>
		private struct FirmwareInfo
		{
			public int FirmwareType { get; set; }

			public Guid ProjectID { get; set; }

			public string? ModelName { get; set; }

			public string? FirmwareVersion { get; set; }
		}

		/// <summary>
		/// Adapter for the CM2025 family that reads every file and device field from the SDK, using
		/// .bin files.
		/// </summary>
		private class CM2025Adapter : FirmwareUpdate.IFirmwareAdapter
		{

			public CmFirmwareIC Ic
			{
				get
				{
					return CmFirmwareIC.CFI_CM2025;
				}
			}

			public string FileDialogFilter
			{
				get
				{
					return "bin files |*.bin";
				}
			}

			/// <summary>
			/// Reads four properties from the file, stopping at the first one the SDK cannot
			/// supply, and keeps only the first value of each. A file with FirmwareType 0, an empty
			/// ProjectID or an empty version is rejected.
			/// </summary>
			public bool TryParseBin(string path, out FirmwareUpdate.FirmwareInfo bin, out string? error)
			{
				bin = default;
				error = null;
				Guid[] projectIds;
				string[] modelNames;
				string[] firmwareVersions;
				int[] firmwareTypes;
				CmErr cmErr;
				if (!FirmwareUpdateSDK.GetProperty(path, "ProjectID", out projectIds, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "ProjectID missing.";
					return false;
				}
				if (!FirmwareUpdateSDK.GetProperty(path, "ModelName", out modelNames, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "ModelName missing.";
					return false;
				}
				if (!FirmwareUpdateSDK.GetProperty(path, "FirmwareVersion", out firmwareVersions, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "FirmwareVersion missing.";
					return false;
				}
				if (!FirmwareUpdateSDK.GetProperty(path, "FirmwareType", out firmwareTypes, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "FirmwareType missing.";
					return false;
				}
				bin.ProjectID = projectIds[0];
				bin.ModelName = modelNames[0];
				bin.FirmwareVersion = firmwareVersions[0];
				bin.FirmwareType = firmwareTypes[0];
				if (bin.FirmwareType == 0 || bin.ProjectID == Guid.Empty || string.IsNullOrEmpty(bin.FirmwareVersion))
				{
					error = "File format invalid for current device.";
					return false;
				}
				return true;
			}

			/// <summary>
			/// Requires exactly one device for the ID pair, then reads four properties for the TX
			/// and RX parts together, one value per part in that order.
			/// </summary>
			public bool TryReadDevice(int vid, int pid, out Guid deviceGuid, out List<FirmwareUpdate.FirmwareInfo> devInfos, out string? error)
			{
				deviceGuid = Guid.Empty;
				devInfos = new List<FirmwareUpdate.FirmwareInfo>();
				error = null;
				Guid[] devices;
				CmErr cmErr;
				if (!FirmwareUpdateSDK.GetDevices(vid, pid, out devices, out cmErr))
				{
					error = "GetDevices failed.";
					return false;
				}
				if (devices.Length == 0)
				{
					error = "No device detected.";
					return false;
				}
				if (devices.Length > 1)
				{
					error = "Multiple devices detected.";
					return false;
				}
				deviceGuid = devices[0];
				CmFirmwareType[] deviceParts = new CmFirmwareType[]
				{
					CmFirmwareType.CFT_TXDevice,
					CmFirmwareType.CFT_RXDevice
				};
				Guid[] projectIds;
				string[] modelNames;
				string[] firmwareVersions;
				int[] firmwareTypes;
				// Up to three reads are made, stopping early once every array has at least two
				// values. The check after the loop needs exactly two: if the third read still
				// returns one ProjectID the call fails, and three values per array also fail.
				int attempt = 0;
				do
				{
					FirmwareUpdateSDK.GetProperty(deviceGuid, "ProjectID", out projectIds, out cmErr, deviceParts);
					FirmwareUpdateSDK.GetProperty(deviceGuid, "ModelName", out modelNames, out cmErr, deviceParts);
					FirmwareUpdateSDK.GetProperty(deviceGuid, "FirmwareVersion", out firmwareVersions, out cmErr, deviceParts);
					FirmwareUpdateSDK.GetProperty(deviceGuid, "FirmwareType", out firmwareTypes, out cmErr, deviceParts);
					if (projectIds.Length >= 2 && modelNames.Length >= 2 && firmwareVersions.Length >= 2 && firmwareTypes.Length >= 2)
					{
						break;
					}
					attempt = attempt + 1;
				}
				while (attempt < 3);
				if (projectIds.Length != 2 || modelNames.Length != 2 || firmwareVersions.Length != 2 || firmwareTypes.Length != 2)
				{
					error = "Read device properties failed.";
					return false;
				}
				for (int i = 0; i < 2; i++)
				{
					devInfos.Add(new FirmwareUpdate.FirmwareInfo
					{
						FirmwareType = firmwareTypes[i],
						ProjectID = projectIds[i],
						ModelName = modelNames[i],
						FirmwareVersion = firmwareVersions[i]
					});
				}
				return true;
			}

			/// <summary>
			/// Checks the battery only for a FirmwareType 3 (RX) file. BatteryStatus 0 blocks as an
			/// unconnected RX, 1 leads to the level check, and any other status passes without
			/// reading the level.
			/// </summary>
			public bool PreUpdateChecks(FirmwareUpdate.FirmwareInfo binInfo, Guid deviceGuid, int batteryThreshold, System.Windows.Window? window, out string? blockingMessage)
			{
				blockingMessage = null;
				if (binInfo.FirmwareType == 3)
				{
					int batteryStatus;
					CmErr cmErr;
					if (!FirmwareUpdateSDK.GetProperty(deviceGuid, "BatteryStatus", out batteryStatus, out cmErr))
					{
						blockingMessage = "Read BatteryStatus failed.";
						return false;
					}
					if (batteryStatus == 0)
					{
						blockingMessage = "Please check if the RX is connected.";
						return false;
					}
					if (batteryStatus == 1)
					{
						float batteryLevel;
						if (!FirmwareUpdateSDK.GetProperty(deviceGuid, "BatteryLevel", out batteryLevel, out cmErr))
						{
							blockingMessage = "Read BatteryLevel failed.";
							return false;
						}
						// The level fraction is scaled to percent and truncated, and a level equal
						// to the threshold also blocks: with threshold 30, 0.25 gives 25 and
						// blocks, while 0.5 gives 50 and passes.
						if ((int)(batteryLevel * 100.0) <= batteryThreshold)
						{
							blockingMessage = string.Format("Current battery level is below {0}. Please charge above {1} before updating.", batteryThreshold, batteryThreshold);
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Index into devInfo of the part a file targets: 1 (RX) for type 3, otherwise 0 (TX).
			/// </summary>
			public int DecideUpdateTargetIndex(FirmwareUpdate.FirmwareInfo binInfo)
			{
				return (binInfo.FirmwareType == 3) ? 1 : 0;
			}
		}

		/// <summary>
		/// Adapter for the CM2206 family using .fot files, where the file supplies only ProjectID
		/// and version. The model name comes from ModelMap through the constructor, and the type is
		/// inferred by comparing the ProjectID with the dongle and headset GUIDs.
		/// </summary>
		private class CM2206Adapter : FirmwareUpdate.IFirmwareAdapter
		{
			public CM2206Adapter(string modelName, Guid dongle, Guid headset)
			{
				this._modelName = modelName;
				this._guidOtaDongle = dongle;
				this._guidOtaHeadset = headset;
			}

			public CmFirmwareIC Ic
			{
				get
				{
					return CmFirmwareIC.CFI_CM2206;
				}
			}

			public string FileDialogFilter
			{
				get
				{
					return "fot files |*.fot";
				}
			}

			public bool TryParseBin(string path, out FirmwareUpdate.FirmwareInfo bin, out string? error)
			{
				bin = default;
				error = null;
				Guid[] projectIds;
				string[] firmwareVersions;
				CmErr cmErr;
				if (!FirmwareUpdateSDK.GetProperty(path, "ProjectID", out projectIds, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "ProjectID missing.";
					return false;
				}
				if (!FirmwareUpdateSDK.GetProperty(path, "FirmwareVersion", out firmwareVersions, out cmErr, new CmFirmwareIC[] { this.Ic }))
				{
					error = "FirmwareVersion missing.";
					return false;
				}
				// Empty arrays fall back to Guid.Empty and an empty string, which the check below
				// rejects. A ProjectID equal to the dongle GUID gives type 2 (TX), the headset
				// GUID gives 3 (RX), and anything else gives 0, which unlike in CM2025Adapter is
				// not rejected.
				bin.ProjectID = (projectIds.Length != 0) ? projectIds[0] : Guid.Empty;
				bin.ModelName = this._modelName;
				bin.FirmwareVersion = ((firmwareVersions.Length != 0) ? firmwareVersions[0] : "");
				bin.FirmwareType = ((bin.ProjectID == this._guidOtaDongle) ? 2 : ((bin.ProjectID == this._guidOtaHeadset) ? 3 : 0));
				if (bin.ProjectID == Guid.Empty || string.IsNullOrEmpty(bin.FirmwareVersion))
				{
					error = "File format invalid for current device.";
					return false;
				}
				return true;
			}

			/// <summary>
			/// Same device rules and retry as CM2025Adapter.TryReadDevice, but ModelName is not
			/// read from the device; both parts get the adapter's model name.
			/// </summary>
			public bool TryReadDevice(int vid, int pid, out Guid deviceGuid, out List<FirmwareUpdate.FirmwareInfo> devInfos, out string? error)
			{
				deviceGuid = Guid.Empty;
				devInfos = new List<FirmwareUpdate.FirmwareInfo>();
				error = null;
				Guid[] devices;
				CmErr cmErr;
				if (!FirmwareUpdateSDK.GetDevices(vid, pid, out devices, out cmErr))
				{
					error = "GetDevices failed.";
					return false;
				}
				if (devices.Length == 0)
				{
					error = "No device detected.";
					return false;
				}
				if (devices.Length > 1)
				{
					error = "Multiple devices detected.";
					return false;
				}
				deviceGuid = devices[0];
				CmFirmwareType[] deviceParts = new CmFirmwareType[]
				{
					CmFirmwareType.CFT_TXDevice,
					CmFirmwareType.CFT_RXDevice
				};
				Guid[] projectIds;
				string[] firmwareVersions;
				int[] firmwareTypes;
				int attempt = 0;
				do
				{
					FirmwareUpdateSDK.GetProperty(deviceGuid, "ProjectID", out projectIds, out cmErr, deviceParts);
					FirmwareUpdateSDK.GetProperty(deviceGuid, "FirmwareVersion", out firmwareVersions, out cmErr, deviceParts);
					FirmwareUpdateSDK.GetProperty(deviceGuid, "FirmwareType", out firmwareTypes, out cmErr, deviceParts);
					if (projectIds.Length >= 2 && firmwareVersions.Length >= 2 && firmwareTypes.Length >= 2)
					{
						break;
					}
					attempt = attempt + 1;
				}
				while (attempt < 3);
				if (projectIds.Length != 2 || firmwareVersions.Length != 2 || firmwareTypes.Length != 2)
				{
					error = "Read device properties failed.";
					return false;
				}
				for (int i = 0; i < 2; i++)
				{
					devInfos.Add(new FirmwareUpdate.FirmwareInfo
					{
						FirmwareType = firmwareTypes[i],
						ProjectID = projectIds[i],
						ModelName = this._modelName,
						FirmwareVersion = firmwareVersions[i]
					});
				}
				return true;
			}

			/// <summary>
			/// Same battery rules as CM2025Adapter.PreUpdateChecks.
			/// </summary>
			public bool PreUpdateChecks(FirmwareUpdate.FirmwareInfo binInfo, Guid deviceGuid, int batteryThreshold, System.Windows.Window? window, out string? blockingMessage)
			{
				blockingMessage = null;
				if (binInfo.FirmwareType == 3)
				{
					int batteryStatus;
					CmErr cmErr;
					if (!FirmwareUpdateSDK.GetProperty(deviceGuid, "BatteryStatus", out batteryStatus, out cmErr))
					{
						blockingMessage = "Read BatteryStatus failed.";
						return false;
					}
					if (batteryStatus == 0)
					{
						blockingMessage = "Please check if the RX is connected.";
						return false;
					}
					if (batteryStatus == 1)
					{
						float batteryLevel;
						if (!FirmwareUpdateSDK.GetProperty(deviceGuid, "BatteryLevel", out batteryLevel, out cmErr))
						{
							blockingMessage = "Read BatteryLevel failed.";
							return false;
						}
						if ((int)(batteryLevel * 100.0) <= batteryThreshold)
						{
							blockingMessage = string.Format("Current battery level is below {0}. Please charge above {1} before updating.", batteryThreshold, batteryThreshold);
							return false;
						}
					}
				}
				return true;
			}

			public int DecideUpdateTargetIndex(FirmwareUpdate.FirmwareInfo binInfo)
			{
				return (binInfo.FirmwareType == 3) ? 1 : 0;
			}

			private readonly string _modelName;

			private readonly Guid _guidOtaDongle;

			private readonly Guid _guidOtaHeadset;
		}

		/// <summary>
		/// Chip-family behavior the control calls in order: FileDialogFilter, TryParseBin and
		/// TryReadDevice in the Loaded handler, then DecideUpdateTargetIndex and PreUpdateChecks
		/// when Update is clicked. The Try methods and PreUpdateChecks return false with a message,
		/// which the control shows, or a default text when the message is null.
		/// </summary>
		private interface IFirmwareAdapter
		{
			CmFirmwareIC Ic { get; }

			string FileDialogFilter { get; }

			bool TryParseBin(string fwFullpath, out FirmwareUpdate.FirmwareInfo binInfo, out string? error);

			bool TryReadDevice(int vid, int pid, out Guid deviceGuid, out List<FirmwareUpdate.FirmwareInfo> devInfos, out string? error);

			bool PreUpdateChecks(FirmwareUpdate.FirmwareInfo binInfo, Guid deviceGuid, int batteryThreshold, Window? window, out string? blockingMessage);

			int DecideUpdateTargetIndex(FirmwareUpdate.FirmwareInfo binInfo);
		}

	}
}
