/*
 * Configures and loads a particle system that sprays the "blood_splash" texture through the
 * "BloodEffect" shader. InitializeSettings fills the base class's settings and this class's own
 * rotation and size ranges. LoadParticleEffect then writes those values into a private copy of the
 * shader, so the settings have to hold their final values before the effect is loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;


namespace CoOpSpRpG
{
    class BloodE : ParticleSystemAdv
    {
        /// <summary>
        /// Rotation-speed range, sent to the shader as a (min, max) pair and set to 0 and 1 in
        /// InitializeSettings.
        /// </summary>
        float MinRotateSpeed, MaxRotateSpeed;
        /// <summary>
        /// Start and end size ranges, also sent as (min, max) pairs: the start range is 8 to 12 and
        /// the end range is 18 to 24.
        /// </summary>
        float MinStartSize =8, MaxStartSize = 12;
        float MinEndSize =18 , MaxEndSize = 24;

        public BloodE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }



        protected override void InitializeSettings()
        {
            TextureName = "blood_splash";
            MaxParticles = 1200;
            Duration = TimeSpan.FromSeconds(0.7f);
            DurationRandomness = 0.4f;
            // The minimum and maximum velocities are equal, so the range is a single 0.2 value
            // with no random spread.
            MinHorizontalVelocity = 0.2f;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0.2f;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.2f;
            // Both colour bounds are white, so no tint variation is applied.
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed =1;
            EmitterVelocitySensitivity = 1f;
            Blending = BlendState.AlphaBlend;
        }


        protected override void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("BloodEffect");
            // The content manager returns a shared instance for the same asset name, so the effect
            // is cloned. Setting parameters on the loaded effect itself would change it for every
            // other user of "BloodEffect".
            particleEffect = effect.Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            // View, projection, viewport scale and time are kept as handles and get no values
            // here; only the fixed settings below are written at load time.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["EndVelocity"].SetValue(EndVelocity);
            parameters["MinColor"].SetValue(MinColor.ToVector4());
            parameters["MaxColor"].SetValue(MaxColor.ToVector4());

            parameters["RotateSpeed"].SetValue(
                new Vector2(MinRotateSpeed, MaxRotateSpeed));
            
            parameters["StartSize"].SetValue(
                new Vector2(MinStartSize, MaxStartSize));

            parameters["EndSize"].SetValue(
                new Vector2(MinEndSize, MaxEndSize));

            Texture2D texture = content.Load<Texture2D>(TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}
