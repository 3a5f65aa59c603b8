/*
 * Builds a debris piece from two same-sized pixel layers, uploading each to its own texture.
 * Opaque pixels in both layers are counted as mass, and their mean position becomes the art
 * origin; pieces below a shared pixel threshold are flagged insignificant. Each update moves and
 * spins the piece, fades its alpha byte, and rebuilds its transform and bounding box. Dispose or
 * the finalizer releases both textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Content;

namespace CoOpSpRpG
{
    public class Shard : Actor, IDisposable
    {
        public int Width, Height;

        /// <summary>
        /// Shared by all shards: findCenter flags a shard insignificant when its counted pixels
        /// fall below this.
        /// </summary>
        public static uint sigsize = 30;

        
        public bool insignificant = false;

        public Texture2D top;
        public Texture2D bot;

        public uint mass = 16;

        /// <summary>
        /// Drops by one every half second in update, so it goes from 255 to 0 in about 127.5
        /// seconds and then stays at 0.
        /// </summary>
        public byte fadeOut = 255;

        private float fadeTimer = 0;

        public Shard(Color[] topArt, Color[] botArt,  int width, int height)
        {
            Width = width; Height = height;
            top = new Texture2D(SCREEN_MANAGER.Device, width, height);
            bot = new Texture2D(SCREEN_MANAGER.Device, width, height);
            top.SetData<Color>(topArt);
            bot.SetData<Color>(botArt);            
            // checkMass runs before findCenter, which recounts the mass it divides by.
            checkMass(topArt, botArt);
            findCenter(topArt,botArt);
        }

        /// <summary>
        /// Counts pixels with any nonzero alpha in both layers. A fully transparent pair gets mass
        /// 1, so later division never hits zero. topD must be at least as long as botD.
        /// </summary>
        public uint checkMass(Color[] topD, Color[] botD)
        {
            mass = 0;
            for (int i = 0; i < botD.Length; i++)
            {
                if (botD[i].A > 0)
                {
                    mass++;
                }
                if (topD[i].A > 0)
                {
                    mass++;
                }
            }
            if (mass == 0)
            {
                mass = 1;
                insignificant = true;
            }
            return mass;
        }


        ~Shard()
        {
            Dispose(false);
        }

        public void Dispose() 
        {
            Dispose(true);
        }
        /// <summary>
        /// Each texture's Dispose is wrapped on its own, so an exception from one is discarded and
        /// the other is still released.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (top != null)
            { try { top.Dispose(); } catch { } }
            if (bot != null)
            { try { bot.Dispose(); } catch { } }           
        }


        public void findCenter(Color[] topArt, Color[] botArt)
        {
            if (mass == 0)
            {
                mass = 1;
                insignificant = true;
            }
            artOrigin = new Vector2();
            mass = 0;
            float x = 0;
            float y = 0;
            // Each opaque pixel adds its column and row; with width 4, index 6 adds x 2 and y 1.
            // The threshold here is alpha above 10, stricter than in checkMass, and botArt must be
            // as long as topArt.
            for (int i = 0; i < topArt.Length; i++)
            {
                if (botArt[i].A > 10)
                {
                    mass++;
                    x += (i % top.Width);
                    y += (i / top.Width);
                }
                if (topArt[i].A > 10)
                {
                    mass++;
                    x += (i % top.Width);
                    y += (i / top.Width);
                }
            }
            if (mass == 0)
            {
                mass = 1;
                insignificant = true;
            }
            // This centroid is in texture pixels and becomes the rotation pivot in findHitbox.
            artOrigin.X = x / (float)mass;
            artOrigin.Y = y / (float)mass;
            if (mass < sigsize)
            {
                insignificant = true;
            }
        }

        public void update(float elapsed)
        {
            position += velocity * elapsed;
            if (float.IsNaN(rotationVelocity))
            {
                rotationVelocity = 0;
            }
            rotationAngle += rotationVelocity * elapsed;
            // A single wrap keeps the angle within [-π, π] as long as one frame turns less than
            // 2π.
            if (rotationAngle > MathHelper.Pi)
            {
                rotationAngle -= MathHelper.TwoPi;
            }
            if (rotationAngle < -MathHelper.Pi)
            {
                rotationAngle += MathHelper.TwoPi;
            }
            stopDrifting(elapsed);
            if (fadeOut > 0)
            {
                fadeTimer += elapsed;
                if (fadeTimer > 0.5)
                {
                    fadeTimer = 0;
                    fadeOut--;
                }
            }
            findHitbox();
        }
        public void findHitbox()
        {
            // Shifts the centroid to the origin, rotates about it, then moves it to the world
            // position. The box covers the whole texture rectangle, not only the opaque pixels.
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) *
                                               Matrix.CreateRotationZ(rotationAngle) *
                                               Matrix.CreateTranslation(new Vector3(position, 0));
            bBox = calculateBoundingRectangle(new Rectangle(0,0, bot.Width, bot.Height), transform);
        }


    }
}
