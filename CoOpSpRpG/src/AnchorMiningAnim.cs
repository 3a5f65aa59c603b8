/*
 * Plays a looping sprite-sheet animation that only moves forward while its owner keeps setting
 * `running`. `update` clears `running` at the end of every call, so the flag has to be set again
 * before each update. While `running` stays set, the frames play up to `endRunningFrame` and hold
 * there. Once it lapses, the remaining frames play out and the index returns to 0. `drawUnderAdd`
 * draws the current frame from anim sheet 44 at a fixed offset inside the module bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class AnchorMiningAnim : TrippedModuleAnim
    {
        private Vector2 dest;

        public AnchorMiningAnim(Rectangle bounding) : base(bounding)
        {
            sheet = new SheetAnimation(296, 299, 11, 0, 0.033333334f, 88, true);
            this.dest = new Vector2(bounding.X + 122, bounding.Y + 115);
            this.endRunningFrame = 79;
        }

        public override void update(float elapsed)
        {
            // At frame 0 the animation rests until `running` is set. Any frame between 1 and
            // `endRunningFrame` advances whatever the flag says.
            if (sheet.index == 0)
            {
                if (running)
                {
                    sheet.update(elapsed);
                }
            }
            else if (sheet.index < endRunningFrame)
            {
                sheet.update(elapsed);
            }
            else
            {
                // From `endRunningFrame` (79) on, a set flag pins the index at 79. A cleared flag
                // lets frames run on until the index reaches 89 or more, and then the index resets
                // to 0.
                if (!running)
                {
                    if (sheet.index < 89)
                    {
                        sheet.update(elapsed);
                    }
                    else
                    {
                        sheet.index = 0;
                    }
                }
                else
                {
                    sheet.index = endRunningFrame;
                }
            }
            // This is cleared every tick, so the animation winds down on the first update in which
            // the caller did not set it again.
            running = false;
        }

        public override void drawOver(SpriteBatch batch)
        {
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.AnimSheets[44], dest, sheet.source, Color.White);
        }
    }
}
