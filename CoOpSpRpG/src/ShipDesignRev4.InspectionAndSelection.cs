/*
 * Lays out the ship design screen's buttons and render targets, tracks which modules and power
 * circuits are being inspected, runs rectangle selection with copy, cut and paste through a cached
 * ModuleBrush, and links adjacent module tiles. Inspection state is held in three collections:
 * inspectedModules, inspectedModuleTileIndices and inspectedCircuits. The add and remove methods
 * change all three together and then raise InspectedModuleChangedEvent. addToSelection and
 * removeFromSelection grow or shrink selectedIndices by whole modules: a touched tile brings in
 * every tile index of its owner. resize rebuilds the layout, then disposes and recreates every
 * viewport-sized render target. connectModule walks each tile of a module in four directions and
 * sets up two-way neighbour links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoOpSpRpG;
using QuikGraph;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Builds every button from scratch and refills the buttons list. Calling it again after a
        /// size change, as resize does, therefore replaces the entries rather than duplicating
        /// them.
        /// </summary>
        void positionUIElements()
        {
            statBar.position = new Vector2(screenWidth, 0);

            // buttons gets a new list rather than being cleared, so it holds only the buttons
            // created in this call.
            buttons = new List<Clickable>();
            // Save, clear and exit stack upward from the bottom-right corner in 45-pixel steps,
            // with unlock above save. On a 1080-high screen, exit sits at y 1035, clear at 990,
            // save at 945 and unlock at 910.
            saveButton = new AnimatedButton("Save", new Vector2(screenWidth - 120, screenHeight - 135), 0, false);
            saveButton.width = 50;
            clearButton = new AnimatedButton("Clear", new Vector2(screenWidth - 120, screenHeight - 90), 11, true);
            clearButton.width = 50;
            // Clear is hidden in single player, and further down it is only added to buttons
            // outside single player.
            clearButton.visible = !(ScreenType == ShipDesignScreenType.SinglePlayer);
            exitButton = new AnimatedButton("Exit", new Vector2(screenWidth - 120, screenHeight - 45), 1, true);
            exitButton.width = 50;
            unlockButton = new AnimatedButton("Unlock", new Vector2(screenWidth - 120, screenHeight - 170), 12, false);//Solo only
            unlockButton.width = 50;
            unlockButton.visible = ScreenType == ShipDesignScreenType.SinglePlayer;
            // Sets the unlock label from the current core-node count; the label only changes in
            // single player.
            updateUnlockButton();
            mods = new ImageButton(SCREEN_MANAGER.MenuArt[55], SCREEN_MANAGER.MenuArt[27], null, 2);
            mods.glowAdd = true;
            mods.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10);
            // next counts rows in the left category column. Each category button sits at y = 10 +
            // (row height + 4) * next, so mods takes row 0, walls row 1, then weapons, engines,
            // power and rooms, with structure last at row 6.
            int next = 1;
            walls = new ImageButton(SCREEN_MANAGER.MenuArt[58], SCREEN_MANAGER.MenuArt[27], null, 3);
            walls.glowAdd = true;
            walls.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            weapons = new ImageButton(SCREEN_MANAGER.MenuArt[53], SCREEN_MANAGER.MenuArt[27], null, 6);
            weapons.glowAdd = true;
            weapons.position =new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            engines = new ImageButton(SCREEN_MANAGER.MenuArt[52], SCREEN_MANAGER.MenuArt[27], null, 7);
            engines.glowAdd = true;
            engines.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            power = new ImageButton(SCREEN_MANAGER.MenuArt[59], SCREEN_MANAGER.MenuArt[27], null, 8);
            power.glowAdd = true;
            power.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            rooms = new ImageButton(SCREEN_MANAGER.MenuArt[56], SCREEN_MANAGER.MenuArt[27], null, 9);
            rooms.glowAdd = true;
            rooms.position = new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            plus = new ImageButton(SCREEN_MANAGER.MenuArt[64], null, null, 20);
            plus.visible = !(ScreenType == ShipDesignScreenType.SinglePlayer);
            minus = new ImageButton(SCREEN_MANAGER.MenuArt[65], null, null, 21);
            plus.visible = !(ScreenType == ShipDesignScreenType.SinglePlayer);
            // The crew plus and minus buttons are placed just left of the stat entry named "Crew"
            // and one art height below it. If no stat has that name, they keep the positions they
            // were created with.
            foreach (DesignStatItem item in statBar.stats)
            {
                if (item.name == "Crew")
                {
                    minus.position = new Vector2(((item.position.X - SCREEN_MANAGER.MenuArt[61].Width) + 5), item.position.Y + SCREEN_MANAGER.MenuArt[60].Height);
                    plus.position = new Vector2((item.position.X - SCREEN_MANAGER.MenuArt[64].Width), item.position.Y + SCREEN_MANAGER.MenuArt[60].Height);
                }
            }
            crewCountText = new Vector2(56f, 105f);
            // Structure is created after the crew controls but still takes the next free row, 6,
            // below rooms.
            structure = new ImageButton(SCREEN_MANAGER.MenuArt[54], SCREEN_MANAGER.MenuArt[27], null, 5);
            structure.glowAdd = true;
            structure.position =new Vector2(SCREEN_MANAGER.MenuArt[16].Width, 10 + (SCREEN_MANAGER.MenuArt[26].Height + 4)  * next);
            next++;
            // Mirror and Power Overlay sit on either side of the horizontal centre. At width 1920,
            // Mirror starts at x 840 and Power Overlay at x 980.
            symmetryMode = new AnimatedButton("Mirror", new Vector2((screenWidth / 2) - 120, 20), 30, false);
            pOverlayToggle = new AnimatedButton("Power Overlay", new Vector2((screenWidth / 2) + 20, 20), 31, false);

            previousPage = new ImageButton(SCREEN_MANAGER.MenuArt[21], SCREEN_MANAGER.MenuArt[23], null, 40);
            previousPage.glowAdd = true;
            previousPage.position = new Vector2(6, screenHeight - 70);
            nextPage = new ImageButton(SCREEN_MANAGER.MenuArt[22], SCREEN_MANAGER.MenuArt[24], null, 41);
            nextPage.glowAdd = true;
            nextPage.position = new Vector2((255), screenHeight - 70);
            // The page indicator starts 8 pixels plus one art width from the left edge. Its text
            // position is centred on another art piece's width, with the vertical centre raised by
            // 25 pixels.
            pagePos = new Vector2((8 + SCREEN_MANAGER.MenuArt[22].Width), screenHeight - 70);
            pageTextPos = pagePos;
            pageTextPos.X += SCREEN_MANAGER.MenuArt[25].Width / 2;
            pageTextPos.Y += (SCREEN_MANAGER.MenuArt[25].Height / 2) - 25;
            buttons.Add(saveButton);
            buttons.Add(exitButton);
            buttons.Add(unlockButton);
            buttons.Add(mods);
            buttons.Add(walls);
            buttons.Add(structure);
            buttons.Add(weapons);
            buttons.Add(engines);
            buttons.Add(power);
            buttons.Add(rooms);
            // Plus, minus and clear are added to buttons only outside single player.
            if (ScreenType != ShipDesignScreenType.SinglePlayer)
            {
                buttons.Add(plus);
                buttons.Add(minus);
                buttons.Add(clearButton);
            }
            buttons.Add(symmetryMode);
            buttons.Add(pOverlayToggle);
            buttons.Add(previousPage);
            buttons.Add(nextPage);

            // sideBar spans the full screen height at the width of one art texture; resize sets it
            // again after calling this method.
            sideBar = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[25].Width, screenHeight);
        }

        /// <summary>
        /// Turns off the unlock button's glow and refreshes its label text.
        /// </summary>
        void disableModuleUnlocking()
        {
            unlockButton.glow = false;
            updateUnlockButton();
        }

        /// <summary>
        /// Only changes the label in single player. With 3 core nodes it reads "Core Nodes: 3";
        /// with 0 or fewer it reads "No Core Nodes".
        /// </summary>
        void updateUnlockButton()
        {
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                if (CHARACTER_DATA.coreNodes > 0)
                {
                    unlockButton.text = "Core Nodes: " + CHARACTER_DATA.coreNodes;
                }
                else
                {
                    unlockButton.text = "No Core Nodes";
                }
            }
        }

        /// <summary>
        /// Rebuilds metaData from the whole design. Cells are visited in row-major order, with x
        /// and y derived from the running index. Each powered turret mount gets a meta icon and, if
        /// it has a track, track indicators. The list is sorted once, after all entries are added.
        /// </summary>
        private void annotate()
        {
            metaData.Clear();
            int index = 0;
            int iconIdx = 0;
            foreach (var item in design)
            {
                // In a design 10 wide, index 23 gives x 3 and y 2, and tile recomputes 3 + 2 * 10
                // = 23, the same index.
                int x = index % designWidth;
                int y = index / designWidth;
                int tile = x + y * designWidth;
                // The module is looked up from the cell's colour key; a null result is skipped by
                // the check below.
                Module m = TILEBAG.getModule(item);
                if (m != null && m.type == ModuleType.powered_mount)
                {
                    PoweredTurretMount mount = m as PoweredTurretMount;
                    bool lockIcon = ScreenType == ShipDesignScreenType.SinglePlayer ? false : true;
                    // iconIdx is passed by ref, so placeMountMetaIcon can carry the counter
                    // forward from one mount to the next.
                    placeMountMetaIcon(x, y, index, mount, ref iconIdx, lockIcon);
                    if (mount.track != null)
                    {
                        makeTurretTrackIndicators(design[tile], tile);
                    }
                }
                index += 1;
            }
            metaData.Sort();
        }

        /// <summary>
        /// Reads the new viewport size, re-lays out the buttons and menus, then disposes and
        /// recreates every render target at that size. The old targets are disposed before the
        /// fields are overwritten, so their GPU memory is still reachable for release.
        /// </summary>
        public override void resize()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            selectedPos = new Vector2(screenWidth - 100, 70);
            positionUIElements();

            sideBar = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[25].Width, screenHeight);

            // These sizes are the number of 16-pixel tiles across the screen plus a margin of 4.
            // At 1920x1080 that is 124 by 71.
            screenXSize = (screenWidth / 16) + 4;
            screenYSize = (screenHeight / 16) + 4;

            // Rebuilds the module menu for the current category so its layout follows the new
            // height.
            modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);

            // Each menu is anchored to an edge. The file menu sits at the bottom-right with a
            // 2-pixel margin. The stats menu sits at the top-right with an 18-pixel margin. The
            // pagination menu sits at the bottom-left, one art height plus 4 pixels up.
            topMenu.reposition(screenWidth / 2 - topMenuWidth / 2 + 100 + 20, 0, false);
            toolMenu.reposition(400, 0, false);
            fileMenu.reposition(screenWidth - fileMenuWidth - 2, screenHeight - fileMenuHeight - 2, false);
            statsMenu.reposition(screenWidth - statsMenuWidth - 2 - 16, 0, false);
            pagginationMenu.reposition(0, screenHeight - SCREEN_MANAGER.MenuArt[277].Height - 4, false);

            // The old targets are released here, before the assignments below replace the fields.
            disposeRT();

            // The basic sprite shader's viewport scale is 0.5 divided by the aspect ratio on X and
            // -0.5 on Y. At 16:9, X comes to about 0.28.
            SCREEN_MANAGER.spriteBasicViewportscale.SetValue(new Vector2(.5f / SCREEN_MANAGER.Device.Viewport.AspectRatio, -.5f));
            topRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // s divides the size of the two light targets a and b. It is 8 at normal quality, 2 at
            // high quality, and stays 8 with the normal kernel for any other setting. At
            // 1920x1080, lightRTa is 240x135 at normal and 960x540 at high.
            int s = 8;
            lightKernel = INTERIOR_RENDER.lightKernel;
            switch (CONFIG.interiorLight)
            {
                case InteriorQuality.normal:
                    s = 8;
                    lightKernel = INTERIOR_RENDER.lightKernel;
                    break;
                case InteriorQuality.high:
                    s = 2;
                    lightKernel = INTERIOR_RENDER.lightKernelHigh;
                    break;
                default:
                    break;
            }
            lightRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / s, screenHeight / s, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            lightRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / s, screenHeight / s, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            tempRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            SCREEN_MANAGER.UVlut.Parameters["viewport"].SetValue(new Vector2(screenWidth, screenHeight));
            SCREEN_MANAGER.spriteBasicViewport.SetValue(new Vector2(screenWidth, screenHeight));
            // underRT uses HalfVector4, giving 16-bit floating-point channels, whereas the other
            // full-size targets are 8-bit Color.
            underRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.HalfVector4, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            occlusionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // c halves the size of the two occlusion targets a and b; at 1920x1080 they are
            // 960x540.
            int c = 2;
            occlusionRTa = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / c, screenHeight / c, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            occlusionRTb = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth / c, screenHeight / c, false, SurfaceFormat.Color, DepthFormat.None, SCREEN_MANAGER.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Dependent systems are resized only after the new targets exist, and base.resize runs
            // last.
            buildContextHelpRendering();
            SCREEN_MANAGER.postProcessing.resize();
            widgetCodex.Resize();
            base.resize();
        }

        /// <summary>
        /// Targets are disposed in three groups, each guarded by a null check on one member. On the
        /// first resize none exist yet, so nothing is disposed. Each group relies on its other
        /// members having been created together with the checked one, as resize does.
        /// </summary>
        private void disposeRT()
        {
            if (topRT != null)
            {
                topRT.Dispose();
                underRT.Dispose();
                tempRT.Dispose();
            }
            if (occlusionRTa != null)
            {
                occlusionRTa.Dispose();
                occlusionRTb.Dispose();
                occlusionRT.Dispose();
            }
            if (lightRT != null)
            {
                lightRT.Dispose();
                lightRTa.Dispose();
                lightRTb.Dispose();
                emissionRT.Dispose();
            }
        }

        /// <summary>
        /// Clears any previous simulation first, then builds a Ship from the current top and design
        /// arrays with null textures. The ship is wrapped in a MicroCosm, and the ship's cosm field
        /// is pointed back at it so the two reference each other.
        /// </summary>
        void ShipSim_Start()
        {
            ShipSim_End();
            Texture2D t = null;
            simulatedShip = new Ship(top, design, t, t, t, designWidth, designHeight);
            simulatedCosm = new MicroCosm(simulatedShip, top, design, 0);
            simulatedShip.cosm = simulatedCosm;
        }

        /// <summary>
        /// Drops both references; nothing is disposed here.
        /// </summary>
        void ShipSim_End()
        {
            simulatedShip = null;
            simulatedCosm = null;
        }

        static void ShipSim_Update()
        {
        }

        /// <summary>
        /// Always ends an active rectangle drag. The selected tile set is replaced with a new empty
        /// set only when clearCache is true, so callers such as cut that pass false keep their
        /// selection.
        /// </summary>
        private void resetDragSelection(bool clearCache)
        {
            if (clearCache)
            {
                selectedIndices = new HashSet<int>();
            }
            isRectangleSelectionActive = false;
        }

        /// <summary>
        /// Clears all three inspection collections and the stat manager's inspected module
        /// together, keeping them consistent. The change event fires only when notifyChange is
        /// true, so a caller that adds a module straight afterward raises one event instead of two.
        /// </summary>
        private void resetInspectedModules(bool notifyChange = false)
        {
            inspectedModules.Clear();
            inspectedModuleTileIndices.Clear();
            inspectedCircuits.Clear();
            statManager.deinspectModule();
            if (notifyChange)
            {
                onModuleInspectionUpdated();
            }
        }
        /// <summary>
        /// Returns early for out-of-range indices, unowned tiles and shield-coloured tiles. If the
        /// tile lies on a power circuit, the whole circuit and every module in it become inspected.
        /// Otherwise only the tile's owner is inspected and its stats are generated. Either way,
        /// the change event fires once after the add.
        /// </summary>
        private void addModuleToInspection(int index)
        {
            if (!isInBounds(index))
            {
                return;
            }
            Module module = tiles[index].owner;
            if (module == null)
            {
                return;
            }
            if (TILEBAG.isShieldTileColor(ref design[index]))
            {
                return;
            }

            PowerCircuit parentCircuit = null;
            // The first circuit whose tiles include the index is taken, and the loop stops there.
            foreach (PowerCircuit circuit in powerManager.Circuits)
            {//We are only inspecting one tile so we should only ever match one tile for a circuit
                if (circuit.isOnTile(index))
                {
                    parentCircuit = circuit;
                    break;
                }
            }
            if (parentCircuit != null)
            {
                inspectedCircuits.Add(parentCircuit);
                foreach (Module circuitModule in parentCircuit.getAllModules())
                {
                    inspectedModules.Add(circuitModule);
                    foreach (ModTile circuitModuleTile in circuitModule.tiles)
                    {
                        // ModTile.X is the flat tile index here, not a column;
                        // tryConnectTileInDirection uses it the same way when it steps by
                        // designWidth.
                        inspectedModuleTileIndices.Add(circuitModuleTile.X);
                    }
                }
                // The circuit path does not call inspectAndGenerateStats; per-module stats are
                // generated only for a tile outside any circuit.
                onModuleInspectionUpdated();
            }
            else
            {
                inspectedModules.Add(module);
                foreach (var item in module.tiles)
                {
                    inspectedModuleTileIndices.Add(item.X);
                }
                statManager.inspectAndGenerateStats(module);
                onModuleInspectionUpdated();
            }
        }

        /// <summary>
        /// Mirrors addModuleToInspection but also ignores empty-coloured tiles. It removes either
        /// the whole containing circuit with all its modules and tile indices, or just the tile's
        /// owner. The stat manager is cleared only if it was showing that same module.
        /// </summary>
        private void removeModuleFromInspection(int index)
        {
            if (!isInBounds(index))
            {
                return;
            }
            Module module = tiles[index].owner;
            if (module == null || TILEBAG.isEmptyTileColor(ref design[index]) || TILEBAG.isShieldTileColor(ref design[index]))
            {
                return;
            }

            PowerCircuit parentCircuit = null;
            foreach (PowerCircuit circuit in powerManager.Circuits)
            {//We are only inspecting one tile so we should only ever match one tile for a circuit
                if (circuit.isOnTile(index))
                {
                    parentCircuit = circuit;
                    break;
                }
            }
            if (TILEBAG.isShieldTileColor(ref design[index]))
            {
                return;
            }
            
            if (parentCircuit != null)
            {
                inspectedCircuits.Remove(parentCircuit);
                foreach (Module circuitModule in parentCircuit.getAllModules())
                {
                    inspectedModules.Remove(circuitModule);
                    foreach (ModTile circuitModuleTile in circuitModule.tiles)
                    {
                        inspectedModuleTileIndices.Remove(circuitModuleTile.X);
                    }
                }
                onModuleInspectionUpdated();
            }
            else
            {
                inspectedModules.Remove(module);
                foreach (var item in module.tiles)
                {
                    inspectedModuleTileIndices.Remove(item.X);
                }
                if (module == statManager.InspectedModule)
                {
                    statManager.deinspectModule();
                }
                onModuleInspectionUpdated();
            }
        }

        /// <summary>
        /// The null-conditional invoke means nothing happens when there are no subscribers.
        /// </summary>
        private void onModuleInspectionUpdated()
        {
            InspectedModuleChangedEvent?.Invoke();
        }

        /// <summary>
        /// Rebuilds the tile index set from inspectedModules alone, so any index not owned by a
        /// currently inspected module is dropped.
        /// </summary>
        private void generateInspectedTiles()
        {
            inspectedModuleTileIndices.Clear();
            foreach (var module in inspectedModules)
            {
                foreach (var item in module.tiles)
                {
                    inspectedModuleTileIndices.Add(item.X);
                }
            }
        }

        /// <summary>
        /// A key can be inspected when it is neither the empty-tile colour nor fully transparent.
        /// </summary>
        private bool canInspectColorKey(ref Color key)
        {
            return !TILEBAG.isEmptyTileColor(ref key) && key != Color.Transparent;
        }

        /// <summary>
        /// Any non-null module returns true through the default case; only null is rejected.
        /// </summary>
        private bool canSelectModule(Module mod)
        {
            if (mod == null) { return false; }
            switch (mod.type)
            {
                default:
                    return true;
            }
        }

        /// <summary>
        /// Click handling for a tile. On an already inspected tile, inspection is cleared with a
        /// sound if the tile is on the only inspected circuit or if a single module is inspected.
        /// If several modules are inspected, inspection restarts on the clicked tile. On an
        /// uninspected tile, the inspection is replaced with that tile's module, or cleared if its
        /// colour key cannot be inspected. Returns true only when an add was attempted.
        /// </summary>
        private bool inspectTile(Vector2 tilePos)
        {
            // The cast truncates fractions: position (3.7, 2.9) in a 10-wide design gives 2 * 10 +
            // 3 = 23.
            int index = ((int)tilePos.Y * (designWidth) + (int)tilePos.X); //We might have fractions, so we cut off the remainder

            if (!isInBounds(index))
            {
                return false;
            }
            ModTile tile = tiles[index];

            if (tile.owner == null)
            {
                return false;
            }
            // contains checks tile indices, so clicking any tile of an inspected module counts as
            // clicking the inspection.
            bool contains = inspectedModuleTileIndices.Contains(index);

            Color key = design[index];
            bool canSelect = canInspectColorKey(ref key);

            bool isCircuitTile = false;
            foreach (PowerCircuit circuit in inspectedCircuits)
            {
                if (circuit.isOnTile(index))
                {
                    isCircuitTile = true;
                    break;
                }
            }

            if (contains)
            {
                if (isCircuitTile && inspectedCircuits.Count == 1)
                {
                    resetInspectedModules(true);
                    SCREEN_MANAGER.GameSounds[97].play();
                }
                else
                {
                    if (inspectedModules.Count > 1)
                    {
                        // The reset passes false so no event fires before the add;
                        // addModuleToInspection raises it after a successful add.
                        resetInspectedModules(false);
                        addModuleToInspection(index);
                        return true;
                    }
                    else
                    {
                        resetInspectedModules(true);
                        SCREEN_MANAGER.GameSounds[97].play();
                    }
                }
            }
            else
            {
                resetInspectedModules(false);
                if (canSelect)
                {
                    addModuleToInspection(index);
                    return true;
                }
                else
                {
                    // The inspection was just cleared without an event, so the event is raised
                    // here to report the empty state.
                    onModuleInspectionUpdated();
                }
            }
            return false;
        }

        /// <summary>
        /// Rounds both selection corners to whole tiles, orders them as min and max, and tests the
        /// grid position against that inclusive rectangle. Start (5.4, 2.6) and end (2.2, 7.0) give
        /// x 2..5 and y 3..7, so (4, 3) is inside and (4, 2) is not. Math.Round rounds halves to
        /// even by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private bool isTileInSelectionArea(int gridX, int gridY)
        {
            if (isInBounds(gridY * designWidth + gridX))
            {
                int minx = (int)Math.Round(selectionStart.X);
                int miny = (int)Math.Round(selectionStart.Y);
                int maxx = (int)Math.Round(selectionEnd.X);
                int maxy = (int)Math.Round(selectionEnd.Y);
                //guarantee that our min and max are in the right order, just in case
                if (maxx < minx)
                {
                    int storex = maxx;
                    maxx = minx;
                    minx = storex;
                }
                if (maxy < miny)
                {
                    int storey = maxy;
                    maxy = miny;
                    miny = storey;
                }
                // Each rounded coordinate is checked with isInBounds on its own; if any check
                // fails, no tile counts as inside.
                if (!isInBounds(minx) || !isInBounds(miny) || !isInBounds(maxx) || !isInBounds(maxy))
                {
                    return false;
                }
                return gridX >= minx && gridY >= miny && gridX <= maxx && gridY <= maxy;
            }
            return false;
        }

        /// <summary>
        /// Flat-index overload: in a 10-wide design, index 47 maps to x 7 and y 4.
        /// </summary>
        private bool isTileInSelectionArea(int index)
        {
            int gridY = index / designWidth;
            int gridX = index % designWidth;
            return isTileInSelectionArea(gridX, gridY);
        }

        /// <summary>
        /// A drag starts only while the multiselect tool is active. selectionEnd is not reset here,
        /// so it keeps its previous value until updateSelectionEndPoint runs.
        /// </summary>
        private void startDragSelection(Vector2 startPos)
        {
            if (currentToolState != ToolState.multiselect) { return; }
            isRectangleSelectionActive = true;
            selectionStart = startPos;
        }

        private void stopDragSelection()
        {
            isRectangleSelectionActive = false;
        }

        private void updateSelectionEndPoint(Vector2 newEnd)
        {
            selectionEnd = newEnd;
        }

        /// <summary>
        /// Gathers the owner of every selected, non-empty tile whose module colour is unlocked,
        /// expands those modules to all their tile indices and caches them in a new ModuleBrush.
        /// When nothing qualifies, the cache is set to null and a failure sound plays, so a later
        /// paste also finds nothing.
        /// </summary>
        private void copyCurrentSelection()
        {
            if (isRectangleSelectionActive) { return; } //Not if we are currently selecting a rectangle

            HashSet<Module> modulesToCache = new HashSet<Module>();
            foreach (var item in selectedIndices)
            {
                if (isInBounds(item))
                {
                    Color colorKey = design[item];
                    if (TILEBAG.isEmptyTileColor(ref colorKey) || colorKey == Color.Transparent)
                    {
                        continue;
                    }

                    Color col = getModuleColorOn(item);
                    // Modules whose colour is not in allUnlockedMod are left out of the copy
                    // without any message.
                    if (allUnlockedMod.Contains(col) && tiles[item].owner != null)
                    {
                        modulesToCache.Add(tiles[item].owner);
                    }
                }
            }
            // The index set covers whole modules, so a module that is only partly inside the
            // selection is copied in full.
            HashSet<int> indices = new HashSet<int>();
            foreach (Module module in modulesToCache)
            {
                foreach (ModTile tile in module.tiles)
                {
                    indices.Add(tile.X);
                }
            }
            if (modulesToCache.Count == 0)
            {
                cachedSelection = null;
                if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[101].play(); }
                return;
            }
            // The brush is built with the design width and filled from this screen's design over
            // the collected indices, which are passed by ref.
            var clip = new ModuleBrush(designWidth);
            clip.CacheFromDesign(this, ref indices);
            cachedSelection = clip;
            if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[106].play(); }
        }

        /// <summary>
        /// Records an undo step first, then copies silently, and clears the selected tiles from the
        /// design only if the copy produced a brush. The selected set itself is kept afterward
        /// because resetDragSelection is called with false.
        /// </summary>
        private void cutCurrentSelection()
        {
            //Copy the selection into our cache area
            saveUndoStep();
            // Audio is muted around the copy so that only the cut or failure sound below plays;
            // the original flag is restored before those checks run.
            bool cachedAudio = isAudioEnabled;
            isAudioEnabled = false; //Stop copy from playing a sound for us
            copyCurrentSelection();
            isAudioEnabled = cachedAudio;
            if (cachedSelection != null)
            {
                // ToList iterates over a copy of the set, so changes made to selectedIndices
                // during removal cannot break the enumeration.
                foreach (int index in selectedIndices.ToList())
                {
                    int x, y;
                    TILE_HELPERS.getTileXY(index, designWidth, out x, out y);
                    // Each flat index is converted to x and y before antiPlaceModTiles is called
                    // with a null first argument.
                    antiPlaceModTiles(null, x, y);
                }
                if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[107].play(); }
            }
            else
            {
                if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[101].play(); }
            }
            resetDragSelection(false);
        }

        /// <summary>
        /// Switches mirror mode off if it was on, replaces the current brush with a new one built
        /// from the cached selection, and derives its mirrored brush. The selection is then
        /// cleared. cachedSelection is left in place, so pasting again builds another brush from
        /// it.
        /// </summary>
        private void pasteSelection()
        {
            if (cachedSelection != null)
            {
                // All three mirror flags are turned off together so the button glow, the mirror
                // state and the toggle state stay in step.
                if (symmetryMode.glow)
                {
                    symmetryMode.glow = false;
                    mirrorOn = false;
                    mirrorButton.state = false;
                }
                clearSelectedModuleBrush();
                currentModuleBrush = new ModuleBrush(cachedSelection);
                mirrorModuleBrush = currentModuleBrush.Mirror(this);
                selectedIndices.Clear();
                if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[105].play(); }
            }
            else
            {
                if (isAudioEnabled) { SCREEN_MANAGER.GameSounds[101].play(); }
            }
            // The cursor is refreshed in both branches, after the brush may have changed.
            updateCursor();
        }

        /// <summary>
        /// Orders the two corners so the loops run from min to max inclusive, and collects the
        /// owner of each non-empty tile whose module colour is unlocked. Every tile index of those
        /// modules is then added. Corners (4,1) and (2,3) scan x 2..4 and y 1..3, nine tiles in
        /// all.
        /// </summary>
        private void addToSelection(Point start, Point end)
        {
            int minX = Math.Min(start.X, end.X);
            int maxX = Math.Max(start.X, end.X);
            int minY = Math.Min(start.Y, end.Y);
            int maxY = Math.Max(start.Y, end.Y);

            start.X = minX;
            start.Y = minY;
            end.X = maxX;
            end.Y = maxY;
            HashSet<Module> modulesToSelect = new HashSet<Module>();
            int index = -1;
            for (int x = start.X; x <= end.X; x++)
            {
                for (int y = start.Y; y <= end.Y; y++)
                {
                    // getTileIndex turns the grid position into a flat index, which isInBounds
                    // then filters.
                    TILE_HELPERS.getTileIndex(x, y, designWidth, out index);
                    if (isInBounds(index))
                    {
                        Color colorKey = design[index];
                        if (TILEBAG.isEmptyTileColor(ref colorKey) || colorKey == Color.Transparent)
                        {
                            continue;
                        }
                        Color col = getModuleColorOn(x,y);
                        if (allUnlockedMod.Contains(col))
                        {
                            modulesToSelect.Add(tiles[index].owner);
                        }
                    }
                }
            }
            foreach (var module in modulesToSelect)
            {
                foreach (var item in module.tiles)
                {
                    selectedIndices.Add(item.X);
                }
            }
        }

        /// <summary>
        /// Uses the same ordered scan, but any owned tile counts regardless of colour or unlock
        /// state. All tiles of those modules leave the selection, including tiles outside the
        /// rectangle.
        /// </summary>
        private void removeFromSelection(Point start, Point end)
        {
            int minX = Math.Min(start.X, end.X);
            int maxX = Math.Max(start.X, end.X);
            int minY = Math.Min(start.Y, end.Y);
            int maxY = Math.Max(start.Y, end.Y);

            start.X = minX;
            start.Y = minY;
            end.X = maxX;
            end.Y = maxY;
            HashSet<Module> modulesToSelect = new HashSet<Module>();
            int index = -1;
            for (int x = start.X; x <= end.X; x++)
            {
                for (int y = start.Y; y <= end.Y; y++)
                {
                    TILE_HELPERS.getTileIndex(x, y, designWidth, out index);
                    if (isInBounds(index) && tiles[index].owner != null)
                    {
                        modulesToSelect.Add(tiles[index].owner);
                    }
                }
            }
            foreach (var module in modulesToSelect)
            {
                foreach (var item in module.tiles)
                {
                    selectedIndices.Remove(item.X);
                }
            }
        }

        /// <summary>
        /// Works only in single player: it reads the module colour at the grid position and passes
        /// it to PLAYER.unlockModule. On success, the unlock label, the module lists and the
        /// categories are refreshed and true is returned. Otherwise, or on any other screen type,
        /// it returns false.
        /// </summary>
        private bool tryUnlockModuleOn(int gridX, int gridY)
        {
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                Color colDragDrop;
                colDragDrop = TILEBAG.getEmptyTileColor();
                colDragDrop = getModuleColorOn(gridX, gridY);
                // colDragDrop is passed by ref, so unlockModule can change it.
                if (PLAYER.unlockModule(ref colDragDrop))
                {
                    updateUnlockButton();
                    refreshModulesAndCategories();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Structure modules never connect. Others connect if their runtime type derives from
        /// Powered, if they are Console_Connect or Console_Access, or if they are beam emitters.
        /// IsSubclassOf returns false for Powered itself, so only derived types pass that test.
        /// </summary>
        private bool canModuleConnect(Module mod)
        {
            if (mod != null && mod.type != ModuleType.structure)
            {
                if (mod.GetType().IsSubclassOf(typeof(Powered)) || mod.type == ModuleType.Console_Connect || mod.type == ModuleType.Console_Access)
                {
                    return true;
                }
                else if (mod.type == ModuleType.beam_emitter)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on flat indices: up is X minus designWidth, down is X plus designWidth, left is X
        /// − 1 and right is X + 1. A link forms only when this tile opens toward the direction, the
        /// neighbour opens back, the neighbour has a different non-null owner, and the two owners
        /// are not both reactors. In that case both tiles record each other and the neighbour is
        /// returned; otherwise the result is null. In a 10-wide design, tile 23 going up checks
        /// tile 13, which must open downward.
        /// </summary>
        private ModTile tryConnectTileInDirection(ModTile tile, Direction direction)
        {
            // The double negation means the tile must open in at least one direction.
            if (tile != null && !(!tile.connectDown && !tile.connectUp && !tile.connectLeft && !tile.connectRight))
            {
                int x = tile.X;
                int indexOut = -1;
                Direction outDir = Direction.none;
                Direction otherDir = Direction.none;
                // direction is a single value, so at most one of these four blocks runs. If the
                // tile is closed on that side, outDir stays none and the check below rejects the
                // link.
                if (tile.connectUp && direction == Direction.up)
                {
                    indexOut = x - designWidth;
                    outDir = Direction.up;
                    otherDir = Direction.down;
                }
                if (tile.connectDown && direction == Direction.down)
                {
                    indexOut = x + designWidth;
                    outDir = Direction.down;
                    otherDir = Direction.up;
                }
                if (tile.connectLeft && direction == Direction.left)
                {
                    indexOut = x - 1;
                    outDir = Direction.left;
                    otherDir = Direction.right;
                }
                if (tile.connectRight && direction == Direction.right)
                {
                    indexOut = x + 1;
                    outDir = Direction.right;
                    otherDir = Direction.left;
                }
                bool canConnect = false;
                ModTile neighbor = null;
                if (isInBounds(indexOut))
                {
                    neighbor = tiles[indexOut];
                    switch (otherDir)
                    {
                        case Direction.up:
                            canConnect = neighbor.connectUp;
                            break;
                        case Direction.down:
                            canConnect = neighbor.connectDown;
                            break;
                        case Direction.right:
                            canConnect = neighbor.connectRight;
                            break;
                        case Direction.left:
                            canConnect = neighbor.connectLeft;
                            break;
                        default:
                            break;
                    }
                }
                // The owner comparison stops a module from linking to its own tiles.
                if (canConnect && outDir != Direction.none && neighbor != null && neighbor.owner != null && neighbor.owner != tile.owner)
                {
                    if (!(tile.owner.type == ModuleType.reactor && neighbor.owner.type == ModuleType.reactor))
                    {
                        tile.setNeighbor(neighbor, outDir);
                        neighbor.setNeighbor(tile, otherDir);
                        return neighbor;
                    }
                }
            }
            return null;
        }

        private void cacheBotTexture()
        {
            recreateBotTexture();
        }

        /// <summary>
        /// Creates a designWidth by designHeight texture, uploads the design colours one texel per
        /// cell, and marks the texture as current.
        /// </summary>
        private void recreateBotTexture()
        {
            designTexture = new Texture2D(SCREEN_MANAGER.Device, designWidth, designHeight);
            designTexture.SetData(design);
            isDesignTextureUpToDate = true;
        }

        /// <summary>
        /// Acts only on modules contained in modules. A connectable module not yet connected is
        /// recorded in connectedModules, then each of its tiles tries all four directions and the
        /// owners it links to are gathered. With shouldUpdateStats, each linked owner is updated as
        /// NeighborsChanged and the module itself as Connected. The Connected update also runs for
        /// modules that cannot connect or were already connected. With false, only links are made
        /// and no updates run.
        /// </summary>
        private void connectModule(Module mod, bool shouldUpdateStats = true)
        {
            if (mod != null && modules.Contains(mod))
            {
                if (canModuleConnect(mod) && !connectedModules.Contains(mod))
                {
                    // linkedModules is a set, so a neighbour reached from several tiles is updated
                    // once.
                    HashSet<Module> linkedModules = new HashSet<Module>();
                    // The module is recorded before the scan, so a later call for the same module
                    // skips the linking step.
                    connectedModules.Add(mod);
                    Direction[] directions = new Direction[] { Direction.up, Direction.down, Direction.right, Direction.left };
                    foreach (var tile in mod.tiles)
                    {
                        if (tile != null)
                        {
                            foreach (Direction direction in directions)
                            {
                                ModTile neighbor = tryConnectTileInDirection(tile, direction);
                                if (neighbor != null)
                                {
                                    linkedModules.Add(neighbor.owner);
                                }
                            }
                        }
                    }
                    if (shouldUpdateStats)
                    {
                        foreach (var module in linkedModules)
                        {
                            updateModule(module, ModuleConnectionUpdateType.NeighborsChanged);
                        }
                    }
                }
                if (shouldUpdateStats)
                {
                    updateModule(mod, ModuleConnectionUpdateType.Connected);
                }
            }
        }
    }
}
