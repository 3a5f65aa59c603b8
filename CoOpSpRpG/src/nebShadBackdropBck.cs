/*
 * Drives an animated nebula shader from a small charge-and-discharge simulation. Update adds
 * random charge to 32 sparkle values and starts a discharge when one passes a shrinking threshold.
 * Drained charge becomes pulse and momentum, and pulse also sets how fast two scroll offsets
 * drift. drawUnder passes the offsets and a compressed pulse to nebulaEffect, renders into baseRT,
 * then draws baseRT to the screen through HDRsprite with an intensity that rises by 0.01 per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class NebShadBackdropBck : ScrollingBackdrop
    {

        /// <summary>
        /// chargeRate is the time between charge steps, in the units of elapsed. chargeAmt is the
        /// most one step adds, pulseRate and momentumRate turn drained charge into pulse and
        /// momentum, and jumpScale sets drift speed. surgeRate also changes at run time.
        /// </summary>
        float chargeRate = 0.12f;
        float chargeAmt = 6;
        float surgeRate = 0.03f;
        float pulseRate = 20;
        float momentumRate = 6;
        float jumpScale = 0.002f;

        Vector2 glowRegion;
        Vector2 noisePanner;
        Vector2 glowVelocity;
        Vector2 panVelocity;

        float pulse;
        float timer;

        float[] sparkles;
        /// <summary>
        /// The discharge threshold: charging lowers it and draining raises it.
        /// </summary>
        float bufferSize;
        float momentum;

        List<int> sparking;
        float logPulse;
        bool jumpNeeded;

        Star star;
        float starTimer;

        RenderTarget2D baseRT;
        float intensity;

        Matrix view;
        Matrix projection;
        float aspectRatio;

        public NebShadBackdropBck()
            : base()
        {
            sparkles = new float[32];
            sparking = new List<int>();
            bufferSize = 192;

            Vector3 cameraPos;
            for (int i = 0; i < sparkles.Length; i++)
            {
                sparkles[i] = RANDOM.Next(170) + 20;
            }

            star = new Star(Vector3.Zero, 1, 15, 50, 500, 1, SCREEN_MANAGER.Device);

            // Sized to the viewport with no depth buffer; resize rebuilds it at the new size after
            // disposing the old one.
            baseRT = new RenderTarget2D(SCREEN_MANAGER.Device, SCREEN_MANAGER.Device.Viewport.Width, 
                SCREEN_MANAGER.Device.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            cameraPos = new Vector3(0, 0, 800);
            view = Matrix.CreateLookAt(cameraPos, new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            projection = Matrix.CreatePerspectiveFieldOfView((float)(Math.PI / 2.0), aspectRatio, 1, 40000.0f);
        }

        public override void resize(int width, int height)
        {
            baseRT.Dispose();
            baseRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
        }

        public void jumpRandom()
        {
            //Normalize with ranges
            glowVelocity.X = (float)(RANDOM.NextDouble() - 0.5f);
            glowVelocity.Y = (float)(RANDOM.NextDouble() - 0.5f);
            // Glow drifts at twice the pan speed, 0.004 against 0.002 per unit of elapsed, each in
            // its own random direction.
            glowVelocity = Vector2.Normalize(glowVelocity) * jumpScale * 2;

            panVelocity.X = (float)(RANDOM.NextDouble() - 0.5f);
            panVelocity.Y = (float)(RANDOM.NextDouble() - 0.5f);
            panVelocity = Vector2.Normalize(panVelocity) * jumpScale;
        }

        public override void Update(Vector2 scrollTracker, Vector2 cameraPos, float scale, float elapsed, bool lookMode)
        {
            timer += elapsed;

            Vector2 displacementBounds = new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);

            // Each charge step adds one random amount to three slots: the chosen index, its
            // double, and its double again, each wrapped into the array. Example: index 5 charges
            // slots 5, 10 and 20; index 20 charges 20, 8 and 16; index 0 charges slot 0 three
            // times.
            if (timer > chargeRate)
            {
                timer = 0;
                int ranPull = RANDOM.Next(sparkles.Length);
                float sparkPull = (float)RANDOM.NextDouble() * chargeAmt;
                sparkles[ranPull] += sparkPull;
                ranPull *= 2;

                if (ranPull >= sparkles.Length)
                {
                    ranPull %= sparkles.Length;
                }

                sparkles[ranPull] += sparkPull;
                ranPull *= 2;

                if (ranPull >= sparkles.Length)
                {
                    ranPull %= sparkles.Length;
                }

                sparkles[ranPull] += sparkPull;

                // Lowering the threshold by three times the added charge makes a discharge more
                // likely as charge builds.
                bufferSize -= sparkPull * 3;

                //check spark list to see if any sparkings (maybe ones that have already started to sparking too)
                for (int i = 0; i < sparkles.Length; i++)
                {
                    // Momentum lowers the threshold further. Each candidate passes with a 58%
                    // chance, and the break starts at most one discharge per charge step, halving
                    // pulse when it does.
                    if (sparkles[i] > bufferSize - momentum && !sparking.Contains(i) && RANDOM.NextDouble() > 0.42)
                    {
                        sparking.Add(i);
                        pulse = pulse / 2;
                        break;
                    }
                }
            }

            // Each frame, every discharging slot loses surgeRate, which feeds pulse, threshold and
            // momentum; surgeRate then grows by 3% of the remaining charge, so a discharge speeds
            // up. Once the rest is no more than surgeRate, it is released at once and the slot is
            // removed. The break is required because a List cannot change while foreach walks it,
            // and it leaves later slots undrained that frame.
            foreach (int item in sparking)
            {
                if (sparkles[item] > surgeRate)
                {
                    sparkles[item] -= surgeRate;
                    pulse += pulseRate * surgeRate;
                    bufferSize += surgeRate;
                    momentum += surgeRate * momentumRate;
                    surgeRate += 0.03f * sparkles[item];
                }
                else
                {
                    pulse += pulseRate;
                    bufferSize += sparkles[item];
                    momentum += sparkles[item] * momentumRate;
                    sparkles[item] = 0;
                    surgeRate /= 4;
                    sparking.Remove(item);
                    break;
                }
            }

            // New drift directions are chosen once, on the first frame after all discharges have
            // ended.
            if (sparking.Count > 0)
            {
                jumpNeeded = true;
            }
            else
            {
                if (jumpNeeded)
                {
                    jumpRandom();
                    jumpNeeded = false;
                }
            }

            // While pulse is at or below 0.2, both offsets drift 18 times faster.
            if (pulse > 0.2)
            {
                glowRegion += glowVelocity * elapsed;
                noisePanner += panVelocity * elapsed;
            }
            else
            {
                glowRegion += glowVelocity * elapsed * 18;
                noisePanner += panVelocity * elapsed * 18;
            }

            
            if (momentum > 0)
            {
                // Decays geometrically and then by a fixed 0.01 until it is exactly zero; for
                // example, 1.0 becomes 1/1.2 - 0.01, about 0.823.
                momentum /= 1.2f;

                if (momentum > 0.01)
                {
                    momentum -= 0.01f;
                }
                else
                {
                    momentum = 0;
                }
            }

            // Only a surgeRate above 0.14 is pulled back toward that floor; smaller values, such
            // as the initial 0.03 or a freshly quartered one, are left alone.
            if (surgeRate > 0.14)
            {
                surgeRate /= 1.4f;

                if (surgeRate > 0.14)
                {
                    surgeRate -= 0.002f;
                }
                else
                {
                    surgeRate = 0.14f;
                }
            }

            if (pulse > 0)
            {
                // Pulse loses 6 × elapsed of itself, then 0.012 more, and is set to zero once it
                // is 0.015 or less.
                pulse -= pulse * 6 * elapsed;

                if (pulse > 0.015)
                {
                    pulse -= 0.012f;
                }
                else
                {
                    pulse = 0;
                }
            }

            // Compresses pulse for the shader: pulse / 2 below 10 and 5 × log10 above, both giving
            // 5 at 10; a pulse of 100 gives 10.
            if (pulse < 10)
            {
                logPulse = pulse / 2;
            }
            else
            {
                logPulse = (float)Math.Log10(pulse) * 5;
            }
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            //background effect
            SCREEN_MANAGER.nebulaEffect.Parameters["PanTexture"].SetValue(SCREEN_MANAGER.SceneArt[2]);

            SCREEN_MANAGER.nebulaEffect.Parameters["EmissionTexture"].SetValue(SCREEN_MANAGER.SceneArt[1]);

            SCREEN_MANAGER.nebulaEffect.Parameters["RegionTexture"].SetValue(SCREEN_MANAGER.SceneArt[0]);

            SCREEN_MANAGER.nebulaEffect.Parameters["DisplacementScroll"].SetValue(noisePanner);
            SCREEN_MANAGER.nebulaEffect.Parameters["Pulse"].SetValue(logPulse);
            SCREEN_MANAGER.nebulaEffect.Parameters["RegionScroll"].SetValue(glowRegion);

            star.drawSurface(batch);

            // In the first pass, the nebula effect covers a full-target quad in baseRT; the back
            // buffer is then restored for the HDR pass.
            SCREEN_MANAGER.Device.SetRenderTarget(baseRT);
            // The target discards its contents between uses, so it is cleared to black before each
            // pass.
            SCREEN_MANAGER.Device.Clear(Color.Black);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.nebulaEffect);
            batch.Draw(SCREEN_MANAGER.SceneArt[0], new Rectangle(0, 0, baseRT.Width, baseRT.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(null);

            intensity += 0.01f;
            SCREEN_MANAGER.HDRsprite.Parameters["intensity"].SetValue(intensity);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.HDRsprite);
            batch.Draw(baseRT, Vector2.Zero, Color.White);
            batch.End();
        }
    }
}
