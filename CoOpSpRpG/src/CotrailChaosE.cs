/*
 * Sets up a trail particle system that uses the `light_line_mid` texture, holds up to 8000
 * particles, gives each a 0.8 second lifetime and uses additive blending. `LoadParticleEffect`
 * loads the `Cotrail2Effect` shader and clones it. It keeps handles to the View, Projection,
 * ViewportScale and CurrentTime parameters for the base class to update. Duration and Texture are
 * set once at load.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CoOpSpRpG
{
    internal class CotrailChaosE : CotrailSystem
    {
        public CotrailChaosE(ContentManager content, GraphicsDevice graphicsDevice) : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            this.TextureName = "light_line_mid";
            this.MaxParticles = 8000;
            this.Duration = TimeSpan.FromSeconds(0.8f);
            this.Blending = BlendState.Additive;
        }

        protected override void LoadParticleEffect()
        {
            Effect effect = this.content.Load<Effect>("Cotrail2Effect");
            // A ContentManager hands back one cached Effect per asset name. Cloning gives this
            // system its own parameter values, so other systems that load the same shader are not
            // overwritten.
            this.particleEffect = effect.Clone();
            EffectParameterCollection parameters = this.particleEffect.Parameters;
            this.effectViewParameter = parameters["View"];
            this.effectProjectionParameter = parameters["Projection"];
            this.effectViewportScaleParameter = parameters["ViewportScale"];
            this.effectTimeParameter = parameters["CurrentTime"];
            // This copies the Duration chosen in `InitializeSettings`, so that method must already
            // have run for the shader lifetime to match the particle lifetime.
            parameters["Duration"].SetValue((float)this.Duration.TotalSeconds);
            Texture2D texture = this.content.Load<Texture2D>(this.TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}
