/*
 * Animates a module's base art and glow, centred on its room and turned in quarter steps by
 * rotation. update advances a frame counter on a fixed timer while mod is set and functioning, and
 * setArt turns that counter into the source rectangle shared by both draw passes. Both passes also
 * share homeOffset and artOrigin, so they always show the same frame at the same place and angle.
 * The glow depends on drawit, which only update sets, so update must run at least once with a
 * working module before drawUnderAdd shows anything.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// The base art is drawn at all times, and the emit overlay only while mod is functioning.
    /// </summary>
    public class HadronConvertorModuleAnim : ModuleAnimation
    {
        public float stepDuration;

        private float stepTimer;

        public int maxStep;

        public int step;

        public Rectangle artSource;

        public Texture2D art;

        public Texture2D emit;

        private Vector2 homeOffset;

        private Vector2 artOrigin;

        public Module mod;

        public int animColumns;

        public int animHeight;

        public int animWidth;

        public bool drawit;

        public HadronConvertorModuleAnim(byte r, Rectangle bounding)
        {
            this.artSource = new Rectangle(0, 0, 150, 116);
            this.rotation = r;
            // Float division keeps the half pixel for odd sizes. For example, bounding at (100,
            // 200) sized 301x200 gives a centre of (250.5, 300).
            this.homeOffset = new Vector2(bounding.X + bounding.Width / 2f, bounding.Y + bounding.Height / 2f);
            // The origin is the frame centre (75, 58), so every quarter turn spins the art in
            // place about homeOffset instead of swinging it around a corner.
            this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
            this.art = SCREEN_MANAGER.AnimSheets[37];
            this.emit = SCREEN_MANAGER.AnimSheets[38];
            // 121 steps at 1/60 s give about 2 s per loop, spread across 10 columns.
            this.maxStep = 120;
            this.stepDuration = 0.0166666675f;
            this.animColumns = 10;
            this.animHeight = 116;
            this.animWidth = 150;
        }

        public override void update(float elapsed)
        {
            if (this.mod != null && this.mod.functioning)
            {
                // The timer is reset to zero, not reduced by stepDuration, so leftover time is
                // dropped and one long tick still advances only a single step.
                this.stepTimer += elapsed;
                if (this.stepTimer >= this.stepDuration)
                {
                    this.stepTimer = 0f;
                    // Steps run from 0 through maxStep inclusive. After step 120, the next step
                    // wraps back to 0.
                    this.step++;
                    if (this.step > this.maxStep)
                    {
                        this.step = 0;
                    }
                    // setArt runs only when the step changes, so until the first step artSource
                    // keeps the constructor's rectangle at the sheet's top-left.
                    this.setArt();
                }
                this.drawit = true;
                return;
            }
            // Step and timer keep their values when the module stops, so the animation resumes
            // from the same frame when it works again.
            this.drawit = false;
        }

        private void setArt()
        {
            if (this.animColumns > 0)
            {
                this.artSource = SCREEN_MANAGER.getSheetAnimSource(this.step, this.animColumns, this.animHeight, this.animWidth);
                return;
            }
            // With animColumns at 10 this branch runs only if that public field is set to zero or
            // less. Frame n then sits n frame heights down a single strip.
            this.artSource.Y = this.step * this.artSource.Height;
        }

        /// <summary>
        /// drawUnder ignores drawit, so the last frame stays visible when the module stops.
        /// </summary>
        public override void drawUnder(SpriteBatch batch)
        {
            // A rotation outside 0 to 3 matches no case and draws nothing.
            switch (rotation)
            {
                case 0:
                    batch.Draw(art, homeOffset, artSource, Color.White, 0f, artOrigin, 1f, SpriteEffects.None, 0f);
                    return;
                case 1:
                    batch.Draw(art, homeOffset, artSource, Color.White, MathHelper.PiOver2, artOrigin, 1f, SpriteEffects.None, 0f);
                    return;
                case 2:
                    batch.Draw(art, homeOffset, artSource, Color.White, MathHelper.Pi, artOrigin, 1f, SpriteEffects.None, 0f);
                    return;
                case 3:
                    batch.Draw(art, homeOffset, artSource, Color.White, -MathHelper.PiOver2, artOrigin, 1f, SpriteEffects.None, 0f);
                    break;
            }
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            // drawit stays false from construction until update has seen a set, functioning mod.
            if (drawit)
            {
                switch (rotation)
                {
                    case 0:
                        batch.Draw(emit, homeOffset, artSource, Color.White, 0f, artOrigin, 1f, SpriteEffects.None, 0f);
                        return;
                    case 1:
                        batch.Draw(emit, homeOffset, artSource, Color.White, MathHelper.PiOver2, artOrigin, 1f, SpriteEffects.None, 0f);
                        return;
                    case 2:
                        batch.Draw(emit, homeOffset, artSource, Color.White, MathHelper.Pi, artOrigin, 1f, SpriteEffects.None, 0f);
                        return;
                    case 3:
                        batch.Draw(emit, homeOffset, artSource, Color.White, -MathHelper.PiOver2, artOrigin, 1f, SpriteEffects.None, 0f);
                        break;
                }
            }
        }
    }
}
