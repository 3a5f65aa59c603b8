using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// Rebinding as the keys screen does it: the binding made from what is held is stored in
    /// CONFIG.keyBindings, Apply saves the settings, and the next start loads them back.
    /// </summary>
    public class KeybindTests
    {
        [Fact]
        public void AChangedBindingSavedByTheSettingsLoadsBack()
        {
            string old = Directory.GetCurrentDirectory();
            string dir = Path.Combine(Path.GetTempPath(), "keybinds-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            try
            {
                CONFIG.Init();
                CONFIG.SaveRev2();
                CONFIG.load();
                Assert.Equal(Keys.E, CONFIG.keyBindings[(int)BIND_WORDS.OPEN_INVENTORY].bind);

                // The keys screen: Left Control + K held while the inventory binding is picked.
                KeyBind bind = KeyBind.makeBind(new KeyboardState(Keys.LeftControl, Keys.K), new MouseState());
                CONFIG.keyBindings[(int)BIND_WORDS.OPEN_INVENTORY] = bind;
                CONFIG.configChanged = true;
                CONFIG.save();

                // Anything left in memory is thrown away: load starts from the defaults.
                CONFIG.keyBindings[(int)BIND_WORDS.OPEN_INVENTORY] = new KeyBind(Keys.E);
                CONFIG.load();

                KeyBind loaded = CONFIG.keyBindings[(int)BIND_WORDS.OPEN_INVENTORY];
                Assert.Equal(Keys.K, loaded.bind);
                Assert.Equal(Keys.LeftControl, loaded.modifier);
                Assert.False(loaded.mouseBind);
                Assert.Equal("[LeftControl + K]", loaded.tip);
                Assert.True(loaded.isPressed(new[] { Keys.LeftControl, Keys.K }, new MouseState()));
                Assert.False(loaded.isPressed(new[] { Keys.K }, new MouseState()));
                // The other bindings keep their defaults.
                Assert.Equal(Keys.I, CONFIG.keyBindings[(int)BIND_WORDS.OPEN_RESEARCH].bind);
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
            }
        }
    }
}
