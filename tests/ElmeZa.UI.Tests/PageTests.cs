/*
 * Checks that the driver offers only the shipped English language, and that a saved language it
 * does not ship stays in the config after a reopen while the current language still resolves to
 * en-US.
 */
using System.Collections.Generic;
using ElmeZa.UI.Driver;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class PageTests : StandInFixture
    {
        [Fact]
        public void Languages_AreTheShippedOnesAndTheSavedOneIsCurrent()
        {
            Assert.Equal(new Dictionary<string, string> { ["en-US"] = "English" }, driver.existLanguages);
            // The default "System" resolves to a shipped language.
            Assert.Equal("en-US", driver.GetCurrentLang());

            driver.configManager.jsonTempConfigAutoSave.Update(x => x.Language = "xx-XX");
            // A second instance over the same user folder reads back the saved config, as a
            // restart would.
            DriverInstance reopened = DriverInstance.createInstance(() => device, () => device, () => null, userFolder);
            Assert.Equal("xx-XX", reopened.configManager.jsonTempConfig.Language);
            Assert.Equal("en-US", reopened.GetCurrentLang());
        }
    }
}
