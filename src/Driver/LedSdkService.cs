/*
 * Serializes all calls to an ICmLEDSDK instance behind one lock, creating and initializing the
 * instance lazily on first use with a vendor ID read from a delegate and parsed as hex. Every
 * device operation goes through WithSdkBool or WithSdkOut, which refuse work after Dispose, ensure
 * initialization, run the SDK call, log failures or exceptions, and report them as false. Methods
 * with array out-parameters replace the value with an empty array when the call fails. Reset
 * deinitializes and drops the instance, so the next call reads the VID again and calls the factory
 * for a new one; Dispose does the same and then blocks all further calls.
 */
using System;
using ElmeZa.UI.Driver.CmLED;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// cmLEDSDK.dll と直接通信する
    /// </summary>
    public sealed class LedSdkService : IDisposable
    {
        /// <summary>
        /// Called each time initialization is needed, so a VID that changes between calls is picked
        /// up after Reset drops the instance.
        /// </summary>
        private readonly Func<string> _getVidHex;
        /// <summary>
        /// Invoked whenever _sdk is null at the start of an operation; the default constructs a new
        /// CmLEDSDK each time.
        /// </summary>
        private readonly Func<ICmLEDSDK> _factory;

        /// <summary>
        /// Outside the lock this is either null or an instance whose Initialize returned true,
        /// because failed initializations set it back to null before releasing the lock.
        /// </summary>
        private ICmLEDSDK _sdk;
        /// <summary>
        /// Once set, every operation and Reset return false, and it is never cleared.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Guards _sdk and _disposed, so initialization, SDK calls and teardown never overlap
        /// across threads.
        /// </summary>
        private readonly object _sync = new object();

        public LedSdkService(Func<string> getVidHex, Func<ICmLEDSDK> factory = null)
        {
            _getVidHex = getVidHex ?? throw new ArgumentNullException(nameof(getVidHex));
            _factory = factory ?? (() => new CmLEDSDK());
        }

        public bool GetDevice(out Guid[] devUid)
        {
            // The lambda packs the SDK's bool and out value into a tuple, because an out parameter
            // cannot be assigned from inside a lambda.
            var result = WithSdkOut(
                sdk => { var ok = sdk.GetDevice(out var uids); return (ok, uids); },
                nameof(GetDevice),
                out devUid
            );
            // On failure WithSdkOut leaves null, so this swaps in an empty array and callers can
            // iterate without a null check.
            if (!result) devUid = Array.Empty<Guid>();
            return result;
        }

        public bool GetProperty(Guid devUid, string prop, out int[] dat)
        {
            var result = WithSdkOut(
                sdk => { var ok = sdk.GetProperty(devUid, prop, out int[] values); return (ok, values); },
                "GetProperty<int[]>",
                out dat
            );

            if (!result) dat = Array.Empty<int>();
            return result;
        }

        public bool GetProperty(Guid devUid, string prop, out string[] dat)
        {
            var result = WithSdkOut(
                sdk =>
                {
                    var ok = sdk.GetProperty(devUid, prop, out string[] values);
                    return (ok, values);
                },
                "GetProperty<string[]>",
                out dat
            );

            if (!result) dat = Array.Empty<string>();
            return result;
        }

        /// <summary>
        /// inDat is forwarded unchanged to the SDK as extra input for the property query.
        /// </summary>
        public bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat)
        {
            var result = WithSdkOut(
                sdk =>
                {
                    var ok = sdk.GetProperty(devUid, prop, out string[] values, inDat);
                    return (ok, values);
                },
                "GetProperty<string[]>(inDat)",
                out outDat
            );

            if (!result) outDat = Array.Empty<string>();
            return result;
        }

        /// <summary>
        /// Calls that return only a bool use WithSdkBool, so disposal, lazy initialization and
        /// logging behave as for the out-parameter methods.
        /// </summary>
        public bool DisableLed(Guid devUid)
            => WithSdkBool(sdk => sdk.DisableLed(devUid), nameof(DisableLed));

        public bool EnableLedSolidColorMode(Guid devUid, System.Windows.Media.Color color)
            => WithSdkBool(sdk => sdk.EnableLedSolidColorMode(devUid, color), nameof(EnableLedSolidColorMode));

        public bool EnableLedSequentialMode(Guid devUid, int dwellTime, System.Windows.Media.Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedSequentialMode(devUid, dwellTime, colors), nameof(EnableLedSequentialMode));

        public bool EnableLedZigzagMode(Guid devUid, int dwellTime, System.Windows.Media.Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedZigzagMode(devUid, dwellTime, colors), nameof(EnableLedZigzagMode));

        public bool EnableLedAudioReactiveMode(Guid devUid, System.Windows.Media.Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedAudioReactiveMode(devUid, colors), nameof(EnableLedAudioReactiveMode));

        public bool GetLedColorLerp(System.Windows.Media.Color color1, System.Windows.Media.Color color2, out System.Windows.Media.Color[] colors)
        {
            var result = WithSdkOut(
                sdk => { var ok = sdk.GetLedColorLerp(color1, color2, out var outColors); return (ok, outColors); },
                nameof(GetLedColorLerp),
                out colors
            );
            if (!result) colors = Array.Empty<System.Windows.Media.Color>();
            return result;
        }

        /// <summary>
        /// Returns false when disposed or when Deinitialize fails or throws; in those cases _sdk is
        /// kept and the next operation reuses it without reinitializing.
        /// </summary>
        public bool Reset()
        {
            lock (_sync)
            {
                if (_disposed) return false;
                if (_sdk == null) return true; // 未初期化はOK

                // Deinitialize して null に戻す
                return Deinitialize_NoLock();
            }
        }

        /// <summary>
        /// Unlike Reset, the instance is dropped and the service marked disposed even if
        /// Deinitialize returns false or throws; later calls return at once.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed) return;
                try
                {
                    if (_sdk != null && !_sdk.Deinitialize())
                    {
                        LogHelper.Error($"cmLEDSDK Deinitialize Failed. (Dispose)");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in Dispose: {ex}");
                }
                finally
                {
                    // cmLEDSDK 側ではインスタンスを必ず取り直す
                    _sdk = null;
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// If initialization fails, the action is never run and the failure is logged by
        /// EnsureInitialized_NoLock, not here.
        /// </summary>
        private bool WithSdkBool(Func<ICmLEDSDK, bool> action, string actionName)
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    LogHelper.Error($"LedSdkService is disposed. ({actionName})");
                    return false;
                }

                if (!EnsureInitialized_NoLock(actionName))
                    return false;

                try
                {
                    // The SDK's result is passed through unchanged; false is only logged, and _sdk
                    // stays in place for the next call.
                    var ok = action(_sdk);
                    if (!ok)
                        LogHelper.Error($"cmLEDSDK {actionName} Failed.");

                    return ok;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in {actionName}: {ex}");
                    return false;
                }
            }
        }

        private bool WithSdkOut<T>(Func<ICmLEDSDK, (bool ok, T value)> action, string actionName, out T value)
        {
            // Assigned first so every early return leaves the out value defined; for arrays this
            // is null, which the public wrappers replace.
            value = default(T);

            lock (_sync)
            {
                if (_disposed)
                {
                    LogHelper.Error($"LedSdkService is disposed. ({actionName})");
                    return false;
                }

                if (!EnsureInitialized_NoLock(actionName))
                    return false;

                try
                {
                    // Only a successful call publishes v, so a partial value from a failed call
                    // never reaches the caller.
                    var (ok, v) = action(_sdk);
                    if (!ok)
                    {
                        LogHelper.Error($"cmLEDSDK {actionName} Failed.");
                        return false;
                    }

                    value = v;
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in {actionName}: {ex}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Caller must hold _sync. Returns true at once when an instance exists; otherwise reads,
        /// trims and parses the VID, creates the SDK and initializes it.
        /// </summary>
        private bool EnsureInitialized_NoLock(string caller)
        {
            if (_sdk != null) return true;

            string vidHex = null;
            try
            {
                vidHex = _getVidHex();
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Get VID failed in {caller}: {ex}");
                return false;
            }

            if (string.IsNullOrWhiteSpace(vidHex))
            {
                LogHelper.Error($"LEDControlDevice_VID is empty. ({caller})");
                return false;
            }

            // Example: " 0x1A " trims to "0x1A", loses the prefix to "1A", and parses to 26.
            vidHex = vidHex.Trim();
            if (vidHex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                vidHex = vidHex.Substring(2);

            int vid;
            // HexNumber does not accept a 0x prefix, so it is stripped above; more than eight hex
            // digits fail, and 80000000 to FFFFFFFF parse as negative values.
            if (!int.TryParse(vidHex, System.Globalization.NumberStyles.HexNumber,
                              System.Globalization.CultureInfo.InvariantCulture, out vid))
            {
                LogHelper.Error($"LEDControlDevice_VID parse failed: '{vidHex}'. ({caller})");
                return false;
            }

            try
            {
                // _sdk is assigned before Initialize runs, which is why each failure path below
                // must set it back to null.
                _sdk = _factory();
                if (_sdk == null)
                {
                    LogHelper.Error($"cmLEDSDK factory returned null. ({caller})");
                    return false;
                }

                if (!_sdk.Initialize(vid))
                {
                    LogHelper.Error($"cmLEDSDK Initialize Failed. VID=0x{vid:X4}. ({caller})");
                    _sdk = null;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"cmLEDSDK exception in Initialize (caller={caller}): {ex}");
                _sdk = null;
                return false;
            }
        }

        /// <summary>
        /// Caller must hold _sync and has checked that _sdk is not null. If Deinitialize fails or
        /// throws, _sdk is left in place so Reset can be retried.
        /// </summary>
        private bool Deinitialize_NoLock()
        {
            try
            {
                if (!_sdk.Deinitialize())
                {
                    LogHelper.Error($"cmLEDSDK Deinitialize Failed.");
                    return false;
                }

                // Deinit に成功したら必ず捨てる（次から Initialize し直す）
                _sdk = null;
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"cmLEDSDK exception in Deinitialize: {ex}");
                return false;
            }
        }
    }
}
