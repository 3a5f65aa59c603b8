/*
 * Bag of particle-effect settings held as public fields with defaults. Most fields come in Min/Max
 * pairs that bound a random range.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles = 500;
        public TimeSpan Duration = TimeSpan.FromSeconds(2.0);
        public float DurationRandomness;
        public float EmitterVelocitySensitivity = 1f;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity = 15f;
        public float MinVerticalVelocity = 10f;
        public float MaxVerticalVelocity = 20f;
        public Vector3 Gravity = new Vector3(0.0f, 0.0f, 0.0f);
        public float EndVelocity = 0.75f;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed = -1f;
        public float MaxRotateSpeed = 1f;
        public float MinStartSize = 40f;
        public float MaxStartSize = 50f;
        public float MinEndSize = 110f;
        public float MaxEndSize = 160f;
        /// <summary>
        /// Non-premultiplied blending treats colors as straight alpha, which suits textures whose
        /// colors are not multiplied by alpha.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
