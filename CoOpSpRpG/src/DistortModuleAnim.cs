/*
 * Projects a tinted image of the player's current ship next to a module while the module is
 * functioning. The constructor scales the ship texture to fit a 140 by 140 box with its aspect
 * ratio kept. It then places the image 30 pixels from the module centre in the direction given by
 * the rotation byte, and turns it by the matching quarter turn. `drawOver` swaps the shared
 * `spriteBasic` effect to its DistortEffect technique with a mask texture, draws, and then
 * restores `spriteBasicPixelNO`. `drawUnderAdd` draws a fainter plain copy. `update` runs the same
 * timed frame stepping as the other module animations, at about 60 frames per second.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class DistortModuleAnim : ModuleAnimation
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

        private Vector2 targetSpot;

        private float rotAngle;

        private Vector2 targetOrigin;

        private Rectangle region;

        public DistortModuleAnim(byte r, Rectangle bounding)
        {
            this.artSource = new Rectangle(0, 0, 150, 116);
            this.rotation = r;
            // Integer division is used here, so odd sizes round down. For example, X 10 and width
            // 141 give 80.
            this.homeOffset = new Vector2(bounding.X + bounding.Width / 2, bounding.Y + bounding.Height / 2);
            this.artOrigin = new Vector2((float)this.artSource.Width / 2f, (float)this.artSource.Height / 2f);
            this.art = SCREEN_MANAGER.AnimSheets[37];
            this.emit = SCREEN_MANAGER.AnimSheets[38];
            this.maxStep = 120;
            this.stepDuration = 0.0166666675f;
            this.animColumns = 10;
            this.animHeight = 116;
            this.animWidth = 150;
            // At this point only the 140 by 140 size matters. It is the box the ship image is
            // fitted into before `region` is rebuilt below.
            this.region = new Rectangle((int)this.homeOffset.X, (int)this.homeOffset.Y, 140, 140);
            int width;
            int height;
            // Fit to box. A taller ship keeps height 140 and scales its width, so a 100x200
            // texture gives 70x140. Otherwise the width is 140 and the height scales, so 200x100
            // gives 140x70. With no ship the box stays 140x140.
            if (PLAYER.currentShip != null && PLAYER.currentShip.top.Height > PLAYER.currentShip.top.Width)
            {
                width = (int)((float)PLAYER.currentShip.top.Width * ((float)this.region.Height / (float)PLAYER.currentShip.top.Height));
                height = this.region.Height;
            }
            else
            {
                width = this.region.Width;
                height = PLAYER.currentShip != null ? (int)((float)PLAYER.currentShip.top.Height * ((float)this.region.Width / (float)PLAYER.currentShip.top.Width)) : this.region.Height;
            }
            // Rotation 0 to 3 maps to 0, 90, 180 and -90 degrees. Other values leave the angle at
            // 0.
            switch (r)
            {
                case 0:
                    this.rotAngle = 0f;
                    break;
                case 1:
                    this.rotAngle = MathHelper.PiOver2;
                    break;
                case 2:
                    this.rotAngle = MathHelper.Pi;
                    break;
                case 3:
                    this.rotAngle = -MathHelper.PiOver2;
                    break;
            }
            // The region is moved 30 pixels from the module centre: right for 0, down for 1, left
            // for 2 and up for 3. `targetOrigin` is half the fitted size.
            switch (r)
            {
                case 0:
                    {
                        this.region = new Rectangle(0, 0, width, height);
                        this.region.X = (int)this.homeOffset.X + 30;
                        this.region.Y = (int)this.homeOffset.Y;
                        this.targetOrigin = new Vector2((float)(this.region.Width / 2), (float)(this.region.Height / 2));
                        return;
                    }
                case 1:
                    {
                        this.region = new Rectangle(0, 0, width, height);
                        this.region.X = (int)this.homeOffset.X;
                        this.region.Y = (int)this.homeOffset.Y + 30;
                        this.targetOrigin = new Vector2((float)(this.region.Width / 2), (float)(this.region.Height / 2));
                        return;
                    }
                case 2:
                    {
                        this.region = new Rectangle(0, 0, width, height);
                        this.region.X = (int)this.homeOffset.X - 30;
                        this.region.Y = (int)this.homeOffset.Y;
                        this.targetOrigin = new Vector2((float)(this.region.Width / 2), (float)(this.region.Height / 2));
                        return;
                    }
                case 3:
                    {
                        this.region = new Rectangle(0, 0, width, height);
                        this.region.X = (int)this.homeOffset.X;
                        this.region.Y = (int)this.homeOffset.Y - 30;
                        this.targetOrigin = new Vector2((float)(this.region.Width / 2), (float)(this.region.Height / 2));
                        return;
                    }
                default:
                    {
                        // Unknown rotations get a 1x1 region, and `targetOrigin` stays at zero.
                        this.region = new Rectangle(1, 1, 1, 1);
                        return;
                    }
            }
        }

        public override void update(float elapsed)
        {
            if (this.mod != null && this.mod.functioning)
            {
                this.stepTimer += elapsed;
                // As in the other module animations, resetting the timer to 0 allows at most one
                // step per update.
                if (this.stepTimer >= this.stepDuration)
                {
                    this.stepTimer = 0f;
                    this.step++;
                    // Steps run from 0 to 120, which is 121 steps at 1/60 s each, or about two
                    // seconds per loop.
                    if (this.step > this.maxStep)
                    {
                        this.step = 0;
                    }
                    this.setArt();
                }
                this.drawit = true;
                return;
            }
            this.drawit = false;
        }

        private void setArt()
        {
            if (this.animColumns > 0)
            {
                this.artSource = SCREEN_MANAGER.getSheetAnimSource(this.step, this.animColumns, this.animHeight, this.animWidth);
                return;
            }
            // Without columns, the frames are read as a vertical strip, so step n starts at n
            // times the frame height.
            this.artSource.Y = this.step * this.artSource.Height;
        }

        public override void drawOver(SpriteBatch batch)
        {
            if (drawit && PLAYER.currentShip != null)
            {
                // The mask texture and technique are set on the shared `spriteBasic` effect before
                // drawing. `shipPos` is given the fitted region's width and height.
                SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.GameArt[163]);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["DistortEffect"];
                SCREEN_MANAGER.spriteBasic.Parameters["shipPos"].SetValue(new Vector2((float)this.region.Width, (float)this.region.Height));
                batch.Draw(PLAYER.currentShip.top, this.region, default(Rectangle?), new Color(197, 250, 255, 220), this.rotAngle, this.targetOrigin, SpriteEffects.None, 0f);
                // The default technique is restored straight away so later sprites drawn with
                // `spriteBasic` do not pick up the distortion.
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            }
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            if (drawit && PLAYER.currentShip != null)
            {
                // This is the same placement as `drawOver`, but with alpha 120 instead of 220.
                batch.Draw(PLAYER.currentShip.top, this.region, default(Rectangle?), new Color(197, 250, 255, 120), this.rotAngle, this.targetOrigin, SpriteEffects.None, 0f);
            }
        }
    }
}
