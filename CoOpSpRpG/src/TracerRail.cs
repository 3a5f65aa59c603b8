/*
 * Gives the rail tracer its texture, lifetime and blending, then loads a private copy of the
 * tracer shader, keeping the parameters updated later and fixing the others once.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Tracer of high tier hand railguns: wider, brighter and a little longer lived than the shell
    /// tracer.
    /// </summary>
    internal class TracerRail : TracerSystem
    {
        public TracerRail(ContentManager content, GraphicsDevice graphicsDevice) : base(content, graphicsDevice) { }

        protected override void InitializeSettings()
        {
            TextureName = "Trail05";
            Duration = TimeSpan.FromSeconds(0.2f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }

        protected override void LoadParticleEffect()
        {
            // Cloned because ContentManager hands every caller the same cached Effect; otherwise
            // the width and intensity set below would change other tracers using it.
            particleEffect = content.Load<Effect>("TracerEffect").Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            // Reads values that InitializeSettings sets, so those must already be in place when
            // this runs.
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["width"].SetValue(2.0f);
            parameters["intensity"].SetValue(1.6f);
            parameters["Texture"].SetValue(content.Load<Texture2D>(TextureName));
        }
    }
}
