/*
 * Defines an empty set of per-frame hooks for module animations, which subclasses override as
 * needed. CapacitorAnim turns a 0–1 fill level into the alpha of a glow texture and draws it
 * either unrotated or turned a quarter turn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

//description of module animation
namespace CoOpSpRpG
{
    //base class for modules in micro cosm module class
    public class ModuleAnimation
    {
        public Vector2 offset;
        public Rectangle bBox;
        public MicroCosm cosm;
        public byte rotation;


        public virtual void update(float elapsed) { }
        public virtual void drawWayUnder(SpriteBatch batch) { }
        public virtual void drawUnder(SpriteBatch batch) { }
        public virtual void drawUnderAdd(SpriteBatch batch) { }
        public virtual void drawOver(SpriteBatch batch) { }
    }


    //draw a glow to indicate node filling up
    public class CapacitorAnim : ModuleAnimation
    {
        public Texture2D art;
        /// <summary>
        /// Set from outside; update copies it into the glow's alpha.
        /// </summary>
        public float filled;//0-1
        
        private Vector2 homeOffset;
        private Vector2 artOrigin;
        private Color drawColor = Color.White;

        /// <summary>
        /// A quarter-turned glow is drawn around its centre, so its offset from the module corner
        /// swaps width and height.
        /// </summary>
        public CapacitorAnim(byte r, Texture2D glowArt)
        {
            art = glowArt;
            artOrigin = new Vector2(glowArt.Width / 2f, glowArt.Height / 2f);
            if (r == 1)
                homeOffset = new Vector2(artOrigin.Y, artOrigin.X);
            else homeOffset = artOrigin;
        }

        public override void update(float elapsed)
        {
            // Fill 0 to 1 maps to alpha 0 to 255; for example, 0.5 gives 127.
            drawColor.A = (byte)(filled * 255);
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
            // Rotation 0 draws at the offset with no pivot. Rotation 1 turns the art a quarter
            // turn around its centre. Any other rotation draws nothing.
            switch (rotation)
            {
                case 0:
                    batch.Draw(art, offset, drawColor);
                    break;
                case 1:
                    batch.Draw(art, offset + homeOffset, null, drawColor, (float)(Math.PI) / 2, artOrigin, 1f, SpriteEffects.None, 0f);
                    break;
            }
        }
    }
}
