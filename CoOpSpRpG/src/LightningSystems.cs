/*
 * Two lightning effects built on LightningSystemAdv. They pass the content manager and graphics
 * device straight to the base constructor and differ only in the settings they fill in: both use
 * the same texture with additive blending, but the striking bolts last 0.25 seconds and the
 * travelling ones 0.35 seconds.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Lightning bolts that strike all at once.
    /// </summary>
    class LightningE : LightningSystemAdv
    {
        public LightningE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "light_line_mid";
            Duration = TimeSpan.FromSeconds(0.25f);
            // Additive blending adds each bolt's colour onto what is already drawn, so overlapping
            // bolts brighten one another instead of covering each other.
            Blending = BlendState.Additive;
        }
    }

    /// <summary>
    /// Lightning bolts that travel from source to target.
    /// </summary>
    class LightningPropE : LightningSystemAdv
    {
        public LightningPropE(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "light_line_mid";
            Duration = TimeSpan.FromSeconds(0.35f);
            Blending = BlendState.Additive;
        }
    }
}
