/*
 * Builds and refreshes three per-tile lookup textures for the ship design grid, then renders them
 * through the UVlut effect. uvLUTmap holds two art-sheet UV corners per tile, uvSheetmap holds a
 * sheet id plus air and glow values, and uvHeatmap holds a highlight colour. buildUV2 must run
 * first, because it allocates those textures, the CPU arrays that fill them, the damage render
 * targets and the camera matrices. updateUV3 then rewrites any rectangular region, and drawUVLut
 * binds everything and draws. getTileDrawColor chooses each tile's highlight colour by a fixed
 * priority of tool and overlay states, and Dispose frees the GPU resources.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {

        #region Rendering

        /// <summary>
        /// Draws uvSheetmap through the UVlut effect at 16 output pixels per tile, because uvLUTmap
        /// is twice the design width. For a 10x6 design, uvLUTmap is 20x6, so the target becomes
        /// 160x96. The shader's target size values are set to the same numbers as the draw
        /// rectangle below.
        /// </summary>
        private void drawUVLut(SpriteBatch batch)
        {
            SCREEN_MANAGER.uvlutTargetWidth.SetValue(uvLUTmap.Width * 8);
            SCREEN_MANAGER.uvlutTargetHeight.SetValue(uvLUTmap.Height * 16);
            SCREEN_MANAGER.UVlut.CurrentTechnique = SCREEN_MANAGER.uvLUTMapDesign;

            // These sheet-id vectors are handed to the effect unchanged; the shader decides what
            // they select.
            SCREEN_MANAGER.uvlutSheetID1.SetValue(new Vector4(0, 1, 2, -1));
            SCREEN_MANAGER.uvlutSheetID2.SetValue(new Vector4(-3, -4, -5, 0));

            SCREEN_MANAGER.uvlutUvTex.SetValue(uvLUTmap);

            // Texture slots are filled from the TileArt and TextureTiles sets and designTexture,
            // in a fixed order. Reordering these lines changes which art the shader reads for a
            // given sheet id.
            SCREEN_MANAGER.uvlutTex2.SetValue(SCREEN_MANAGER.TileArt[0]);
            SCREEN_MANAGER.uvlutTex3.SetValue(SCREEN_MANAGER.TileArt[1]);
            SCREEN_MANAGER.uvlutTex4.SetValue(SCREEN_MANAGER.TileArt[2]);
            SCREEN_MANAGER.uvlutTex5.SetValue(SCREEN_MANAGER.TextureTiles[0]);
            SCREEN_MANAGER.uvlutTex6.SetValue(SCREEN_MANAGER.TextureTiles[2]);
            SCREEN_MANAGER.uvlutTex7.SetValue(SCREEN_MANAGER.TextureTiles[3]);
            SCREEN_MANAGER.uvlutTex8.SetValue(SCREEN_MANAGER.TextureTiles[4]);
            SCREEN_MANAGER.uvlutTex9.SetValue(designTexture);
            SCREEN_MANAGER.uvlutTex10.SetValue(SCREEN_MANAGER.TileArt[3]);
            SCREEN_MANAGER.uvlutTex11.SetValue(SCREEN_MANAGER.TileArt[4]);
            SCREEN_MANAGER.uvlutTex12.SetValue(SCREEN_MANAGER.TileArt[5]);

            // Begin's sampler argument only applies to slot 0. Slots 1 and 2 therefore stay
            // LinearClamp, and slots 3, 4 and 7 stay LinearWrap, for the whole batch.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.LinearClamp;
            SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.SamplerStates[7] = SamplerState.LinearWrap;

            // Immediate mode applies the custom effect and device state at once, so the parameters
            // and samplers set above are in force for the single draw.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.UVlut);

            batch.Draw(uvSheetmap, new Rectangle(0, 0, uvLUTmap.Width * 8, uvLUTmap.Height * 16), Color.White);


            batch.End();

        }

        /// <summary>
        /// Rewrites a w-by-h block of tiles starting at (startX, startY) into the three lookup
        /// textures. The block is packed tightly into the shared CPU arrays with a row stride of
        /// rangeX, which is the layout SetData with a rectangle expects.
        /// </summary>
        public void updateUV3(int startX, int startY, int w, int h)
        {
            // Only the start is clamped. The extent is cut at the design edge by the Min calls
            // below. For a design 50 wide, startX 48 and w 5 give rangeX = min(2, 5) = 2, so only
            // columns 48 and 49 are touched.
            startX = MathHelper.Clamp(startX, 0, designWidth - 1);
            startY = MathHelper.Clamp(startY, 0, designHeight - 1);

            var rangeX = Math.Min(designWidth - startX, w);
            var rangeY = Math.Min(designHeight - startY, h);
            for (int i = startX; i < rangeX + startX; i++)
                for (int j = startY; j < rangeY + startY; j++)
                {
                    // tiles is row-major with stride designWidth, while the packed arrays use the
                    // block-local index (i - startX) + (j - startY) * rangeX.
                    var tile = tiles[j * designWidth + i];
                    if (tile.tileSheet >= 0)
                    {
                        // For solid, air-tight tiles, y is fixed at 1. z carries a conduit's glow,
                        // a capacitor's charge ratio, or 1 for anything else.
                        if (tile.blocking && tile.airBlocking)
                        {
                            if (tile.owner != null && tile.owner.type == ModuleType.conduit)
                            {
                                var cond = tile.owner as Conduit;
                                // Glow is lifted by 0.2 and scaled by 1.6. For example, a glow of
                                // 0.5 gives (0.5 + 0.2) * 1.6 = 1.12.
                                sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, 1, (cond.glow + 0.2f) * 2 * 0.8f, 0);
                            }
                            else if (tile.owner != null && tile.owner.type == ModuleType.capacitor)
                            {
                                var cap = tile.owner as Powered;
                                // z becomes the fraction of capacity that is currently stored.
                                sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, 1, cap.currentPower / cap.capacity, 0);
                            }
                            else
                                sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, 1, 1, 0);


                        }
                        else
                        {
                            if (tile.owner != null && tile.owner.type == ModuleType.conduit)
                            {
                                var cond = tile.owner as Conduit;
                                // For open tiles, y is air divided by 255, so an air value of 255
                                // gives 1. A conduit's z is glow * 2.4 here, with no 0.2 lift.
                                sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, tile.air / 255f, 2f * (cond.glow) * 1.2f, 0);
                            }
                            else
                                sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, tile.air / 255f, -1, 0);
                        }
                        // Each tile takes two consecutive Vector2 slots holding art-rectangle
                        // corners in 0..1 units of a 2048-pixel sheet, nudged half a pixel. For
                        // rotation 0 and artSource (64,128)-(80,144), the corners are (64.5/2048,
                        // 128.5/2048) and (80.5/2048, 144.5/2048). The eight rotation values swap
                        // the corners differently, and cases 1, 3, 6 and 7 negate Y. The shader
                        // decodes these forms, and they must stay identical to the table in
                        // buildUV2.
                        switch (tile.rotation)
                        {
                            case 0:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, (tile.artSource.Top + 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, (tile.artSource.Bottom + 0.5f) / 2048.0f);
                                break;
                            case 1:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, -(tile.artSource.Bottom - 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, -(tile.artSource.Top - 0.5f) / 2048.0f);

                                break;
                            case 2:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, (tile.artSource.Bottom - 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, (tile.artSource.Top - 0.5f) / 2048.0f);

                                break;
                            case 3:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, -(tile.artSource.Top + 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, -(tile.artSource.Bottom + 0.5f) / 2048.0f);

                                break;
                            case 4:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, (tile.artSource.Top + 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, (tile.artSource.Bottom + 0.5f) / 2048.0f);

                                break;
                            case 5:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, (tile.artSource.Bottom - 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, (tile.artSource.Top - 0.5f) / 2048.0f);

                                break;
                            case 6:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, -(tile.artSource.Top + 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, -(tile.artSource.Bottom + 0.5f) / 2048.0f);

                                break;
                            case 7:
                                bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, -(tile.artSource.Bottom - 0.5f) / 2048.0f);
                                bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, -(tile.artSource.Top - 0.5f) / 2048.0f);

                                break;
                            // A rotation outside 0..7 writes nothing, so those two UV slots keep
                            // whatever the array last held.
                            default:
                                break;
                        }

                    }
                    else
                    {
                        // Tiles with a negative sheet get zero UVs and the neutral sheet vector,
                        // with the negative sheet id passed through in x.
                        sheetArray[i - startX + (j - startY) * rangeX] = new Vector4(tile.tileSheet, 1, 1, 0);
                        bitmapArray[(i - startX) * 2 + (j - startY) * rangeX * 2] = new Vector2(0, 0);
                        bitmapArray[(i - startX) * 2 + 1 + (j - startY) * rangeX * 2] = new Vector2(0, 0);
                    }
                    // Uses the grid-wide index, because getTileDrawColor looks up tiles and the
                    // selection sets by global index. The colour is then scaled by highLightPhase,
                    // and Color times float scales all four channels.
                    colorArray[i - startX + (j - startY) * rangeX] = getTileDrawColor((j * designWidth) + i) * highLightPhase;


                }

            // The UV rectangle starts at startX * 2 and is rangeX * 2 wide, because uvLUTmap holds
            // two texels per tile. The element counts match what the loops wrote.
            uvLUTmap.SetData(0, new Rectangle(startX * 2, startY, rangeX * 2, rangeY), bitmapArray, 0, rangeX * rangeY * 2);
            uvSheetmap.SetData(0, new Rectangle(startX, startY, rangeX, rangeY), sheetArray, 0, rangeX * rangeY);
            uvHeatmap.SetData(0, new Rectangle(startX, startY, rangeX, rangeY), colorArray, 0, rangeX * rangeY);
        }

        /// <summary>
        /// Lays out the two context-help lines centred horizontally, 115 and 95 pixels above the
        /// screen bottom. Each string's x offset is the running total of the truncated widths of
        /// the strings before it. For widths 40.7 and 30.2, the offsets are 0 and 40, the total is
        /// 70, and on an 800-wide screen X = 400 - 35 = 365.
        /// </summary>
        private void buildContextHelpRendering()
        {
            // The offset lists are cleared so that rebuilding replaces the layout instead of
            // appending to it.
            contextOffsetListFirst.Clear();
            contextOffsetListSecond.Clear();
            int total = 0;
            Vector2 v;
            for (int i = 0; i < contextControlsFirst.Count; i++)
            {
                contextOffsetListFirst.Add(total);
                v = SCREEN_MANAGER.FF12.MeasureString(contextControlsFirst[i]);
                total += (int)(v.X);
            }
            contextRenderingPosFirst.X = screenWidth / 2 - total / 2;
            contextRenderingPosFirst.Y = screenHeight - 115;
            // total is reset so the second line is measured and centred on its own.
            total = 0;
            for (int i = 0; i < contextControlsSecond.Count; i++)
            {
                contextOffsetListSecond.Add(total);
                v = SCREEN_MANAGER.FF12.MeasureString(contextControlsSecond[i]);
                total += (int)(v.X);
            }
            contextRenderingPosSecond.X = screenWidth / 2 - total / 2;
            contextRenderingPosSecond.Y = screenHeight - 95;
        }
        #endregion

        /// <summary>
        /// Returns true when any mode that tints tiles is active. These are the energy overlay,
        /// inspected modules, a multiselect with selections, the unlock tool, highlighting manager
        /// activity, or a hovered console with visual links.
        /// </summary>
        private bool shouldIncreaseHighlightPhase()
        {
            if (energyOverlayOn)
                return true;
            if (inspectedModules.Count > 0)
                return true;
            if (selectedIndices.Count > 0 && currentToolState == ToolState.multiselect)
                return true;
            if (currentToolState == ToolState.unlock)
                return true;
            if (highlightingManager.isHighlighting())
                return true;


            // a console is hovered and is eligible to be highlighted
            if (shouldDrawConsoleConnections && isInBounds(mouseIndex) && tiles[mouseIndex].owner != null && tiles[mouseIndex].owner.type == ModuleType.Console_Access)
            {
                var cons = tiles[mouseIndex].owner as ConsoleAccess;
                if (consoleConnectionsManager.ConsoleVisualLinks.ContainsKey(cons))
                    return true;
            }

            return false;
        }

        #region Energy Overlay Color
        /// <summary>
        /// Maps a module to its energy-overlay colour. Reactors are cyan whatever their powered
        /// state. Radiators and power users are orange when powered and red when not. Conduits and
        /// capacitors are yellow-green when powered and red when not. Anything else is black.
        /// </summary>
        private Color getHighlightColor(Module mod, bool isPowered)
        {
            if (mod.type == ModuleType.reactor)
            {
                return Color.Cyan;
            }
            else if (mod.type == ModuleType.radiator)
            {
                if (isPowered)
                {
                    return Color.Orange;
                }
                else
                {
                    return Color.Red;
                }
            }
            else if (mod is PowerUser)
            {
                if (isPowered)
                {
                    return Color.Orange;
                }
                else
                {
                    return Color.Red;
                }
            }
            else if (mod.type == ModuleType.conduit || mod.type == ModuleType.capacitor)
            {
                if (isPowered)
                {
                    return Color.YellowGreen;
                }
                else
                {
                    return Color.Red;
                }
            }
            return Color.Black;
        }
        #endregion

        /// <summary>
        /// Converts grid coordinates to a flat index with TILE_HELPERS and defers to the index
        /// overload. Because index is an out argument, the helper always assigns it before it is
        /// used.
        /// </summary>
        private Color getTileDrawColor(int gridX, int gridY)
        {
            int index = -1;
            TILE_HELPERS.getTileIndex(gridX, gridY, designWidth, out index);

            return getTileDrawColor(index);
        }

        /// <summary>
        /// Picks a tile's highlight colour by priority. Selected tiles are white first. Next comes
        /// unlock purple, then the energy overlay, the inspect visualiser and console links.
        /// Otherwise the result is teal for inspected tiles, or black.
        /// </summary>
        private Color getTileDrawColor(int index)
        {
            Color getColor = Color.Black;

            if (isInBounds(index))
            {
                ModTile tile = tiles[index];

                #region Multiselect
                // Selection wins over every other mode, so a selected tile stays white even with
                // the energy overlay on.
                if (selectedIndices.Contains(index))
                {
                    getColor = Color.White;
                    return getColor;
                }
                #endregion

                // In unlock mode, only tiles of the module under the mouse are tinted purple, and
                // only when that module's colour is not yet in allUnlockedSet.
                if (currentToolState == ToolState.unlock)
                {
                    Module mod = getModuleOn(index);
                    Module mod2 = getModuleOn(mouseIndex);
                    if (mod != null && mod2 != null && mod == mod2)
                    {
                        Color c = getModuleColorOn(index);
                        if (!allUnlockedSet.Contains(c))
                            return new Color(210, 0, 255, 255);
                    }
                }

                // Teal is only recorded here, not returned. The energy overlay, inspect visualiser
                // and console branches below can still override it.
                if (inspectedModuleTileIndices.Contains(index))
                {
                    getColor = Color.Teal;
                }

                #region Energy Overlay
                // When the overlay is on, this branch always returns. Tiles with no owner, or
                // whose owner is in neither powered set, come out black, and the later sections
                // never run.
                if (energyOverlayOn == true)
                {
                    if (tile.owner != null)
                    {
                        if (highlightingManager.PoweredModules.Contains(tile.owner))
                        {
                            return getHighlightColor(tile.owner, true);
                        }
                        else if (highlightingManager.UnpoweredModules.Contains(tile.owner))
                        {
                            return getHighlightColor(tile.owner, false);
                        }
                    }
                    return Color.Black;
                }
                #endregion

                #region Inspect-Tool Energy Visualizer

                // Checks run in a fixed order: reactors, then radiators, then power users, then
                // circuits. A tile matching none of these falls through to the console section.
                if (highlightingManager.isHighlighting())
                {
                    var mod = tile.owner;
                    if (mod != null)
                    {
                        if (mod.type == ModuleType.reactor)
                        {
                            var react = mod as Reactor;
                            if (react != null)
                            {
                                if (highlightingManager.Reactors.Contains(react))
                                    return Color.Cyan;
                            }
                        }
                        if (mod.type == ModuleType.radiator)
                        {
                            var rad = mod as Radiator;
                            if (rad != null)
                            {
                                if (highlightingManager.ConnectedRadiators.Contains(rad))
                                {
                                    return Color.Orange;
                                }

                                if (highlightingManager.DisconnectedRadiators.Contains(rad))
                                {
                                    return Color.Red;
                                }
                            }
                        }
                        var pow = mod as PowerUser;
                        if (pow != null)
                        {
                            if (highlightingManager.ConnectedPowerUsers.Contains(pow))
                            {
                                return Color.Orange;
                            }

                            if (highlightingManager.DisconnectedPowerUsers.Contains(pow))
                            {
                                return Color.Red;
                            }
                        }

                        // Each circuit is asked whether it covers this index, so the cost grows
                        // with the number of circuits for every tile coloured.
                        foreach (var circuit in highlightingManager.ConnectedCircuits)
                        {
                            if (circuit.isOnTile(index))
                            {
                                return Color.YellowGreen;
                            }
                        }

                        foreach (var circuit in highlightingManager.DisconnectedCircuits)
                        {
                            if (circuit.isOnTile(index))
                            {
                                return Color.Red;
                            }
                        }
                    }
                }

                #endregion
                #region console-connect highlight

                // Tints only the tiles recorded for the console under the mouse. Any other tile
                // keeps getColor.
                if (shouldDrawConsoleConnections && isInBounds(mouseIndex))
                {
                    bool shouldActuallyDraw = false;
                    ConsoleAccess tempAccessForDrawing = null;
                    if (tiles[mouseIndex].owner != null && tiles[mouseIndex].owner.type == ModuleType.Console_Access)
                    {
                        tempAccessForDrawing = tiles[mouseIndex].owner as ConsoleAccess;
                        if (consoleConnectionsManager.ConsoleHighlightedIndices.ContainsKey(tempAccessForDrawing))
                            shouldActuallyDraw = true;
                    }


                    if (shouldActuallyDraw && tempAccessForDrawing != null && consoleConnectionsManager.ConsoleHighlightedIndices.ContainsKey(tempAccessForDrawing) && consoleConnectionsManager.ConsoleHighlightedIndices[tempAccessForDrawing].Contains(index))
                    {
                        return Color.Teal;
                    }
                }

                #endregion
            }
            return getColor;
        }

        /// <summary>
        /// Releases each render target and lookup texture that exists and is not already disposed.
        /// occlusionRTa and occlusionRTb are released together under one check, as are the three uv
        /// textures.
        /// </summary>
        private void Dispose()
        {
            if (topRT != null && !topRT.IsDisposed)
                topRT.Dispose();
            if (tempRT != null && !tempRT.IsDisposed)
                tempRT.Dispose();
            if (occlusionRT != null && !occlusionRT.IsDisposed)
                occlusionRT.Dispose();
            if (occlusionRTb != null && !occlusionRTb.IsDisposed)
            {
                occlusionRTa.Dispose();
                occlusionRTb.Dispose();
            }
            if (damageRTa != null && !damageRTa.IsDisposed)
                damageRTa.Dispose();
            if (damageRTb != null && !damageRTb.IsDisposed)
                damageRTb.Dispose();
            if (underRT != null && !underRT.IsDisposed)
                underRT.Dispose();
            if (minimapRT != null && !minimapRT.IsDisposed)
                minimapRT.Dispose();
            if (lightRT != null && !lightRT.IsDisposed)
                lightRT.Dispose();
            if (lightRTa != null && !lightRTa.IsDisposed)
                lightRTa.Dispose();
            if (lightRTb != null && !lightRTb.IsDisposed)
                lightRTb.Dispose();
            if (emissionRT != null && !emissionRT.IsDisposed)
                emissionRT.Dispose();
            if (uvLUTmap != null && !uvLUTmap.IsDisposed)
            {
                uvLUTmap.Dispose();
                uvSheetmap.Dispose();
                uvHeatmap.Dispose();
            }

        }
        /// <summary>
        /// Rebuilds every design-sized GPU resource, the camera and the initial lookup data.
        /// updateUV3 and drawUVLut depend on the textures and arrays it creates, so it has to run
        /// whenever the design dimensions change.
        /// </summary>
        public void buildUV2()
        {

            // Old damage targets are disposed before replacement so their GPU memory is freed
            // rather than leaked.
            if (damageRTa != null)
            {
                damageRTa.Dispose();
                damageRTb.Dispose();
            }
            damageRTa = new RenderTarget2D(SCREEN_MANAGER.Device, designWidth * damageRTupscale, designHeight * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents); ;
            damageRTb = new RenderTarget2D(SCREEN_MANAGER.Device, designWidth * damageRTupscale, designHeight * damageRTupscale, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents); ;

            // zpos is the distance at which a 45-degree vertical field of view exactly spans the
            // target height: (h/2) / tan(22.5 degrees). With designHeight 100 and damageRTupscale
            // 4, h = 400, so zpos is about 2.414 * 200, or 482.8. originZpos applies the same
            // formula to the screen height.
            zpos = (float)(1 / Math.Tan(MathHelper.PiOver4 / 2)) * ((designHeight * damageRTupscale) / 2);
            originZpos = (float)(1 / Math.Tan(MathHelper.PiOver4 / 2)) * ((screenHeight) / 2) * 1;

            Vector3 middle = new Vector3((designWidth * damageRTupscale) / 2, (designHeight * damageRTupscale) / 2, 0);

            // The camera sits straight above the centre of the damage target, looking down at it.
            // Together with the matching field of view and aspect ratio, one world unit maps to
            // one target pixel at z = 0.
            Matrix view = Matrix.CreateLookAt(new Vector3(middle.X, middle.Y, zpos), middle, Vector3.Up);
            globalView = view;
            float AR = ((float)(designWidth * damageRTupscale)) / ((float)(designHeight * damageRTupscale));
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, AR, 1.0f, 40000f);
            // The view and projection are kept in fields and also passed to PARTICLE, so particles
            // use the same camera as the damage targets.
            globalProjection = projection;

            PARTICLE.setSigCamera(view, projection);


            if (uvLUTmap != null)
                uvLUTmap.Dispose();
            if (uvSheetmap != null)
                uvSheetmap.Dispose();
            if (uvHeatmap != null)
                uvHeatmap.Dispose();

            // uvLUTmap is twice the design width because each tile stores two Vector2 corners. The
            // other two textures hold one texel per tile.
            uvLUTmap = new Texture2D(SCREEN_MANAGER.Device, designWidth * 2, designHeight, false, SurfaceFormat.Vector2);
            uvSheetmap = new Texture2D(SCREEN_MANAGER.Device, designWidth, designHeight, false, SurfaceFormat.Vector4);
            uvHeatmap = new Texture2D(SCREEN_MANAGER.Device, designWidth, designHeight, false, SurfaceFormat.Color);

            // The CPU arrays are sized for the full design, so any block updateUV3 packs into them
            // fits.
            bitmapArray = new Vector2[designWidth * designHeight * 2];
            sheetArray = new Vector4[designWidth * designHeight];
            colorArray = new Color[designWidth * designHeight];

            // Tile at flat index i writes slots 2i and 2i+1. In the double-width texture, these
            // land in row i / designWidth at columns 2 * (i % designWidth) and the column after
            // it.
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                if (tile.tileSheet >= 0)
                {

                    // Same rotation table as in updateUV3; the two must stay in step.
                    switch (tile.rotation)
                    {
                        case 0:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, (tile.artSource.Top + 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, (tile.artSource.Bottom + 0.5f) / 2048.0f);
                            break;
                        case 1:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, -(tile.artSource.Bottom - 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, -(tile.artSource.Top - 0.5f) / 2048.0f);
                            break;
                        case 2:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, (tile.artSource.Bottom - 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, (tile.artSource.Top - 0.5f) / 2048.0f);
                            break;
                        case 3:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, -(tile.artSource.Top + 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, -(tile.artSource.Bottom + 0.5f) / 2048.0f);
                            break;
                        case 4:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, (tile.artSource.Top + 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, (tile.artSource.Bottom + 0.5f) / 2048.0f);
                            break;
                        case 5:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, (tile.artSource.Bottom - 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, (tile.artSource.Top - 0.5f) / 2048.0f);
                            break;
                        case 6:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Left + 0.5f) / 2048.0f, -(tile.artSource.Top + 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Right + 0.5f) / 2048.0f, -(tile.artSource.Bottom + 0.5f) / 2048.0f);
                            break;
                        case 7:
                            bitmapArray[i * 2] = new Vector2((tile.artSource.Right - 0.5f) / 2048.0f, -(tile.artSource.Bottom - 0.5f) / 2048.0f);
                            bitmapArray[i * 2 + 1] = new Vector2((tile.artSource.Left - 0.5f) / 2048.0f, -(tile.artSource.Top - 0.5f) / 2048.0f);
                            break;
                    }

                    // Only the blocking flags are encoded here. y stays 1 and z is 1 or -1, and
                    // air, glow and charge values are filled in later by updateUV3.
                    if (tile.blocking && tile.airBlocking)
                    {
                        sheetArray[i] = new Vector4(tile.tileSheet, 1, 1, 0);
                    }
                    else
                    {
                        sheetArray[i] = new Vector4(tile.tileSheet, 1, -1, 0);
                    }
                }
                else
                {
                    bitmapArray[i * 2] = new Vector2(0, 0);
                    bitmapArray[i * 2 + 1] = new Vector2(0, 0);
                    sheetArray[i] = new Vector4(tile.tileSheet, 1, 1, 0);
                }
            }
            // uvHeatmap is created but not filled here; its colours come from updateUV3.
            uvLUTmap.SetData(bitmapArray);
            uvSheetmap.SetData(sheetArray);
        }
    }
}
