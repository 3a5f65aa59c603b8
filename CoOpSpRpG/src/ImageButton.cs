/*
 * A clickable button drawn from one of three textures: grey while grey is set, glow while hovered,
 * and the base image otherwise. The region takes the base texture's unscaled size at construction
 * and moves with the position setter. hover stores its result in glow, which Draw then reads. When
 * scaling is set, the images are drawn at CONFIG.uiScale, but the region keeps the unscaled size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class ImageButton : Clickable
    {

        public Texture2D art;
        public Texture2D glowArt;
        public Texture2D greyArt;
        public bool glowAdd;
        Vector2 _position;
        public bool scaling;

        public ImageButton(Texture2D b, Texture2D glow, Texture2D grey, byte whatDo = 0)
        {
            art = b;
            glowArt = glow;
            greyArt = grey;
            region = new Rectangle(0, 0, b.Width, b.Height);
            action = whatDo;
        }

        /// <summary>
        /// The setter moves the region's corner along with the drawn position, truncated to
        /// integers, so hit-tests follow the image.
        /// </summary>
        public Vector2 position 
        { 
            get 
            {
                return _position;
            } 
            set
            {
                _position = value;
                region.X = (int)value.X;
                region.Y = (int)value.Y;
            }
        }

        public override bool hover(Rectangle test)
        {
            glow = base.hover(test);
            return glow;
        }

        /// <summary>
        /// Grey takes priority over glow, and glow over the base image. A missing alternate texture
        /// falls back to the base image. With glowAdd, the base image is drawn underneath the glow
        /// art, so the glow art can act as an overlay.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            if (visible)
            {
                if (scaling)
                {
                    if (grey && greyArt != null)
                    {
                        batch.Draw(greyArt, _position, null, Color.White, 0f,
                            Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
                    }
                    else if (glow && glowArt != null)
                    {
                        if (glowAdd)
                        {
                            batch.Draw(art, _position, null, Color.White, 0f, Vector2.Zero,
                            CONFIG.uiScale, SpriteEffects.None, 0f);
                        }
                        batch.Draw(glowArt, _position, null, Color.White, 0f, Vector2.Zero,
                            CONFIG.uiScale, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        batch.Draw(art, _position, null, Color.White, 0f, Vector2.Zero,
                            CONFIG.uiScale, SpriteEffects.None, 0f);
                    }
                }
                else
                {
                    if (grey && greyArt != null)
                    {
                        batch.Draw(greyArt, _position, Color.White);
                    }
                    else if (glow && glowArt != null)
                    {
                        if (glowAdd)
                        {
                            batch.Draw(art, _position, Color.White);
                        }
                        batch.Draw(glowArt, _position, Color.White);
                    }
                    else
                    {
                        batch.Draw(art, _position, Color.White);
                    }
                }
            }
        }
    }
}
