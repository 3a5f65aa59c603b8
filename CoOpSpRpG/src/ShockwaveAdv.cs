/*
 * Sets the shockwave base's texture, a pool of 200 waves, a 1.5 second life and additive blending.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Layered explosion shockwaves of heavy shots and warp collapses.
    /// </summary>
    class ShockwaveAdv : ShockwaveSystemAdv
    {
        public ShockwaveAdv(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        protected override void InitializeSettings()
        {
            TextureName = "shockwave";
            MaxParticles = 200;
            Duration = TimeSpan.FromSeconds(1.5f);
            // Additive blending adds each wave's colour to what is already drawn, so overlapping
            // waves brighten.
            Blending = BlendState.Additive;
        }
    }
}
