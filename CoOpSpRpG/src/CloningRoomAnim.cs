/*
 * Plays a one-shot sprite-sheet animation for a cloning room when `play` is called. `update`
 * advances the frames only while `running` is true and clears it once the sheet reports it has
 * finished. `drawOver` and `drawUnderAdd` draw the same frame, from anim sheets 42 and 43
 * respectively, at the same position, so the two layers stay in step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class CloningRoomAnim : ModuleAnimation
    {
        private SheetAnimation sheet;

        private Vector2 dest;

        private float pauseTimer;

        public bool running;

        public CloningRoomAnim(Rectangle bounding)
        {
            sheet = new SheetAnimation(220, 268, 10, 0, 0.033333334f, 190, false);
            dest = new Vector2(bounding.X + 58, bounding.Y + 98);
            // The sheet is started here, but frames only advance after `play` sets `running`.
            sheet.start();
        }

        public void play()
        {
            running = true;
        }

        public override void update(float elapsed)
        {
            if (!running)
            {
                return;
            }
            pauseTimer = 0f;
            sheet.update(elapsed);
            // Once the last frame has played, `running` drops back to false and the final frame
            // stays visible.
            if (sheet.finished)
            {
                running = false;
            }
        }

        public override void drawOver(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.AnimSheets[42], dest, sheet.source, Color.White);
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.AnimSheets[43], dest, sheet.source, Color.White);
        }
    }
}
