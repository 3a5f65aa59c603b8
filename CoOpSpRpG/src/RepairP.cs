/*
 * Configures an additive particle system for up to 2000 particles with no velocity spread, a fixed
 * colour of (0, 230, 255), no rotation and a 1.5 lifetime, growing from size 7 to 12.
 * InitializeSettings fills the inherited settings. LoadParticleEffect copies them, along with this
 * class's rotation and size fields, into a cloned shader effect, and keeps the view, projection,
 * viewport-scale and time parameters in inherited fields. The rotation values come from
 * InitializeSettings, which therefore has to run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{ 
    /// <summary>
    /// Repair particle.
    /// </summary>
    class RepairP : ParticleSystem
    {
        /// <summary>
        /// In radians
        /// </summary>
        private float MinRotateSpeed;
        private float MaxRotateSpeed;

        /// <summary>
        /// Equal minimum and maximum give every particle the same start and end size, with no
        /// random spread.
        /// </summary>
        private float MinStartSize = 7; 
        private float MaxStartSize = 7;
        private float MinEndSize = 12;
        private float MaxEndSize = 12;

        public RepairP(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "SharpParticle";

            MaxParticles = 2000;

            Duration = TimeSpan.FromSeconds(1.5f);

            DurationRandomness = 0;

            MinHorizontalVelocity = 0; 
            MaxHorizontalVelocity = 0;

            MinVerticalVelocity = 0; 
            MaxVerticalVelocity = 0;

            EndVelocity = 1;

            MinColor = new Color(0, 230, 255);
            MaxColor = new Color(0, 230, 255);

            MinRotateSpeed = 0;
            MaxRotateSpeed = 0;

            EmitterVelocitySensitivity = 1f;

            Blending = BlendState.Additive;
        }

        protected override void LoadParticleEffect()
        {
            Effect loadedEffect = content.Load<Effect>("RepairEffect");

            // Cloned so that the parameter values set below stay on this instance rather than on
            // the Effect that ContentManager caches and shares.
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
