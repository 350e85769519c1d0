/*
 * Wraps an ICmVelvoniaSDK instance in a lock-guarded facade whose public methods return a bool
 * instead of throwing. Each SDK call goes through WithSdkBool or WithSdkOut. These take the shared
 * lock, refuse work after Dispose, and create and initialize the SDK through the factory on first
 * use. They then run a lambda that returns the SDK's success flag, any output and its CmErr as a
 * tuple. Failures and exceptions are logged through LogHelper and become false, with outputs set
 * to empty or default values. Reset drops the current instance so the next call builds a new one,
 * while Dispose ends the service permanently.
 */
using System;
using static Zalrerel.VelvoniaSDK;
using ElmeZa.UI.Driver.CmVelvonia;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver
{
    public sealed class VelvoniaSdkService : IDisposable
    {
        /// <summary>
        /// Called whenever no live SDK instance exists: on the first call, after a successful
        /// Reset, and after a failed Initialize. All three leave _sdk null.
        /// </summary>
        private readonly Func<ICmVelvoniaSDK> _factory;
        /// <summary>
        /// Null until EnsureInitialized_NoLock succeeds, and again after a successful Reset or any
        /// Dispose; it is only read or written while _sync is held.
        /// </summary>
        private ICmVelvoniaSDK? _sdk;
        /// <summary>
        /// Set only by Dispose and never cleared, so neither Reset nor lazy initialization can
        /// revive a disposed service.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Guards _sdk and _disposed; every SDK call made through this service, including
        /// initialization, runs under this lock, so concurrent callers are serialized.
        /// </summary>
        private readonly object _sync = new();

        /// <summary>
        /// Construction does not touch the SDK; the factory runs only when the first call that
        /// needs the SDK arrives.
        /// </summary>
        public VelvoniaSdkService(Func<ICmVelvoniaSDK>? factory = null)
        {
            // A null factory argument selects the built-in CmVelvoniaSDK.
            _factory = factory ?? (() => new CmVelvoniaSDK());
        }

        // ----------------------------
        // Velvonia LogSettings helpers
        // ----------------------------

        public bool GetLogSettings(out LogSettings logSettings)
        {
            // The lambda packs the SDK's out parameters into a tuple so WithSdkOut can run it
            // under the lock; the returned CmErr reaches only the log and is discarded here.
            if (!WithSdkOut(sdk => (sdk.GetLogSettings(out var ls, out var cmErr), ls, cmErr), "GetLogSettings", out logSettings, out var err))
            {
                // The null-forgiving default means logSettings must not be used when the method
                // returns false.
                logSettings = default!;
                return false;
            }
            return true;
        }

        public bool SetLogSettings(LogSettings logSettings)
        {
            // False can mean the SDK rejected the settings, the service is disposed, or
            // initialization failed; the specific CmErr appears only in the log.
            return WithSdkBool(sdk => (sdk.SetLogSettings(logSettings, out var cmErr), cmErr), "SetLogSettings", out var err);
        }

        // ----------------------------
        // Velvonia License helpers
        // ----------------------------

        public bool GetLicenseSettings(out Guid[] licenses)
        {
            if (!WithSdkOut(sdk => (sdk.GetLicenseSettings(out var lics, out var cmErr), lics, cmErr), "GetLicenseSettings", out licenses, out var err))
            {
                // On failure the caller gets an empty array rather than null, so the result can be
                // enumerated without a null check.
                licenses = Array.Empty<Guid>();
                return false;
            }
            return true;
        }

        public bool ActivateLicense(Guid license)
        {
            // A license the SDK rejects produces a logged CmErr and false, not an exception;
            // DeactivateLicense below behaves the same way.
            return WithSdkBool(sdk => (sdk.ActivateLicense(license, out var cmErr), cmErr), "ActivateLicense", out var err);
        }

        public bool DeactivateLicense(Guid license)
        {
            return WithSdkBool(sdk => (sdk.DeactivateLicense(license, out var cmErr), cmErr), "DeactivateLicense", out var err);
        }


        public bool GetEventSettings(out EventSettings evtSettings)
        {
            if (!WithSdkOut(sdk => (sdk.GetEventSettings(out var ev, out var cmErr), ev, cmErr), "GetEventSettings", out evtSettings, out var err))
            {
                evtSettings = default;
                return false;
            }
            return true;
        }

        public bool SetEventSettings(EventSettings evtSettings)
        {
            return WithSdkBool(sdk => (sdk.SetEventSettings(evtSettings, out var cmErr), cmErr), "SetEventSettings", out var err);
        }

        // ----------------------------
        // Endpoint helpers (Get/Set)
        // ----------------------------

        public bool GetAudioEndpoints(out Guid[] audEndptUids)
        {
            // A successful call passes through whatever array the SDK produced; only the failure
            // path substitutes an empty array.
            if (!WithSdkOut(sdk => (sdk.GetAudioEndpoints(out var endpoints, out var cmErr), endpoints, cmErr), "GetAudioEndpoints", out audEndptUids, out var err))
            {
                audEndptUids = Array.Empty<Guid>();
                return false;
            }
            return true;
        }

        // ---- GET property overload set ----

        public bool GetProperty(Guid audEndpt, string prop, out string value)
        {
            // Each typed overload selects the SDK overload by the type of its out variable.
            // actionName carries that type so log lines tell them apart; for example, a failed int
            // read logs "cmVelvoniaSDK GetProperty<int> Failed. CmErr=…".
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out string v, out var cmErr), v, cmErr), "GetProperty<string>", out value, out var err))
            {
                // Failure yields string.Empty, never null.
                value = string.Empty;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out int value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int v, out var cmErr), v, cmErr), "GetProperty<int>", out value, out var err))
            {
                value = default;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out Guid value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out Guid v, out var cmErr), v, cmErr), "GetProperty<Guid>", out value, out var err))
            {
                value = Guid.Empty;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out AudioFormat value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out AudioFormat v, out var cmErr), v, cmErr), "GetProperty<AudioFormat>", out value, out var err))
            {
                value = default;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out RangeFloat value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out RangeFloat v, out var cmErr), v, cmErr), "GetProperty<RangeFloat>", out value, out var err))
            {
                value = default;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out VigilanceMode value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out VigilanceMode v, out var cmErr), v, cmErr), "GetProperty<VigilanceMode>", out value, out var err))
            {
                value = default;
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out int[] value)
        {
            // Array-typed reads fall back to a cached empty array of the element type on failure,
            // matching the other array overloads below.
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int[] v, out var cmErr), v, cmErr), "GetProperty<int[]>", out value, out var err))
            {
                value = Array.Empty<int>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out string[] value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out string[] v, out var cmErr), v, cmErr), "GetProperty<string[]>", out value, out var err))
            {
                value = Array.Empty<string>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out CmLicenseCategory[] value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out CmLicenseCategory[] v, out var cmErr), v, cmErr), "GetProperty<CmLicenseCategory[]>", out value, out var err))
            {
                value = Array.Empty<CmLicenseCategory>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out ProcessInfo[] value)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out ProcessInfo[] v, out var cmErr), v, cmErr), "GetProperty<ProcessInfo[]>", out value, out var err))
            {
                value = Array.Empty<ProcessInfo>();
                return false;
            }
            return true;
        }

        // With extra input dat (params)
        public bool GetProperty(Guid audEndpt, string prop, out int[] outDat, params int[] inDat)
        {
            // inDat is forwarded to the SDK as extra query input. When the caller passes no
            // extras, C# supplies an empty array rather than null.
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int[] v, out var cmErr, inDat), v, cmErr), "GetProperty<int[]>(inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<int>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out int[] outDat, params string[] inDat)
        {
            // Overload resolution picks by the params element type. GetProperty(id, prop, out
            // int[] r, "a") binds here, while GetProperty(id, prop, out int[] r, 1) binds to the
            // int overload above.
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int[] v, out var cmErr, inDat), v, cmErr), "GetProperty<int[]>(string inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<int>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out float[] outDat, params int[] inDat)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out float[] v, out var cmErr, inDat), v, cmErr), "GetProperty<float[]>(inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<float>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out string[] outDat, params string[] inDat)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out string[] v, out var cmErr, inDat), v, cmErr), "GetProperty<string[]>(string inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<string>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out int[] outDat, params CmDefaultRole[] inDat)
        {
            // The CmDefaultRole values are query input only; the result still comes back as int
            // data.
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int[] v, out var cmErr, inDat), v, cmErr), "GetProperty<int[]>(CmDefaultRole inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<int>();
                return false;
            }
            return true;
        }

        public bool GetProperty(Guid audEndpt, string prop, out int[] outDat, params AudioFormat[] inDat)
        {
            if (!WithSdkOut(sdk => (sdk.GetProperty(audEndpt, prop, out int[] v, out var cmErr, inDat), v, cmErr), "GetProperty<int[]>(AudioFormat inDat)", out outDat, out var err))
            {
                outDat = Array.Empty<int>();
                return false;
            }
            return true;
        }

        // ---- SET property overload set ----

        public bool SetProperty(Guid audEndpt, string prop, string value)
        {
            // Set overloads only report success or failure. Whether prop accepts the given value
            // type is decided inside the SDK, and a rejection or exception shows up as false plus
            // a log entry.
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<string>", out var err);
        }

        public bool SetProperty(Guid audEndpt, string prop, int value)
        {
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<int>", out var err);
        }

        public bool SetProperty(Guid audEndpt, string prop, CmDefaultRole value)
        {
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<CmDefaultRole>", out var err);
        }

        public bool SetProperty(Guid audEndpt, string prop, AudioFormat value)
        {
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<AudioFormat>", out var err);
        }

        public bool SetProperty(Guid audEndpt, string prop, ChannelVolume value)
        {
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<ChannelVolume>", out var err);
        }

        public bool SetProperty(Guid audEndpt, string prop, VigilanceMode value)
        {
            return WithSdkBool(sdk => (sdk.SetProperty(audEndpt, prop, value, out var cmErr), cmErr), "SetProperty<VigilanceMode>", out var err);
        }


        // ---- Audio play helpers ----

        public bool StopAudio(Guid audEndpt)
        {
            return WithSdkBool(sdk => (sdk.StopAudio(audEndpt, out var cmErr), cmErr), "StopAudio", out var err);
        }

        public bool PlayAudio(Guid audEndpt, string filePath, uint activeDevChannel, bool looping)
        {
            // filePath, channel and looping flag pass to the SDK unchanged; nothing here checks
            // the file, so a bad path is reported only through the SDK's result.
            return WithSdkBool(sdk => (sdk.PlayAudio(audEndpt, filePath, activeDevChannel, looping, out var cmErr), cmErr), "PlayAudio", out var err);
        }

        // ---- Data conversion helper ----

        public bool ToCSWrappedArray(CmDataType cmDatType, int arrLen, IntPtr arrDat, out object? csArrDat)
        {
            // A lambda cannot capture an out parameter, so the SDK writes into this local, which
            // is copied to csArrDat once the wrapper returns.
            object? converted = null;
            bool ok = WithSdkBool(sdk => (sdk.ToCSWrappedArray(cmDatType, arrLen, arrDat, out converted, out var cmErr), cmErr), "ToCSWrappedArray", out var err);
            // On failure any value the SDK may have written is dropped, so csArrDat is null
            // whenever the method returns false.
            csArrDat = ok ? converted : null;
            return ok;
        }

        // ============================================================
        // Lifecycle
        // ============================================================
        public bool Reset()
        {
            // Taking the same lock as the SDK calls prevents Reset from deinitializing an instance
            // while another thread is using it.
            lock (_sync)
            {
                // A disposed service reports false. A service that was never initialized, or was
                // already reset, counts as reset and reports true.
                if (_disposed) return false;
                if (_sdk == null) return true;
                // On success _sdk becomes null and the next call rebuilds it through the factory.
                // If Deinitialize fails or throws, the same instance is kept, and later calls use
                // it without calling Initialize again.
                return Deinitialize_NoLock();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Repeated Dispose calls return here, so Deinitialize runs at most once.
                if (_disposed) return;
                try
                {
                    if (_sdk != null)
                    {
                        // Unlike in Reset, a failed Deinitialize is only logged here, and disposal
                        // continues regardless.
                        if (!_sdk.Deinitialize(out var cmErr))
                        {
                            LogHelper.Error($"cmVelvoniaSDK Deinitialize Failed. (Dispose) CmErr={cmErr}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmVelvoniaSDK exception in Dispose: {ex}");
                }
                finally
                {
                    // Runs even when Deinitialize fails or throws, so the service always ends up
                    // disposed and every later call is refused.
                    _sdk = null;
                    _disposed = true;
                }
            }
        }

        // ============================================================
        // Common internals
        // ============================================================
        private bool WithSdkBool(Func<ICmVelvoniaSDK, (bool ok, CmErr cmErr)> action, string actionName, out CmErr cmErr)
        {
            // Preset so the disposed early return still carries an error code.
            cmErr = CmErr.CE_UnknownError;

            lock (_sync)
            {
                if (_disposed)
                {
                    LogHelper.Error("VelvoniaSdkService is disposed. (" + actionName + ")");
                    return false;
                }

                // If _sdk already exists, this sets cmErr to CE_OK, which the action's result then
                // overwrites. If initialization fails, cmErr keeps the Initialize code, or
                // CE_UnknownError for a null factory result or an exception.
                if (!EnsureInitialized_NoLock(actionName, out cmErr))
                    return false;

                try
                {
                    // _sdk is non-null here because EnsureInitialized_NoLock just returned true
                    // under the same lock.
                    var (ok, err) = action(_sdk!);
                    cmErr = err;

                    if (!ok)
                        LogHelper.Error($"cmVelvoniaSDK {actionName} Failed. CmErr={cmErr}");

                    // A true flag is returned with whatever CmErr the SDK reported, and nothing is
                    // logged.
                    return ok;
                }
                catch (Exception ex)
                {
                    // Exceptions from the SDK or the lambda are logged in full and mapped to
                    // CE_UnknownError. _sdk stays in place, so the next call reuses the same
                    // instance.
                    LogHelper.Error($"cmVelvoniaSDK exception in {actionName}: {ex}");
                    cmErr = CmErr.CE_UnknownError;
                    return false;
                }
            }
        }

        private bool WithSdkOut<T>(
            Func<ICmVelvoniaSDK, (bool ok, T value, CmErr cmErr)> action,
            string actionName,
            out T value,
            out CmErr cmErr)
        {
            // Starting at default keeps value defined on every false return; each public wrapper
            // then replaces it with its own fallback.
            value = default!;
            cmErr = CmErr.CE_UnknownError;

            lock (_sync)
            {
                if (_disposed)
                {
                    LogHelper.Error("VelvoniaSdkService is disposed. (" + actionName + ")");
                    return false;
                }

                if (!EnsureInitialized_NoLock(actionName, out cmErr))
                    return false;

                try
                {
                    var (ok, v, err) = action(_sdk!);
                    // On failure v is discarded, so anything the SDK wrote alongside a false flag
                    // never reaches the caller.
                    if (!ok)
                    {
                        cmErr = err;
                        LogHelper.Error($"cmVelvoniaSDK {actionName} Failed. CmErr={cmErr}");
                        return false;
                    }

                    cmErr = err;
                    value = v;
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmVelvoniaSDK exception in {actionName}: {ex}");
                    cmErr = CmErr.CE_UnknownError;
                    return false;
                }
            }
        }

        private bool EnsureInitialized_NoLock(string caller, out CmErr cmErr)
        {
            cmErr = CmErr.CE_OK;

            // An existing instance is reused as is; Initialize runs only when a new instance is
            // created.
            if (_sdk != null) return true;

            try
            {
                // Assigned before Initialize so the failure paths below can clear it. A factory
                // that throws lands in the catch, which also leaves _sdk null.
                _sdk = _factory();
                if (_sdk == null)
                {
                    LogHelper.Error("cmVelvoniaSDK factory returned null. (" + caller + ")");
                    cmErr = CmErr.CE_UnknownError;
                    return false;
                }

                // Initialize writes cmErr directly, so its code is what the calling wrapper
                // reports on failure.
                if (!_sdk.Initialize(out cmErr))
                {
                    LogHelper.Error($"cmVelvoniaSDK Initialize Failed. ({caller}) CmErr={cmErr}");
                    // Clearing _sdk makes the next call create a fresh instance through the
                    // factory and try Initialize again.
                    _sdk = null;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"cmVelvoniaSDK exception in Initialize (caller={caller}): {ex}");
                _sdk = null;
                cmErr = CmErr.CE_UnknownError;
                return false;
            }
        }

        /// <summary>
        /// The caller must hold _sync and have checked that _sdk is non-null; Reset does both
        /// before calling.
        /// </summary>
        private bool Deinitialize_NoLock()
        {
            try
            {
                if (!_sdk!.Deinitialize(out var cmErr))
                {
                    LogHelper.Error($"cmVelvoniaSDK Deinitialize Failed. CmErr={cmErr}");
                    return false;
                }
                // _sdk is cleared only after a successful Deinitialize.
                _sdk = null;
                return true;
            }
            catch (Exception ex)
            {
                // An exception also leaves _sdk set, and Reset reports false.
                LogHelper.Error($"cmVelvoniaSDK exception in Deinitialize: {ex}");
                return false;
            }
        }
    }
}
