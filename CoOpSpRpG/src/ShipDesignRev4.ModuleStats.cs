/*
 * Keeps a ship design screen's running stats in step with module changes and drives its per-frame
 * update. disconnectModule cuts a module's tile neighbor links and passes the module to
 * updateModule. updateModule adds or subtracts the module's share in statManager: direct sums for
 * structures, reactors and radiators, and a count or list change plus a recalculate call for the
 * other types, then marks highlighting dirty. Update runs every frame: it advances timers and
 * animation phases, takes finished cost results from newCostData, refreshes the integrity readout
 * and rebuilds the camera matrices that the effects share. The remaining methods handle toolbar
 * actions, saving, mirror-rotation lookup and filling the stat labels from statManager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        #region methods

        /// <summary>
        /// Removes a module's contribution and its tile links, and does nothing unless mod is in
        /// modules. With shouldUpdateStats false only the links are cut and statManager is left as
        /// it was.
        /// </summary>
        private void disconnectModule(Module mod, bool shouldUpdateStats = true)
        {
            if (mod != null && modules.Contains(mod))
            {
                // A set, so a neighbor module that touches several of mod's tiles is notified only
                // once.
                var ownersOfAffectedModules = new HashSet<Module>();

                // Neighbor links are cut only for a connected module. The stat update below still
                // runs for a module that is not connected, whose stats connectModule added all
                // the same.
                if (connectedModules.Contains(mod))
                {
                    connectedModules.Remove(mod);

                    foreach (var t in mod.tiles)
                    {
                        if (t == null) continue;
                        for(int i =0 ; i<t.neighbors.Length; i++)
                        {
                            var n = t.neighbors[i];
                            if (n == null) continue;
                            // Owners are gathered before the link is cleared, because after that
                            // the neighbor can no longer be reached from this tile.
                            if(n.owner != null)
                                    ownersOfAffectedModules.Add(n.owner);
                            // Only the arrays of mod's own tiles are changed here; the neighbor
                            // tiles' arrays are not touched in this method.
                            t.neighbors[i] = null;
                        }
                    }
                }

                if (shouldUpdateStats)
                {
                    // The module itself is updated first, then each former neighbor. No branch of
                    // updateModule acts on NeighborsChanged, so for neighbors the call changes no
                    // stats. Unless the neighbor's type returns early, it only ends in
                    // highlightingManager.MarkDirty.
                    updateModule(mod, ModuleConnectionUpdateType.Disconnected);

                    foreach (var mod2 in ownersOfAffectedModules)
                    {
                        updateModule(mod2, ModuleConnectionUpdateType.NeighborsChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one module's connect or disconnect to statManager. Connected and Disconnected
        /// mirror each other: each sum, count, list or attach change made on connect is undone on
        /// disconnect, so calls must be paired for the totals to stay right. Any other update type
        /// passes every branch without changing stats. The reactor, radiator and shield branches
        /// return early and so skip the MarkDirty call at the end.
        /// </summary>
        private void updateModule(Module mod, ModuleConnectionUpdateType updateType)
        {
            if (mod != null)
            {
                var color = design[mod.location];

                if (mod.type == ModuleType.structure)
                {
                    var str = mod as Structure;
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        // Integrity is a running sum. A structure adds integrityAdded when it
                        // connects, and the same amount is taken back here.
                        statManager.Integrity -= str.integrityAdded;
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.Integrity += str.integrityAdded;
                    }
                }

                //power
                if (mod.type == ModuleType.reactor)
                {
                    // Reactors move four running totals by the reactor's own stat values. For
                    // example, connecting two reactors with optimal output 5 each gives
                    // OptimalPowerOutputPotential 10, and disconnecting one takes it back to 5.
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.ReactorCount -= 1;
                        var reactor = (mod as Reactor);
                        statManager.OptimalPowerOutputPotential -= reactor.getStat_OptimalOutput();
                        statManager.MaximumPowerOutputPotential -= reactor.getStat_PreWasteProduction();
                        statManager.OptimalReactorHeatOutputPotential -= reactor.getStat_OptimalHeatProduction();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.ReactorCount += 1;
                        var reactor = (mod as Reactor);
                        statManager.OptimalPowerOutputPotential += reactor.getStat_OptimalOutput();
                        statManager.MaximumPowerOutputPotential += reactor.getStat_PreWasteProduction();
                        statManager.OptimalReactorHeatOutputPotential += reactor.getStat_OptimalHeatProduction();
                    }
                    // Returns so the remaining type checks and the MarkDirty call below are
                    // skipped.
                    return;
                }

                if (mod.type == ModuleType.radiator)
                {
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        var radiator = (mod as Radiator);
                        statManager.HeatDissipationPotential -= radiator.getStat_HeatDissipation();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        var radiator = (mod as Radiator);
                        statManager.HeatDissipationPotential += radiator.getStat_HeatDissipation();
                    }
                    return;
                }

                if (mod.type == ModuleType.shield)
                {
                    // Shield tiles are tracked only by a count, and the shield stats are
                    // recalculated after each change so they reflect the new count.
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.shieldsCount--;
                        statManager.recalculateStats_Shields();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.shieldsCount++;
                        statManager.recalculateStats_Shields();
                    }
                    return;
                }

                if (mod.type == ModuleType.shield_emitter)
                {
                    // Shield emitters are kept as a list in statManager, and the shield totals are
                    // rebuilt from it after each add or remove. This branch and those after it do
                    // not return, so they fall through to MarkDirty.
                    var se = mod as ShieldEmitter;

                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.shieldEmitters.Remove(se);
                        statManager.recalculateStats_Shields();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.shieldEmitters.Add(se);
                        statManager.recalculateStats_Shields();
                    }
                }

                //engines
                if (mod.type == ModuleType.Engine)
                {
                    // Engines, warp coils and thrusters each have their own list, but all three
                    // feed one recalculation, recalculateStats_Engines, which runs after any
                    // change to any of them.
                    var engine = mod as Engine;

                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.engines.Remove(engine);
                        statManager.recalculateStats_Engines();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.engines.Add(engine);
                        statManager.recalculateStats_Engines();
                    }
                }
                if (mod.type == ModuleType.warp_coil)
                {
                    var coil = mod as WarpCoil;

                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.warpCoils.Remove(coil);
                        statManager.recalculateStats_Engines();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.warpCoils.Add(coil);
                        statManager.recalculateStats_Engines();
                    }
                }
                if (mod.type == ModuleType.thruster)
                {
                    var thruster = mod as Thruster;

                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.thrusters.Remove(thruster);
                        statManager.recalculateStats_Engines();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.thrusters.Add(thruster);
                        statManager.recalculateStats_Engines();
                    }
                }

                //cargo
                if (mod.type == ModuleType.cargo_bay)
                {
                    // Cargo bays follow the same pattern: change the list, then recalculate.
                    var cargoBay = mod as CargoBay;

                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.cargoBays.Remove(cargoBay);
                        statManager.recalculateStats_Cargo();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.cargoBays.Add(cargoBay);
                        statManager.recalculateStats_Cargo();
                    }
                }

                //sensors
                if (mod.type == ModuleType.scanner)
                {
                    // Scanners and console access modules keep separate lists but share
                    // recalculateStats_Sensors.
                    var scanner = mod as Scanner;
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.scanners.Remove(scanner);
                        statManager.recalculateStats_Sensors();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.scanners.Add(scanner);
                        statManager.recalculateStats_Sensors();
                    }
                }

                if (mod.type == ModuleType.Console_Access)
                {
                    var console = mod as ConsoleAccess;
                    if (updateType == ModuleConnectionUpdateType.Disconnected)
                    {
                        statManager.consoles.Remove(console);
                        statManager.recalculateStats_Sensors();
                    }
                    else if (updateType == ModuleConnectionUpdateType.Connected)
                    {
                        statManager.consoles.Add(console);
                        statManager.recalculateStats_Sensors();
                    }
                }

                //conduits
                if (mod.type == ModuleType.conduit)
                {
                    // Conduit links follow tile adjacency. For every non-null neighbor of every
                    // conduit tile, the conduit attaches to or detaches from that tile's owner,
                    // and a Powered owner attaches back. A module that borders several conduit
                    // tiles is visited once per bordering tile pair.
                    var conduit = mod as Conduit;
                    foreach (var t in conduit.tiles)
                    {
                        foreach (var t2 in t.neighbors)
                        {
                            if (t2 != null)
                            {
                                var powered = t2.owner as Powered;
                                if (updateType == ModuleConnectionUpdateType.Connected)
                                {
                                    conduit.tryAttach(t2.owner);
                                    if (powered != null)
                                    {
                                        powered.tryAttach(conduit);
                                        updatePower(powered);
                                    }
                                }
                                if (updateType == ModuleConnectionUpdateType.Disconnected)
                                {
                                    conduit.tryDetach(t2.owner);
                                    if (powered != null)
                                    {
                                        powered.tryDetach(conduit);
                                        updatePower(powered);
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached by every type except reactor, radiator and shield, including the
                // NeighborsChanged calls from disconnectModule.
                highlightingManager.MarkDirty();
            }
        }

        /// <summary>
        /// Syncs the resource cost list with statManager.CurrentCost. A resource seen for the first
        /// time gets a new entry with its icon, tooltip and amount, and a known resource just gets
        /// its new value.
        /// </summary>
        private void UpdateResourceGUI()
        {
            foreach (var t in statManager.CurrentCost)
            {
                if (!guiResourceDic.ContainsKey(t.Key))
                {
                    var rle = (ResourceLogisticEntry)stat_resource_can.AddResourceEntry("res", SCREEN_MANAGER.white, 0, 2, 200, 24);
                    rle.SetupEntry(ITEMBAG.defaultIcons[t.Key], ITEMBAG.defaultTip[t.Key].tip, t.Value, t.Key);
                    guiResourceDic.Add(t.Key, rle);
                }
                else
                {
                    guiResourceDic[t.Key].SetValue(t.Value);
                }
            }

            // Entries are never removed. A resource that drops out of CurrentCost stays in the
            // list showing 0, and its entry is reused if the resource comes back.
            foreach (var t in guiResourceDic)
            {
                if (!statManager.CurrentCost.ContainsKey(t.Key))
                {
                    guiResourceDic[t.Key].SetValue(0);
                }
            }

            // Repositions once, after all entries have been added or changed.
            stat_resource_can.reposition(true);
        }

        private void updatePower(Powered p)
        {
            foreach (var t in p.tiles)
            {
                foreach (var t2 in t.neighbors)
                {
                }
            }
        }

        /// <summary>
        /// Computes a weighted centre of the painted tiles, then sums each tile's weighted distance
        /// from it as inertia; mass is then recalculated by statManager. Air-blocking tiles weigh 2
        /// and other counted tiles weigh 1.
        /// </summary>
        public void calculateInertiaAndMass()
        {
            var addTiles = 0;
            inertia = 0;
            var pos = new Vector2();
            var arm = new Vector2();
            var avgX = 0f;
            var avgY = 0f;
            var designWidthF = (float)designWidth;

            for (var i = 0; i < design.Length; i++)
            {
                if (design[i].A > 0 && !TILEBAG.isShieldTileColor(ref design[i]))
                {
                    // Each tile counts once, and air-blocking tiles count once more, so addTiles
                    // ends as the total weight.
                    if (tiles[i] != null && tiles[i].airBlocking) addTiles++;
                    addTiles++;
                    // Each coordinate is added once, and once more for air-blocking tiles, so the
                    // sums stay in step with the count.
                    avgX += i % designWidthF; if (tiles[i] != null && tiles[i].airBlocking) avgX += i % designWidthF;
                    // Y uses float division, so it is fractional: in a design 10 wide, index 23
                    // gives x 3 and y 2.3.
                    avgY += i / designWidthF; if (tiles[i] != null && tiles[i].airBlocking) avgY += i / designWidthF;
                }
            }
            // Weighted mean position. If no tile passes the test, addTiles is 0 and 0/0 makes both
            // coordinates NaN.
            pos.X = avgX / addTiles;
            pos.Y = avgY / addTiles;

            for (var i = 0; i < design.Length; i++)
            {
                // Tiles whose RGB is exactly (10, 116, 255) are left out of the inertia sum.
                if (design[i].A > 0 && (design[i].R != 10 || design[i].G != 116 || design[i].B != 255))
                {
                    var size = 1;
                    if (tiles[i] != null && tiles[i].airBlocking) size++;
                    arm.X = i % designWidthF;
                    arm.Y = i / designWidthF;
                    // Each tile adds its weight times its distance over 16. For example, an
                    // air-blocking tile 8 units from the centre adds 2 × 8 / 16 = 1.
                    inertia += size * Vector2.Distance(pos, arm) / 16f;
                }
            }
            // The stat is rounded to a whole number. The float field inertia keeps the unrounded
            // sum, and that is what Update compares with integrity.
            statManager.inertia = (ulong)Math.Round(inertia);
            statManager.recalculateStats_Mass(ref top, ref tiles, numTiles, designWidth);
            inertiaStat.amount = statManager.inertia.ToString();
        }

        private void calculateTurretPrices()
        {
        }

        /// <summary>
        /// Per-frame step. Input, the cost timer and cost results run only while the game window is
        /// active. Animation, queues, the integrity readout and the camera run every frame
        /// regardless.
        /// </summary>
        public override void Update(float elapsed)
        {

            if (lightsOn)
            {
                currentTime += elapsed;
                // currentTime advances only while lights are on, and lightAction resets it to 0 on
                // each toggle.
                SCREEN_MANAGER.uvlutTime.SetValue(currentTime);
            }

            if (Game1.instance.IsActive)
            {
                updateInput(elapsed);
                if (redraw)
                {
                    redraw = false;
                }
                // costCalcRequested is set after every 3 seconds of active time.
                costCalcTimer += elapsed;
                if (costCalcTimer > 3)
                {
                    costCalcTimer = 0;
                    costCalcRequested = true;
                }

                Dictionary<InventoryItemType, float> resources;
                // At most one cost result is taken per frame. When one arrives it replaces
                // CurrentCost as a whole and the resource list is resynced.
                if (newCostData.TryDequeue(out resources))
                {
                    statManager.CurrentCost = resources;
                    UpdateResourceGUI();
                }
            }

            foreach (var button in buttons)
            {
                button.update(elapsed);
            }
            // The selected button is set to glow every frame, after the buttons have updated.
            if (selected != null)
            {
                selected.glow = true;
            }
            foreach (var t in metaData)
            {
                t.update(elapsed);
            }
            // The power overlay is refreshed each frame only while its toggle glows.
            if(pOverlayToggle.glow)
            {
                updatePowerOverlay();
            }

            // Loading is spread over frames: one queued item loads per frame.
            if (loadQueue.Count > 0)
            {
                loadQueue.Dequeue().load();
            }

            // undoThisFrame stays set for 60 frames after it is raised, then clears itself and
            // resets the counter.
            if (undoThisFrame)
            {
                undoFrameCounter++;
                if (undoFrameCounter >= 60)
                {
                    undoThisFrame = false;
                    undoFrameCounter = 0;
                }
            }

            backgroundTimer += elapsed;

            // The background shader time wraps back to 0 every 24 seconds.
            if (backgroundTimer >= 24f)
            {
                backgroundTimer = 0;
            }
            SCREEN_MANAGER.spriteBasic.Parameters["time"].SetValue(backgroundTimer);

            // highLightPhase moves between 0 and 1 over highLightPhaseDuration seconds. With a
            // duration of 0.5 and a 0.016 s frame it moves 0.032 per frame, and the clamp keeps it
            // in range.
            if (shouldIncreaseHighlightPhase())
            {
                highLightPhase += elapsed * (1f / highLightPhaseDuration);
            }
            else
            {
                highLightPhase -= elapsed * (1f / highLightPhaseDuration);
            }
            highLightPhase = MathHelper.Clamp(highLightPhase, 0, 1);

            updateCoreNodesCount();
            var intg = statManager.Integrity;
            // The shown integrity applies talents: holdTogether scales it, then fortified
            // subtracts a fixed amount. The comparison before subtracting keeps the result from
            // going below zero, and the readout shows 0 instead.
            if (PLAYER.talents.holdTogether) intg = (uint)(intg * PLAYER.talents.integrityMultiplier);
            if (PLAYER.talents.fortified)
            {
                if (intg > PLAYER.talents.integritySubtracted)
                {
                    struxStat.amount = (intg - PLAYER.talents.integritySubtracted).ToString();
                    // The readout turns red when inertia exceeds the integrity shown.
                    struxStat.red = (inertia > intg - PLAYER.talents.integritySubtracted);
                }
                else
                    struxStat.amount = "0";
            }
            else
            {
                struxStat.amount = intg.ToString();
                struxStat.red = (inertia > statManager.Integrity);
            }

            if (currentToolState == ToolState.inspect)
            {
                highlightingManager.updateDrawingData(mouseIndex);
            }

            // The test ship's world is stepped only when both it and the simulated ship exist.
            if (simulatedCosm != null && simulatedShip != null)
            {
                simulatedCosm.update(elapsed);
                simulatedCosm.updateTiles(elapsed);
            }

            // The design texture is rebuilt only in a frame where it is marked out of date.
            if (!isDesignTextureUpToDate) recreateBotTexture();

            // lightsPhase fades over one second in either direction, while arcPhase takes
            // arcDuration seconds; both are clamped to 0..1.
            if (lightsOn) lightsPhase += elapsed;
            else lightsPhase -= elapsed;

            if (arcOn) arcPhase += elapsed * (1f / arcDuration);
            else arcPhase -= elapsed * (1f / arcDuration);
            arcPhase = MathHelper.Clamp(arcPhase, 0, 1);

            lightsPhase = MathHelper.Clamp(lightsPhase, 0, 1);

            var zoomOutMultiplier = WaywardExtensions.ToolBox.easeInEaseOut(1f, 4f, zoomOutFactor);
            // Camera distance at which the 45-degree vertical field of view used below spans
            // screenHeight units, so at multiplier 1 one world unit maps to about one pixel. For
            // example, a height of 1080 gives 540 × 2.414 ≈ 1304. The multiplier, built from 1, 4
            // and zoomOutFactor, scales this distance to pull the camera back.
            zpos = (float)(1 / Math.Tan(MathHelper.PiOver4 / 2)) * (screenHeight / 2) * 1f * zoomOutMultiplier;
            // The camera looks straight down the z axis at the screen centre offset by cameraPos,
            // so panning moves the eye and the target together.
            var target = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0);
            var cameraVector = new Vector3(target.X, target.Y, zpos);
            var cameraUp = Vector3.Up;
            var view = Matrix.CreateLookAt(cameraVector, target, cameraUp);
            aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
            var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 40000f);
            // The same view and projection go to every effect and to the particle system, so all
            // layers line up.
            globalView = view;
            globalProjection = projection;
            SCREEN_MANAGER.arcView.SetValue(view);
            SCREEN_MANAGER.arcProject.SetValue(projection);
            PARTICLE.setCamera(view);
            SCREEN_MANAGER.UVlut.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.UVlut.Parameters["Projection"].SetValue(projection);
            SCREEN_MANAGER.spriteBasicView.SetValue(view);
            SCREEN_MANAGER.spriteBasicProjection.SetValue(projection);
            base.Update(elapsed);
        }

        private void checkPowerConnections()
        {
        }

        /// <summary>
        /// Toolbar toggles each set their flag to the opposite of sender.state and play the same
        /// sound.
        /// </summary>
        private void mirrorAction(GuiElement sender)
        {
            mirrorOn = !sender.state;
            symmetryMode.glow = !sender.state;
            SCREEN_MANAGER.GameSounds[97].play();
        }

        private void lightAction(GuiElement sender)
        {
            lightsOn = !sender.state;
            // Restarts the light animation clock on every toggle.
            currentTime = 0;
            SCREEN_MANAGER.GameSounds[97].play();
        }

        private void energyAction(GuiElement sender)
        {
            energyOverlayOn = !sender.state;
            // The energy overlay also switches the highlighting manager's mode.
            highlightingManager.SetHighlightMode(energyOverlayOn);
            SCREEN_MANAGER.GameSounds[97].play();
        }

        private void arcAction(GuiElement sender)
        {
            arcOn = !sender.state;
            SCREEN_MANAGER.GameSounds[97].play();
        }

        private void exitAction(object sender)
        {
            // Single-player editing goes back to the logistics screen; any other screen type
            // returns to the menu.
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
                SCREEN_MANAGER.goto_screen("logistics");
            else
            {
                SCREEN_MANAGER.goto_screen("menu");
            }
        }

        private void clearAction(object sender)
        {
            // Does nothing in single-player mode. Otherwise it saves an undo step first so the
            // clear can be undone, then wipes every painted tile: shield-colored tiles become
            // fully transparent, the others become the empty tile color, and refreshDesign
            // rebuilds from the result.
            if (ScreenType != ShipDesignScreenType.SinglePlayer)
            {
                saveUndoStep();
                SCREEN_MANAGER.GameSounds[1].play();
                for (var i = 0; i < design.Length; i++)
                {
                    if (design[i].A > 0)
                    {
                        if (TILEBAG.isShieldTileColor(ref design[i]))
                        {
                            design[i].R = 0;
                            design[i].G = 0;
                            design[i].B = 0;
                            design[i].A = 0;
                        }
                        else
                        {
                            TILEBAG.setEmptyTileColor(ref design[i]);
                        }
                    }
                }
                refreshDesign();
            }
        }

        /// <summary>
        /// Two save paths, chosen by startHash. When startHash is empty, the design is written to
        /// the player's profile along with the turrets and the crew count. Otherwise it is stored
        /// as character data, after first purging data kept under the old hash if the design's hash
        /// has changed.
        /// </summary>
        private void saveAction(object sender)
        {
            if (startHash == "")
            {

                PLAYER.profile.bot.SetData(design);
                SCREEN_MANAGER.debug1 = "Ship's turrets have been configured";
                var turrets = new Queue<TurretType>();
                // Turret choices are read from mount menus in metaData order, so the profile's
                // turret array follows that order.
                foreach (var t in metaData)
                {
                    if (t.type == MetaNodeType.MountMenu)
                    {
                        var menu = t as MountMenu;
                        turrets.Enqueue(menu.selected);
                    }
                }
                PLAYER.profile.turrets = new TurretType[turrets.Count];
                for (var i = 0; i < PLAYER.profile.turrets.Count(); i++)
                {
                    PLAYER.profile.turrets[i] = turrets.Dequeue();
                }
                PLAYER.profile.crew = (byte)numCrew;
                PLAYER.profile.save();
            }
            else
            {
                // Stored data keyed by the starting hash is purged only when the design's hash
                // differs from it and a game is loaded.
                if (Hull.makeDesignHash(design) != startHash)
                {
                    if (PLAYER.currentGame != null)
                        PLAYER.currentGame.purgeStoredData(startHash);
                }
                CHARACTER_DATA.storeDesign(PLAYER.currentlyEditing, PLAYER.currentlyEditingDesign, design);
            }
            SCREEN_MANAGER.alerts.Enqueue("Design saved");
            SCREEN_MANAGER.GameSounds[1].play();
        }

        /// <summary>
        /// Maps a tile color to its mirrored orientation. Rotation indices pair as 0↔4, 1↔6, 2↔5
        /// and 3↔7, so a color at index 1 becomes rotations[6]. A color outside every rotation
        /// group, one not found in its group, or one whose mirror slot is transparent comes back
        /// unchanged.
        /// </summary>
        public Color getMirrorRotation(Color color)
        {
            Color answer = Color.Transparent;
            var baseColor = TILEBAG.getBaseRotationColor(color);

            if (!TILEBAG.rotationGroups.ContainsKey(baseColor))
            {
                return color;
            }

            var rotations = TILEBAG.rotationGroups[baseColor];
            // Stays -1 when color is not in the group. That matches no case below and leads to the
            // fallback.
            var currentRotation = -1;
            for (var i = 0; i < rotations.Length; i++)
            {
                if (rotations[i] == color)
                {
                    currentRotation = i;
                    break;
                }
            }

            // A matched group is read up to index 7, so a group that holds the color needs at
            // least eight entries.
            switch (currentRotation)
            {
                case 0:
                    if (rotations[4] != Color.Transparent) answer = rotations[4];
                    break;
                case 1:
                    if (rotations[6] != Color.Transparent) answer = rotations[6];
                    break;
                case 2:
                    if (rotations[5] != Color.Transparent) answer = rotations[5];
                    break;
                case 3:
                    if (rotations[7] != Color.Transparent) answer = rotations[7];
                    break;
                case 4:
                    answer = rotations[0];
                    break;
                case 5:
                    if (rotations[2] != Color.Transparent) answer = rotations[2];
                    break;
                case 6:
                    if (rotations[1] != Color.Transparent) answer = rotations[1];
                    break;
                case 7:
                    if (rotations[3] != Color.Transparent) answer = rotations[3];
                    break;
            }

            if (answer == Color.Transparent) answer = color;

            return answer;
        }

        private void findMirrorRotation()
        {
            // Same mapping as getMirrorRotation, but for the current brush: it reads the rotations
            // and currentRotation fields and falls back to brushColor.
            mirrorColor = Color.Transparent;
            if (rotations != null)
            {
                switch (currentRotation)
                {
                    case 0:
                        if (rotations[4] != Color.Transparent) mirrorColor = rotations[4];
                        break;
                    case 1:
                        if (rotations[6] != Color.Transparent) mirrorColor = rotations[6];
                        break;
                    case 2:
                        if (rotations[5] != Color.Transparent) mirrorColor = rotations[5];
                        break;
                    case 3:
                        if (rotations[7] != Color.Transparent) mirrorColor = rotations[7];
                        break;
                    case 4:
                        mirrorColor = rotations[0];
                        break;
                    case 5:
                        if (rotations[2] != Color.Transparent) mirrorColor = rotations[2];
                        break;
                    case 6:
                        if (rotations[1] != Color.Transparent) mirrorColor = rotations[1];
                        break;
                    case 7:
                        if (rotations[3] != Color.Transparent) mirrorColor = rotations[3];
                        break;
                }
            }
            if (mirrorColor == Color.Transparent) mirrorColor = brushColor;
        }

        private void updateTextField(StatsType stattype)
        {
            // Copies statManager values into the stats text field and the labels. Slot 2 of
            // textField gets only a name. Values that can be infinite or NaN show as "-" instead
            // of a number.
            textField.prevValues[0] = statManager.mass;
            textField.names[0] = "Mass: ";

            textField.prevValues[1] = statManager.cargoSpaceSlots;
            textField.names[1] = "Cargo space: ";

            textField.names[2] = "Cost: ";

            textField.prevValues[3] = statManager.maxSpeed;
            textField.names[3] = "Max speed: ";

            textField.prevValues[4] = statManager.ReactorCount;
            textField.names[4] = "Reactor count: ";

            textField.prevValues[5] = statManager.sensorRange;
            textField.names[5] = "Sensor range: ";

            textField.prevValues[6] = statManager.turningRate;
            textField.names[6] = "Turning rate: ";

            textField.prevValues[7] = statManager.OptimalPowerOutputPotential;
            textField.names[7] = "Optimal power output: ";

            textField.prevValues[8] = statManager.visualRange;
            textField.names[8] = "Visual range: ";

            lab_price.setText(statManager.CurrentCost.ToString());
            lab_price.setText(SCREEN_MANAGER.formatCreditString(statManager.CurrentCost.Values.Count));
            // The integrity label turns red when the rounded inertia exceeds integrity.
            if (statManager.inertia > statManager.Integrity)
            {
                lab_integrity.baseColor = CONFIG.textColorRed;
            }
            else
            {
                lab_integrity.baseColor =CONFIG.textBrightColor;
            }
            lab_inertia.setText(statManager.inertia.ToString());
            lab_integrity.setText(statManager.Integrity.ToString());
            lab_mass.setText(statManager.mass.ToString());
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
                lab_crew.setText("NA");
            else
                lab_crew.setText(numCrew.ToString());
            lab_cargospace.setText(statManager.cargoSpaceSlots.ToString());
            lab_reactors.setText(statManager.ReactorCount.ToString());
            lab_opower.setText(statManager.OptimalPowerOutputPotential.ToString("F1"));
            lab_oheat.setText(statManager.OptimalReactorHeatOutputPotential.ToString("F1"));
            lab_maxvent.setText(statManager.HeatDissipationPotential.ToString("F1"));
            lab_shieldtiles.setText(statManager.shieldsCount.ToString());
            lab_shieldregen.setText(statManager.shieldTileRegenRate.ToString("F2"));
            var noText = "-";
            // Max speed is shown halved, so 12 shows as 6.00.
            if (float.IsInfinity(statManager.maxSpeed) || float.IsNaN(statManager.maxSpeed))
                lab_maxSpeed.setText(noText);
            else
                lab_maxSpeed.setText((statManager.maxSpeed / 2d).ToString("F2"));

            if (float.IsInfinity(statManager.acceleration) || float.IsNaN(statManager.acceleration))
                lab_acceleration.setText(noText);
            else
                lab_acceleration.setText(statManager.acceleration.ToString("F2"));

            // Rotation is shown in seconds as π divided by turningRate, so a rate of 0.5 shows
            // 6.28 s. Zero is caught here because dividing by it would give infinity.
            if (float.IsInfinity(statManager.turningRate) || float.IsNaN(statManager.turningRate) || statManager.turningRate == 0)
                lab_rotationRate.setText(noText);
            else
            {
                var turnRateSec = (float)(Math.PI / statManager.turningRate);
                lab_rotationRate.setText(turnRateSec.ToString("F2") + " s");
            }
            lab_travelSpeed.setText(statManager.travelDriveSpeed.ToString("F1"));
            if (float.IsInfinity(statManager.travelDriveChargeTime) || float.IsNaN(statManager.travelDriveChargeTime))
                lab_travelDriveChargeTime.setText(noText);
            else
                lab_travelDriveChargeTime.setText(statManager.travelDriveChargeTime.ToString("F2"));
            // noText is reused: it stays "-" unless the ship has a warp drive, in which case it
            // holds the formatted warp speed.
            noText = "-";
            if (statManager.hasWarpDrive) noText = statManager.warpDriveSpeed.ToString("F2");
            lab_warpDriveSpeed.setText(noText);

            lab_sensorRange.setText(statManager.sensorRange.ToString("F1"));
            lab_visualRange.setText(statManager.visualRange.ToString("F1"));
        }

        #endregion
    }
}
