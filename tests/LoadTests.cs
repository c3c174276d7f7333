/*
 * Checks the plugin's life cycle through Host. Loading saves the default settings to the config
 * file, logs a load message and adds a spectral tag to star-map labels, and unloading takes the
 * tag away again. Exceptions thrown inside a frame's Update and OnGUI are logged instead of
 * escaping the frame.
 */
using System.Collections.Generic;
using System.Linq;
using EveNavD.Core;
using Xunit;

namespace EveNavD.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeBindsSettingsPatchesLabelsAndLogs_OnDestroyUnpatches()
        {
            using var host = new Host();
            Assert.Contains("[Info: EVE-NAV-D Overview] EVE-NAV-D Overview loaded (base part).", host.Output);
            var expected = new Dictionary<string, string>
            {
                ["UI.ShowOverview"] = "true", ["UI.OverviewX"] = "-1", ["UI.OverviewTop"] = "104",
                ["UI.OverviewWidth"] = "-1", ["UI.OverviewHeight"] = "-1", ["UI.OverviewNameW"] = "128",
                ["UI.OverviewTypeW"] = "104", ["UI.ShowOrbits"] = "false", ["UI.UiScale"] = "1",
                ["Starmap.StarLabels"] = "true",
            };
            // Both sides are sorted by key, so the comparison holds whatever order the file lists
            // its entries in.
            Assert.Equal(expected.OrderBy(e => e.Key), host.Config().OrderBy(e => e.Key));
            Assert.Equal("Aurelia  <color=#FFEBB2>[G] 1.05</color>", Host.StarLabel(host.Sun));

            host.Unload();
            Assert.Equal("Aurelia", Host.StarLabel(host.Sun));
        }

        [Fact]
        public void ExceptionsFromUpdateAndOnGuiAreLogged()
        {
            using var host = new Host();
            var bound = BaseCfg.ShowOverview;
            // Clearing the static setting makes both callbacks throw. The finally puts it back,
            // because tests share that static state.
            BaseCfg.ShowOverview = null;
            try
            {
                host.Frame();
                Assert.Contains("[Error: EVE-NAV-D Overview] Overview.Update failed: System.NullReferenceException", host.Output);
                Assert.Contains("[Error: EVE-NAV-D Overview] Overview.OnGUI failed: System.NullReferenceException", host.Output);
            }
            finally { BaseCfg.ShowOverview = bound; }
        }
    }
}
