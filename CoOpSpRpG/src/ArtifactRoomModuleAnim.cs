/*
 * Draws an additive glow over an artifact room module once it has been activated and while its
 * module is functioning. `update` steps a frame counter from 0 to 40 at about 30 frames per
 * second, and `setArt` turns that step into a source rectangle on a 5-column sheet. `drawUnderAdd`
 * draws the frame from anim sheet 40 at the module's centre, rotated by the quarter turn given in
 * `rotation`. The caller has to assign `mod`; while it is null, `drawit` stays false and nothing
 * is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ArtifactRoomModuleAnim : ModuleAnimation
    {
        /// <summary>
        /// Seconds per frame. 0.0333 gives about 30 frames per second.
        /// </summary>
        public float stepDuration;

        private float stepTimer;

        /// <summary>
        /// This bound is inclusive, so the loop covers 41 frames, 0 through 40.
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

        public ArtifactRoomModuleAnim(byte r, Rectangle bounding)
        {
            this.artSource = new Rectangle(0, 0, 148, 158);
            this.rotation = r;
            // Float division keeps the half-pixel centre for odd sizes. For example, X 10 and
            // width 141 give 80.5.
            this.homeOffset = new Vector2(bounding.X + bounding.Width / 2f, bounding.Y + bounding.Height / 2f);
            // Only rotations 0 and 1 set an origin. Any other value leaves `artOrigin` at
            // `Vector2.Zero`.
            switch (r)
            {
                case 0:
                    {
                        this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)bounding.Height / 2f);
                        break;
                    }
                case 1:
                    {
                        // For a quarter-turned frame, the width and height are swapped and the
                        // origin is shifted by (-5, 6).
                        this.artOrigin = new Vector2((float)this.artSource.Height / 2f, (float)this.artSource.Width / 2f) + new Vector2(-5f, 6f);
                        break;
                    }
            }
            this.emit = SCREEN_MANAGER.AnimSheets[40];
            this.maxStep = 40;
            this.stepDuration = 0.033333334f;
            this.animColumns = 5;
            this.animHeight = this.artSource.Height;
            this.animWidth = this.artSource.Width;
        }

        public void onActivation()
        {
            activated = true;
            // Activation also spawns one particle from particle system 22 at the module centre.
            PARTICLE.systems[22].addParticle(new Vector3(homeOffset, 0f), 0f, 0.35f, 8, 2500, 0.18f, 1, 0);
        }

        public override void update(float elapsed)
        {
            if (this.mod != null && this.mod.functioning)
            {
                // The timer is reset to 0 rather than reduced by `stepDuration`, so at most one
                // frame advances per update and any leftover time is dropped.
                this.stepTimer += elapsed;
                if (this.stepTimer >= this.stepDuration)
                {
                    this.stepTimer = 0f;
                    this.step++;
                    // Going past `maxStep` wraps the step to 0, so the glow loops for as long as
                    // the module functions.
                    if (this.step > this.maxStep)
                    {
                        this.step = 0;
                    }
                    this.setArt();
                }
                this.drawit = true;
                return;
            }
            // `drawit` is recomputed every update, so the glow disappears on the first tick after
            // the module stops functioning.
            this.drawit = false;
        }

        private void setArt()
        {
            // With columns set, the frame comes from a grid sheet. Otherwise the frames are
            // treated as a vertical strip: step 3 with height 158 gives Y 474.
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
            // Both flags are needed. Rotation values outside 0 to 3 match no case and draw
            // nothing.
            if (drawit && activated)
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
