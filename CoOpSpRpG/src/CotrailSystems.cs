/*
 * Two contrail particle settings that share one texture, an 8000-particle limit and additive
 * blending. They differ only in how long each particle lasts: 1.5 seconds for missiles and 0.5
 * seconds for fighters. Each constructor hands the content manager and graphics device to
 * CotrailSystem, and the settings are supplied through the InitializeSettings override.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Missile contrails.
    /// </summary>
    class CotrailE : CotrailSystem
    {
        public CotrailE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "light_line_mid";
            MaxParticles = 8000;
            Duration = TimeSpan.FromSeconds(1.5f);
            // With additive blending, overlapping trail particles brighten each other instead of
            // covering one another.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Short contrails of fighters.
    /// </summary>
    class CotrailShortE : CotrailSystem
    {
        public CotrailShortE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "light_line_mid";
            MaxParticles = 8000;
            Duration = TimeSpan.FromSeconds(0.5f);
            Blending = BlendState.Additive;
        }
    }
}
