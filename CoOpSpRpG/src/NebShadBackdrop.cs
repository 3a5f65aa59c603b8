/*
 * Renders a layered space backdrop. Three fields of rotating asteroid sprites go into a colour
 * target and an occlusion target. A background image and a star go into a half-precision base
 * target. Then come light shafts, optional blur, post-processing, colour grading, additive arcs,
 * particles and grid-shader setup. Construction and resize build the render targets and the camera
 * matrices pushed into the shared shaders. Update rebuilds that camera on every call, spins the
 * rocks and runs a charge-and-discharge simulation over the sparkles array, which drives pulse,
 * momentum and the drift of glowRegion and noisePanner. drawUnder returns the occlusion target
 * with quadBatch still begun.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class NebShadBackdrop : ScrollingBackdrop, IDisposable
    {
        /// <summary>
        /// rtUpscale multiplies the 120×68 blur targets and the cavePrepass viewport size, giving
        /// 240×136 at the value 2; rtCorrection uses integer division, so 16 / 2 gives 8.
        /// </summary>
        static int rtUpscale = 2;
        static int rtCorrection = 16 / rtUpscale;
        /// <summary>
        /// testposition moves by testdirection * 2 on each Update call, so 2 units along X per
        /// call, regardless of elapsed time.
        /// </summary>
        Vector3 testposition = new Vector3(0f, 0, 0);
        Vector3 testdirection = new Vector3(1f, 0f, 0);
        /// <summary>
        /// glowRegion and noisePanner accumulate glowVelocity and panVelocity times elapsed in
        /// Update, 18 times faster while pulse is at or below 0.2.
        /// </summary>
        Vector2 glowRegion;
        Vector2 noisePanner;
        Vector2 glowVelocity;
        Vector2 panVelocity;
        Vector3 mouseposition;
        ArcBatch arcBatch;

        /// <summary>
        /// pulse rises while sparkles discharge, is halved whenever a new sparkle starts
        /// discharging, and decays toward zero every Update; logPulse is its compressed form.
        /// </summary>
        float pulse;
        float timer;
        float currentTime;
        /// <summary>
        /// Charge level per slot, 32 slots, seeded in the constructor with whole values from 20 to
        /// 189.
        /// </summary>
        float[] sparkles;
        int frame;
        int trailprevid = -1;
        /// <summary>
        /// Charge threshold: a sparkle must exceed bufferSize minus momentum to start discharging.
        /// It starts at 32 * 3 * 2 = 192, falls as charge is added and rises as charge is released.
        /// </summary>
        float bufferSize;
        /// <summary>
        /// chargeRate is the number of seconds between recharge steps; chargeAmt is the upper bound
        /// of the random charge added per step.
        /// </summary>
        float chargeRate = 0.12f;
        float chargeAmt = 6f;
        float momentum;
        /// <summary>
        /// Indices of sparkles currently discharging; the Contains check before Add keeps each
        /// index in the list at most once.
        /// </summary>
        List<int> sparking;
        /// <summary>
        /// Amount drained per Update from each discharging sparkle. It is shared by all of them,
        /// grows with the charge being drained, is divided by 4 when a sparkle empties, and decays
        /// when above 0.14.
        /// </summary>
        float surgeRate = 0.03f;
        float logPulse;
        float pulseRate = 20f;
        float momentumRate = 6f;
        /// <summary>
        /// Set while any sparkle discharges; on the first Update with none left, jumpRandom picks
        /// new drift directions and the flag clears.
        /// </summary>
        bool jumpNeeded;
        float jumpScale = 0.002f;
        /// <summary>
        /// resize uses gridZ as the Z translation in the Unproject matrix; Update sets it to -1500.
        /// </summary>
        float gridZ = 500f;
        Star star;
        float starTimer;
        RenderTarget2D baseRT; //target for area's backdrop and important stuff
        RenderTarget2D asteroidRT; //target for base with nebula over it
        RenderTarget2D occlusionRT; //target for occlusion sources
        bool trailexists;
        MouseState mouseState;
        MouseState lastMouseState;
        LightningBolt lightningbolt;
        LightningSystem lightningSystem;

        /// <summary>
        /// Both targets are 512 + 2 * 32 = 576 pixels square.
        /// </summary>
        RenderTarget2D RTA;
        RenderTarget2D RTB;

        float yPos;
        float intensity;
        QuadBatch quadBatch;
        int padding = 32;
        float value;
        Color AmbientColor;
        /// <summary>
        /// Parallel per-rock arrays: index i in position, rotation and rotationRate describes the
        /// same rock, so all three must have the same length.
        /// </summary>
        private struct Field
        {
            public Vector3[] position;
            public float[] rotation;
            public float[] rotationRate;
        }
        Field field1;
        Field field2;
        Field field3;
        float timeTest;
        RenderTarget2D blurRTa;
        RenderTarget2D blurRTb;
        Matrix view;
        Matrix projection;
        float aspectRatio;

        /// <summary>
        /// MakeOpticalLUT assigns these through out parameters; convertLUT reads 128 * 128 = 16384
        /// entries from each, so each must hold at least that many.
        /// </summary>
        float[] aRayleighDensity;
        float[] aRayleighDepth;
        float[] aMieDensityRatio;
        float[] aMieDepth;

        InteriorExplosion explos;

        /// <summary>
        /// tRayleighDensity receives the texture that packs all four lookup tables into its RGBA
        /// channels.
        /// </summary>
        Texture2D tRayleighDensity;
        Texture2D tRayleighDepth;
        Texture2D tMieDensityRatio;
        Texture2D tMieDepth;
        float gainRed;

        OpticalLUT opticalLUT;

        ParticleSystem vortexP;
        TestEmitter emitter1 = null;
        bool backgroundReady;
        QuadBatch quadbatch;
        /// <summary>
        /// Shared by every instance and replaced in each instance's inicialize; getRandomNumber
        /// reads it, so it is null until the first instance is built.
        /// </summary>
        static Random random;

        /// <summary>
        /// Seeds sparkles before inicialize runs; inicialize needs SCREEN_MANAGER.Device, the
        /// shared shaders and PARTICLE.systems to exist already.
        /// </summary>
        public NebShadBackdrop()
            : base()
        {
            sparkles = new float[32];
            sparking = new List<int>();
            bufferSize = 32f * 3f * 2f;

            for (int i = 0; i < sparkles.Length; i++)
            {
                // RANDOM.Next(170) returns 0 to 169, so each slot starts between 20 and 189.
                sparkles[i] = RANDOM.Next(170) + 20f;
            }
            inicialize();
        }
        /// <summary>
        /// Creates the batches, star and render targets sized to the current viewport. It builds
        /// the camera and pushes it into spriteBasic, the arc shader and the asteroid shader, fills
        /// the three rock fields, and packs the optical lookup tables into a texture.
        /// </summary>
        private void inicialize()
        {
            arcBatch = new ArcBatch(SCREEN_MANAGER.Device);
            int width = SCREEN_MANAGER.Device.Viewport.Width;
            int height = SCREEN_MANAGER.Device.Viewport.Height;

            quadBatch = new QuadBatch(SCREEN_MANAGER.Device);

            star = new Star(new Vector3(0, -10, -3000), 1, 25, 1950, 5400, 1, SCREEN_MANAGER.Device);
           

            // baseRT uses HalfVector4 so the backdrop can hold values above 1. asteroidRT has a
            // 24-bit depth buffer for the rock pass. occlusionRT is bound beside it as a second
            // target in drawUnder.
            baseRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            asteroidRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24);
            occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.Color, DepthFormat.None);

            blurRTa = new RenderTarget2D(SCREEN_MANAGER.Device, 120 * rtUpscale, 68 * rtUpscale, false, SurfaceFormat.Vector4, DepthFormat.None);
            blurRTb = new RenderTarget2D(SCREEN_MANAGER.Device, 120 * rtUpscale, 68 * rtUpscale, false, SurfaceFormat.Vector4, DepthFormat.None);

            RTA = new RenderTarget2D(SCREEN_MANAGER.Device, 512 + padding * 2, 512 + padding * 2, false, SurfaceFormat.Vector4, DepthFormat.None);
            RTB = new RenderTarget2D(SCREEN_MANAGER.Device, 512 + padding * 2, 512 + padding * 2, false, SurfaceFormat.Vector4, DepthFormat.None);

            aspectRatio = (float)width / height;
            Vector3 campos = new Vector3(0, 0, 500);

            // Camera at z 500 looks at the origin with Y up. The projection has a 90 degree field
            // of view with near 1 and far 40000, and depthRange is set to their difference, 39999.
            view = Matrix.CreateLookAt(campos, new Vector3(0, 0, 0), new Vector3(0f, 1, 0));
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, aspectRatio, 1, 40000);
            SCREEN_MANAGER.spriteBasic.Parameters["depthRange"].SetValue(39999f);
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(projection);
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width,SCREEN_MANAGER.Device.Viewport.Height));
            Matrix trans = Matrix.CreateTranslation(new Vector3(0, 0f, 0));
            // Unproject is the inverse of world × view × projection, with a zero translation here,
            // so the shader can map screen positions back to world space.
            SCREEN_MANAGER.spriteBasic.Parameters["Unproject"].SetValue(Matrix.Invert(Matrix.Multiply(Matrix.Multiply(trans, view), projection)));
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(width, height));
            SCREEN_MANAGER.spriteBasic.Parameters["zcam"].SetValue(500f);

            SCREEN_MANAGER.arcProject.SetValue(projection);
            SCREEN_MANAGER.arcView.SetValue(view);
            lightningSystem = new LightningSystem();

            SCREEN_MANAGER.asteroidShader.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.asteroidShader.Parameters["Projection"].SetValue(projection);
            SCREEN_MANAGER.arcProject.SetValue(projection);
            SCREEN_MANAGER.arcView.SetValue(view);

            quadbatch = new QuadBatch(SCREEN_MANAGER.Device);

            // The colour vector times 1.4 gives (0.14, 0.168, 0.203, 1.4); Color's Vector4
            // constructor clamps the alpha to full.
            AmbientColor = new Color(new Vector4(.1f, .12f, .145f, 1f) * 1.4f);
            // Rotation rates fall in [-0.002, 0.002) radians and are added once per Update call;
            // starting rotations fall in [0, 1).
            float rRate = .02f;
            random = new Random();

            // Each field holds 50 rocks drawn with its own texture in drawUnder.
            field1.position = generateField(50);
            field1.rotation = generateArray(50, 0, 1);
            field1.rotationRate = generateArray(50, -.1f * rRate, (.1f * rRate));

            field2.position = generateField(50);
            field2.rotation = generateArray(50, 0, 1);
            field2.rotationRate = generateArray(50, -.1f * rRate, (.1f * rRate));

            field3.position = generateField(50);
            field3.rotation = generateArray(50, 0, 1);
            field3.rotationRate = generateArray(50, -.1f * rRate, (.1f * rRate));


            aRayleighDensity = new float[16384];
            aRayleighDepth = new float[16384];
            aMieDensityRatio = new float[16384];
            aMieDepth = new float[16384];

            opticalLUT = new OpticalLUT();
            opticalLUT.MakeOpticalLUT(100, 102.5f, .25f, .1f, out aRayleighDensity, out aRayleighDepth, out aMieDensityRatio, out aMieDepth);
            // Element i of the four arrays becomes the X, Y, Z and W of texel i.
            tRayleighDensity = convertLUT(aRayleighDensity, aRayleighDepth, aMieDensityRatio, aMieDepth);

            // The emitter is built on PARTICLE.systems[0]; backgroundReady is set only after
            // everything above has been created.
            emitter1 = new TestEmitter(PARTICLE.systems[0], 1, new Vector3(0, 0, 0));
            backgroundReady = true;
        }
        /// <summary>
        /// Packs four float arrays into one 128×128 Vector4 texture, row-major, so i = 130 lands at
        /// row 1, column 2. Any array shorter than 16384 throws an index exception.
        /// </summary>
        private Texture2D convertLUT(float[] inputArray1, float[] inputArray2, float[] inputArray3, float[] inputArray4)
        {
            Texture2D result = new Texture2D(SCREEN_MANAGER.Device, 128, 128, false, SurfaceFormat.Vector4);
            Vector4[] tempArray = new Vector4[128 * 128];
            for (int i = 0; i < 128 * 128; i++)
            {
                tempArray[i] = new Vector4(inputArray1[i], inputArray2[i], inputArray3[i], inputArray4[i]);
            }
            result.SetData(tempArray);
            return result;
        }

        /// <summary>
        /// The finalizer goes through the same release path as Dispose().
        /// </summary>
        ~NebShadBackdrop()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the three screen-sized targets, the star and the two blur targets, each behind
        /// a null check. The disposing flag is not read, so both callers get identical behaviour.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (baseRT != null)
            {
                baseRT.Dispose();
                try
                {
                    baseRT.Dispose();
                }
                catch { }
            }
            if (asteroidRT != null)
            {
                asteroidRT.Dispose();
                try
                {
                    asteroidRT.Dispose();
                }
                catch { }
            }
            if (occlusionRT != null)
            {
                occlusionRT.Dispose();
                try
                {
                    occlusionRT.Dispose();
                }
                catch { }
            }
            if (star != null)
            {
                star.dispose();
                try
                {
                    star.dispose();
                }
                catch { }
            }

            if (blurRTa != null)
            {
                blurRTa.Dispose();
                try
                {
                    blurRTa.Dispose();
                }
                catch { }
            }
            if (blurRTb != null)
            {
                blurRTb.Dispose();
                try
                {
                    blurRTb.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Disposes and recreates only the three screen-sized targets at the new size, then
        /// rebuilds the camera for the new aspect ratio and pushes it to the shaders. The blur
        /// targets and RTA/RTB keep their fixed sizes.
        /// </summary>
        public override void resize(int width, int height)
        {
            baseRT.Dispose();
            asteroidRT.Dispose();
            occlusionRT.Dispose();
            baseRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            asteroidRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24);
            occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, width, height, false, SurfaceFormat.Color, DepthFormat.None);


            aspectRatio = (float)width / height;

            Vector3 campos = new Vector3(0, 0, 500);

            view = Matrix.CreateLookAt(campos, new Vector3(0, 0, 0), new Vector3(0f, 1, 0));
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, aspectRatio, 1, 40000);
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(projection);
            // Unlike inicialize and Update, this Unproject includes a translation by gridZ; Update
            // rebuilds it with zero translation on its next call.
            Matrix trans = Matrix.CreateTranslation(new Vector3(0, 0f, gridZ));
            SCREEN_MANAGER.spriteBasic.Parameters["Unproject"].SetValue(Matrix.Invert(Matrix.Multiply(Matrix.Multiply(trans, view), projection)));
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(width, height));
            SCREEN_MANAGER.spriteBasic.Parameters["zcam"].SetValue(500f);
            // Of the two viewport settings, this later one, taken from the device viewport, is the
            // value that stays.
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));

            SCREEN_MANAGER.asteroidShader.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.asteroidShader.Parameters["Projection"].SetValue(projection);
            SCREEN_MANAGER.arcProject.SetValue(projection);
            SCREEN_MANAGER.arcView.SetValue(view);
        }

        /// <summary>
        /// Picks a random direction from each axis in [-0.5, 0.5) and normalises it. Glow drift
        /// speed becomes 2 * 0.002 = 0.004 and pan speed 0.002 units per second.
        /// </summary>
        public void jumpRandom()
        {
            glowVelocity.X = (float)(RANDOM.NextDouble() - .5f);
            glowVelocity.Y = (float)(RANDOM.NextDouble() - .5f);
            glowVelocity = Vector2.Normalize(glowVelocity) * jumpScale * 2;
            panVelocity.X = (float)(RANDOM.NextDouble() - .5f);
            panVelocity.Y = (float)(RANDOM.NextDouble() - .5f);
            panVelocity = Vector2.Normalize(panVelocity) * jumpScale;
        }

        /// <summary>
        /// Runs once per frame. It advances timers and the star, rebuilds the camera and shader
        /// matrices, spins the rocks, and then runs the sparkle simulation in this order: recharge,
        /// discharge, jump, drift, then decay of momentum, surgeRate and pulse.
        /// </summary>
        public override void Update(Vector2 scrollTracker, Vector2 cameraPos, float scale, float elapsed, bool lookMode)
        {
            currentTime += elapsed;
            timer += elapsed;
            starTimer += elapsed;
            // star.update receives the view and projection left from the previous call, because
            // they are rebuilt further down.
            star.update(starTimer, view, projection);


            // gainRed grows by 2 per second with no bound.
            gainRed += elapsed * 2f;

            if (lightningbolt != null)
            {
                lightningbolt.Update();
            }

            lightningSystem.update(elapsed);

            Vector2 viewportSize = new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
            star.updateView(viewportSize);

            PARTICLE.setCamera(view);

            PARTICLE.update(elapsed);


            aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / SCREEN_MANAGER.Device.Viewport.Height;
            // yPos pushes the camera farther from the origin than the base distance of 500.
            Vector3 campos = new Vector3(0, 0, 500 + yPos);


            view = Matrix.CreateLookAt(campos, new Vector3(0, 0, 0), new Vector3(0f, 1, 0));
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, aspectRatio, 1, 40000);

            gridZ = -1500;
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(projection);
            Matrix trans = Matrix.CreateTranslation(new Vector3(0, 0f, 0));
            Matrix unProject = Matrix.Invert(Matrix.Multiply(Matrix.Multiply(trans, view), projection));
            SCREEN_MANAGER.spriteBasic.Parameters["Unproject"].SetValue(unProject);

            SCREEN_MANAGER.asteroidShader.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.asteroidShader.Parameters["Projection"].SetValue(projection);

            PARTICLE.setCamera(view);

            SCREEN_MANAGER.arcProject.SetValue(projection);
            SCREEN_MANAGER.arcView.SetValue(view);

            timeTest += elapsed;


            //rotate field1 rocks
            for (int i = 0; i < field1.rotation.Length; i++)
            {
                field1.rotation[i] += field1.rotationRate[i];
            }

            for (int i = 0; i < field2.rotation.Length; i++)
            {
                field2.rotation[i] += field2.rotationRate[i];
            }

            for (int i = 0; i < field3.rotation.Length; i++)
            {
                field3.rotation[i] += field3.rotationRate[i];
            }



            //recharge the batteries
            if (timer > chargeRate)
            {
                // Resetting to zero drops any time beyond chargeRate, so at most one recharge
                // happens per Update.
                timer = 0;
                int index = RANDOM.Next(sparkles.Length);

                float newCharge = (float)RANDOM.NextDouble() * chargeAmt;

                // The same random charge in [0, 6) goes to three slots: index, index * 2 and index
                // * 4, each wrapped modulo 32. For example, 20 gives 20, then 40 mod 32 = 8, then
                // 16; index 0 receives the charge three times.
                sparkles[index] += newCharge;
                index *= 2;
                if (index >= sparkles.Length)
                    index %= sparkles.Length;
                sparkles[index] += newCharge;
                index *= 2;
                if (index >= sparkles.Length)
                    index %= sparkles.Length;
                sparkles[index] += newCharge;

                // Lowering bufferSize by three times the added charge makes discharge easier as
                // charge builds up.
                bufferSize -= newCharge * 3;

                for (int i = 0; i < sparkles.Length; i++)
                {
                    // Scans in index order. The first eligible sparkle that also passes a 58% roll
                    // joins the discharge; pulse is halved and the scan stops, so at most one
                    // sparkle starts per recharge.
                    if (sparkles[i] > (bufferSize - momentum) && !sparking.Contains(i) && RANDOM.NextDouble() > .42)
                    {
                        sparking.Add(i);
                        pulse /= 2f;
                        break;
                    }
                }
            }

            //explode! with charged batteries
            foreach (int i in sparking)
            {
                // Each discharging sparkle drains surgeRate per call, adding 20 × surgeRate to
                // pulse and 6 × surgeRate to momentum. surgeRate then grows by 3% of the remaining
                // charge: with charge 100 and rate 0.03, the charge becomes 99.97 and the rate
                // about 3.03, so draining accelerates.
                if (sparkles[i] > surgeRate)
                {
                    sparkles[i] -= surgeRate;
                    pulse += pulseRate * surgeRate;
                    bufferSize += surgeRate;
                    momentum += surgeRate * momentumRate;

                    surgeRate += .03f * sparkles[i];
                }

                else
                {
                    // When the remaining charge is no larger than surgeRate, all of it is released
                    // at once: pulse gains a full 20 and surgeRate is cut to a quarter.
                    pulse += pulseRate;
                    bufferSize += sparkles[i];
                    momentum += sparkles[i] * momentumRate;

                    sparkles[i] = 0;
                    surgeRate /= 4;
                    sparking.Remove(i);
                    // The break is required because sparking was just modified inside its own
                    // foreach, and continuing the loop would throw; other sparkles wait for the
                    // next call.
                    break;
                }


            }

            if (sparking.Count > 0)
            {
                jumpNeeded = true;
            }
            else if (jumpNeeded)
            {
                jumpRandom();
                jumpNeeded = false;
            }

            // While pulse is above 0.2, the drift runs at base speed; when it is calm, the drift
            // runs 18 times faster.
            if (pulse > .2)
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
                // Momentum decays geometrically, then linearly, and snaps to zero near the end.
                // For example, 1 becomes 0.833 and then 0.823.
                momentum /= 1.2f;
                if (momentum > .01)
                {
                    momentum -= .01f;
                }
                else
                {
                    momentum = 0;
                }
            }

            if (surgeRate > .14)
            {
                // Above 0.14, surgeRate is divided by 1.4, reduced by 0.002 and floored at 0.14;
                // for example, 3.03 becomes 2.164 and then 2.162. Values at or below 0.14, such as
                // the starting 0.03, are left alone.
                surgeRate /= 1.4f;
                if (surgeRate > .14)
                {
                    surgeRate -= .002f;
                }
                else
                {
                    surgeRate = .14f;
                }
            }

            if (pulse > 0)
            {
                // The decay is scaled by elapsed: with pulse 20 at 1/60 s, it loses 2 and then
                // 0.012, ending at 17.988. It snaps to zero once it is at or below 0.015.
                pulse -= pulse * 6 * elapsed;
                if (pulse > .015)
                {
                    pulse -= .012f;
                }
                else
                {
                    pulse = 0;
                }
            }


            // Below 10, logPulse is pulse / 2; above 10 it is 5 × log10(pulse). Both give 5 at 10,
            // so the curve is continuous.
            if (pulse < 10)
                logPulse = pulse / 2f;
            else
                logPulse = (float)Math.Log10(pulse) * 5f;

            // Keeping the previous state lets MouseWasClicked detect a fresh press.
            lastMouseState = mouseState;
            mouseState = Mouse.GetState();

            Vector3 mouseDirection = Vector3.Normalize(new Vector3(mouseState.Position.X, mouseState.Position.Y, 0) - new Vector3(lastMouseState.Position.X, lastMouseState.Position.Y, 0));

            testposition += testdirection * 2;

            if (!trailexists)
            {
                trailexists = true;
            }

            frame++;
        }
        /// <summary>
        /// True only on the call where the left button changed from released to pressed.
        /// </summary>
        private bool MouseWasClicked()
        {
            return mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released;
        }

        public Vector3[] generateField(int size)
        {
            Vector3[] result = new Vector3[size];
            for (int i = 0; i < size; i++)
            {
                // X and Y fall in [-4000, 4000) and Z between -500 and -5000, so every rock sits
                // behind the origin, as seen from the camera.
                result[i] = getRandomInBlock(new Vector3(0, 0, - 500), new Vector3(4000, 4000, 4500));
            }
            return result;
        }

        //block left goes to block right, including backwards relationships. order doesn't matter
        public Vector3 getRandomInBlock(Vector3 origin, Vector3 field)
        {
            Vector3 result;
            result.X = (float)getRandomNumber(origin.X - field.X, origin.X + field.X);
            result.Y = (float)getRandomNumber(origin.Y - field.Y, origin.Y + field.Y);
            result.Z = (float)getRandomNumber(origin.Z, origin.Z - field.Z);
            return result;
        }

        /// <summary>
        /// Returns size values drawn by getRandomNumber from between minimum and maximum.
        /// </summary>
        public float[] generateArray(int size, float minimum, float maximum)
        {
            float[] result = new float[size];
            for (int i = 0; i < size; i++)
            {
                result[i] = (float)getRandomNumber(minimum, maximum);
            }
            return result;
        }

        /// <summary>
        /// Plots one layer of the map as dots. It takes the middle layer and uses that layer's
        /// middle element as the scale reference. Layers of 31 or fewer values are plotted as they
        /// are; longer layers are resampled to 31 points by linear interpolation. batch must
        /// already be begun.
        /// </summary>
        public void setupDamageMap(uint[][] map, SpriteBatch batch)
        {
            
            int sampleSize = 31;
            int kernel = sampleSize;
            
            int layers = map.Length;
            int halfway = layers/2;

            uint[] layer = map[halfway];
            uint mapMax = layer[halfway];
            float normal;

            // The reference value is scaled to 128 pixels when above 128, so mapMax 512 gives
            // normal 0.25; otherwise values are halved.
            if (mapMax > 128)
            {
                normal = 128f / mapMax;
            }
            else
            {
                normal = .5f;
            }


            Vector2[] samples;

            if (layer.Length <= sampleSize)
            {
                samples = new Vector2[layer.Length];
                for (int i = 0; i < layer.Length; i++)
                {
                    // Each element becomes one sample, spread evenly across x from 0 to under 128.
                    samples[i] = new Vector2((128f * i) / layer.Length, layer[i]);
                }
                sampleSize = layer.Length;
            }
            else
            {
                samples = new Vector2[kernel];

                // Sample i reads position i × length / 31 and blends the two neighbouring elements
                // by the fractional part. Since this branch needs more than 31 elements, the
                // largest position plus 1 stays below the array length.
                float sampleOffset = (float)layer.Length/(float)sampleSize;
                for (int i = 0; i < kernel; i++)
                {
                    float location = i * sampleOffset;
                    float weightUp = location - (float)Math.Floor(location);
                    float subA = (float)layer[(int)Math.Truncate(location)] * (1 - weightUp);
                    float subB = (float)layer[(int)Math.Truncate((location + 1))] * weightUp;
                    float total = subA + subB;
                    samples[i] = new Vector2((128f * i) / sampleSize, total);
                }
                sampleSize = kernel;
            }

            for (int i = 0; i < sampleSize; i++)
            {
                // Each dot's Y is its value times normal. Its colour moves from white toward red
                // as the raw value goes from 245 toward 535.
                batch.Draw(SCREEN_MANAGER.MenuArt[185],
                    samples[i] * new Vector2(1,normal),
                    Color.Lerp(Color.White, Color.Red, (samples[i].Y-245f)/290f));
            }
        }
        public void drawDamageMap()
        {

        }

        /// <summary>
        /// Uniform in [minimum, maximum) when minimum &lt; maximum; with the bounds reversed, it
        /// returns a value in (maximum, minimum].
        /// </summary>
        public double getRandomNumber(double minimum, double maximum)
        {
            return random.NextDouble() * (maximum - minimum) + minimum;
        }

        /// <summary>
        /// Draws the rocks into asteroidRT and occlusionRT, then the background and star into
        /// baseRT, with the rocks layered over them. It runs light shafts, optional blur and
        /// post-processing, colour-grades asteroidRT onto the back buffer, then adds arcs and
        /// particles and sets up the grid pass.
        /// </summary>
        public override Texture2D drawUnder(SpriteBatch batch, Rectangle viewArea, bool blur)
        {
            // Binding both targets lets the asteroid shader write colour and occlusion in one
            // pass; clearing to transparent black leaves empty space with no occlusion.
            SCREEN_MANAGER.Device.SetRenderTargets(asteroidRT, occlusionRT);
            SCREEN_MANAGER.Device.Clear(new Color(0f, 0, 0, 0));


            quadbatch.Begin(SCREEN_MANAGER.asteroidShader);
            SCREEN_MANAGER.Device.BlendState = BlendState.Opaque;
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            for (int i = 0; i < field1.position.Length; i++)
            {
                // Brightness is scaled by 1 + Z / 3000, so a rock at Z -1500 gets half the ambient
                // colour. At or below -3000 the factor is zero or negative, so far rocks fade to
                // black.
                quadbatch.Draw(SCREEN_MANAGER.BackdropArt[1][0],
                    field1.position[i],
                    AmbientColor * (1 + field1.position[i].Z / 3000),
                    field1.rotation[i],
                    1f);
            }
            for (int i = 0; i < field2.position.Length; i++)
            {
                quadbatch.Draw(SCREEN_MANAGER.BackdropArt[1][1],
                    field2.position[i],
                    AmbientColor * (1 + field2.position[i].Z / 3000),
                    field2.rotation[i],
                    1f);
            }
            for (int i = 0; i < field3.position.Length; i++)
            {
                quadbatch.Draw(SCREEN_MANAGER.BackdropArt[1][2],
                    field3.position[i],
                    AmbientColor * (1 + field3.position[i].Z / 3000),
                    field3.rotation[i],
                    1f);
            }
            quadbatch.End();
            //drawing to RT
            star.drawSurface(batch);

            // baseRT starts from a grey clear, covered by a full-viewport background image.
            SCREEN_MANAGER.Device.SetRenderTarget(baseRT);
            SCREEN_MANAGER.Device.Clear(new Color(.2f, .2f, .2f));

            batch.Begin();
            batch.Draw(
                SCREEN_MANAGER.GameArt[105],
                new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height),
                Color.White);
            batch.End();

            star.draw(baseRT, quadBatch);
            //baseRT is done drawing. send to post

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            batch.Draw(asteroidRT,
                new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height),
                Color.White);
            batch.End();

            PARTICLE.cotrailSystems[0].draw();
            SCREEN_MANAGER.Device.SetRenderTarget(null);

            // Light shafts are extracted from the lit base image masked by the occlusion sources.
            SCREEN_MANAGER.postProcessing.extractLightShafts2(baseRT, occlusionRT, new Vector4(.5f, 8.1f, 0, 0));


            if (blur)
            {
                SCREEN_MANAGER.postProcessing.DrawOverlayBlur(baseRT,occlusionRT,0);
            }

            SCREEN_MANAGER.postProcessing.Draw(baseRT, asteroidRT);

            SCREEN_MANAGER.Device.SetRenderTarget(null);
            

            // The final image in asteroidRT is drawn through the colour-grading shader with
            // LUTs[3] into the back buffer, replacing what was there.
            SCREEN_MANAGER.colorGrading.Parameters["LUT"].SetValue(SCREEN_MANAGER.LUTs[3]);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, SCREEN_MANAGER.colorGrading);
            batch.Draw(asteroidRT,
                new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height),
                Color.White);
            batch.End();

            SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.Textures[1] = SCREEN_MANAGER.black;
            SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[1];
            // Additive blending makes the arcs only brighten the graded image; it replaces the
            // non-premultiplied state set just above.
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            arcBatch.Begin(SCREEN_MANAGER.arcShader);
            // 2.3561945 is 3π/4, in radians.
            arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(0, 0, 0), Color.Wheat, -MathHelper.PiOver4, MathHelper.PiOver4, 350, 350, 200, 1000);//big one
            arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(0, 0, 0), Color.Wheat, 0, MathHelper.PiOver4, 350, 350, 200, 1000, 1);//big one
            arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(0, 0, 0), Color.Wheat, MathHelper.PiOver4, MathHelper.PiOver4, 350, 700, 700, 1000, 1, 0);//big one
            arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(0, 0, 0), Color.Wheat, 2.3561945f, MathHelper.PiOver4, 350, 1000, 800, 1000, 0, 0);//big one
            arcBatch.End();
            PARTICLE.drawSet(0);


            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["GridTechnique"];

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;

            // The batch is begun with the grid technique. The cave kernel supplies the weights,
            // offsets and sample count, and the viewport matches the 240×136 blur targets.
            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);
            SCREEN_MANAGER.cavePrepass.Parameters["sampleCount"].SetValue(INTERIOR_RENDER.caveKernel[0].Length);
            SCREEN_MANAGER.cavePrepass.Parameters["weight"].SetValue(INTERIOR_RENDER.caveKernel[0]);
            SCREEN_MANAGER.cavePrepass.Parameters["offset"].SetValue(INTERIOR_RENDER.caveKernel[1]);
            SCREEN_MANAGER.cavePrepass.Parameters["viewport"].SetValue(new Vector2(120 * rtUpscale, 68 * rtUpscale));
            // quadBatch remains begun when this returns.
            return occlusionRT;
        }
    }
}
