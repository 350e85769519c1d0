using static Zalrerel.CmHidra;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ElmeZa.UI.Driver.CmHID;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// HID SDK service wrapper that centralizes ICmHIDSDK initialization, invocation, and disposal.
    /// </summary>
    public sealed class HidSdkService : IDisposable
    {
        /// <summary>
        /// Called lazily, inside the lock, on the first SDK call and again after a Reset or a
        /// failed initialization.
        /// </summary>
        private readonly Func<ICmHIDSDK> _factory;
        private ICmHIDSDK _sdk;
        /// <summary>
        /// Serializes every SDK call, lazy initialization, Reset and Dispose, so only one thread
        /// uses the SDK instance at a time.
        /// </summary>
        private readonly object _sync = new object();
        private bool _disposed;

        /// <summary>
        /// HIDSDK Service
        /// </summary>
        /// <param name="factory">HID SDK factory class (<see cref="CmHIDSDK"/>)</param>
        public HidSdkService(Func<ICmHIDSDK> factory = null)
        {
            // Without a factory, the concrete SDK is created. Tests can pass a factory that
            // returns a substitute.
            _factory = factory ?? (() => new CmHIDSDK());
        }

        /// <summary>
        /// Disables logging for the HID SDK /HID request.
        /// </summary>
        public bool DisableLog()
        {
            return WithSdkBool(s => s.DisableLog(), nameof(DisableLog));
        }

        /// <summary>
        /// Initializes logging for the HID SDK.
        /// </summary>
        /// <param name="logType">Log type (see <see cref="CmLogType"/>).</param>
        /// <param name="logPath">Absolute path to the log file.</param>
        /// <param name="logCallback">Log callback (see <see cref="CmLogCallback"/>).</param>
        /// <param name="usrDat">User data passed to the callback.</param>
        public bool EnableLog(CmLogType logType, string logPath, CmLogCallback logCallback, IntPtr usrDat)
        {
            return WithSdkBool(s => s.EnableLog(logType, logPath, logCallback, usrDat), nameof(EnableLog));
        }

        /// <summary>
        /// Gets the GUIDs of endpoints exposed by the HID driver.
        /// </summary>
        /// <param name="endptUids">Endpoint GUIDs returned by the SDK.</param>
        public bool GetEndpoint(out Guid[] endptUids)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetEndpoint(out Guid[] a);
                return (r, a);
            }, nameof(GetEndpoint), out endptUids);

            // On failure the caller gets an empty array, never null. On success the SDK's array is
            // passed on unchanged.
            if (!ok) endptUids = Array.Empty<Guid>();
            return ok;
        }

        /// <summary>
        /// Gets a property by property string.
        /// </summary>
        /// <param name="endptUid">Endpoint GUID.</param>
        /// <param name="prop">Property string (ElmeZa.UI.Driver.Constant).</param>
        /// <param name="dat">Output property array.</param>
        public bool GetProperty(Guid endptUid, string prop, out int[] dat)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetProperty(endptUid, prop, out int[] a);
                return (r, a);
            }, nameof(GetProperty) + "<int[]>", out dat);

            // Same rule: a failed read yields an empty array.
            if (!ok) dat = Array.Empty<int>();
            return ok;
        }

        /// <summary>
        /// Gets string values by property string.
        /// </summary>
        /// <param name="endptUid">Endpoint GUID.</param>
        /// <param name="prop">Property string (ElmeZa.UI.Driver.Constant).</param>
        /// <param name="dat">Output string array.</param>
        public bool GetProperty(Guid endptUid, string prop, out string[] dat)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetProperty(endptUid, prop, out string[] a);
                return (r, a);
            }, nameof(GetProperty) + "<string[]>", out dat);

            if (!ok) dat = Array.Empty<string>();
            return ok;
        }

        /// <summary>
        /// Gets string values by property string.
        /// </summary>
        /// <param name="endptUid">Endpoint GUID.</param>
        /// <param name="prop">Property string (ElmeZa.UI.Driver.Constant).</param>
        /// <param name="outDat">Output string array.</param>
        /// <param name="inDat">Input data.</param>
        public bool GetProperty(Guid endptUid, string prop, out string[] outDat, params int[] inDat)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetProperty(endptUid, prop, out string[] a, inDat);
                return (r, a);
            }, nameof(GetProperty) + "<string[]>(inDat)", out outDat);

            // inDat is forwarded to the SDK as given. A failed read yields an empty output array.
            if (!ok) outDat = Array.Empty<string>();
            return ok;
        }

        /// <summary>
        /// Reads an HID input report by endpoint GUID.
        /// </summary>
        public bool GetInputReport(Guid endptUid, byte[] inDat, out byte[] outDat)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetInputReport(endptUid, inDat, out byte[] a);
                return (r, a);
            }, nameof(GetInputReport), out outDat);

            if (!ok) outDat = Array.Empty<byte>();
            return ok;
        }

        /// <summary>
        /// Sends an HID output report by endpoint GUID.
        /// </summary>
        public bool SetOutputReport(Guid endptUid, byte[] dat)
        {
            return WithSdkBool(s => s.SetOutputReport(endptUid, dat), nameof(SetOutputReport));
        }

        /// <summary>
        /// Gets an HID feature report by endpoint GUID.
        /// </summary>
        public bool GetFeatureReport(Guid endptUid, byte[] inDat, out byte[] outDat)
        {
            bool ok = WithSdkOut(s =>
            {
                bool r = s.GetFeatureReport(endptUid, inDat, out byte[] a);
                return (r, a);
            }, nameof(GetFeatureReport), out outDat);

            if (!ok) outDat = Array.Empty<byte>();
            return ok;
        }

        /// <summary>
        /// Sends an HID feature report by endpoint GUID.
        /// </summary>
        public bool SetFeatureReport(Guid endptUid, byte[] dat)
        {
            return WithSdkBool(s => s.SetFeatureReport(endptUid, dat), nameof(SetFeatureReport));
        }

        /// <summary>
        /// Writes raw HID data to the endpoint.
        /// </summary>
        public bool Write(Guid endptUid, byte[] dat)
        {
            return WithSdkBool(s => s.Write(endptUid, dat), nameof(Write));
        }

        /// <summary>
        /// Registers a callback for an HID event type on an endpoint.
        /// </summary>
        public bool RegisterEvent(Guid endptUid, CmEventType evtType, CmEventCallback evtCallback, IntPtr usrDat)
        {
            return WithSdkBool(s => s.RegisterEvent(endptUid, evtType, evtCallback, usrDat), nameof(RegisterEvent));
        }

        /// <summary>
        /// Deregisters a callback for an HID event type on an endpoint.
        /// </summary>
        public bool DeregisterEvent(Guid endptUid, CmEventType evtType)
        {
            return WithSdkBool(s => s.DeregisterEvent(endptUid, evtType), nameof(DeregisterEvent));
        }

        /// <summary>
        /// Converts an SDK byte array pointer into a managed array when the SDK reports a success status.
        /// </summary>
        public bool ToCsWrapArray(CmDataType2 cmDatType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            // SDK sets csArrDat even on failure, so capture separately
            object converted = null;
            bool ok = WithSdkBool(s => s.ToCsWrapArray(cmDatType, arrLen, arrDat, out converted), nameof(ToCsWrapArray));
            csArrDat = ok ? converted : null;
            return ok;
        }

        /// <summary>
        /// Releases the current SDK instance and invokes Deinitialize on it.
        /// </summary>
        public bool Reset()
        {
            lock (_sync)
            {
                if (_disposed) return false;
                // With no instance created yet there is nothing to deinitialize, so this counts as
                // success. The next SDK call initializes a fresh instance.
                if (_sdk == null) return true;

                // If Deinitialize fails or throws, _sdk is kept, so later calls keep using the
                // same instance.
                return Deinitialize_NoLock();
            }
        }

        /// <summary>
        /// Releases the current SDK instance and invokes Deinitialize on it.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls return at once. After disposal every wrapper logs and returns
            // false instead of touching the SDK.
            lock (_sync)
            {
                if (_disposed) return;
                try
                {
                    if (_sdk != null)
                    {
                        if (!_sdk.Deinitialize())
                        {
                            LogHelper.Error($"cmHIDSDK Deinitialize Failed. (Dispose)");
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Error($"cmHIDSDK exception in Dispose: {e}");
                }
                finally
                {
                    // Runs even when Deinitialize fails or throws, so the service always ends
                    // disposed with no instance.
                    _sdk = null;
                    _disposed = true;
                }
            }
        }

        private bool WithSdkBool(Func<ICmHIDSDK, bool> action, string actionName)
        {
            lock (_sync)
            {
                // This check comes before initialization, so a disposed service never recreates
                // the SDK.
                if (_disposed)
                {
                    LogHelper.Error($"HidSdkService is disposed. ({actionName})");
                    return false;
                }

                // On a first call or after a Reset, this creates and initializes the SDK. If that
                // fails, the action is never run.
                if (!EnsureInitialized_NoLock(actionName))
                    return false;

                // SDK exceptions are logged and turned into false, so callers only ever see a
                // bool.
                try
                {
                    bool result = action(_sdk);
                    if (!result)
                    {
                        LogHelper.Error($"cmHIDSDK {actionName} Failed.");
                    }
                    return result;
                }
                catch (Exception e)
                {
                    LogHelper.Error($"cmHIDSDK exception in {actionName}: {e}");
                    return false;
                }
            }
        }

        private bool WithSdkOut<T>(Func<ICmHIDSDK, (bool ok, T value)> action, string actionName, out T value)
        {
            // Assigned before any early return, so the out value is default on every failure path.
            value = default;

            lock (_sync)
            {
                if (_disposed)
                {
                    LogHelper.Error($"HidSdkService is disposed. ({actionName})");
                    return false;
                }

                if (!EnsureInitialized_NoLock(actionName))
                    return false;

                try
                {
                    var (ok, v) = action(_sdk);
                    if (!ok)
                    {
                        LogHelper.Error($"cmHIDSDK {actionName} Failed.");
                        return false;
                    }

                    // value is only set after the SDK reports success. Data from a failed call is
                    // discarded.
                    value = v;
                    return true;
                }
                catch (Exception e)
                {
                    LogHelper.Error($"cmHIDSDK exception in {actionName}: {e}");
                    return false;
                }
            }
        }

        private bool EnsureInitialized_NoLock(string caller)
        {
            if (_sdk != null) return true;

            try
            {
                // _sdk is assigned before Initialize so it can be called on the instance. Every
                // failure path below resets it to null, so the next call retries with a new
                // instance.
                _sdk = _factory();
                if (_sdk == null)
                {
                    LogHelper.Error($"cmHIDSDK factory returned null. ({caller})");
                    return false;
                }

                if (!_sdk.Initialize())
                {
                    LogHelper.Error($"cmHIDSDK Initialize Failed. ({caller})");
                    _sdk = null;
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogHelper.Error($"cmHIDSDK exception in Initialize (caller={caller}): {e}");
                _sdk = null;
                return false;
            }
        }

        private bool Deinitialize_NoLock()
        {
            try
            {
                // Called only from Reset, which has already checked that _sdk is not null.
                if (!_sdk.Deinitialize())
                {
                    LogHelper.Error($"cmHIDSDK Deinitialize Failed.");
                    return false;
                }
                
                // Cleared only after a successful Deinitialize.
                _sdk = null;

                return true;
            }
            catch (Exception e)
            {
                LogHelper.Error($"cmHIDSDK exception in Deinitialize: {e}");
                return false;
            }
        }
    }
}
