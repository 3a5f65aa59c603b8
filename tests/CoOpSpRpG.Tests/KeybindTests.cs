using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// Rebinding as the keys screen does it: the binding made from what is held is stored in
    /// CONFIG.keyBindings, Apply saves the settings, and the next start loads them back. The
    /// screen's Exit and Apply buttons are clicked where they are drawn.
    /// </summary>
    [Collection("Graphics")]
    public class KeybindTests
    {
        readonly GraphicsFixture gfx;

        public KeybindTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
        }

        [Fact]
        public void AChangedBindingSavedByTheSettingsLoadsBack()
        {
            // The settings live in the working directory; whatever is there is put back afterwards.
            string[] files = { "config.ini", "keybinds.ini" };
            byte[][] kept = new byte[files.Length][];
            for (int i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i]))
                    kept[i] = File.ReadAllBytes(files[i]);
                File.Delete(files[i]);
            }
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
                for (int i = 0; i < files.Length; i++)
                {
                    File.Delete(files[i]);
                    if (kept[i] != null)
                        File.WriteAllBytes(files[i], kept[i]);
                }
            }
        }

        [Fact]
        public void AButtonMadeBeforeItsFontLoadsIsClickedWhereItIsDrawn()
        {
            // The keys screen's buttons (AnimatedButton) in the menu art, with the medium font not
            // loaded yet, so the text cannot be measured.
            Texture2D[] oldArt = SCREEN_MANAGER.MenuArt;
            SpriteFont oldFont = SCREEN_MANAGER.FFMed;
            SCREEN_MANAGER.MenuArt = Enumerable.Range(0, 44).Select(i => new Texture2D(gfx.Device, 8, 8)).ToArray();
            SCREEN_MANAGER.FFMed = null;
            try
            {
                AnimatedButton exit = new AnimatedButton("Exit", new Vector2(100, 200));
                Assert.Equal(new Point(100, 200), exit.region.Location);
            }
            finally
            {
                SCREEN_MANAGER.MenuArt = oldArt;
                SCREEN_MANAGER.FFMed = oldFont;
            }
        }

        [Fact]
        public void ATwoBindingRowDrawsItsSecondCell()
        {
            var white = new Texture2D(gfx.Device, 1, 1);
            white.SetData(new[] { Color.White });
            var target = new RenderTarget2D(gfx.Device, 400, 32);
            var batch = new SpriteBatch(gfx.Device);
            // A 400 px row: the label column is x 0-119, the first cell x 120-258, the second x 262-399.
            KeyBindEntry row = new KeyBindEntry("Inventory", white, 0, 0, 0, 0, 400, 32, s => { }, s => { }, null, Color.White, Color.White, new KeyBind(Keys.E), 8);
            gfx.Device.SetRenderTarget(target);
            gfx.Device.Clear(Color.Black);
            batch.Begin();
            row.Draw(batch);
            batch.End();
            gfx.Device.SetRenderTarget(null);
            Color[] pixels = new Color[400 * 32];
            target.GetData(pixels);
            Assert.NotEqual(pixels[16 * 400 + 10], pixels[16 * 400 + 330]);
        }
    }
}
