/*
 * Runs a post-processing chain over an already rendered HDR scene. Bright areas are extracted into
 * four progressively smaller render-target pairs, blurred with separable Gaussian kernels, and
 * recombined with the scene by combine shaders, optionally adding volumetric light shafts and an
 * FXAA pass. All render targets are sized from the back buffer at construction and have to be
 * rebuilt through resize or fakeResize when that size changes. One of the extractLightShafts
 * methods fills lightshaftsRT, which Draw reads afterwards, so within a frame those calls come
 * first. Every draw method reuses arrayRT as scratch space and overwrites whatever an earlier call
 * left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// Owns the effects, cached parameter and technique handles, precomputed blur kernels and
    /// render targets used by the bloom, map, interior, overlay-blur and light-shaft passes; all of
    /// it lives on the single GraphicsDevice passed in.
    /// </summary>
    public class BloomPostProcess
    {
        private SpriteBatch spriteBatch;
        protected ContentManager content;
        public GraphicsDevice GraphicsDevice;

        private Effect bloomExtractEffect;
        private Effect bloomCombineEffect;
        private Effect bloomCombineHDREffect;
        private Effect interiorCombineHDREffect;
        /// <summary>
        /// Static, so every instance shares one light-shaft effect; constructing a second
        /// BloomPostProcess reloads it and replaces the reference the first instance uses.
        /// </summary>
        public static Effect lightShaftEffect;
        private Effect depthMask;
        private Effect fxaaEffect;
        /// <summary>
        /// The four blur parameters are shared by every blur pass and keep their last values, so
        /// each caller sets sample count, offsets, weights and viewport before switching technique
        /// and drawing.
        /// </summary>
        private EffectParameter gaussWeights;
        private EffectParameter gaussOffsets;
        private EffectParameter gaussSampleCount;
        private EffectParameter gaussViewport;
        private EffectParameter bloomTreshold;
        private EffectParameter bloomBias; 
        private WaywardExtensions.QuadBatch quadBatch;
        private EffectParameter bloom2tex;
        private EffectParameter bloom4tex;
        private EffectParameter bloom8tex;
        private EffectParameter bloom16tex;
        private EffectParameter bloomShafts;
        private EffectParameter distorttex;
        private EffectParameter intbloom2tex;
        private EffectParameter intbloom4tex;
        private EffectParameter intbloom8tex;
        private EffectParameter intbloom16tex;
        private EffectParameter occlusiontex;
        private EffectParameter masktex;
        private EffectParameter undertex;

        private EffectTechnique lightShaftWSLS;
        private EffectTechnique gaussHorizontalPass;
        private EffectTechnique gaussVerticalPass;
        private EffectTechnique bloomDistortTech;
        private EffectTechnique bloomNoDistortTech;
        private EffectTechnique mapTech;

        /// <summary>
        /// Filled by calculateGauss with a binomial kernel reduced to linear-sampling taps; the
        /// blur passes here take their data from kernelArray instead.
        /// </summary>
        private float[] offsets;
        private float[] weights;
        /// <summary>
        /// Five kernels indexed 0 to 4; for each, [0] holds the tap weights and [1] the matching
        /// pixel offsets, both of the same length.
        /// </summary>
        private float[][][] kernelArray;
        private Effect gaussianBlur;

        /// <summary>
        /// Threshold, bias, intensities and saturations are copied into the effects at every Draw,
        /// so changing these fields takes effect on the next frame.
        /// </summary>
        public WaywardExtensions.BloomSettings Settings = new WaywardExtensions.BloomSettings(0.8f, 31.0f, 2.4f, 1f, 0.9f, 1f, 0.81f);
        public WaywardExtensions.LightShaftSettings ShaftSettings = new WaywardExtensions.LightShaftSettings(0.11f, 1.05f, 0.9f, 0.998f, 400);
        private IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;
        /// <summary>
        /// Shadow length in world units; extractLightShafts4 divides it by the visible world height
        /// to get a fraction of the screen.
        /// </summary>
        private float shadowDistance = 600f; 

        /// <summary>
        /// Four pairs of targets: arrayRT[2i] and arrayRT[2i+1] are 1/2^(i+1) of the back buffer.
        /// The even slot holds the extracted and finally blurred image, the odd slot is scratch for
        /// the horizontal pass, so odd slots are free again once a blur finishes.
        /// </summary>
        public RenderTarget2D[] arrayRT;
        public IntermediateBuffer ShowBuffer
        {
            get { return showBuffer; }
            set { showBuffer = value; }
        }

        /// <summary>
        /// Half-resolution target holding the light-shaft image; the same size as arrayRT[0] and
        /// arrayRT[1], so blurs can ping-pong between them without resampling.
        /// </summary>
        public RenderTarget2D lightshaftsRT;
        public RenderTarget2D halfRTSingle;
        /// <summary>
        /// Full back-buffer target that receives the combined image before the final copy or FXAA
        /// pass; its Color format stores 8 bits per channel, so the HDR combine result is clamped
        /// to 0..1 here.
        /// </summary>
        public RenderTarget2D FxaaRT;

        public float SpeedFadeTimer; 

        private EffectParameter lightShaftStarPos;
        private EffectParameter lightShaftWorldSize;
        private EffectParameter lightShaftsViewport;
        private EffectParameter lightShaftLightPos;
        private EffectParameter lightShaftAngleMulti;
        private EffectParameter lightShaftAspect;
        private EffectParameter lightShaftLightColor;
        private EffectParameter lightShaftCloudColor;
        private EffectParameter lightShaftOcclussionA;
        private EffectParameter lightShaftShadowDistance;
        private EffectParameter lightShaftAtmoColor;
        private EffectParameter lightShaftTime;
        private EffectParameter lightShaftSpeedFade;

        private bool speedFadeOn = false; 

        #region Intermediate Buffer type enum

        /// <summary>
        /// Identifies which intermediate buffer is displayed on the screen in addition to the final result.
        /// </summary>
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }

        #endregion

        #region Methods
        /// <summary>
        /// Loads everything immediately, so the content manager must resolve all the named effects
        /// and the back buffer must already have its final size, or resize has to be called
        /// afterwards.
        /// </summary>
        public BloomPostProcess(ContentManager content, GraphicsDevice graphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = graphicsDevice;
            LoadContent();
        }

        protected void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            quadBatch = new WaywardExtensions.QuadBatch(GraphicsDevice);
            
            // With 51, the loop builds row 54 of Pascal's triangle (55 coefficients), drops two
            // from each end leaving 51, keeps the centre and one side as 26 weights, and
            // CalculateLinearGauss pairs them down to 13 taps.
            calculateGauss(51);

            bloomExtractEffect = content.Load<Effect>("BloomExtract");
            bloomCombineEffect = content.Load<Effect>("BloomCombine");
            bloomCombineHDREffect = content.Load<Effect>("BloomCombineHDR");
            interiorCombineHDREffect = content.Load<Effect>("InteriorCombineHDR");
            lightShaftEffect = content.Load<Effect>("LightShafts");
            fxaaEffect = content.Load<Effect>("Fxaa");
            depthMask = content.Load<Effect>("DepthMask");

            gaussianBlur = content.Load<Effect>("LinearGauss");
            gaussWeights = gaussianBlur.Parameters["weight"];
            gaussOffsets = gaussianBlur.Parameters["offset"];
            gaussSampleCount = gaussianBlur.Parameters["sampleCount"];
            gaussViewport = gaussianBlur.Parameters["viewport"];

            bloomTreshold = bloomExtractEffect.Parameters["BloomThreshold"];
            bloomBias = bloomExtractEffect.Parameters["Bias"];
            gaussHorizontalPass = gaussianBlur.Techniques["Horizontal"];
            gaussVerticalPass = gaussianBlur.Techniques["Vertical"];

            // Start values only; the two-argument Draw overwrites all five from ShaftSettings each
            // frame.
            lightShaftEffect.Parameters["Exposure"].SetValue(0.14f);
            lightShaftEffect.Parameters["Density"].SetValue(1.05f);
            lightShaftEffect.Parameters["Weight"].SetValue(0.4f);
            lightShaftEffect.Parameters["Decay"].SetValue(0.995f);
            lightShaftEffect.Parameters["Max"].SetValue(2.8f);


            bloom2tex = bloomCombineHDREffect.Parameters["Bloom2tex"];
            bloom4tex = bloomCombineHDREffect.Parameters["Bloom4tex"];
            bloom8tex = bloomCombineHDREffect.Parameters["Bloom8tex"];
            bloom16tex = bloomCombineHDREffect.Parameters["Bloom16tex"];
            bloomShafts = bloomCombineHDREffect.Parameters["ShaftsTex"];
            distorttex = bloomCombineHDREffect.Parameters["DistortTex"];
            bloomDistortTech = bloomCombineHDREffect.Techniques["CombineDistort"];
            bloomNoDistortTech = bloomCombineHDREffect.Techniques["CombineNoDistort"];
            mapTech = bloomCombineHDREffect.Techniques["CombineMap"];

            intbloom2tex = interiorCombineHDREffect.Parameters["Bloom2tex"];
            intbloom4tex = interiorCombineHDREffect.Parameters["Bloom4tex"];
            intbloom8tex = interiorCombineHDREffect.Parameters["Bloom8tex"];
            intbloom16tex = interiorCombineHDREffect.Parameters["Bloom16tex"];
            occlusiontex = interiorCombineHDREffect.Parameters["occlusionTex"];
            masktex = interiorCombineHDREffect.Parameters["maskTex"];
            undertex = interiorCombineHDREffect.Parameters["underTex"];


            lightShaftWSLS = lightShaftEffect.Techniques["WorldSpaceLightShaft2"];
            lightShaftStarPos = lightShaftEffect.Parameters["StarRelativePos"];
            lightShaftWorldSize = lightShaftEffect.Parameters["ViewportWorldSize"];
            lightShaftsViewport = lightShaftEffect.Parameters["viewport"];
            lightShaftLightPos = lightShaftEffect.Parameters["ScreenLightPos"];
            lightShaftAngleMulti = lightShaftEffect.Parameters["AngleMulti"];
            lightShaftAspect = lightShaftEffect.Parameters["AspectRatio"];
            lightShaftLightColor = lightShaftEffect.Parameters["lightColor"];
            lightShaftCloudColor = lightShaftEffect.Parameters["cloudColor"];
            lightShaftSpeedFade = lightShaftEffect.Parameters["speedFade"];
            lightShaftOcclussionA = lightShaftEffect.Parameters["OcclussionTextureA"];
            lightShaftShadowDistance = lightShaftEffect.Parameters["ShadowDistance"];
            lightShaftAtmoColor = lightShaftEffect.Parameters["atmosphereColor"];
            lightShaftTime = lightShaftEffect.Parameters["Time"];

            // Sigma is (radius/2 - 1) * 0.3 + 0.8 with integer division: radius 21 gives 9*0.3+0.8
            // = 3.5, 41 gives 6.5, 51 gives 8.0 and 31 gives 5.0. Radius 21 yields 6 linear taps,
            // 41 yields 11, 51 yields 13 and 31 yields 8.
            kernelArray = new float[5][][];
            int radius = 21;
            kernelArray[0] = createGauss1DKernel(radius, ((float)(radius / 2 - 1) * 0.3f + 0.8));
            radius = 41;
            kernelArray[1] = createGauss1DKernel(radius, ((float)(radius / 2 - 1) * 0.3f + 0.8));
            radius = 51;
            kernelArray[2] = createGauss1DKernel(radius, ((float)(radius / 2 - 1) * 0.3f + 0.8));
            radius = 51;
            kernelArray[3] = createGauss1DKernel(radius, ((float)(radius / 2 - 1) * 0.3f + 0.8));
            radius = 31;
            kernelArray[4] = createGauss1DKernel(radius, ((float)(radius / 2 - 1) * 0.3f + 0.8));

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // RenderTargets for Blur
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            // Integer division sets the sizes: a 1920x1080 back buffer gives pairs of 960x540,
            // 480x270, 240x135 and 120x67.
            arrayRT = new RenderTarget2D[8];
            for (int i = 0; i < 4; i++)
            {
                int scale = (int) Math.Pow(2, (i + 1));
                arrayRT[i * 2] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                arrayRT[i * 2 + 1] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            }

            // get our half screen render target. Its Width and Height are one half of our screen.
            lightshaftsRT = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.HalfVector4, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            // Single-channel float target at half resolution, rebuilt alongside the others on
            // every resize.
            halfRTSingle = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Single, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            FxaaRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
        }

        /// <summary>
        /// Recreates every size-dependent target from the current back buffer. The old targets are
        /// disposed first, so any outside code holding arrayRT, lightshaftsRT or FxaaRT references
        /// from before the call holds disposed objects.
        /// </summary>
        public void resize()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // RenderTargets for Blur
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            for (int i = 0; i < 8; i++)
                arrayRT[i].Dispose();
            for (int i = 0; i < 4; i++)
            {
                int scale = (int)Math.Pow(2, (i + 1));
                arrayRT[i * 2] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                arrayRT[i * 2 + 1] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            }
            lightshaftsRT.Dispose();
            // get our half screen render target. Its Width and Height are one half of our screen.
            lightshaftsRT = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.HalfVector4, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            halfRTSingle.Dispose();
            halfRTSingle = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Single, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            FxaaRT.Dispose();
            FxaaRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);

            // The light-shaft viewport and aspect ratio come from the device viewport, not the
            // back buffer; e.g. a 1600x900 viewport gives an aspect of 1.777….
            lightShaftsViewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
            lightShaftAspect.SetValue((float)SCREEN_MANAGER.Device.Viewport.Width / SCREEN_MANAGER.Device.Viewport.Height);
        }

        /// <summary>
        /// Same rebuild as resize but with the caller's width and height, e.g. for rendering at a
        /// size other than the back buffer; the light-shaft viewport and aspect still come from the
        /// real device viewport.
        /// </summary>
        public void fakeResize(int width, int height)
        {
            for (int i = 0; i < 8; i++)
                arrayRT[i].Dispose();
            for (int i = 0; i < 4; i++)
            {
                int scale = (int)Math.Pow(2, (i + 1));
                arrayRT[i * 2] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                arrayRT[i * 2 + 1] = new RenderTarget2D(GraphicsDevice, width / scale, height / scale, false, SurfaceFormat.HalfVector4, DepthFormat.None);
            }
            lightshaftsRT.Dispose();
            // get our half screen render target. Its Width and Height are one half of our screen.
            lightshaftsRT = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.HalfVector4, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            halfRTSingle.Dispose();
            halfRTSingle = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Single, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            FxaaRT.Dispose();
            FxaaRT = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);

            lightShaftsViewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
            lightShaftAspect.SetValue((float)SCREEN_MANAGER.Device.Viewport.Width / SCREEN_MANAGER.Device.Viewport.Height);
        }

        /// <summary>
        /// Disposes the light-shaft target and all eight bloom targets.
        /// </summary>
        protected void UnloadContent()
        {
            lightshaftsRT.Dispose();
            for (int i = 0; i < arrayRT.Length; i++)
                arrayRT[i].Dispose();
        }

        /// <summary>
        /// Main bloom path: extract, blur four levels, add light shafts into arrayRT[1], combine
        /// with the scene into FxaaRT, then always run FXAA into renderTargetOutput. Passing null
        /// for the output draws to the back buffer.
        /// </summary>
        public void Draw(RenderTarget2D renderTargetInput, RenderTarget2D renderTargetOutput)
        {
            // Slot 1 is set to linear clamping so textures sampled there are filtered when the
            // small bloom levels are stretched up and don't wrap at the edges.
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            bloomTreshold.SetValue(Settings.BloomThreshold);
            bloomBias.SetValue(Settings.Bias);

            if (CONFIG.bloom == true)
            {
                // The same input is drawn four times, once into each even target, so each level's
                // extraction is also a downsample to 1/2, 1/4, 1/8 and 1/16 size.
                for (int i = 0; i < 4; i++)
                    DrawFullscreenQuad(renderTargetInput, arrayRT[i * 2], bloomExtractEffect);

                for (int i = 0; i < 4; i++)
                {
                    // Level i uses kernel i, so the 1/2 level gets the 21-wide kernel and the 1/8
                    // and 1/16 levels the 51-wide one; the viewport is the level's own size, so
                    // offsets are measured in that level's pixels.
                    gaussSampleCount.SetValue(kernelArray[i][0].Length);
                    gaussOffsets.SetValue(kernelArray[i][1]);
                    gaussWeights.SetValue(kernelArray[i][0]);
                    gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                    gaussianBlur.CurrentTechnique = gaussHorizontalPass;
                    // Horizontal pass from even to odd target; the vertical loop below reads odd
                    // and writes back to even, leaving each blurred level in arrayRT[2i].
                    DrawFullscreenQuad(arrayRT[i * 2], arrayRT[i * 2 + 1], gaussianBlur);
                }

                for (int i = 0; i < 4; i++)
                {
                    gaussSampleCount.SetValue(kernelArray[i][0].Length);
                    gaussOffsets.SetValue(kernelArray[i][1]);
                    gaussWeights.SetValue(kernelArray[i][0]);
                    gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                    gaussianBlur.CurrentTechnique = gaussVerticalPass;
                    DrawFullscreenQuad(arrayRT[i * 2 + 1], arrayRT[i * 2], gaussianBlur);
                }
            }

            // Intensity and saturation are set whether or not bloom is on; with bloom off the
            // combine still runs, but with black bloom inputs.
            var parameters = bloomCombineHDREffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            // Copies the current shaft settings over the start values written in LoadContent.
            lightShaftEffect.Parameters["Exposure"].SetValue(ShaftSettings.Exposure);
            lightShaftEffect.Parameters["Density"].SetValue(ShaftSettings.Density);
            lightShaftEffect.Parameters["Weight"].SetValue(ShaftSettings.Weight);
            lightShaftEffect.Parameters["Decay"].SetValue(ShaftSettings.Decay);
            lightShaftEffect.Parameters["Max"].SetValue(ShaftSettings.Max);

            // arrayRT[1] is free once the bloom blur has finished, so it is reused at half
            // resolution for the light shafts; it is set as the target even when shafts are off
            // and is bound as ShaftsTex below.
            GraphicsDevice.SetRenderTarget(arrayRT[1]);
            if (CONFIG.lightShafts == true)
            {
                // The shaft effect runs over lightshaftsRT, so an extractLightShafts call must
                // have filled it earlier in the frame.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, lightShaftEffect);
                spriteBatch.Draw(lightshaftsRT, new Rectangle(0, 0, arrayRT[1].Width, arrayRT[1].Height), Color.White);
                spriteBatch.End();
            }

            GraphicsDevice.SetRenderTarget(FxaaRT);
            bloomCombineHDREffect.CurrentTechnique = bloomNoDistortTech;
            if (CONFIG.bloom == true)
            {
                bloom2tex.SetValue(arrayRT[0]);
                bloom4tex.SetValue(arrayRT[2]);
                bloom8tex.SetValue(arrayRT[4]);
                bloom16tex.SetValue(arrayRT[6]);
                bloomShafts.SetValue(arrayRT[1]);
            }
            else
            {
                // With bloom off, every bloom input, including the shaft texture, is replaced by
                // the black texture, so the combine adds nothing.
                bloom2tex.SetValue(SCREEN_MANAGER.black);
                bloom4tex.SetValue(SCREEN_MANAGER.black);
                bloom8tex.SetValue(SCREEN_MANAGER.black);
                bloom16tex.SetValue(SCREEN_MANAGER.black);
                bloomShafts.SetValue(SCREEN_MANAGER.black);
            }
            
            // The scene itself is the sprite texture; the bloom levels and shafts reach the
            // combine shader through the parameters set above.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomCombineHDREffect);
            spriteBatch.Draw(renderTargetInput, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(renderTargetOutput);

            // FXAA reads FxaaRT, whose size is the back buffer size at the last rebuild, while the
            // sprite is stretched to the input target's size.
            fxaaEffect.Parameters["viewport"].SetValue(new Vector2(FxaaRT.Width, FxaaRT.Height));
            fxaaEffect.Parameters["BaseTex"].SetValue(FxaaRT);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, fxaaEffect);
            spriteBatch.Draw(FxaaRT, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Variant for a distorted scene: renderTargetInput is both the bloom source and
        /// DistortTex, renderTargetDistort is the drawn sprite, and FXAA depends on CONFIG.fxaa.
        /// Light shafts are not added and the shaft settings are not copied here.
        /// </summary>
        public void Draw(RenderTarget2D renderTargetInput, RenderTarget2D renderTargetDistort, RenderTarget2D renderTargetOutput)
        {
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            // The threshold and bias are only written when bloom is on; otherwise they keep
            // whatever an earlier pass such as extractLightShafts left.
            if (CONFIG.bloom == true)
            {
                bloomTreshold.SetValue(Settings.BloomThreshold);
                bloomBias.SetValue(Settings.Bias);


                for (int i = 0; i < 4; i++)
                    DrawFullscreenQuad(renderTargetInput, arrayRT[i * 2], bloomExtractEffect);

                for (int i = 0; i < 4; i++)
                {
                    gaussSampleCount.SetValue(kernelArray[i][0].Length);
                    gaussOffsets.SetValue(kernelArray[i][1]);
                    gaussWeights.SetValue(kernelArray[i][0]);
                    gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                    gaussianBlur.CurrentTechnique = gaussHorizontalPass;
                    DrawFullscreenQuad(arrayRT[i * 2], arrayRT[i * 2 + 1], gaussianBlur);
                }

                for (int i = 0; i < 4; i++)
                {
                    gaussSampleCount.SetValue(kernelArray[i][0].Length);
                    gaussOffsets.SetValue(kernelArray[i][1]);
                    gaussWeights.SetValue(kernelArray[i][0]);
                    gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                    gaussianBlur.CurrentTechnique = gaussVerticalPass;
                    DrawFullscreenQuad(arrayRT[i * 2 + 1], arrayRT[i * 2], gaussianBlur);
                }
            }

            var parameters = bloomCombineHDREffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            GraphicsDevice.SetRenderTarget(FxaaRT);
            // Looked up by name on each call rather than cached like the other techniques.
            bloomCombineHDREffect.CurrentTechnique = bloomCombineHDREffect.Techniques["CombineVolumetric"];
            if (CONFIG.bloom == true)
            {
                bloom2tex.SetValue(arrayRT[0]);
                bloom4tex.SetValue(arrayRT[2]);
                bloom8tex.SetValue(arrayRT[4]);
                // This technique gets only three bloom levels; the 1/16 level is replaced by black
                // even when it was computed.
                bloom16tex.SetValue(SCREEN_MANAGER.black);
            }
            else
            {
                bloom2tex.SetValue(SCREEN_MANAGER.black);
                bloom4tex.SetValue(SCREEN_MANAGER.black);
                bloom8tex.SetValue(SCREEN_MANAGER.black);
                bloom16tex.SetValue(SCREEN_MANAGER.black);
            }
            distorttex.SetValue(renderTargetInput);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomCombineHDREffect);
            spriteBatch.Draw(renderTargetDistort, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
            spriteBatch.End();

            // Both branches leave renderTargetOutput holding FxaaRT at input size; without FXAA
            // the copy uses the default sprite shader.
            if (CONFIG.fxaa == true)
            {
                GraphicsDevice.SetRenderTarget(renderTargetOutput);
                fxaaEffect.Parameters["viewport"].SetValue(new Vector2(FxaaRT.Width, FxaaRT.Height));
                fxaaEffect.Parameters["BaseTex"].SetValue(FxaaRT);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, fxaaEffect);
                spriteBatch.Draw(FxaaRT, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
                spriteBatch.End();
            }
            else
            {
                GraphicsDevice.SetRenderTarget(renderTargetOutput);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
                spriteBatch.Draw(FxaaRT, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
                spriteBatch.End();
            }

        }

        /// <summary>
        /// Blurs an arbitrary texture at half resolution with kernel kernelID (0 to 4; any other
        /// value throws) and stretches the result into output. It overwrites arrayRT[0] and
        /// arrayRT[1], destroying any bloom level-1 result still held there.
        /// </summary>
        public void DrawOverlayBlur(RenderTarget2D input, RenderTarget2D output, int kernelID = 0)
        {
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            gaussOffsets.SetValue(kernelArray[kernelID][1]);
            gaussWeights.SetValue(kernelArray[kernelID][0]);
            gaussSampleCount.SetValue(kernelArray[kernelID][0].Length);
            // The viewport is arrayRT[1]'s size because both blur passes run at that half
            // resolution.
            gaussViewport.SetValue(new Vector2(arrayRT[1].Width, arrayRT[1].Height));

            //Copy input to output, could be processed, but now only copy
            GraphicsDevice.SetRenderTarget(arrayRT[1]);
            // This copy also downsamples the input to half size before blurring.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,  SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            spriteBatch.Draw(input, new Rectangle(0, 0, arrayRT[1].Width, arrayRT[1].Height), Color.White);
            spriteBatch.End();


            //BLUR it
            gaussianBlur.CurrentTechnique = gaussVerticalPass;
            // Vertical first into arrayRT[0], then horizontal back into arrayRT[1], so the
            // finished blur ends in arrayRT[1].
            DrawFullscreenQuad(arrayRT[1], arrayRT[0], gaussianBlur);
            gaussianBlur.CurrentTechnique = gaussHorizontalPass;
            DrawFullscreenQuad(arrayRT[0], arrayRT[1], gaussianBlur);

            GraphicsDevice.SetRenderTarget(output);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            spriteBatch.Draw(arrayRT[1], new Rectangle(0, 0, output.Width, output.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Bloom for the map view. It ignores CONFIG.bloom and Settings threshold and bias, using
        /// fixed values, and replaces the shaft input with a second, brighter extraction. It
        /// overwrites lightshaftsRT.
        /// </summary>
        public void DrawMap(RenderTarget2D renderTargetInput, RenderTarget2D renderTargetOutput)
        {
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            // Threshold 0.95 with bias 0.85 for the four bloom levels, regardless of Settings.
            bloomTreshold.SetValue(0.95f);
            bloomBias.SetValue(0.85f);
            for (int i = 0; i < 4; i++)
                DrawFullscreenQuad(renderTargetInput, arrayRT[i * 2], bloomExtractEffect);

            for (int i = 0; i < 4; i++)
            {
                gaussSampleCount.SetValue(kernelArray[i][0].Length);
                gaussOffsets.SetValue(kernelArray[i][1]);
                gaussWeights.SetValue(kernelArray[i][0]);
                gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                gaussianBlur.CurrentTechnique = gaussHorizontalPass;
                DrawFullscreenQuad(arrayRT[i * 2], arrayRT[i * 2 + 1], gaussianBlur);
            }

            for (int i = 0; i < 4; i++)
            {
                gaussSampleCount.SetValue(kernelArray[i][0].Length);
                gaussOffsets.SetValue(kernelArray[i][1]);
                gaussWeights.SetValue(kernelArray[i][0]);
                gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));

                gaussianBlur.CurrentTechnique = gaussVerticalPass;
                DrawFullscreenQuad(arrayRT[i * 2 + 1], arrayRT[i * 2], gaussianBlur);
            }

            var parameters = bloomCombineHDREffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);


            // A second extraction with the higher threshold 1.15 keeps only the brightest areas,
            // blurred with the 51-wide kernel 3 at half resolution and bound as ShaftsTex.
            bloomTreshold.SetValue(1.15f);
            bloomBias.SetValue(0.85f);
            DrawFullscreenQuad(renderTargetInput, arrayRT[1], bloomExtractEffect);
            gaussSampleCount.SetValue(kernelArray[3][0].Length);
            gaussOffsets.SetValue(kernelArray[3][1]);
            gaussWeights.SetValue(kernelArray[3][0]);
            gaussViewport.SetValue(new Vector2(arrayRT[1].Width, arrayRT[1].Height));
            gaussianBlur.CurrentTechnique = gaussHorizontalPass;
            // lightshaftsRT serves as the horizontal scratch because it matches arrayRT[1]'s size;
            // any shafts extracted earlier in the frame are lost.
            DrawFullscreenQuad(arrayRT[1], lightshaftsRT, gaussianBlur);
            gaussViewport.SetValue(new Vector2(arrayRT[1].Width, arrayRT[1].Height));
            // The second pass blurs vertically.
            gaussianBlur.CurrentTechnique = gaussVerticalPass;
            DrawFullscreenQuad(lightshaftsRT, arrayRT[1], gaussianBlur);
            GraphicsDevice.SetRenderTarget(renderTargetOutput);
            // mapTech combines straight into renderTargetOutput without an FXAA pass.
            bloomCombineHDREffect.CurrentTechnique = mapTech;
            bloom2tex.SetValue(arrayRT[0]);
            bloom4tex.SetValue(arrayRT[2]);
            bloom8tex.SetValue(arrayRT[4]);
            bloom16tex.SetValue(arrayRT[6]);
            bloomShafts.SetValue(arrayRT[1]);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomCombineHDREffect);
            spriteBatch.Draw(renderTargetInput, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Interior bloom: always runs all four levels, whatever CONFIG.bloom says, and combines
        /// with the separate interior effect directly into renderTargetOutput without shafts or
        /// FXAA.
        /// </summary>
        public void DrawInterior(RenderTarget2D renderTargetInput, RenderTarget2D renderTargetOutput)
        {
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            bloomTreshold.SetValue(Settings.BloomThreshold);
            bloomBias.SetValue(Settings.Bias);


            for (int i = 0; i < 4; i++)
                DrawFullscreenQuad(renderTargetInput, arrayRT[i * 2], bloomExtractEffect);
            for (int i = 0; i < 4; i++)
            {
                gaussSampleCount.SetValue(kernelArray[i][0].Length);
                gaussOffsets.SetValue(kernelArray[i][1]);
                gaussWeights.SetValue(kernelArray[i][0]);
                gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));
                gaussianBlur.CurrentTechnique = gaussHorizontalPass;
                DrawFullscreenQuad(arrayRT[i * 2], arrayRT[i * 2 + 1], gaussianBlur);
            }
            for (int i = 0; i < 4; i++)
            {
                gaussSampleCount.SetValue(kernelArray[i][0].Length);
                gaussOffsets.SetValue(kernelArray[i][1]);
                gaussWeights.SetValue(kernelArray[i][0]);
                gaussViewport.SetValue(new Vector2(arrayRT[i * 2].Width, arrayRT[i * 2].Height));
                gaussianBlur.CurrentTechnique = gaussVerticalPass;
                DrawFullscreenQuad(arrayRT[i * 2 + 1], arrayRT[i * 2], gaussianBlur);
            }

            GraphicsDevice.SetRenderTarget(renderTargetOutput);

            intbloom2tex.SetValue(arrayRT[0]);
            intbloom4tex.SetValue(arrayRT[2]);
            intbloom8tex.SetValue(arrayRT[4]);
            intbloom16tex.SetValue(arrayRT[6]);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, interiorCombineHDREffect);
            spriteBatch.Draw(renderTargetInput, new Rectangle(0, 0, renderTargetInput.Width, renderTargetInput.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Screen-space shaft source: extracts bright areas of the input at half resolution into
        /// lightshaftsRT and blurs them with the 41-wide kernel 1, with arrayRT[0] as scratch.
        /// screenLightPos is handed to the shaft effect for the later Draw.
        /// </summary>
        public void extractLightShafts(RenderTarget2D renderTargetInput, Vector2 screenLightPos)
        {
            GraphicsDevice.SetRenderTarget(lightshaftsRT);
            // Cleared to black first so areas below the threshold carry no leftover image.
            GraphicsDevice.Clear(Color.Black);

            lightShaftEffect.Parameters["ScreenLightPos"].SetValue(screenLightPos);
            // Fixed threshold 0.24 and bias 0.81 stay in the extract effect until the next caller
            // overwrites them; the two-argument Draw does so from Settings.
            bloomTreshold.SetValue(0.24f);
            bloomBias.SetValue(0.81f);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomExtractEffect);
            spriteBatch.Draw(renderTargetInput, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();

            gaussSampleCount.SetValue(kernelArray[1][0].Length);
            gaussOffsets.SetValue(kernelArray[1][1]);
            gaussWeights.SetValue(kernelArray[1][0]);
            gaussViewport.SetValue(new Vector2(lightshaftsRT.Width, lightshaftsRT.Height));
            gaussianBlur.CurrentTechnique = gaussHorizontalPass;
            // Horizontal into arrayRT[0] and vertical back, so the result ends in lightshaftsRT;
            // arrayRT[0] is scratch here, which is harmless because Draw extracts into it again.
            DrawFullscreenQuad(lightshaftsRT, arrayRT[0], gaussianBlur);
            gaussianBlur.CurrentTechnique = gaussVerticalPass;
            DrawFullscreenQuad(arrayRT[0], lightshaftsRT, gaussianBlur);
        }

        /// <summary>
        /// Alpha-blends the depth-mask shader output over the current contents of lightshaftsRT,
        /// using occlusionRT1 as the drawn texture and occlusionRT2 as a second input; it does not
        /// clear the target.
        /// </summary>
        public void occludeLightShafts(RenderTarget2D occlusionRT1, RenderTarget2D occlusionRT2)
        {
            GraphicsDevice.SetRenderTarget(lightshaftsRT);
            depthMask.Parameters["Occlusion2Texture"].SetValue(occlusionRT2);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, depthMask);
            spriteBatch.Draw(occlusionRT1, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// World-space shafts: renders the dust texture through the shaft effect into
        /// lightshaftsRT, then adds a lit quad for each light in LIGHTBAG on top.
        /// </summary>
        public void extractLightShafts4(RenderTarget2D occlusionRT1, RenderTarget2D occlusionRT2, Texture2D dust, Vector2 visibleWorldUnits, Vector2 lightDirection, Vector4 fogParameters, Vector2 worldSpacePos, float time, float starDistance, Vector4 lightColor,Vector4 cloudColor, float speedFade)
        {
            // Begin comes before the target and parameter changes, which still apply because a
            // Deferred batch only draws and applies its effect at End.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, lightShaftEffect);
            
            GraphicsDevice.SetRenderTarget(lightshaftsRT);
            GraphicsDevice.Clear(CONFIG.transparentBlack);

            lightShaftEffect.CurrentTechnique = lightShaftWSLS;

            lightShaftStarPos.SetValue(worldSpacePos);
            lightShaftWorldSize.SetValue(visibleWorldUnits);
            lightShaftLightColor.SetValue(lightColor);
            // Cloud colour is scaled by its own alpha, e.g. (1, 0.5, 0, 0.5) becomes (0.5, 0.25,
            // 0, 0.25).
            lightShaftCloudColor.SetValue(cloudColor * cloudColor.W);
            // Passed inverted: a speedFade of 0.25 reaches the shader as 0.75, and 0 gives 1.
            lightShaftSpeedFade.SetValue(1.0f-speedFade);
            lightShaftLightPos.SetValue(lightDirection);

            // Star distance is scaled down by 125000, so 250000 gives an angle multiplier of 2.
            lightShaftAngleMulti.SetValue(starDistance/125000f);

            lightShaftOcclussionA.SetValue(occlusionRT1);
            // Converts world units to a fraction of the visible height: with 1200 units visible
            // vertically, 600/1200 = 0.5.
            lightShaftShadowDistance.SetValue(shadowDistance / visibleWorldUnits.Y);
            lightShaftAtmoColor.SetValue(fogParameters);

            lightShaftTime.SetValue(time);

            spriteBatch.Draw(dust, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();


            // Still drawing into lightshaftsRT; with additive blending each light's quad brightens
            // what the shaft pass wrote.
            quadBatch.Begin(SCREEN_MANAGER.lights);
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["CloudLight"];
            
                Color lightColor2;
                for (int i = 0; i < LIGHTBAG.lights.Count;i++ )
                {
                    // The Color constructor takes 0..1 floats, so light colour components outside
                    // that range are clamped; attenuation is widened by half before drawing.
                    lightColor2 = new Color(LIGHTBAG.lights[i].color.X, LIGHTBAG.lights[i].color.Y, LIGHTBAG.lights[i].color.Z);
                    quadBatch.DrawPoint(dust,LIGHTBAG.lights[i].position,lightColor2,LIGHTBAG.lights[i].intensity,LIGHTBAG.lights[i].attenuation *1.5f);
                }
            
            quadBatch.End();
        }

        /// <summary>
        /// Screen-space shafts from a light at screen centre: extracts with threshold and bias
        /// taken from dynamicSet.X and dynamicSet.Y, masks with depthOcclusion, blurs with the
        /// 51-wide kernel 3 via arrayRT[0], then masks again.
        /// </summary>
        public void extractLightShafts2(RenderTarget2D renderTargetInput, RenderTarget2D depthOcclusion, Vector4 dynamicSet)
        {
            GraphicsDevice.SetRenderTarget(lightshaftsRT);
            GraphicsDevice.Clear(Color.Black);

            lightShaftEffect.Parameters["ScreenLightPos"].SetValue(new Vector2(0.5f,0.5f));
            bloomTreshold.SetValue(dynamicSet.X);
            bloomBias.SetValue(dynamicSet.Y);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomExtractEffect);
            spriteBatch.Draw(renderTargetInput, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();

            // Masking before the blur keeps occluded pixels from feeding the blur.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, depthMask);
            spriteBatch.Draw(depthOcclusion, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();

            gaussSampleCount.SetValue(kernelArray[3][0].Length);
            gaussOffsets.SetValue(kernelArray[3][1]);
            gaussWeights.SetValue(kernelArray[3][0]);
            gaussViewport.SetValue(new Vector2(lightshaftsRT.Width, lightshaftsRT.Height));
            gaussianBlur.CurrentTechnique = gaussHorizontalPass;
            DrawFullscreenQuad(lightshaftsRT, arrayRT[0], gaussianBlur);
            gaussianBlur.CurrentTechnique = gaussVerticalPass;
            DrawFullscreenQuad(arrayRT[0], lightshaftsRT, gaussianBlur);

            // Masking again after the blur applies the occlusion to the blurred result as well.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, depthMask);
            spriteBatch.Draw(depthOcclusion, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws depthOcclusion through the WorldSpaceLightShaft technique with the Bayer mask and
        /// the dust texture as inputs, writing into the cleared lightshaftsRT.
        /// </summary>
        public void extractLightShafts3(RenderTarget2D renderTargetInput, RenderTarget2D depthOcclusion, Vector4 dynamicSet, RenderTarget2D dust)
        {
            GraphicsDevice.SetRenderTarget(lightshaftsRT);
            GraphicsDevice.Clear(Color.Black);
            lightShaftEffect.Parameters["viewport"].SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
            // The light position (-1, 0) is passed as a direction-like value rather than a screen
            // point, matching the world-space technique.
            lightShaftEffect.Parameters["ScreenLightPos"].SetValue(new Vector2(-1f, 0f));
            lightShaftEffect.Parameters["MaskTexture"].SetValue(SCREEN_MANAGER.BayersMask);
            lightShaftEffect.Parameters["DustTexture"].SetValue(dust);
            lightShaftEffect.CurrentTechnique = lightShaftEffect.Techniques["WorldSpaceLightShaft"];
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, lightShaftEffect);
            spriteBatch.Draw(depthOcclusion, new Rectangle(0, 0, lightshaftsRT.Width, lightshaftsRT.Height), Color.White);
            spriteBatch.End();


        }
        #endregion

        #region Render Helpers
        /// <summary>
        /// Helper for drawing a texture into a rendertarget, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget,
                                        Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);

            // Opaque blending replaces the target's contents, and stretching the texture to the
            // target's size is what downsamples or upsamples it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null,
                              null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, renderTarget.Width, renderTarget.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        private void calculateGauss(int KernelSize)
        {
            // The long values stay exact: the recurrence C(n,i+1) = C(n,i)*(n-i)/(i+1) always
            // divides evenly, and the largest intermediate product for n = 54 stays far below the
            // long range.
            List<long> numbers = new List<long>();
            //Pascal's triangle start
            numbers.Add(1);
            
            // Runs KernelSize+3 times on top of the initial 1, giving all KernelSize+4
            // coefficients of row KernelSize+3.
            for (int i = 0; i < KernelSize+3; i++) //generate coeficcients of Newton's binomial 
                numbers.Add(( numbers[i] * ((KernelSize + 3) - i)) / (i+1)); 
            offsets = new float[(KernelSize + 1) / 2];
            weights = new float[(KernelSize + 1) / 2];
            for (int i=0; i < offsets.Length; i++) //Array offsets, defines offset in units of pixels
                offsets[i] = i;
            
            // Dropping the two smallest coefficients at each end leaves exactly KernelSize values,
            // since the outermost ones are tiny and barely change the blur.
            numbers.RemoveAt(0);numbers.RemoveAt(0);
            numbers.RemoveAt(numbers.Count-1);numbers.RemoveAt(numbers.Count-1);
            long sum = numbers.Sum();
            for (int i=0;i<weights.Length;i++) //Array of weights, defines how sharp is the fade - how quickly the blur fades the further a pixel is
                weights[i] = (float) numbers[weights.Length-1-i] / (float)sum;

            CalculateLinearGauss();
        }

        /// <summary>
        /// Converts a one-sided discrete kernel into linear-sampling taps: the centre stays alone,
        /// and each following pair of texels becomes one tap whose weight is their sum and whose
        /// offset is their weighted position, so a single bilinear fetch replaces two point
        /// fetches.
        /// </summary>
        private void CalculateLinearGauss()
        {
            float[] offsetsN = new float[(offsets.Length + 1) / 2];
            offsetsN[0] = offsets[0];
            float[] weightsN = new float[(weights.Length + 1) / 2];
            weightsN[0] = weights[0];
            for (int i = 1; i < weightsN.Length; i++)
                weightsN[i] = weights[i * 2 - 1] + weights[i * 2];
            for (int i = 1; i < offsetsN.Length; i++)
                offsetsN[i] = (offsets[i * 2 - 1] * weights[i * 2 - 1] + offsets[i * 2] * weights[i * 2]) /
                          weightsN[i];
            offsets = offsetsN;
            weights = weightsN;
        }

        /// <summary>
        /// Builds a sampled Gaussian of the given width and sigma, normalises it so the full
        /// two-sided kernel sums to 1, keeps the centre and right half, and returns linear-sampling
        /// weights and offsets.
        /// </summary>
        private float[][] createGauss1DKernel(int radius, double weight)
        {
            double[] numbers = new double[radius];
            int center = radius / 2 + 1;
            double[] scale = new double[center];
            double sum = 0;
            int halfWidth = (radius / 2);
            double norm;
            double exp = 0;

            // The normalising constant cancels when each sample is later divided by sum, so only
            // the exponential shape matters.
            norm = 1 / (2 * Math.PI * Math.Pow(weight, 2));
            for (int i = -halfWidth; i <= halfWidth; i++)
            {
                exp = (double)(i * i) / (2 * (weight * weight));
                numbers[i + halfWidth] = norm * Math.Exp(-(exp));
                sum += numbers[i + halfWidth];
            }
            for (int i = 0; i <= radius / 2; i++ )
            {
                // For radius 21, halfWidth is 10 and center is 11, so scale[0] is the centre
                // sample and scale[10] the outermost right sample.
                scale[i] = numbers[i + center - 1] * (1/sum);
            }

            return (CalculateLinearGaussV2(scale)); 
        }

        /// <summary>
        /// Same pairing as CalculateLinearGauss in double precision, returning weights in [0] and
        /// offsets in [1]; e.g. an 11-sample half kernel produces 6 taps.
        /// </summary>
        private static float[][] CalculateLinearGaussV2(double[] weightsN)
        {
            float[] fn = new float[weightsN.Length];
            float[] offsetsN = new float[(weightsN.Length + 1) / 2];
            // Creates a 2 by n float array; both rows are replaced below by the newly built
            // arrays.
            float[][] kernelN = CreateJaggedArray<float[][]>(2, (weightsN.Length + 1) / 2);

            for (int i = 0; i < weightsN.Length; i++)
                fn[i] = (float)i;

            float[] weightsR = new float[(weightsN.Length + 1)/2];
            weightsR[0] = (float)weightsN[0];
            offsetsN[0] = 0;
            // Pairs are (1,2), (3,4) and so on; for sigma 3.5, samples 1 and 2 are about 0.960 and
            // 0.849 of the centre.
            for (int i = 1; i < weightsR.Length; i++)
                weightsR[i] = (float)(weightsN[i * 2 - 1] + weightsN[i*2]);

            // Continuing that example, the tap offset is (1*0.960 + 2*0.849)/(0.960 + 0.849) ≈
            // 1.47 texels, between the two texels and closer to the heavier one.
            for (int i = 1; i < offsetsN.Length; i++)
                offsetsN[i] = (float) ((fn[i * 2 - 1] * weightsN[i * 2 - 1] + fn[i * 2] * weightsN[i * 2]) / weightsR[i]);

            kernelN[0] = weightsR;
            kernelN[1] = offsetsN;

            return (kernelN);
        }

        /// <summary>
        /// Creates a jagged array of type T with one length per level, e.g. float[][] with (2, 6)
        /// becomes two float[6] arrays.
        /// </summary>
        private static T CreateJaggedArray<T>(params int[] lengths)
        {
            return (T)InitializeJaggedArray(typeof(T).GetElementType(), 0, lengths);
        }

        /// <summary>
        /// Recurses while the element type is itself an array, so the innermost level gets plain
        /// arrays of default values and the recursion stops there.
        /// </summary>
        static object InitializeJaggedArray(Type type, int index, int[] lengths)
        {
            Array array = Array.CreateInstance(type, lengths[index]);
            Type elementType = type.GetElementType();

            if (elementType != null)
            {
                for (int i = 0; i < lengths[index]; i++)
                {
                    array.SetValue(
                        InitializeJaggedArray(elementType, index + 1, lengths), i);
                }
            }
            return array;
        }
        #endregion
    }
}
