/*
 * Lets only one copy of the program run at a time, and lets a later copy wake the running one.
 * TryStart takes a named machine-wide mutex. The process that creates the mutex starts a
 * thread-pool loop that serves a named pipe. A later process gets false and calls
 * NotifyExistingInstance, which sends the wake message down that pipe. The running copy compares
 * each line it receives with its own wake message and calls the wake callback on a match. Dispose
 * cancels the loop's token and releases the mutex only in the process that owns it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
namespace ElmeZa.UI
{
    public class SingleInstanceAppHelper : IDisposable
    {
        private Mutex _mutex;
        private EventWaitHandle _eventWaitHandle;
        private CancellationTokenSource _cts;
        private readonly string _appId;
        private readonly string _wakeMessage;
        private readonly Action _onWakeRequest;

        /// <summary>
        /// 是否是第一个实例
        /// </summary>
        public bool IsFirstInstance { get; private set; } = false;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="appId">应用程序唯一标识符(只允许存在数字、字母、下划线、横线)</param>
        /// <param name="wakeMessage">用于唤醒的消息内容</param>
        /// <param name="onWakeRequest">当收到唤醒消息时要执行的方法</param>
        public SingleInstanceAppHelper(string appId, string wakeMessage, Action onWakeRequest)
        {
            // The same sanitised id names the mutex, the pipe and the wait handle, so every launch
            // must pass the same appId for the copies to find one another.
            _appId = CreateSafeId(appId);
            _wakeMessage = wakeMessage;
            _onWakeRequest = onWakeRequest;
        }
        /// <summary>
        /// 尝试启动服务
        /// </summary>
        /// <returns>启动结果</returns>
        public bool TryStart()
        {
            var singleInstanceId = "Global\\" + _appId;
            // createdNew is true only for the process that made the mutex, and with initiallyOwned
            // that process also owns it. The "Global\" prefix puts the name in the machine-wide
            // namespace, so copies started in other sessions count too.
            _mutex = new Mutex(initiallyOwned: true, name: singleInstanceId, createdNew: out var isFirstInstance); 
            IsFirstInstance = isFirstInstance;
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, _appId);
            if (isFirstInstance)
            {
                _cts = new CancellationTokenSource();
                ThreadPool.QueueUserWorkItem(ListenForMessages, _cts.Token); 
                return true;
            }
            else
            { 
                return false;
            }
        }

        /// <summary>
        /// 通知已存在的实例进行唤醒
        /// </summary>
        public void NotifyExistingInstance()
        {
            try
            {
                using (var client = new NamedPipeClientStream(_appId))
                {
                    // Connect throws if no server answers within 1000 ms. That error and any write
                    // failure land in the catch below, so a failed notification is only logged.
                    client.Connect(1000); // 1秒超时
                    using (var writer = new StreamWriter(client))
                    {
                        writer.AutoFlush = true;
                        writer.WriteLine(_wakeMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to notify existing instance: " + ex.Message);
            }
        }

        private void ListenForMessages(object state)
        {
            var cancellationToken = (CancellationToken)state;

            while (!cancellationToken.IsCancellationRequested)
            {
                // Each pass makes a fresh server, serves one client, reads one line and disposes
                // the server, then loops to accept the next launch.
                using (var pipeServer = new NamedPipeServerStream(_appId))
                {
                    try
                    {
                        pipeServer.WaitForConnection();
                        using (var reader = new StreamReader(pipeServer))
                        {
                            var message = reader.ReadLine();
                            if (message == _wakeMessage)
                            {
                                // The callback runs on this thread-pool thread, not on the UI
                                // thread, so a handler that touches windows has to dispatch
                                // itself.
                                _onWakeRequest?.Invoke();
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // 正常断开连接
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Pipe error: " + ex.Message);
                    }
                }
            }
        }

        public void Dispose()
        {
            if(_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            if (_eventWaitHandle != null)
            {
                _eventWaitHandle.Close();
                _eventWaitHandle = null;
            }
            if (_mutex != null)
            {
                // A later process opened the mutex without owning it, and ReleaseMutex called by a
                // non-owner throws, so only the first instance releases it.
                if (IsFirstInstance)
                {
                    _mutex.ReleaseMutex();
                }
                _mutex.Dispose();
                _mutex = null;
            }
        }

        /// <summary>
        /// Blank input falls back to the assembly name. Characters that are invalid in file names,
        /// spaces, hyphens and dots all become underscores, so "My Co.-App" gives "My_Co__App".
        /// </summary>
        public string CreateSafeId(string rawName)
        {
            if (string.IsNullOrWhiteSpace(rawName))
            {
                rawName = Assembly.GetExecutingAssembly().GetName().Name;
            }
            string safeName = rawName;
            foreach (char illegalChar in Path.GetInvalidFileNameChars())
            {
                safeName = safeName.Replace(illegalChar, '_');
            }
            return safeName
                   .Replace(" ", "_") 
                   .Replace("-", "_") 
                   .Replace(".", "_");
        }
    }

}
