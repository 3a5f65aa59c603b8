using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// The start's asset loader as the loading screen runs it: each step is announced on the message
    /// queue in order, a step that fails is reported on the error queue and the rest still run, and
    /// the game is marked loaded at the end.
    /// </summary>
    [Collection("Graphics")]
    public class LoaderProcTests
    {
        static readonly string[] steps =
        {
            "preparing logs", "loading language", "loading art", "loading shaders", "loading items",
            "loading turrets", "loading modules", "loading bullets", "loading profiles", "loading ships",
            "loading flotillas", "loading monsters", "loading ores", "loading skills", "loading research",
            "loading logs", "loading widgets", "loading tutorials", "loading music",
        };

        [Fact]
        public void EveryStepIsAnnouncedAndAFailingStepIsReportedWithoutStoppingTheRest()
        {
            ContentManager oldContent = SCREEN_MANAGER.Content;
            GraphicsDevice oldDevice = SCREEN_MANAGER.Device;
            bool oldLoaded = SCREEN_MANAGER.loaded;
            // The placeholder content is beside the tests, but there is no graphics device (a game run by
            // another test has ended and disposed its own): no texture or shader loads.
            SCREEN_MANAGER.Content = new ContentManager(new GameServiceContainer(), "Content");
            SCREEN_MANAGER.Device = null;
            SCREEN_MANAGER.loaded = false;
            var messages = new ConcurrentQueue<string>();
            var errors = new ConcurrentQueue<string>();
            try
            {
                new LoaderProc().threadProcVerbose(messages, errors);

                string[] said = messages.ToArray();
                int at = 0;
                foreach (string step in steps)
                {
                    at = Array.IndexOf(said, step, at);
                    Assert.True(at >= 0, "not announced in order: " + step);
                }
                Assert.Equal("assets loaded", said.Last());
                Assert.True(SCREEN_MANAGER.loaded);

                string[] failed = errors.ToArray();
                Assert.Contains(failed, e => e.StartsWith("GameArt 0 failed: "));
                Assert.Contains(failed, e => e.StartsWith("loading art failed: "));
                Assert.Contains(failed, e => e.StartsWith("loading shaders failed: "));
                // Every report names the step, or the art table and slot, it came from.
                Assert.All(failed, e => Assert.True(
                    steps.Any(s => e.StartsWith(s + " failed: ")) ||
                    System.Text.RegularExpressions.Regex.IsMatch(e, @"^[A-Za-z]+(/\d+)? (\d+ failed: |missing$)"), e));
            }
            finally
            {
                SCREEN_MANAGER.Content = oldContent;
                SCREEN_MANAGER.Device = oldDevice;
                SCREEN_MANAGER.loaded = oldLoaded;
            }
        }

        /// <summary>
        /// The research step's own check: every colour a research entry unlocks as a module is one
        /// that the module loaders registered, the starting modules of a campaign pilot included.
        /// </summary>
        [Fact]
        public void TheResearchStepFindsAModuleForEveryModuleItUnlocks()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The steps before it that research reads, in the loader's order.
            TURRET_BAG.setupTurrets();
            TILEBAG.init();
            // Its check throws on a module colour that no module has.
            LOOTBAG.prepareLoot();
        }

        [Fact]
        public void EachCorridorColourHasAResearchEntryOfItsOwn()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TURRET_BAG.setupTurrets();
            TILEBAG.init();
            LOOTBAG.prepareLoot();
            Assert.Contains(new Color(144, 55, 22), LOOTBAG.modules.Values);
            Assert.Contains(new Color(144, 59, 22), LOOTBAG.modules.Values);
        }
    }
}
