/*
 * Draws one frame of a tile-grid design editor in three stages: offscreen compositing, world-space
 * overlays, then screen-space UI. The offscreen stage first works out which grid cells the camera
 * depth can see and hands that region to updateUV3. It then runs a shield prepass and a two-pass
 * Gaussian blur, ping-ponging between damageRTb and damageRTa. Next it writes a UV lookup into
 * three targets at once, shades that output with the blurred damage texture, blurs occlusion and
 * light, and composites underRT through post-processing. The overlays add console links, the
 * selection box, conduit paths, firing arcs, the mirror line and brush previews. All of this
 * shares the fields drawLocation, drawOffset, tileRect and the effect parameters on
 * SCREEN_MANAGER, so the pass order matters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Each pass's output is the next pass's input: damageRTb feeds uvlutTex4, topRT is the
        /// texture drawn by the damage pass, and underRT feeds post-processing. Reordering the
        /// SetRenderTargets blocks would make a pass read a stale or cleared target.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Clears whatever target is bound on entry, before any offscreen target is bound.
            SCREEN_MANAGER.Device.Clear(clearColor);

            // designPhase is stored on the UVlut effect and stays there for both later uses of
            // that effect, drawUVLut and the uvLUTApplyDamage pass.
            SCREEN_MANAGER.UVlut.Parameters["designPhase"].SetValue(lightsPhase);


            //Substantial early out over many draws
            //If the whole grid would fit on the screen at this zoom level, just render everything
            //Otherwise render what would fit with a margin above and below to ensure no hard cutting off
            float numTilesAtX = (float)(zpos * 2f / (2d / Math.Tan(MathHelper.PiOver4 / 2f))) * 2f;
            // The expression reduces to 2 * zpos * tan(PiOver4 / 2), the visible extent at depth
            // zpos for a 45-degree field of view. For example, zpos 1000 gives about 828, and an
            // aspect ratio of 1.78 turns that into about 1473 along the other axis.
            float numTilesAtY = numTilesAtX * aspectRatio;

            // Dividing by 16 converts to grid cells, and the +1 covers a partly visible cell at
            // the edge. With 1473 this gives ceil(92.06) + 1 = 94.
            int xgridSpan = (int)Math.Ceiling(numTilesAtY / 16f) + 1;  //X is the span measured on the Y axis
            // With 828 this gives ceil(51.75) + 1 = 53 cells.
            int ygridSpan = (int)Math.Ceiling(numTilesAtX / 16f) + 1;

            //Because the draw is centered, the screen offset is half of the rendered region
            //The left-most visible location on the grid must be known to use that as the starting point
            int xCoord = (int)Math.Floor((cameraPos.X + screenCenter.X - (numTilesAtY / 2f)) / 16f);
            // Floor rather than a cast keeps the start cell correct left of or above the origin. A
            // value of -6.25 becomes -7, so the partly visible cell is still included, where
            // truncation would give -6.
            int yCoord = (int)Math.Floor((cameraPos.Y + screenCenter.Y - (numTilesAtX / 2f)) / 16f);

            // mouseX and mouseY are used only by the single-brush placement test further down,
            // which takes the hover cell straight from these instead of from drawLocation.
            int mouseX, mouseY;
            // Splits the flat mouseIndex into column and row using designWidth as the row stride.
            TILE_HELPERS.getTileXY(mouseIndex, designWidth, out mouseX, out mouseY);

            //Now that these values are handled, update the uv accordingly
            //Additionally, we still need damage to be handled per frame
            updateUV3(xCoord, yCoord, xgridSpan, ygridSpan);

            // Each kernel holds weights at index 0 and offsets at index 1. The sample count is
            // taken from the weights array, so both arrays must have the same length.
            SCREEN_MANAGER.gaussWeights.SetValue(INTERIOR_RENDER.prepassKernel[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(INTERIOR_RENDER.prepassKernel[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(INTERIOR_RENDER.prepassKernel[0].Length);
            // Sets the blur viewport to damageRTa's size.
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2(damageRTa.Width, damageRTa.Height)); //Uses the higher scaled texture as input, the lower resolution as output.
                                                                                                   //Will be a source of error if ever incorrectly changed!

            //Currently, sample count for both is the same!
            SCREEN_MANAGER.gaussWeightsB.SetValue(INTERIOR_RENDER.prepassKernelB[0]);
            // The second kernel takes its sample count from its own weights array, so it can
            // differ in length from the first kernel.
            SCREEN_MANAGER.gaussOffsetsB.SetValue(INTERIOR_RENDER.prepassKernelB[1]);
            SCREEN_MANAGER.gaussSampleCountB.SetValue(INTERIOR_RENDER.prepassKernelB[0].Length);

            // The shield prepass technique must be selected before the batch at 56 begins, because
            // Immediate mode applies the effect at Begin.
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.prepassShields;

            // damageRTb receives the prepass result, which then serves as the source for the
            // horizontal blur.
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
            // A transparent clear leaves every texel that the prepass does not write at zero
            // alpha.
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
            //Now for the prepass to insert the shields
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
            // Opaque blend and point sampling copy each design texel exactly, with no filtering
            // between neighbouring cells.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.linearGauss);
            // The destination rectangle uses damageRTa's dimensions even though damageRTb is the
            // bound target.
            batch.Draw(designTexture, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
            batch.End();

            //Now render the texture to low resolution, for compositing up before the UV Lut
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTa);
            // Clears damageRTa so the horizontal pass writes onto empty texels.
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));

            // Linear filtering lets the blur offsets sample between texels.
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            //On further thought, I think the gaussian blur should come first
            //We must do all the sampling in the low-res space because we can control that
            //The high res space has to be provided a uv, and that seems problematic

            //However, that distinction is so small I'm doubting if it's worth the wasted effort!
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussHorizontalPass;
            // The horizontal pass reads damageRTb and writes damageRTa.
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
            // The source is stretched to damageRTa's full size, so the whole prepass image is
            // blurred.
            batch.Draw(damageRTb, new Rectangle(0, 0, damageRTa.Width, damageRTa.Height), Color.White);
            batch.End();

            // The result ping-pongs back to damageRTb. After the vertical pass, damageRTb holds
            // the shield prepass blurred on both axes, and that is the texture bound as uvlutTex4
            // later.
            SCREEN_MANAGER.Device.SetRenderTargets(damageRTb);
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;
            // The vertical technique completes the separable Gaussian, so a 2D blur costs two 1D
            // passes.
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.gaussVerticalPass;
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, SCREEN_MANAGER.linearGauss);
            // This pass reads damageRTa, the horizontal result, so it must run after the pass
            // above.
            batch.Draw(damageRTa, new Rectangle(0, 0, damageRTb.Width, damageRTb.Height), Color.White);
            batch.End();


            // Three targets are bound at once so that one drawUVLut pass fills topRT, lightRT and
            // emissionRT together.
            SCREEN_MANAGER.Device.SetRenderTargets(topRT, lightRT, emissionRT);
            // With several targets bound, this clear resets all three.
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
            // drawUVLut relies on the designPhase parameter set at the top of Draw.
            drawUVLut(batch);

            //Now draw the results of the UV lut against an environment
            SCREEN_MANAGER.Device.SetRenderTargets(tempRT, occlusionRT);
            // Clears both tempRT and occlusionRT before the damage pass writes them.
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));

            // Switches the shared UVlut effect from its lookup technique to the damage-applying
            // one, which reads the textures bound just below.
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTApplyDamage;
            // Sampler states are set per slot. Slots 1 and 3 filter linearly, and slots 2 and 4
            // use point sampling.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp;

            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.GameArt[111]);
            // The raw design texture is bound alongside the lookup output.
            SCREEN_MANAGER.uvlutTex3.SetValue(designTexture);
            // damageRTb is bound here only after both blur passes have finished writing it.
            SCREEN_MANAGER.uvlutTex4.SetValue(damageRTb);
            // uvSheetmap is bound as the last of the four extra effect textures.
            SCREEN_MANAGER.uvlutTex5.SetValue(uvSheetmap);

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, SCREEN_MANAGER.UVlut);
            // topRT is drawn at uvLUTmap.Width * 8 by uvLUTmap.Height * 16. For example, a 100 by
            // 50 map gives an 800 by 800 rectangle.
            batch.Draw(topRT, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);
            batch.End();

            // The occlusion written by the damage pass is blurred with the occlusion kernel.
            blurRTalpha(occlusionRT, INTERIOR_RENDER.occlusionKernel, batch);
            // The light blur runs after the damage pass, because lightRT was filled by drawUVLut
            // and the blur uses it afterwards.
            blurLight(lightKernel, batch);
            SCREEN_MANAGER.Device.SetRenderTarget(underRT);
            // underRT starts from a dark grey with full alpha rather than transparent black.
            SCREEN_MANAGER.Device.Clear(new Color(10, 12, 12));
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            batch.End();

            // The underlay is drawn after the blurs, so it can use their results.
            drawUnderlay(batch);

            // underRT goes through the interior post-processing stage. Everything drawn after this
            // line is an overlay.
            SCREEN_MANAGER.postProcessing.DrawInterior(underRT, null);



            // Console links are drawn only when the hovered cell lies inside the grid and the
            // toggle is on. The bounds check must come first, because the next line indexes tiles
            // with mouseIndex.
            if (isInBounds(mouseIndex) && shouldDrawConsoleConnections)
            {
                // If the hovered tile's owner is not a ConsoleAccess, the as-cast yields null and
                // the comparison below uses null.
                ConsoleAccess console = tiles[mouseIndex].owner as ConsoleAccess;
                // Rasterizer, blend and technique are set before lineBatch.Begin so that the line
                // segments use world-space line rendering.
                SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicLineWorld;
                lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
                // The code walks every entry and compares keys, so all links whose key equals the
                // hovered console are drawn.
                foreach (KeyValuePair<ConsoleAccess, List<VisualLine>> link in consoleConnectionsManager.ConsoleVisualLinks)
                {
                    if (link.Key == console)
                    {
                        foreach (VisualLine vl in link.Value)
                        {
                            // Each link is drawn 4 units thick in a pale cyan at alpha 230.
                            lineBatch.DrawSegment(vl.Start, vl.End, new Color(196, 250, 255, 230), 4f);
                        }
                    }
                }
                lineBatch.End();
            }


            // The selection box is drawn only while a rectangle drag is active and the multiselect
            // tool is current.
            if (isRectangleSelectionActive && currentToolState == ToolState.multiselect)
            {
                SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicLineWorld;
                lineBatch.Begin(SCREEN_MANAGER.spriteBasic);

                // Sorting the two drag corners lets the user drag in any direction and still get a
                // proper rectangle.
                int minX = (int)Math.Min(selectionStart.X, selectionEnd.X);
                int maxX = (int)Math.Max(selectionStart.X, selectionEnd.X);
                int minY = (int)Math.Min(selectionStart.Y, selectionEnd.Y);
                int maxY = (int)Math.Max(selectionStart.Y, selectionEnd.Y);

                Color selectionOutlineColor = new Color(240, 240, 240, 230);
                Point topLeft = new Point(minX, minY);
                // The +1 on the maximum edges makes the outline enclose the last selected cell.
                // Dragging from (2,3) to (5,1) gives corners (2,1) and (6,4), which scale to
                // pixels (32,16) and (96,64).
                Point bottomRight = new Point(maxX + 1, maxY + 1);
                Point topRight = new Point(maxX + 1, minY);
                Point bottomLeft = new Point(minX, maxY + 1);

                // Corners are in cell units, and multiplying by 16 converts them to world pixels,
                // one cell per 16 pixels.
                Vector2 startSeg = new Vector2(topLeft.X, topLeft.Y)*16f;
                Vector2 endSeg = new Vector2(topRight.X, topRight.Y) * 16f;
                // The four segments go clockwise: top, right, bottom, then left.
                lineBatch.DrawSegment(startSeg, endSeg, selectionOutlineColor, 4f);

                startSeg = new Vector2(topRight.X, topRight.Y) * 16f;
                endSeg = new Vector2(bottomRight.X, bottomRight.Y) * 16f;
                lineBatch.DrawSegment(startSeg, endSeg, selectionOutlineColor, 4f);

                startSeg = new Vector2(bottomRight.X, bottomRight.Y) * 16f;
                endSeg = new Vector2(bottomLeft.X, bottomLeft.Y) * 16f;
                lineBatch.DrawSegment(startSeg, endSeg, selectionOutlineColor, 4f);

                startSeg = new Vector2(bottomLeft.X, bottomLeft.Y) * 16f;
                endSeg = new Vector2(topLeft.X, topLeft.Y) * 16f;
                lineBatch.DrawSegment(startSeg, endSeg, selectionOutlineColor, 4f);

                lineBatch.End();
            }


            // A path needs at least two cells to form one segment, so the Count > 1 check also
            // keeps CurrentPath[0] from throwing on an empty path.
            if (isPathingConduits() && conduitPathingRequest != null && conduitPathingRequest.CurrentPath.Count > 1)
            {
                int rX, rY;
                TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[0], designWidth, out rX, out rY);
                // Adding 8 puts the point at the centre of a 16-pixel cell, so cell (3,2) becomes
                // (56,40).
                Vector2 previous = new Vector2(rX * 16 + 8, rY * 16 + 8);
                Color transitionColor = new Color(42, 180, 255, 255);
                SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicLineWorld;
                lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
                // Each step draws from the current cell to the previous one and then advances
                // previous, so the segments join into one polyline.
                for (int i = 1; i < conduitPathingRequest.CurrentPath.Count; i++)
                {
                    TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[i], designWidth, out rX, out rY);
                    Vector2 next = new Vector2(rX * 16 + 8, rY * 16+ 8);
                    lineBatch.DrawSegment(next, previous, transitionColor, 6f);
                    previous = next;
                }
                lineBatch.End();
            }



            //RE: Axis of rotation
            //Using a plane will result in just a pixel-thin line
            //To get around this I need to construct a rectangle (or precisely positioned square, at least half a pixel tall to let the line draw)
            //Glsl shaders are just an implementation of C for the gpu, no reason it can't just use the int (or short)
            SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));
            // The arc shader is configured by technique index 2, with a viewport sized to the
            // screen.
            SCREEN_MANAGER.arcShader.CurrentTechnique = SCREEN_MANAGER.arcShader.Techniques[2];            
            // Additive blend makes overlapping arcs brighten where they cross.
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            // Texture slot 1 is filled with a plain white texture before the arcs draw.
            SCREEN_MANAGER.Device.Textures[1] = SCREEN_MANAGER.white;

            // Arcs are drawn only while arcPhase is positive.
            if(arcPhase > 0f)
            {
                arcBatch.Begin(SCREEN_MANAGER.arcShader);
                // radius is set once before the loop. A mount type not matched by the switch keeps
                // the radius of the mount before it, or 200 if it is the first.
                int radius = 200;
                foreach (KeyValuePair<PoweredTurretMount, List<FiringArcSegment>> app in turretArcsManager.TurretFiringArcs)
                {
                    // The radius grows with mount type: t_b 100, s_b 180, m_b 300, l_b 420 and h_b
                    // 600.
                    switch (app.Key.mountType)
                    {
                        case MountType.t_b:
                            radius = 100;
                            break;
                        case MountType.s_b:
                            radius = 180;
                            break;
                        case MountType.m_b:
                            radius = 300;
                            break;
                        case MountType.l_b:
                            radius = 420;
                            break;
                        case MountType.h_b:
                            radius = 600;
                            break;
                        default:
                            break;
                    }
                    foreach (FiringArcSegment seg in app.Value)
                    {
                        // The arc's sweep is ArcSize multiplied by arcPhase, so a phase of 0.5
                        // draws each arc at half its size.
                        arcBatch.Draw(SCREEN_MANAGER.GameArt[98], new Vector3(seg.Center, 0f), Color.Wheat, seg.Direction, seg.ArcSize * arcPhase, radius, 1f);
                    }
                }
            }
            // arcBatch.End runs whether or not the arcPhase block ran.
            arcBatch.End();






            // This batch is Deferred, so the spriteBasic technique is applied when the batch
            // flushes. Setting it right after Begin therefore still affects every sprite queued up
            // to the End below.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;

            // The mirror line is centred on designTexture.Width * 8, the horizontal middle of the
            // grid at 16 pixels per cell. Its width is 18 times the truncated zoom factor. With
            // width 40 and a factor of 2.5 (which truncates to 2), it spans x 302 to 338. Below
            // originZpos the factor truncates to 0 and the width is 0.
            Rectangle mirrorLineSource = new Rectangle(designTexture.Width * 8 - 9 * (int)(zpos / originZpos), 0, 18 * (int)(zpos / originZpos), designTexture.Height * 16);
            // The source height is divided by the zoom factor, clamped to at least 1. Height 40 at
            // factor 2.5 gives 640 / 2 = 320 texels.
            Rectangle mirrorProxyTexelSource = new Rectangle(0, 0, 18, designTexture.Height * 16 / (int)Math.Max(zpos / originZpos, 1f));

            if(mirrorOn)
            {

                batch.Draw(SCREEN_MANAGER.GameArt[145], mirrorLineSource, mirrorProxyTexelSource, Color.White);
            }

            //Draw other elements that are transparent


            drawLocation = Vector2.Zero;
            Color color = Color.White;
            // tilesetSourceRect and color are reused by every preview draw below. Each draw
            // overwrites X and Y, and the size stays 16 by 16.
            Rectangle tilesetSourceRect = new Rectangle(0, 0, 16, 16);

            color = Color.White;

            drawLocation = Vector2.Zero;

            //This represents a new vector every time.
            //Ideally the mouse hover information could be a member variable
            //That gets updated in a separate, active update section
            if (currentModuleBrush != null && isInBounds(mouseIndex))
            {
                int mBrushWidth = currentModuleBrush.Width;
                int mBrushHeight = currentModuleBrush.Height;
                int mx;
                int my;
                // mx and my are the hovered cell, and the brush's top-left cell is placed there.
                TILE_HELPERS.getTileXY(mouseIndex, designWidth, out mx, out my);
                color = Color.YellowGreen;

                for (int i = 0; i < mBrushWidth; i++)
                    for(int j = 0; j < mBrushHeight; j++)
                {
                        color = Color.YellowGreen;
                        // drawLocation is in world pixels: cell (i + mx, j + my) multiplied by the
                        // tile size.
                        drawLocation.X = (i + mx) * tileWidth;
                        drawLocation.Y = (j + my) * tileHeight;
                        // subIndex uses designWidth as the row stride. The same index is used for
                        // tiles and for the three brush lookups on layer 0.
                        int subIndex = i + designWidth * j;
                        // Cells that are inside first get a white backing tile from
                        // TextureTiles[6], drawn under the module.
                        if(tiles[subIndex].inside)
                        {
                            color = Color.White;
                            batch.Draw(SCREEN_MANAGER.TextureTiles[6], drawLocation, tilesetSourceRect, color);
                        }
                        Module m = currentModuleBrush.GetModuleForIndex(0, subIndex);
                        Color armorUnderlayColorTemp = currentModuleBrush.GetColorForIndex(0, subIndex);
                        bool placementTemp = currentModuleBrush.GetPlaceabilityForIndex(0, subIndex);
                        //Dups of the same test pattern as below for some reason - should be identical, so figure out corners and a clean method of doing this
                        //Would be easier to read if this was multiple functions, perhaps
                        //ALTERNATIVELY draw the entire allowable region first, so the rendered overlaps aren't even a concern
                        bool overlapsOthers = areBrushesOverlapping;
                        if (overlapsOthers) color = Color.Yellow;

                        if (!placementTemp) color = Color.Red; //Universal distinction for placeability

                        if (m != null && m.type == ModuleType.shield && !placementTemp)
                        {
                            color = Color.BlueViolet;
                        }
                        // An armour colour switches to the tiled armour textures instead of the
                        // module's own sprite sheet.
                        if (TILEBAG.isAnyArmorTileColor(ref armorUnderlayColorTemp))
                        {
                            for (int j2 = 0; j2 < m.tiles.Length; j2++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += m.tiles[j2].X;
                                drawOffset.Y += m.tiles[j2].Y;

                                // A 28-pixel margin around the grid lets pieces that hang just
                                // past the edge still draw, while anything further out is skipped.
                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    // A negative tileSheet encodes a TextureTiles index as
                                    // -tileSheet - 1, so -1 maps to 0 and -4 maps to 3.
                                    int textureIndex1 = -1 * m.tileSheet;
                                    textureIndex1 -= 1;
                                    // Taking the position modulo 32 repeats the armour pattern
                                    // every 32 world pixels, so adjacent cells continue the
                                    // pattern. For example, x 80 samples from texel 16.
                                    tilesetSourceRect.X = (int)(drawOffset.X % 32f);
                                    tilesetSourceRect.Y = (int)(drawOffset.Y % 32f);
                                    if (TILEBAG.isT2ArmorTileColor(ref armorUnderlayColorTemp))
                                    {
                                        // Tier-two armour uses a texture three indices lower and
                                        // the lower 32-pixel half of it. A tileSheet of -4 goes
                                        // from index 3 to 0, and from row 0 to row 32.
                                        textureIndex1 -= 3;
                                        tilesetSourceRect.Y += 32;
                                    }
                                    batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                }
                            }
                        }
                        else
                        if (m != null)
                        {
                            // The cell's base colour is saved so that each sub-tile's placement
                            // test starts from it rather than from the previous sub-tile's result.
                            Color baseColorTemp = color;
                            for (int j2 = 0; j2 < m.tiles.Length; j2++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += m.tiles[j2].X;
                                drawOffset.Y += m.tiles[j2].Y;

                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    tileRect.X = m.tiles[j2].U;
                                    tileRect.Y = m.tiles[j2].V;
                                    // The placement test converts the pixel position back to a
                                    // cell, assuming 16 pixels per cell. A drawLocation of (48,32)
                                    // with a sub-tile offset X of 16 tests column 3 + 1 = 4.
                                    if (testTilePlacement(m, (int)drawLocation.X / 16 + m.tiles[j2].X / 16,
                                        (int)drawLocation.Y / 16 + m.tiles[j2].Y / 16))
                                    {
                                        // When the cell passes the test, placeable brushes show
                                        // white and unplaceable ones show yellow-green.
                                        color = placementTemp ? Color.White : Color.YellowGreen;
                                    }
                                    else
                                    {
                                        color = baseColorTemp;
                                    }

                                    //Natively supported rotations; should pipe hull textures here when/if updated (and if they need multi-tile pieces of hull)
                                    if (m.tileSheet >= 0)
                                    {
                                        switch (m.rotation)
                                        {
                                            case 0:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color);
                                                break;
                                            case 1:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + backOne, tileRect, color, (float)Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 2:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + backOne + upOne, tileRect, color, (float)Math.PI, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 3:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 4:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
                                                break;
                                            case 5:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 1f);
                                                break;
                                            case 6:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                                                break;
                                            case 7:
                                                batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 0f);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // The negative-sheet decode is the same as in the armour
                                        // branch.
                                        int textureIndex1 = -1 * m.tileSheet;
                                        textureIndex1 -= 1;

                                        // The source rectangle takes the raw world position with
                                        // no modulo. The LinearWrap sampler set at Begin wraps
                                        // those coordinates, which repeats the texture across
                                        // cells.
                                        tilesetSourceRect.X = (int)drawOffset.X;
                                        tilesetSourceRect.Y = (int)drawOffset.Y;

                                        batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                    }
                                }
                            }
                            // color is restored so the next brush cell starts from the same base.
                            color = baseColorTemp;
                        }
                    }

                //Ghosted render of mirror-mode additional elements
                if(mirrorModuleBrush != null && mirrorOn && !areBrushesOverlapping)
                {
                    mBrushWidth = mirrorModuleBrush.Width;
                    mBrushHeight = mirrorModuleBrush.Height;
                    TILE_HELPERS.getTileXY(mouseIndex, designWidth, out mx, out my);
                    // The hovered column is reflected across reflectionPoint. Subtracting width -
                    // 1 makes the reflected cell the brush's right edge: a 3-wide brush reflected
                    // to column 20 starts at 18 and covers 18 to 20.
                    mx = findMirrorX(mx, reflectionPoint);
                    mx -= mirrorModuleBrush.Width - 1;
                    color = Color.YellowGreen;

                    for (int i = 0; i < mBrushWidth; i++)
                        for(int j = 0; j < mBrushHeight; j++)
                        {
                            color = Color.YellowGreen;
                            drawLocation.X = (i + mx) * tileWidth;
                            drawLocation.Y = (j + my) * tileHeight;
                            int subIndex = i + designWidth * j;
                            Module m = mirrorModuleBrush.GetModuleForIndex(0, subIndex);
                            Color armorUnderlayColorTemp = mirrorModuleBrush.GetColorForIndex(0, subIndex);
                            bool placementTemp = mirrorModuleBrush.GetPlaceabilityForIndex(0, subIndex);


                            // The mirror path has no inside-cell backing and no overlap tint. Only
                            // placeability and shields change its colour.
                            if (!placementTemp) color = Color.Red; //Universal distinction for placeability

                            if (m != null && m.type == ModuleType.shield && !placementTemp)
                            {
                                color = Color.BlueViolet;
                            }
                            // The mirror path checks for a module before choosing the armour or
                            // sprite branch, so empty brush cells draw nothing.
                            if (m != null)
                            {
                                if (TILEBAG.isAnyArmorTileColor(ref armorUnderlayColorTemp))
                                {
                                    for (int j2 = 0; j2 < m.tiles.Length; j2++)
                                    {
                                        drawOffset = drawLocation;
                                        drawOffset.X += m.tiles[j2].X;
                                        drawOffset.Y += m.tiles[j2].Y;

                                        if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                            && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                        {
                                            int textureIndex1 = -1 * m.tileSheet;
                                            textureIndex1 -= 1;
                                            tilesetSourceRect.X = (int)(drawOffset.X % 32f);
                                            tilesetSourceRect.Y = (int)(drawOffset.Y % 32f);
                                            if (TILEBAG.isT2ArmorTileColor(ref armorUnderlayColorTemp))
                                            {
                                                textureIndex1 -= 3;
                                                tilesetSourceRect.Y += 32;
                                            }
                                            batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                        }
                                    }
                                }
                                else
                                {
                                    Color baseColorTemp = color;
                                    for (int j2 = 0; j2 < m.tiles.Length; j2++)
                                    {
                                        drawOffset = drawLocation;
                                        drawOffset.X += m.tiles[j2].X;
                                        drawOffset.Y += m.tiles[j2].Y;

                                        if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                            && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                        {
                                            tileRect.X = m.tiles[j2].U;
                                            tileRect.Y = m.tiles[j2].V;
                                            // As in the main brush, the placement test uses pixels
                                            // divided by 16 plus the sub-tile offset.
                                            if (testTilePlacement(m, (int)drawLocation.X / 16 + m.tiles[j2].X / 16,
                                                (int)drawLocation.Y / 16 + m.tiles[j2].Y / 16))
                                            {
                                                color = placementTemp ? Color.White : Color.YellowGreen;
                                            }
                                            else
                                            {
                                                color = baseColorTemp;
                                            }

                                            //Natively supported rotations; should pipe hull textures here when/if updated (and if they need multi-tile pieces of hull)
                                            if (m.tileSheet >= 0)
                                            {
                                                switch (m.rotation)
                                                {
                                                    case 0:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color);
                                                        break;
                                                    case 1:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + backOne, tileRect, color, (float)Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                        break;
                                                    case 2:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + backOne + upOne, tileRect, color, (float)Math.PI, Vector2.Zero, 1f, 0, 1f);
                                                        break;
                                                    case 3:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                        break;
                                                    case 4:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
                                                        break;
                                                    case 5:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 1f);
                                                        break;
                                                    case 6:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                                                        break;
                                                    case 7:
                                                        batch.Draw(SCREEN_MANAGER.TileArt[m.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 0f);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                int textureIndex1 = -1 * m.tileSheet;
                                                textureIndex1 -= 1;

                                                tilesetSourceRect.X = (int)drawOffset.X;
                                                tilesetSourceRect.Y = (int)drawOffset.Y;

                                                batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                            }
                                        }
                                    }
                                    // color is restored after each mirrored cell.
                                    color = baseColorTemp;
                                }
                            }
                        }
                }
            }
            else
            {
                // The loop visits every cell only to advance drawLocation in row-major order. It
                // draws only at mouseIndex and altIndex.
                for(int k = 0; k < numTiles; k++)
                {
                    // A new row starts when k is a multiple of designWidth. Y is not advanced at k
                    // = 0. With designWidth 10, k = 10 moves Y down one tile and resets X, and k =
                    // 11 moves X right one tile.
                    if(k % designWidth == 0)
                    {
                        if (k / designWidth != 0) drawLocation.Y += tileHeight;
                        drawLocation.X = 0;
                    }
                    else
                    {
                        drawLocation.X += tileWidth;
                    }

                    // color is not reset before this check. It holds White from before the loop or
                    // whatever an earlier match left behind.
                    if(k == mouseIndex && brushMod != null)
                    {
                        // Red marks a hovered brush that cannot be placed, and blue-violet marks
                        // an unplaceable shield. Otherwise glow mode turns the brush yellow when
                        // the mirror copy cannot be placed.
                        if (!canPlace)
                        {
                            color = Color.Red;
                            if(brushMod.type == ModuleType.shield) color = Color.BlueViolet;
                        }
                        else if (symmetryMode.glow && !altPlace)
                        {
                            color = Color.Yellow;
                        }

                        //Use a default based upon color
                        if (TILEBAG.isAnyArmorTileColor(ref brushColor))
                        {
                            for (int j = 0; j < brushMod.tiles.Length; j++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += brushMod.tiles[j].X;
                                drawOffset.Y += brushMod.tiles[j].Y;

                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    int textureIndex1 = -1 * brushMod.tileSheet;
                                    textureIndex1 -= 1;
                                    tilesetSourceRect.X = (int)(drawOffset.X % 32f);
                                    tilesetSourceRect.Y = (int)(drawOffset.Y % 32f);
                                    if (TILEBAG.isT2ArmorTileColor(ref brushColor))
                                    {
                                        textureIndex1 -= 3;
                                        tilesetSourceRect.Y += 32;
                                    }
                                    batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                }
                            }
                        }
                        else
                        {
                            Color baseColorTemp = color;
                            for (int j = 0; j < brushMod.tiles.Length; j++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += brushMod.tiles[j].X;
                                drawOffset.Y += brushMod.tiles[j].Y;

                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    tileRect.X = brushMod.tiles[j].U;
                                    tileRect.Y = brushMod.tiles[j].V;
                                    // This branch tests placement at the hovered cell taken from
                                    // mouseX and mouseY, plus each sub-tile offset divided by 16.
                                    if (testTilePlacement(brushMod, mouseX + brushMod.tiles[j].X / 16,
                                        mouseY + brushMod.tiles[j].Y / 16))
                                    {
                                        // Glow mode with a blocked mirror keeps passing tiles
                                        // yellow. Otherwise they show white when placeable and
                                        // yellow-green when not.
                                        if(symmetryMode.glow && !altPlace)
                                        {
                                            color = Color.Yellow;
                                        }
                                        else
                                        {
                                            color = canPlace ? Color.White : Color.YellowGreen;
                                        }
                                    }
                                    else
                                    {
                                        color = baseColorTemp;
                                    }

                                    //Natively supported rotations; should pipe hull textures here when/if updated (and if they need multi-tile pieces of hull)
                                    if (brushMod.tileSheet >= 0)
                                    {
                                        switch (brushMod.rotation)
                                        {
                                            case 0:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset, tileRect, color);
                                                break;
                                            case 1:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset + backOne, tileRect, color, (float)Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 2:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset + backOne + upOne, tileRect, color, (float)Math.PI, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 3:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 4:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
                                                break;
                                            case 5:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 1f);
                                                break;
                                            case 6:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                                                break;
                                            case 7:
                                                batch.Draw(SCREEN_MANAGER.TileArt[brushMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 0f);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        int textureIndex1 = -1 * brushMod.tileSheet;
                                        textureIndex1 -= 1;

                                        tilesetSourceRect.X = (int)drawOffset.X;
                                        tilesetSourceRect.Y = (int)drawOffset.Y;

                                        batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                    }
                                }
                            }
                            // color goes back to the base tint so the altIndex check further on
                            // does not inherit a per-tile colour.
                            color = baseColorTemp;
                        }
                    }
                    // The mirrored brush is drawn at altIndex. It shows red when either copy
                    // cannot be placed, because both must fit.
                    if(k == altIndex && mirrorMod != null)
                    {
                        if (!altPlace || !canPlace)
                        {
                            color = Color.Red;
                            if (mirrorMod.type == ModuleType.shield) color = Color.BlueViolet;
                        }
                        else if (symmetryMode.glow && !altPlace)
                        {
                            color = Color.Yellow;
                        }

                        //Use a default based upon color
                        if (TILEBAG.isAnyArmorTileColor(ref brushColor))
                        {
                            for (int j = 0; j < brushMod.tiles.Length; j++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += brushMod.tiles[j].X;
                                drawOffset.Y += brushMod.tiles[j].Y;

                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    int textureIndex1 = -1 * brushMod.tileSheet;
                                    textureIndex1 -= 1;
                                    tilesetSourceRect.X = (int)(drawOffset.X % 32f);
                                    tilesetSourceRect.Y = (int)(drawOffset.Y % 32f);
                                    if (TILEBAG.isT2ArmorTileColor(ref brushColor))
                                    {
                                        textureIndex1 -= 3;
                                        tilesetSourceRect.Y += 32;
                                    }
                                    batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                }
                            }
                        }
                        else
                        {
                            Color baseColorTemp = color;
                            for (int j = 0; j < mirrorMod.tiles.Length; j++)
                            {
                                drawOffset = drawLocation;
                                drawOffset.X += mirrorMod.tiles[j].X;
                                drawOffset.Y += mirrorMod.tiles[j].Y;

                                if (drawOffset.X >= -28f && drawOffset.X < designWidth * tileWidth + 28
                                    && drawOffset.Y >= -28f && drawOffset.Y < designHeight * tileHeight + 28)
                                {
                                    tileRect.X = mirrorMod.tiles[j].U;
                                    tileRect.Y = mirrorMod.tiles[j].V;
                                    // The mirrored piece is tested at its own cell, derived from
                                    // drawLocation, because altIndex differs from the mouse cell.
                                    if (testTilePlacement(mirrorMod, (int)drawLocation.X / 16 + mirrorMod.tiles[j].X / 16,
                                        (int)drawLocation.Y / 16 + mirrorMod.tiles[j].Y / 16))
                                    {
                                        // The roles are reversed from the main brush. Glow turns
                                        // the tile yellow when the main brush is blocked, and
                                        // altPlace chooses white or yellow-green.
                                        if(symmetryMode.glow && !canPlace)
                                        {
                                            color = Color.Yellow;
                                        }
                                        else
                                        {
                                            color = altPlace ? Color.White : Color.YellowGreen;
                                        }
                                    }
                                    else
                                    {
                                        color = baseColorTemp;
                                    }

                                    //Natively supported rotations; should pipe hull textures here when/if updated (and if they need multi-tile pieces of hull)
                                    if (mirrorMod.tileSheet >= 0)
                                    {
                                        switch (mirrorMod.rotation)
                                        {
                                            case 0:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset, tileRect, color);
                                                break;
                                            case 1:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset + backOne, tileRect, color, (float)Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 2:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset + backOne + upOne, tileRect, color, (float)Math.PI, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 3:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, 0, 1f);
                                                break;
                                            case 4:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
                                                break;
                                            case 5:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset, tileRect, color, 0f, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 1f);
                                                break;
                                            case 6:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                                                break;
                                            case 7:
                                                batch.Draw(SCREEN_MANAGER.TileArt[mirrorMod.tileSheet], drawOffset + upOne, tileRect, color, (float)-Math.PI / 2, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 0f);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        int textureIndex1 = -1 * mirrorMod.tileSheet;
                                        textureIndex1 -= 1;

                                        tilesetSourceRect.X = (int)drawOffset.X;
                                        tilesetSourceRect.Y = (int)drawOffset.Y;

                                        batch.Draw(SCREEN_MANAGER.TextureTiles[textureIndex1], drawOffset, tilesetSourceRect, color);
                                    }
                                }
                            }
                            color = baseColorTemp;
                        }
                    }
                }
            }




            drawLocation = selectedPos;

            //Pass things along to the widget controllers, which need to take these control signals
            //CAREFUL: there are potential event behavior pitfalls with nested lists
            //To alleviate this, I could just ignore any calls while in a closing or resetting phase, but I've done the best I can think to do in general
            foreach (MetaNode mn in metaData)
            {
                // Mount menu nodes are skipped unless mount menus are enabled. Every other node
                // type always draws.
                if (!isDrawingMountMenus && mn.type == MetaNodeType.MountMenu) continue;
                mn.draw(batch);
            }

            foreach (GuiElement ge in worldCanvas)
            {
                // Each element is cast to Canvas, so a non-Canvas entry in worldCanvas throws an
                // InvalidCastException.
                Canvas tc = (Canvas)ge;
                tc.Draw(batch);
            }
            if (activeMenu != null)
            {
                // The active menu draws last in world space, which puts it above the metadata and
                // canvases.
                activeMenu.draw(batch);
            }

            // This End flushes everything queued since 251 through the spriteBasic effect: the
            // mirror line, the brush previews, the metadata and the world canvases.
            batch.End();

            // A batch with no custom effect and point sampling is used for the module menu and the
            // debug text.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            modMenu.draw(batch);
            try
            {
                // SpriteFont.DrawString throws on characters the font lacks. The catch empties
                // debug1, so the same text does not throw again on later frames.
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, debugPos, CONFIG.textColor, 0f, new Vector2(0, 0), 1, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }

            batch.End();
            //Control guidance aesthetics!

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);



            //I had written generation of this data to a method. Giving the canvases drawing rights is fine, and this is a lot nicer.
            foreach (GuiElement ge in baseCanvas)
            {
                // The base canvases draw in an Immediate batch, so each draw is sent as soon as it
                // is issued.
                Canvas tc = (Canvas)ge;
                tc.Draw(batch);
            }
            foreach (ModSelector ms in historyPreviews)
            {
                ms.draw(batch);
            }          

            // The codex widget draws at scale 1 after the history previews, which puts it above
            // them.
            widgetCodex.Draw(batch, 1f);

            // Offsets are paired with strings by index. If the counts differ, the whole row is
            // skipped rather than indexing past the end.
            if (contextControlsFirst.Count == contextOffsetListFirst.Count)
            {
                Color alt = new Color(104, 237, 255);
                alt.A = 220;
                Color alternate = alt;
                for (int i = 0; i < contextControlsFirst.Count; i++)
                {
                    // Even entries use a cyan at alpha 220 and odd entries use the bright text
                    // colour, so neighbouring control hints alternate.
                    if (i % 2 == 0)
                    {
                        alternate = alt;
                    }
                    else
                    {
                        alternate = CONFIG.textBrightColor;
                    }
                    // Each hint is placed at the row's start X plus its own offset, and all hints
                    // share one Y.
                    batch.DrawString(SCREEN_MANAGER.FF12, contextControlsFirst[i], new Vector2(contextRenderingPosFirst.X + contextOffsetListFirst[i], contextRenderingPosFirst.Y), alternate);
                }
            }
            // The second row follows the same count check and alternation as the first, at its own
            // position.
            if(contextControlsSecond.Count == contextOffsetListSecond.Count)
            {
                Color alt = new Color(104, 237, 255);
                alt.A = 220;
                Color alternate = alt;
                for (int i = 0; i < contextControlsSecond.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        alternate = alt;
                    }
                    else
                    {
                        alternate = CONFIG.textBrightColor;
                    }
                    batch.DrawString(SCREEN_MANAGER.FF12, contextControlsSecond[i], new Vector2(contextRenderingPosSecond.X + contextOffsetListSecond[i], contextRenderingPosSecond.Y), alternate);
                }
            }

            // When the hardware cursor is off, a software cursor is drawn last so it sits above
            // all the UI. It is scaled by uiScale around currentMouseOrg.
            if(!CONFIG.hardwareCursor)
                batch.Draw(SCREEN_MANAGER.MenuArt[288], mousePos, currentMouseSrc, Color.White, 0f, currentMouseOrg, 1f*CONFIG.uiScale, SpriteEffects.None, 1f);

            batch.End();


            // The base Screen draw runs after all of this class's passes.
            base.Draw(gameTime, batch);
        }
    }
}
