/*
 * Blurs two screen-space buffers and composites the ship design underlay from them. blurRTalpha
 * copies a texture into the occlusion targets and runs a separable Gaussian blur, leaving the
 * result in occlusionRTb. blurLight does the same to lightRT, leaving its result in lightRTa.
 * drawUnderlay then makes two shader passes. Its second pass reads occlusionRTb, lightRTa,
 * damageRTb and emissionRT, so the blurs must run first in a frame for that pass to see current
 * data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Ping-pongs between occlusionRTb and occlusionRTa: copy into b, blur horizontally into a,
        /// then blur vertically back into b. weights[0] holds the sample weights and weights[1] the
        /// offsets, so weights needs at least two arrays and weights[1] at least weights[0].Length
        /// entries.
        /// </summary>
        public void blurRTalpha(RenderTarget2D target, float[][] weights, SpriteBatch batch)
        {
            //horizontal blur
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            // With alpha blending, pixels where target has zero alpha keep this clear colour, so
            // the blur spreads transparentBlue into the edges.
            SCREEN_MANAGER.Device.Clear(transparentBlue);
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null);
            batch.Draw(target, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            // The sample count follows the weights array, so five weights give a five-tap pass.
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(occlusionRTa.Width, occlusionRTa.Height));

            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            // Opaque blending makes each pass overwrite its whole target, so no clear is needed
            // before the blur passes.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(occlusionRTb, new Rectangle(0, 0, occlusionRTa.Width, occlusionRTa.Height), Color.White);
            batch.End();

            
            //vertical blur
            SCREEN_MANAGER.Device.SetRenderTargets(occlusionRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            // After this pass the blurred result lives in occlusionRTb, which drawUnderlay later
            // binds as uvlutTex2.
            batch.Draw(occlusionRTa, new Rectangle(0, 0, occlusionRTb.Width, occlusionRTb.Height), Color.White);
            batch.End();
            
        }


        /// <summary>
        /// Same copy-and-blur chain as blurRTalpha, but with the 4c techniques and the light
        /// targets. The final vertical pass writes back into lightRTa, the texture drawUnderlay
        /// uses for world illumination.
        /// </summary>
        public void blurLight(float[][] weights, SpriteBatch batch)
        {
            //clear lightRTa
            SCREEN_MANAGER.Device.SetRenderTarget(lightRTa);
            SCREEN_MANAGER.Device.Clear(transparentBlack);

            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            // Rescales lightRT to lightRTa's size, so lightRT can differ in resolution from the
            // blur targets.
            batch.Draw(lightRT, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();

            //gaussian variables

            SCREEN_MANAGER.gaussWeights.SetValue(weights[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(weights[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(weights[0].Length);
            // The viewport comes from lightRTb while the copy above is sized to lightRTa, so the
            // two targets are expected to match in size.
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(lightRTb.Width, lightRTb.Height));


            //horizontal blur
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontal4cPass;
            SCREEN_MANAGER.Device.SetRenderTarget(lightRTb);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTa, new Rectangle(0, 0, lightRTb.Width, lightRTb.Height), Color.White);
            batch.End();

            //vertical blur

            SCREEN_MANAGER.Device.SetRenderTarget(lightRTa);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVertical4cPass;
            
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(lightRTb, new Rectangle(0, 0, lightRTa.Width, lightRTa.Height), Color.White);
            batch.End();

           
        }

        /// <summary>
        /// Two passes on the UVlut effect. Each pass first rebinds the numbered texture slots, so a
        /// slot means something different in each pass. Neither pass sets a render target, so both
        /// draw into whichever target is bound when this is called.
        /// </summary>
        private void drawUnderlay(SpriteBatch batch)
        {
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapUnderlayDesign;
            SCREEN_MANAGER.uvlutTex2.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(designTexture);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.GameArt[111]);    //scrap1
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[112]);    //scrap2
            SCREEN_MANAGER.uvlutTex6.SetValue(SCREEN_MANAGER.TextureTiles[5]); //rust1
            SCREEN_MANAGER.uvlutTex7.SetValue(SCREEN_MANAGER.TextureTiles[6]); //rust2

            // Slot 0 is set by Begin's sampler argument; the extra textures in the effect use
            // these device slots, which are set before Begin so the states are in place when the
            // pass runs.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, null, null, SCREEN_MANAGER.UVlut);
            // The quad covers 8 times the LUT map's width and 16 times its height, so a 128×64 map
            // gives a 1024×1024 area.
            batch.Draw(SCREEN_MANAGER.TextureTiles[1], new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            // The combine pass reuses texture slots 2 through 7 with new inputs, so the first
            // pass's bindings must not be relied on past this point.
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTCombineDesign;

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearWrap;
            SCREEN_MANAGER.uvlutTex2.SetValue(occlusionRTb);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.GameArt[113]);
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.GameArt[114]);// borg noise
            SCREEN_MANAGER.uvlutTex6.SetValue(lightRTa);   // world illumination
            SCREEN_MANAGER.uvlutTex7.SetValue(emissionRT);   // emission
            SCREEN_MANAGER.uvlutTex8.SetValue(SCREEN_MANAGER.black);
            SCREEN_MANAGER.uvlutTex10.SetValue(SCREEN_MANAGER.GameArt[135]);    // universal noise
            SCREEN_MANAGER.uvlutTex11.SetValue(uvHeatmap);
            SCREEN_MANAGER.uvlutState.SetValue(0f);
            // The mouse is passed in normalised screen units, with x scaled by aspectRatio so that
            // both axes share the same scale.
            SCREEN_MANAGER.UVlut.Parameters["mousePosition"].SetValue(new Vector2(mousePos.X / screenWidth * aspectRatio, mousePos.Y / screenHeight));
            SCREEN_MANAGER.UVlut.Parameters["damageOverIntensity"].SetValue(0f);
            SCREEN_MANAGER.UVlut.Parameters["cameraPosition"].SetValue(cameraPos);

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
            // The combine pass draws tempRT as its base texture over the same 8×16 area as the
            // first pass.
            batch.Draw(tempRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();
        }
    }
}
