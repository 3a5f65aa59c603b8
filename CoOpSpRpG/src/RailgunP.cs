/*
 * Configures an additive particle system of white, non-rotating particles with a fixed 0.4
 * lifetime and a start size between 7 and 9. InitializeSettings fills the inherited settings.
 * LoadParticleEffect copies them, with this class's rotation and size ranges, into a cloned shader
 * effect, and keeps the view, projection, viewport-scale and time parameters in inherited fields.
 * Because LoadParticleEffect reads the rotation values set in InitializeSettings,
 * InitializeSettings has to run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// Railgun particle.
    /// </summary>
    class RailgunP : ParticleSystem
    {
        /// <summary>
        /// In radians
        /// </summary>
        private float MinRotateSpeed;
        private float MaxRotateSpeed;

        private float MinStartSize = 7; 
        private float MaxStartSize = 9;
        /// <summary>
        /// End sizes are never assigned, so EndSize reaches the shader as (0, 0).
        /// </summary>
        private float MinEndSize;
        private float MaxEndSize;

        public RailgunP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "Railgunparticle";

            MaxParticles = 10000;

            Duration = TimeSpan.FromSeconds(0.4f);

            DurationRandomness = 0;

            MinHorizontalVelocity = 2; 
            MaxHorizontalVelocity = 3;

            MinVerticalVelocity = 2; 
            MaxVerticalVelocity = 3;

            EndVelocity = 0.2f;

            MinColor = Color.White;
            MaxColor = Color.White;

            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;

            EmitterVelocitySensitivity = 1f;

            Blending = BlendState.Additive;
        }

        protected override void LoadParticleEffect()
        {
            Effect loadedEffect = content.Load<Effect>("RailgunEffect");

            // Cloning keeps the parameter values set below off the cached Effect that
            // ContentManager returns for this asset name, which other loaders of the same asset
            // share.
            particleEffect = loadedEffect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["EndVelocity"].SetValue(EndVelocity);
            parameters["MinColor"].SetValue(MinColor.ToVector4());
            parameters["MaxColor"].SetValue(MaxColor.ToVector4());

            // Both rotation bounds are 0, so the pair sent here is (0, 0).
            parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));

            parameters["StartSize"].SetValue(new Vector2(MinStartSize, MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(MinEndSize, MaxEndSize));

            Texture2D texture = content.Load<Texture2D>(TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}
