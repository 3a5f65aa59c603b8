using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Missile contrails: each addParticle drops one quad at the missile's position, joined to the
    /// quad whose id it is given, so a chain of ids draws one continuous trail that fades from
    /// its start colour to its end colour over Duration.
    /// </summary>
    public abstract class CotrailSystem : ParticleRing<CotrailVertex>
    {
        protected CotrailSystem(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override VertexDeclaration Declaration
        {
            get { return CotrailVertex.VertexDeclaration; }
        }

        protected override void LoadParticleEffect()
        {
            loadEffect("CotrailEffect");
        }

        /// <summary>
        /// Starts a new trail; returns the id to pass to the next addParticle of the same trail.
        /// </summary>
        public int addParticle(Vector2 position, Vector2 direction, float width, Color startColor, Color endColor)
        {
            return addParticle(position, direction, width, -1, startColor, endColor);
        }

        /// <summary>
        /// Continues the trail whose last id is previousID: the new quad spans from that point to
        /// this one. Returns this quad's id, or previousID when the system is full.
        /// </summary>
        public int addParticle(Vector2 position, Vector2 direction, float width, int previousID, Color startColor, Color endColor)
        {
            Vector2 center = position;
            if (previousID >= 0 && previousID < MaxParticles)
            {
                center = particles[previousID * 4].Position;
            }
            int slot = claimSlot();
            if (slot < 0)
            {
                return previousID;
            }
            for (int i = 0; i < 4; i++)
            {
                CotrailVertex v = new CotrailVertex();
                v.Corner = Corners[i];
                v.Position = position;
                v.Center = center;
                v.Direction = direction * width;
                v.Time = currentTime;
                v.startColor = startColor;
                v.endColor = endColor;
                particles[slot * 4 + i] = v;
            }
            return slot;
        }
    }
}
