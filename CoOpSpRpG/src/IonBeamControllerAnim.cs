/*
 * Draws an additive glow for an ion beam controller module at its centre while the module is
 * functioning. `update` steps a frame counter from 0 to 61 at about 30 frames per second. `setArt`
 * turns the step into a 320 by 288 source rectangle on an 8-column sheet, and `drawUnderAdd` draws
 * it from anim sheet 41, rotated by the quarter turn given in `rotation`. `onActivation` sets
 * `activated` and spawns one particle from system 22 at the centre. The glow itself depends only
 * on `drawit`, not on `activated`. The caller has to assign `mod`; while it is null, nothing is
 * drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class IonBeamControllerAnim : ModuleAnimation
    {
        /// <summary>
        /// Seconds per frame. 0.0333 gives about 30 frames per second.
        /// </summary>
        public float stepDuration;

        private float stepTimer;

        /// <summary>
        /// This bound is inclusive, so the loop covers 62 frames, 0 through 61.
        /// </summary>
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

        public bool activated;

        public IonBeamControllerAnim(byte r, Rectangle bounding)
        {
            this.artSource = new Rectangle(0, 0, 320, 288);
            this.rotation = r;
            // Float division keeps the half-pixel centre for odd bounds, so the frame is centred
            // exactly on the module.
            this.homeOffset = new Vector2(bounding.X + bounding.Width / 2f, bounding.Y + bounding.Height / 2f);
            // All four rotations use the same centred origin, (160, 144), so every rotation turns
            // about the frame's centre. Other values leave the origin at zero.
            switch (r)
            {
                case 0:
                    {
                        this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
                        break;
                    }
                case 1:
                    {
                        this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
                        break;
                    }
                case 2:
                    {
                        this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
                        break;
                    }
                case 3:
                    {
                        this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
                        break;
                    }
            }
            this.emit = SCREEN_MANAGER.AnimSheets[41];
            this.maxStep = 61;
            this.stepDuration = 0.033333334f;
            this.animColumns = 8;
            this.animHeight = this.artSource.Height;
            this.animWidth = this.artSource.Width;
        }

        public void onActivation()
        {
            activated = true;
            PARTICLE.systems[22].addParticle(new Vector3(homeOffset, 0f), 0f, 0.35f, 8, 2500, 0.18f, 1, 0);
        }

        public override void update(float elapsed)
        {
            if (this.mod != null && this.mod.functioning)
            {
                // Resetting the timer to 0 rather than subtracting allows at most one frame per
                // update. A long frame delay therefore slows the animation instead of skipping
                // frames.
                this.stepTimer += elapsed;
                if (this.stepTimer >= this.stepDuration)
                {
                    this.stepTimer = 0f;
                    this.step++;
                    // Going past 61 wraps the step to 0, so the glow loops while the module
                    // functions.
                    if (this.step > this.maxStep)
                    {
                        this.step = 0;
                    }
                    this.setArt();
                }
                this.drawit = true;
                return;
            }
            // `drawit` is recomputed every update, so the glow stops on the first tick after the
            // module stops functioning or loses `mod`.
            this.drawit = false;
        }

        private void setArt()
        {
            // With columns set, the frame comes from the 8-column grid. Otherwise the frames are
            // read as a vertical strip: step 2 with height 288 gives Y 576.
            if (this.animColumns > 0)
            {
                this.artSource = SCREEN_MANAGER.getSheetAnimSource(this.step, this.animColumns, this.animHeight, this.animWidth);
                return;
            }
            this.artSource.Y = this.step * this.artSource.Height;
        }

        public override void drawUnder(SpriteBatch batch)
        {
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            if (drawit)
            {
                // Positive rotation turns clockwise on screen, so case 1 points the frame a
                // quarter turn clockwise and case 3 a quarter turn counterclockwise. Values
                // outside 0 to 3 draw nothing.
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
