/*
 * Draws one sprite-sheet frame four times across the module, using anim sheets 45 and 46. `update`
 * is not overridden here, so frame stepping and the `running` hold at `endRunningFrame` (47) come
 * from `TrippedModuleAnim`. All four copies share `sheet.source`, so they always show the same
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class AnchorSiegeAnim : TrippedModuleAnim
    {
        private Vector2 dest;

        /// <summary>
        /// The bounds are stored because the four draw positions are rebuilt from them on every
        /// draw call.
        /// </summary>
        private Rectangle bounding;

        public AnchorSiegeAnim(Rectangle bounding) : base(bounding)
        {
            sheet = new SheetAnimation(116, 118, 9, 0, 0.033333334f, 58, true);
            this.dest = new Vector2(bounding.X + 122, bounding.Y + 115);
            this.endRunningFrame = 47;
            this.bounding = bounding;
        }

        public override void drawOver(SpriteBatch batch)
        {
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.AnimSheets[46], new Vector2(bounding.X + 381, bounding.Y + 378), sheet.source, Color.White);
            batch.Draw(SCREEN_MANAGER.AnimSheets[45], new Vector2(bounding.X + 90, bounding.Y + 369), sheet.source, Color.White);
            // The second pair is rotated by Pi about the frame's top-left corner, so each rotated
            // copy extends up and to the left of its anchor point. For example, the copy at X+486
            // covers roughly X+486 minus the frame width up to X+486.
            batch.Draw(SCREEN_MANAGER.AnimSheets[45], new Vector2(bounding.X + 486, bounding.Y + 207), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.AnimSheets[46], new Vector2(bounding.X + 195, bounding.Y + 198), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, 1f, SpriteEffects.None, 1f);
        }
    }
}
