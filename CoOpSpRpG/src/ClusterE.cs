/*
 * Configures and loads a particle system that draws the "ClusterParticle" texture through the
 * "ClusterEffect" shader, with up to 10000 particles lasting about 1.1 seconds. InitializeSettings
 * assigns the base settings and this class's size and rotation ranges. LoadParticleEffect then
 * copies those values into a cloned effect, so the settings must already hold their final values
 * when the effect is loaded.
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
    class ClusterE :ParticleSystem
    {
        /// <summary>
        /// Both rotation bounds are set to 0 in InitializeSettings, so the shader receives a (0, 0)
        /// range and the particles do not spin.
        /// </summary>
        float MinRotateSpeed, MaxRotateSpeed;
        /// <summary>
        /// These ranges are larger than the blood system's: start size 12 to 36 and end size 30 to
        /// 48, sent to the shader as (min, max) pairs.
        /// </summary>
        float MinStartSize = 12, MaxStartSize = 36;
        float MinEndSize = 30, MaxEndSize = 48;

        public ClusterE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }



        protected override void InitializeSettings()
        {
            TextureName = "ClusterParticle";
            MaxParticles = 10000;
            Duration = TimeSpan.FromSeconds(1.1f);
            DurationRandomness = 0.2f;
            MinHorizontalVelocity = 0.2f;
            MaxHorizontalVelocity = 0.2f;
            MinVerticalVelocity = 0.2f;
            MaxVerticalVelocity = 0.2f;
            EndVelocity = 0.2f;
            MinColor = Color.White;
            MaxColor = Color.White;
            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;
            EmitterVelocitySensitivity = 1f;
            Blending = BlendState.AlphaBlend;
        }


        protected override void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("ClusterEffect");
            // Cloned so that writing these parameters does not change the shared instance that
            // other loads of "ClusterEffect" from the same content manager would return.
            particleEffect = effect.Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            // Per-frame inputs are stored as handles here; only the fixed settings below get
            // values at load time.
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

            // The texture is loaded by the name chosen in InitializeSettings, so changing
            // TextureName there changes the sprite used.
            Texture2D texture = content.Load<Texture2D>(TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}
