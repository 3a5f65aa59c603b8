/*
 * Configures an alpha-blended particle system of white, slowly drifting particles whose end sizes
 * are larger than their start sizes. InitializeSettings fills inherited settings such as lifetime,
 * velocity and colour. LoadParticleEffect pushes those values, plus this class's rotation and size
 * ranges, into a cloned shader effect, and keeps its view, projection, viewport-scale and time
 * parameters in inherited fields. The rotation speeds are only assigned in InitializeSettings, so
 * it must run before LoadParticleEffect for them to reach the shader.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{ 
    /// <summary>
    /// Death smoke.
    /// </summary>
    class ExplosionI : ParticleSystemAdv
    {
        /// <summary>
        /// Shared factor behind all four size bounds; with 3 the start sizes span 36 to 96 and the
        /// end sizes 144 to 186. Being static and read by the field initializers, a new value only
        /// affects instances created afterwards.
        /// </summary>
        private static float multi = 3f;

        /// <summary>
        /// In radians
        /// </summary>
        private float MinRotateSpeed;
        private float MaxRotateSpeed;

        private float MinStartSize = 12 * multi;
        private float MaxStartSize = 32 * multi;
        private float MinEndSize = 48 * multi;
        private float MaxEndSize = 62 * multi;

        public ExplosionI(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SmokeSUB_A";

            MaxParticles = 10000;

            Duration = TimeSpan.FromSeconds(1.65f);

            DurationRandomness = 0.4f;

            MinHorizontalVelocity = 0.2f;
            MaxHorizontalVelocity = 0.2f;

            MinVerticalVelocity = 0.2f; 
            MaxVerticalVelocity = 0.2f;

            EndVelocity = 0.2f;

            MinColor = Color.White;
            MaxColor = Color.White;

            MinRotateSpeed = 0;
            MaxRotateSpeed = 1f;

            EmitterVelocitySensitivity = 1f;

            Blending = BlendState.AlphaBlend;
        }

        protected override void LoadParticleEffect()
        {
            Effect loadedEffect = content.Load<Effect>("ScalableExplosionEffect");

            // Cloned because ContentManager hands back a cached, shared Effect, so setting
            // parameters on the copy leaves other users of that asset unaffected.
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

            parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));

            parameters["StartSize"].SetValue(new Vector2(MinStartSize, MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(MinEndSize, MaxEndSize));

            Texture2D texture = content.Load<Texture2D>(TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}
