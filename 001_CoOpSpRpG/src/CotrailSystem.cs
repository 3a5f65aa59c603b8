using System;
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
    public abstract class CotrailSystem
    {
        protected ContentManager content;
        protected GraphicsDevice graphicsDevice;

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectViewportScaleParameter;
        protected EffectParameter effectTimeParameter;

        protected string TextureName;
        protected int MaxParticles = 1000;
        protected TimeSpan Duration = TimeSpan.FromSeconds(1);
        protected BlendState Blending = BlendState.Additive;

        CotrailVertex[] particles;
        short[] indices;
        protected int firstActiveParticle;
        protected int firstFreeParticle;
        protected float currentTime;

        protected CotrailSystem(ContentManager content, GraphicsDevice graphicsDevice)
        {
            this.content = content;
            this.graphicsDevice = graphicsDevice;
            InitializeSettings();
            particles = new CotrailVertex[MaxParticles * 4];
            indices = new short[MaxParticles * 6];
            for (int i = 0; i < MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Vector2(-1, -1);
                particles[i * 4 + 1].Corner = new Vector2(1, -1);
                particles[i * 4 + 2].Corner = new Vector2(1, 1);
                particles[i * 4 + 3].Corner = new Vector2(-1, 1);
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

        protected virtual void LoadParticleEffect()
        {
            particleEffect = content.Load<Effect>("CotrailEffect").Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["Texture"].SetValue(content.Load<Texture2D>(TextureName));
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
            int nextFreeParticle = firstFreeParticle + 1;
            if (nextFreeParticle >= MaxParticles)
            {
                nextFreeParticle = 0;
            }
            if (nextFreeParticle == firstActiveParticle)
            {
                return previousID;
            }
            Vector2 center = position;
            if (previousID >= 0 && previousID < MaxParticles)
            {
                center = particles[previousID * 4].Position;
            }
            for (int i = 0; i < 4; i++)
            {
                particles[firstFreeParticle * 4 + i].Position = position;
                particles[firstFreeParticle * 4 + i].Center = center;
                particles[firstFreeParticle * 4 + i].Direction = direction * width;
                particles[firstFreeParticle * 4 + i].Time = currentTime;
                particles[firstFreeParticle * 4 + i].startColor = startColor;
                particles[firstFreeParticle * 4 + i].endColor = endColor;
            }
            int id = firstFreeParticle;
            firstFreeParticle = nextFreeParticle;
            return id;
        }

        public void update(float elapsed)
        {
            currentTime += elapsed;
            float particleDuration = (float)Duration.TotalSeconds;
            while (firstActiveParticle != firstFreeParticle)
            {
                if (currentTime - particles[firstActiveParticle * 4].Time < particleDuration)
                {
                    break;
                }
                firstActiveParticle++;
                if (firstActiveParticle >= MaxParticles)
                {
                    firstActiveParticle = 0;
                }
            }
        }

        public void draw()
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
                indices, 0, (end - start) * 2, CotrailVertex.VertexDeclaration);
        }
    }
}
