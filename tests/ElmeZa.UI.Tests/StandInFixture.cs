using System;
using System.IO;
using ElmeZa.UI.Driver;
using StandIn;
using Xunit;

// Every test builds the program's one DriverInstance anew, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeZa.UI.Tests
{
    /// <summary>
    /// Builds the program's DriverInstance on a fresh stand-in device, with its per-user files in
    /// a folder of the test's own.
    /// </summary>
    public abstract class StandInFixture : IDisposable
    {
        protected readonly StandInDevice device = new StandInDevice();
        protected readonly string userFolder = Path.Combine(Path.GetTempPath(), "ElmeZa.UI.Tests", Guid.NewGuid().ToString("N"));
        protected readonly DriverInstance driver;

        protected StandInFixture()
        {
            driver = DriverInstance.createInstance(() => device, () => device, () => null, userFolder);
        }

        public void Dispose()
        {
            driver.Shutdown();
            Directory.Delete(userFolder, true);
        }
    }
}
