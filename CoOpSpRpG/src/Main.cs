using System;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    /// <summary>
    /// Tracer particles live only 0.10 s with no randomness, so each streak fades at a fixed rate
    /// behind the round.
    /// </summary>
    internal class TracerShell : TracerSystem
    {
        public TracerShell(ContentManager content, GraphicsDevice graphicsDevice) : base(content, graphicsDevice) { }
        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // Duration is read again in LoadParticleEffect and baked into the shader, so changing
            // it after load has no effect on drawing.
            Duration = TimeSpan.FromSeconds(0.10f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }

        /// <summary>
        /// Helper for loading and initializing the particle effect.
        /// </summary>
        protected override void LoadParticleEffect()
        {
            // Uses "TracerEffect" rather than the "TrailEffect" shared by the trail systems below,
            // so its parameter names must match that shader.
            Effect effect = content.Load<Effect>("TracerEffect");

            // If we have several particle systems, the content manager will return
            // a single shared effect instance to them all. But we want to preconfigure
            // the effect with parameters that are specific to this particular
            // particle system. By cloning the effect, we prevent one particle system
            // from stomping over the parameter settings of another.
            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // Look up shortcuts for parameters that change every frame.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters that do not change.
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            // Width and intensity are fixed per system; this one is the narrowest at 1.0.
            parameters["width"].SetValue(1.0f);
            parameters["intensity"].SetValue(1.3f);

            Texture2D texture = content.Load<Texture2D>(TextureName);

            parameters["Texture"].SetValue(texture);
        }
    }

    /// <summary>
    /// Trail system with a 0.55 s lifetime, drawn additively from the same texture as the tracer.
    /// </summary>
    internal class TrailHellbore : TrailSystem
    {
        public TrailHellbore(ContentManager content, GraphicsDevice graphicsDevice) : base(content, graphicsDevice) { }
        protected override void InitializeSettings()
        {
            TextureName = "Trail02";
            // With zero randomness every particle of this trail expires exactly 0.55 s after it is
            // added.
            Duration = TimeSpan.FromSeconds(0.55f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }

        /// <summary>
        /// Helper for loading and initializing the particle effect.
        /// </summary>
        protected override void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("TrailEffect");

            // If we have several particle systems, the content manager will return
            // a single shared effect instance to them all. But we want to preconfigure
            // the effect with parameters that are specific to this particular
            // particle system. By cloning the effect, we prevent one particle system
            // from stomping over the parameter settings of another.
            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // Look up shortcuts for parameters that change every frame.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters that do not change.
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            // Twice the tracer width at the same intensity, so this trail reads as thicker but not
            // brighter.
            parameters["width"].SetValue(2.0f);
            parameters["intensity"].SetValue(1.3f);

            Texture2D texture = content.Load<Texture2D>(TextureName);

            parameters["Texture"].SetValue(texture);
        }
    }

    /// <summary>
    /// Longest-lived trail at 2 s; with additive blending, overlapping segments brighten where the
    /// beam lingers.
    /// </summary>
    internal class TrailBeam : TrailSystem
    {
        public TrailBeam(ContentManager content, GraphicsDevice graphicsDevice) : base(content, graphicsDevice) { }
        protected override void InitializeSettings()
        {
            // A different texture from the other two systems; it must exist in the content
            // pipeline or loading throws.
            TextureName = "Trail05";
            Duration = TimeSpan.FromSeconds(2.0f);
            DurationRandomness = 0f;
            Blending = BlendState.Additive;
        }

        /// <summary>
        /// Helper for loading and initializing the particle effect.
        /// </summary>
        protected override void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("TrailEffect");

            // If we have several particle systems, the content manager will return
            // a single shared effect instance to them all. But we want to preconfigure
            // the effect with parameters that are specific to this particular
            // particle system. By cloning the effect, we prevent one particle system
            // from stomping over the parameter settings of another.
            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // Look up shortcuts for parameters that change every frame.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters that do not change.
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["width"].SetValue(2.0f);
            // Slightly brighter than the other systems (1.45 against 1.3) on a 2.0 width.
            parameters["intensity"].SetValue(1.45f);

            Texture2D texture = content.Load<Texture2D>(TextureName);

            parameters["Texture"].SetValue(texture);
        }
    }
}
