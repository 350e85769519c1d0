/*
 * Runs a named-pipe listener on a background thread and raises MessageReceived with each message a
 * client writes, while a silent audio player targets the chosen endpoint. Start builds a pipe name
 * from the vendor and product ids and refuses if a server already answers on that name; otherwise
 * it launches the loop and the player. The loop serves one client per connection. Stop clears the
 * shared volatile _isRunning flag, then makes one dummy connection so the blocked loop wakes, sees
 * the flag and exits.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    internal class HeadTrackingPipeServer
    {
        private string pipeServerName = "";
        private SilentAudioPlayer _silentPlayer;
        /// <summary>
        /// Volatile because the pipe thread reads it while Start and Stop write it from the
        /// caller's thread.
        /// </summary>
        private volatile bool _isRunning;

        public event EventHandler<string> MessageReceived;
        private void OnMessageReceived(string message)
        {
            if (_isRunning)
                MessageReceived?.Invoke(this, message);
        }

        /// <summary>
        /// Returns 1 if already running, -1 if the pipe name is taken, and 0 once started.
        /// </summary>
        public int Start(string endpointID, int vid,int pid)
        {
            if (_isRunning)
                return 1;

            // For example, vid 0x1234 and pid 0xAB give HeadTrackingPipeServer_1234_00AB.
            pipeServerName = $"HeadTrackingPipeServer_{vid.ToString("X4")}_{pid.ToString("X4")}";
            if(IsPipeServerAlreadyRunning(pipeServerName))
                return -1;

            _isRunning = true;

            Thread pipeThread = new Thread(RunPipeServer)
            {
                IsBackground = true
            };
            pipeThread.Start();

            _silentPlayer = new SilentAudioPlayer();
            _silentPlayer.PlaySilentAudioToDevice(endpointID);

            return 0;
        }

        public void Stop()
        {
            if (!_isRunning)
                return;

            if(_silentPlayer != null)
                _silentPlayer.Dispose();

            _isRunning = false;
            try
            {
                // WaitForConnection would otherwise keep the pipe thread blocked; this connection
                // releases it so the while loop rechecks _isRunning.
                using (var client = new NamedPipeClientStream(".", pipeServerName, PipeDirection.Out))
                {
                    client.Connect(100);
                }
            }
            catch
            {
                Console.WriteLine("Error: Pipe isn't ready.");
            }
            // Drops all subscribers, so callers must subscribe again after the next Start.
            MessageReceived = null;
        }
        private bool IsPipeServerAlreadyRunning(string pipeName)
        {
            try
            {
                // A connect that succeeds within 100 ms, or an IOException, counts as an existing
                // server; a timeout or any other failure counts as none.
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None))
                {
                    client.Connect(100);
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void RunPipeServer()
        {
            while (_isRunning)
            {
                var pipeSecurity = new PipeSecurity();
                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    WindowsIdentity.GetCurrent().User,
                    PipeAccessRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow
                ));
                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    PipeAccessRights.ReadWrite,
                    System.Security.AccessControl.AccessControlType.Allow
                ));

                using (var pipeServer = new NamedPipeServerStream(pipeServerName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity))
                {
                    pipeServer.WaitForConnection();

                    var buffer = new byte[256];
                    // Only one read of up to 256 bytes is taken per connection, and anything
                    // further is discarded when the stream is disposed.
                    int bytesRead = pipeServer.Read(buffer, 0, buffer.Length);
                    string message = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                    OnMessageReceived(message);
                }
            }
        }
    }
}
