using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Common part of the quad particle systems (ParticleSystem, CotrailSystem,
    /// ShockwaveSystemAdv): a ring of MaxParticles slots of four vertices each, live from
    /// firstActiveParticle up to firstFreeParticle, retired Duration seconds after they were
    /// added, and drawn through the system's effect. The ring keeps one slot empty, so
    /// MaxParticles - 1 can live at once. Subclasses set the values in InitializeSettings and load
    /// their effect in LoadParticleEffect; the constructor runs both.
    /// </summary>
    public abstract class ParticleRing<TVertex> where TVertex : struct
    {
        /// <summary>
        /// Corner offsets of a particle's four vertices, in the order the index list draws them.
        /// </summary>
        protected static readonly Vector2[] Corners = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };

        protected ContentManager content;
        protected GraphicsDevice graphicsDevice;

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectViewportScaleParameter;
        protected EffectParameter effectTimeParameter;

        protected string TextureName;
        protected int MaxParticles = 100;
        protected TimeSpan Duration = TimeSpan.FromSeconds(1);
        protected BlendState Blending = BlendState.Additive;

        protected TVertex[] particles;
        short[] indices;
        float[] birth;
        protected int firstActiveParticle;
        protected int firstFreeParticle;
        protected float currentTime;

        protected ParticleRing(ContentManager content, GraphicsDevice graphicsDevice)
        {
            this.content = content;
            this.graphicsDevice = graphicsDevice;
            InitializeSettings();
            particles = new TVertex[MaxParticles * 4];
            birth = new float[MaxParticles];
            indices = new short[MaxParticles * 6];
            for (int i = 0; i < MaxParticles; i++)
            {
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
            LoadParticleEffect();
        }

        protected abstract void InitializeSettings();
        protected abstract void LoadParticleEffect();
        protected abstract VertexDeclaration Declaration { get; }

        /// <summary>
        /// Loads the named effect, cloned so this system's settings stay its own, binds the
        /// parameters the ring sets as it draws and sets Duration and Texture.
        /// </summary>
        protected EffectParameterCollection loadEffect(string name)
        {
            particleEffect = content.Load<Effect>(name).Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["Texture"].SetValue(content.Load<Texture2D>(TextureName));
            return parameters;
        }

        public void setCamera(Matrix view)
        {
            effectViewParameter.SetValue(view);
        }

        public void setProjection(Matrix projection)
        {
            effectProjectionParameter.SetValue(projection);
        }

        /// <summary>
        /// Takes the next free slot for a particle born now, whose four vertices the caller then
        /// writes at particles[slot * 4]; -1 when the ring is full and the particle is dropped.
        /// </summary>
        protected int claimSlot()
        {
            int nextFreeParticle = firstFreeParticle + 1;
            if (nextFreeParticle >= MaxParticles)
            {
                nextFreeParticle = 0;
            }
            if (nextFreeParticle == firstActiveParticle)
            {
                return -1;
            }
            int slot = firstFreeParticle;
            birth[slot] = currentTime;
            firstFreeParticle = nextFreeParticle;
            return slot;
        }

        /// <summary>
        /// Ages the system and retires the particles older than Duration; with none left the clock
        /// starts again from zero.
        /// </summary>
        public virtual void update(float elapsed)
        {
            currentTime += elapsed;
            float particleDuration = (float)Duration.TotalSeconds;
            while (firstActiveParticle != firstFreeParticle && currentTime - birth[firstActiveParticle] >= particleDuration)
            {
                firstActiveParticle++;
                if (firstActiveParticle >= MaxParticles)
                {
                    firstActiveParticle = 0;
                }
            }
            if (firstActiveParticle == firstFreeParticle)
            {
                currentTime = 0;
            }
        }

        public virtual void draw()
        {
            if (firstActiveParticle == firstFreeParticle)
            {
                return;
            }
            GraphicsDevice device = graphicsDevice;
            device.BlendState = Blending;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
            effectTimeParameter.SetValue(currentTime);
            foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                if (firstActiveParticle < firstFreeParticle)
                {
                    drawRange(device, firstActiveParticle, firstFreeParticle);
                }
                else
                {
                    drawRange(device, firstActiveParticle, MaxParticles);
                    if (firstFreeParticle > 0)
                    {
                        drawRange(device, 0, firstFreeParticle);
                    }
                }
            }
            device.DepthStencilState = DepthStencilState.Default;
        }

        void drawRange(GraphicsDevice device, int start, int end)
        {
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, particles, start * 4, (end - start) * 4,
                indices, 0, (end - start) * 2, Declaration);
        }
    }
}
