/*
 * Shows a full-screen dimmed panel with the text of one named log, drawn 150 pixels in from the
 * top-left corner. buildLayout sizes the panel and the wrap width from the current viewport, both
 * at construction and on resize. update fetches the text from LOGBAG again on every call and
 * returns true when it sees exit input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoOpSpRpG;

namespace CoOpSpRpG
{
    public class LogReaderOverlay : ScreenOverlay
    {
        private Rectangle screenRect;
        private Vector2 stringDisplaySpot;
        private int maxWide;
        private string docName;
        private string log = "Loading...";

        public LogReaderOverlay(string doc)
        {
            LOGBAG.purge();
            docName = doc;
            buildLayout();
        }

        public override void resize()
        {
            buildLayout();
        }

        private void buildLayout()
        {
            LOGBAG.purge();
            screenRect = new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
            stringDisplaySpot = new Vector2(150, 150);
            // The wrap width leaves 150 pixels on each side, which matches the text position. A
            // 1280-wide viewport gives 980.
            maxWide = SCREEN_MANAGER.Device.Viewport.Width - 300;
        }

        public override bool update(float elapsed)
        {
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            Keys[] keys = state.GetPressedKeys();

            SCREEN_MANAGER.toolTip = null;

            // Key bindings 8 and 4 and a released Escape each purge LOGBAG and return true. These
            // early returns skip the input save below, so oldKeys, oldState and oldMouse keep
            // their earlier values.
            if (CONFIG.keyBindings[8].wasJustReleased(oldKeys, keys, oldMouse, mouse))
            {
                LOGBAG.purge();
                return true;
            }
            if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, keys, oldMouse, mouse))
            {
                LOGBAG.purge();
                return true;
            }
            // Escape counts only on release: it must be down in the saved state and up now.
            if (!state.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                LOGBAG.purge();
                return true;
            }

            if (ScreenOverlay.kick)
            {
                ScreenOverlay.kick = false;
                return true;
            }
            log = LOGBAG.getLog(docName, maxWide);


            //save old input state
            oldKeys = keys;
            oldState = state;
            oldMouse = mouse;
            return false;
        }

        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.white, screenRect, SCREEN_MANAGER.dim);
            batch.DrawString(SCREEN_MANAGER.FFMed, log, stringDisplaySpot, CONFIG.textColor);
            base.draw(batch);
        }

    }
}
