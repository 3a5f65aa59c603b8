using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    //damage side effect.  Simple animation for graphics of a fire burning inside the ship
    public class InternalFire : Animation
    {

        public static Texture2D art;
        public static Rectangle[] frames;

        private float timer;
        private int animIndex;

        /// <summary>
        /// frames must be loaded before the first instance is created, or frames.Length throws. The
        /// random start frame keeps neighbouring fires out of step.
        /// </summary>
        public InternalFire()
        {
            timer = 0f;
            animIndex = SOUND.random.Next(frames.Length);
        }

        //elapsed time step on battletimer
        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;
            // About ten frames per second, wrapping back to frame 0.
            if (timer > .1)
            {
                timer = 0f;
                animIndex += 1;
                if (animIndex >= frames.Length)
                    animIndex = 0;
            }
        }

        public override void draw(SpriteBatch batch, Vector2 where)
        {
            //lookup art and blit at location with where as the origin
            batch.Draw(art, where, frames[animIndex], Color.White);
        }
    }
}
