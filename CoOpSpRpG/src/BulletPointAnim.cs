using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Class represents a vector position in the battle field that will follow the bullet it is bound to,
    /// allow you to perform certain behaviors during the course of the bullet's life.
    /// i.e.: Tracers, Smoke Trails, Chainguns 
    /// </summary>
    public class BulletPointAnim : Animation
    {
        public Vector2 position;
        public float bulletRot;
        /// <summary>
        /// True if this animation is just for visual effects of the bullet.
        /// False if this animation is the main event of the bullet's behavior.
        /// </summary>
        public bool showBullet;

        /// <summary>
        /// Performs the behavior on the bullet's medium (a particle system) during the course of the animation.
        /// </summary>
        /// <param name="bullet">Reference to the bullet itself.</param>
        /// <param name="elapsed">The time elapsed since the last frame.</param>
        public virtual void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {

        }

        /// <summary>
        /// Terminate the animation.
        /// </summary>
        /// <param name="exactSpot">Where exactly the bullet hit.</param>
        /// <param name="hit">True if the bullet hit something, false if it expired.</param>
        public virtual void shutDown(Vector2 exactSpot, bool hit)
        {
            visible = false;
        }
    }
}
