/*
 * Steps a sheet animation at a fixed spot in the room, holding on two frames, and draws its
 * current frame additively every frame whatever state it is in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class LogisticsRoomAnim : ModuleAnimation
    {
        private SheetAnimation sheet;

        private Vector2 dest;

        private float pauseTimer;

        public LogisticsRoomAnim(Rectangle bounding)
        {
            sheet = new SheetAnimation(45, 90, 19, 0, 0.033333334f, 95, true);
            // The sheet is drawn unrotated with its top-left 170 pixels right of and 90 pixels
            // below the room's top-left.
            dest = new Vector2(bounding.X + 170, bounding.Y + 90);
        }

        /// <summary>
        /// Holds frame 0 for more than 7 s and frame 87 for more than 1 s before stepping on. Any
        /// other frame clears pauseTimer, so each hold is timed from zero.
        /// </summary>
        public override void update(float elapsed)
        {
            if (sheet.index == 87)
            {
                if (pauseTimer > 1f)
                {
                    sheet.update(elapsed);
                }
                else
                {
                    // The tick that pushes the timer past the limit does not step the sheet. For
                    // example, with elapsed 0.25 the timer reads 0.25, 0.5, 0.75, 1.0 and 1.25,
                    // and the sheet moves on the sixth call.
                    pauseTimer += elapsed;
                }
            }
            else if (sheet.index == 0)
            {
                if (pauseTimer > 7f)
                {
                    sheet.update(elapsed);
                }
                else
                {
                    pauseTimer += elapsed;
                }
            }
            else
            {
                pauseTimer = 0f;
                sheet.update(elapsed);
            }
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.AnimSheets[31], dest, sheet.source, Color.White);
        }
    }
}
