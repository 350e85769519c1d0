using System;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace ElmeZa.UI
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private SingleInstanceAppHelper _singleInstance;
        public static event Action OnSingleInstanceWakeUp;

        /// <summary>
        /// The instance check runs before the driver is created. A second launch only signals the
        /// first one and shuts down; it clears StartupUri, which WPF would still open after
        /// OnStartup.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        { 
            _singleInstance = new SingleInstanceAppHelper(GetAssemblyCompanyAndProduct(), "SHOW", WakeUpMainWindow);
            if (!_singleInstance.TryStart())
            {
                _singleInstance.NotifyExistingInstance();
                StartupUri = null;
                Shutdown();
                return;
            }
            Driver.DriverInstance.getInstance();

            base.OnStartup(e);
        }
        protected override void OnExit(
       ExitEventArgs e)
        {
            // A second instance never created the driver, so it has none to shut down.
            if (_singleInstance?.IsFirstInstance == true)
                Driver.DriverInstance.getInstance().Shutdown();
            _singleInstance?.Dispose();
            base.OnExit(e);
        }
        /// <summary>
        /// This runs on a thread-pool thread from the pipe listener, so subscribers that touch the
        /// UI must dispatch to it.
        /// </summary>
        private void WakeUpMainWindow()
        {
            OnSingleInstanceWakeUp?.Invoke();
        }
        /// <summary>
        /// With company "A" and product "B" this gives "A_B". With only one set it gives that one.
        /// With neither it gives an empty string, and CreateSafeId then falls back to the assembly
        /// name.
        /// </summary>
        private static string GetAssemblyCompanyAndProduct()
        {
            var asm = Assembly.GetExecutingAssembly();
            var company = asm.GetCustomAttributes<AssemblyCompanyAttribute>().FirstOrDefault()?.Company ?? string.Empty;
            var product = asm.GetCustomAttributes<AssemblyProductAttribute>().FirstOrDefault()?.Product ?? string.Empty;
            if (!string.IsNullOrEmpty(company) && !string.IsNullOrEmpty(product))
            {
                return company + "_" + product;
            }
            return !string.IsNullOrEmpty(company) ? company : product;
        }


    }
}
