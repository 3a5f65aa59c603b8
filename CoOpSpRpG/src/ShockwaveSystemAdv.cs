/*
 * Shockwave waves are stored as quads of four vertices in the ring base's particles array.
 * AddParticle claims a slot, copies one set of wave parameters into all four corners, which differ
 * only in Corner, and stamps them with currentTime. ShockwaveVertex fixes the per-vertex layout,
 * Declaration passes that layout to the base, and LoadParticleEffect names the effect that reads
 * it. ShockwaveAdv fills in the settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Layered explosion shockwaves: each AddParticle places one wave quad whose colours, mass,
    /// radius and distortion the effect animates over the particle's age; waves are dropped
    /// Duration seconds after they start.
    /// </summary>
    public abstract class ShockwaveSystemAdv : ParticleRing<ShockwaveVertex>
    {
        protected ShockwaveSystemAdv(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override VertexDeclaration Declaration
        {
            get { return ShockwaveVertex.VertexDeclaration; }
        }

        protected override void LoadParticleEffect()
        {
            loadEffect("ShockwaveEffect");
        }

        /// <summary>
        /// Adds one wave: core and rim colours, mass and radius curves (z/w randomise them), three
        /// glow colours, distortion shape, timing and offsets, as the effect reads them.
        /// </summary>
        public void AddParticle(Vector3 position, Color coreColor, Color rimColor, Vector4 mass, Vector4 radius,
            Color glowA, Color glowB, Color glowC, Vector4 distortion, Vector2 scale, float fade, float delay,
            Vector2 drift, Vector2 size)
        {
            int slot = claimSlot();
            // A negative slot ends the call before any vertex is written, so the wave is dropped
            // without an error.
            if (slot < 0)
            {
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                // Each slot owns four consecutive vertices. For example, slot 3 fills vertices 12
                // to 15.
                int v = slot * 4 + i;
                // Corner is the only per-corner value. Every other field is copied unchanged into
                // all four vertices of the quad.
                particles[v].Corner = Corners[i];
                particles[v].Position = position;
                // All four corners get the same start time, so the whole quad shares one age while
                // the effect animates it.
                particles[v].Time = currentTime;
                particles[v].CoreColor = coreColor;
                particles[v].RimColor = rimColor;
                particles[v].GlowA = glowA;
                particles[v].GlowB = glowB;
                particles[v].GlowC = glowC;
                particles[v].Mass = mass;
                particles[v].Radius = radius;
                particles[v].Distortion = distortion;
                particles[v].Scale = scale;
                // fade goes into Timing.X and delay into Timing.Y.
                particles[v].Timing = new Vector2(fade, delay);
                particles[v].Drift = drift;
                particles[v].Size = size;
            }
        }
    }

    /// <summary>
    /// One corner of a shockwave quad: 8 + 12 + 4 + 5 * 4 + 3 * 16 + 4 * 8 = 124 bytes.
    /// </summary>
    public struct ShockwaveVertex
    {
        /// <summary>
        /// Field order and sizes must match the offsets in VertexDeclaration, because a struct's
        /// fields are laid out in declaration order by default. Reordering or retyping a field
        /// shifts every later offset.
        /// </summary>
        public Vector2 Corner;
        public Vector3 Position;
        public float Time;
        public Color CoreColor;
        public Color RimColor;
        public Color GlowA;
        public Color GlowB;
        public Color GlowC;
        public Vector4 Mass;
        public Vector4 Radius;
        public Vector4 Distortion;
        public Vector2 Scale;
        public Vector2 Timing;
        public Vector2 Drift;
        public Vector2 Size;

        /// <summary>
        /// Each offset is the running sum of the sizes before it. Corner's 8 bytes end at 8 and
        /// Position's 12 at 20. Time's 4 end at 24, five 4-byte Colors reach 44, three 16-byte
        /// Vector4s reach 92 and four 8-byte Vector2s reach 124. The effect's inputs must name the
        /// same usage and index pairs.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(8, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(20, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 1),
            new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 2),
            new VertexElement(36, VertexElementFormat.Color, VertexElementUsage.Color, 3),
            new VertexElement(40, VertexElementFormat.Color, VertexElementUsage.Color, 4),
            new VertexElement(44, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(60, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 3),
            new VertexElement(76, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 4),
            new VertexElement(92, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 5),
            new VertexElement(100, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 6),
            new VertexElement(108, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 7),
            new VertexElement(116, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 8)
        );
    }
}
