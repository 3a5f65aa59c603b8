using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Settings-driven billboard particle system: each particle is a quad whose motion, size and
    /// fade the effect works out on the GPU from its start values and age. Subclasses set the
    /// values in InitializeSettings and may load their own effect in LoadParticleEffect.
    /// </summary>
    public abstract class ParticleSystem : ParticleRing<ParticleVertex>
    {
        protected float DurationRandomness;
        protected float EmitterVelocitySensitivity = 1;
        protected float MinHorizontalVelocity;
        protected float MaxHorizontalVelocity;
        protected float MinVerticalVelocity;
        protected float MaxVerticalVelocity;
        protected float EndVelocity = 1;
        protected Color MinColor = Color.White;
        protected Color MaxColor = Color.White;
        protected float MinRotateSpeed;
        protected float MaxRotateSpeed;
        protected float MinStartSize = 10;
        protected float MaxStartSize = 10;
        protected float MinEndSize = 10;
        protected float MaxEndSize = 10;

        readonly List<ParticleVertex> scheduled = new List<ParticleVertex>();

        static Random random = new Random();

        protected ParticleSystem(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override VertexDeclaration Declaration
        {
            get { return ParticleVertex.VertexDeclaration; }
        }

        /// <summary>
        /// Loads the shared particle effect, cloned so this system's settings stay its own.
        /// </summary>
        protected override void LoadParticleEffect()
        {
            EffectParameterCollection parameters = loadEffect("ParticleEffect");
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["EndVelocity"].SetValue(EndVelocity);
            parameters["MinColor"].SetValue(MinColor.ToVector4());
            parameters["MaxColor"].SetValue(MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(MinStartSize, MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(MinEndSize, MaxEndSize));
        }

        /// <summary>
        /// Adds the particles scheduled since the last update, then ages the system.
        /// </summary>
        public override void update(float elapsed)
        {
            lock (scheduled)
            {
                foreach (ParticleVertex p in scheduled)
                {
                    emit(p.Position, p.Velocity, p.Parameters, p.ParametersB);
                }
                scheduled.Clear();
            }
            base.update(elapsed);
        }

        public void addParticle(Vector3 position, Vector3 velocity)
        {
            emit(position, velocity, Vector4.Zero, Vector4.Zero);
        }

        /// <summary>
        /// Velocity, or a colour for the light systems, with two values that the system's effect
        /// reads (such as size and duration scale).
        /// </summary>
        public void addParticle(Vector3 position, Vector3 velocity, float paramA, float paramB)
        {
            emit(position, velocity, new Vector4(paramA, paramB, 0, 0), Vector4.Zero);
        }

        /// <summary>
        /// A muzzle flash of the given width and length, turned by rotation; id picks its art.
        /// </summary>
        public void addParticle(Vector3 position, Vector2 size, float rotation, float id)
        {
            emit(position, Vector3.Zero, new Vector4(size, rotation, id), Vector4.Zero);
        }

        public void addParticle(Vector3 position, Vector3 velocity, Vector3 color, float paramA, float paramB)
        {
            emit(position, velocity, new Vector4(paramA, paramB, 0, 0), new Vector4(color, 0));
        }

        public void addParticle(Vector3 position, Vector3 color, float paramA, float paramB, float paramC, float paramD, float paramE)
        {
            emit(position, Vector3.Zero, new Vector4(paramA, paramB, paramC, paramD), new Vector4(color, paramE));
        }

        /// <summary>
        /// A wave: normal and colour intensity, start and end radius, its own duration and the
        /// ids of its distortion map and normal map.
        /// </summary>
        public void addParticle(Vector3 position, float normalIntensity, float intensity, float initial, float final, float duration, byte mapID, byte normalID)
        {
            emit(position, Vector3.Zero, new Vector4(normalIntensity, intensity, initial, final), new Vector4(duration, mapID, normalID, 0));
        }

        /// <summary>
        /// Queues a particle to be added at the next update, for callers outside the draw thread.
        /// </summary>
        public void scheduleParticle(Vector3 position, Vector3 velocity, Vector3 color, float paramA, float paramB)
        {
            ParticleVertex p = new ParticleVertex();
            p.Position = position;
            p.Velocity = velocity;
            p.Parameters = new Vector4(paramA, paramB, 0, 0);
            p.ParametersB = new Vector4(color, 0);
            lock (scheduled)
            {
                scheduled.Add(p);
            }
        }

        /// <summary>
        /// Writes one particle into the next free slot; when the ring is full the particle is
        /// dropped.
        /// </summary>
        void emit(Vector3 position, Vector3 velocity, Vector4 parameters, Vector4 parametersB)
        {
            int slot = claimSlot();
            if (slot < 0)
            {
                return;
            }
            velocity *= EmitterVelocitySensitivity;
            float horizontalVelocity = MathHelper.Lerp(MinHorizontalVelocity, MaxHorizontalVelocity, (float)random.NextDouble());
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Y += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Z += MathHelper.Lerp(MinVerticalVelocity, MaxVerticalVelocity, (float)random.NextDouble());
            Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));
            for (int i = 0; i < 4; i++)
            {
                ParticleVertex v = new ParticleVertex();
                v.Corner = Corners[i];
                v.Position = position;
                v.Velocity = velocity;
                v.Random = randomValues;
                v.Time = currentTime;
                v.Parameters = parameters;
                v.ParametersB = parametersB;
                particles[slot * 4 + i] = v;
            }
        }
    }

    /// <summary>
    /// One corner of a particle quad.
    /// </summary>
    public struct ParticleVertex
    {
        public Vector2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;
        public Vector4 Parameters;
        public Vector4 ParametersB;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(8, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(20, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(36, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(40, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(56, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 3)
        );
    }
}
