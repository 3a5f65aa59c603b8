using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Particle system kind for the spinning, size-ranged styles (blood, death smoke); it draws
    /// like any other system, its subclasses load the effects that read the extra settings.
    /// </summary>
    public abstract class ParticleSystemAdv : ParticleSystem
    {
        protected ParticleSystemAdv(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }
    }
}
