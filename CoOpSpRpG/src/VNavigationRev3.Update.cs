/*
 * Advances one frame of the exterior flight view, then recomputes the HUD that overlays it. When
 * the session is gone or ending it leaves for the menu; otherwise it updates the world and
 * session, drops the console target once it leaves scan range, projects the target's bounds into
 * the lock box, and fades the assorted HUD alphas. It also runs the engine graph interpolation,
 * shot lead, sensor sweep and camera. Engine-reader changes feed updateGraphs, which sets the
 * prev/next values and timers that Update interpolates. cameraLogic builds the view matrix that
 * the particles and the target projection use.
 */
using CoOpSpRpG;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
namespace CoOpSpRpG {
    public partial class VNavigationRev3: Screen {

        public override void Update(float elapsed) {
            // Runs before anything touches the session, which may be null here. If a cosm is
            // active, the avatar's id is queued into its crewFailures before switching to the
            // menu.
            if(PLAYER.currentSession == null || this.returnToMenu || PLAYER.sessionEnding) {
                if(PROCESS_REGISTER.currentCosm != null) {
                    PROCESS_REGISTER.currentCosm.crewFailures.Enqueue(PLAYER.avatar.id);
                }
                SCREEN_MANAGER.goto_screen("menu");
                return;
            }
            PLAYER.currentWorld.update(elapsed);
            PLAYER.currentSession.update(elapsed);
            // The timer grows by 0.0025 per unit of elapsed and wraps to 0 once it exceeds 2, so
            // one cycle spans 800 units of elapsed.
            sunSpotTimer += elapsed * 0.0025f;
            if(sunSpotTimer > 2) {
                sunSpotTimer = 0;
            }
            // CheckReadyArc gets the mouse position before beamActiveArc is read. The active arc's
            // alpha then rises by 5 per unit of elapsed and the others fall at the same rate. The
            // cap and floor are applied only on the following frame, so a value can sit slightly
            // above 1 or below 0 for one frame. With elapsed 0.1, the steps go 0, 0.5, 1.0, then
            // it is pinned at 1.
            if(PLAYER.currentConsole != null && PLAYER.currentConsole.activeBeam != null) {
                PLAYER.currentConsole.CheckReadyArc(this.mousePos);
                for(int i = 0; i < beamArcArrayAlpha.Length; i++) {
                    if(i == PLAYER.currentConsole.beamActiveArc) {
                        if(beamArcArrayAlpha[i] < 1) {
                            beamArcArrayAlpha[PLAYER.currentConsole.beamActiveArc] += elapsed * 5;
                        } else {
                            beamArcArrayAlpha[PLAYER.currentConsole.beamActiveArc] = 1;
                        }
                    } else {
                        if(beamArcArrayAlpha[i] >= 0) {
                            beamArcArrayAlpha[i] -= elapsed * 5;
                        } else {
                            beamArcArrayAlpha[i] = 0;
                        }
                    }
                }
            }
            // animationTimer grows without wrapping and drives the time parameter of both shaders
            // below. MouseBTimer advances only while the beam cursor is at least partly visible.
            animationTimer += elapsed;
            if(mouseBAlpha > 0) {
                MouseBTimer += elapsed;
            }
            SCREEN_MANAGER.spriteBasic.Parameters["time"].SetValue(animationTimer);
            SCREEN_MANAGER.environmentEffect.Parameters["Time"].SetValue(animationTimer);
            // A target counts as foreign when it sits on another grid or is missing from this
            // session's ships. In that case the first neighbor session holding its id decides the
            // range check. If no neighbor holds it, the target is kept.
            if(PLAYER.currentConsole.target != null) {
                if(PLAYER.currentSession.grid != PLAYER.currentConsole.target.grid || !PLAYER.currentSession.allShips.ContainsKey(PLAYER.currentConsole.target.id)) {
                    for(int i = 0; i < PLAYER.currentSession.neighbors.Length; i++) {
                        if(PLAYER.currentSession.neighbors[i] != null && PLAYER.currentSession.neighbors[i].allShips.ContainsKey(PLAYER.currentConsole.target.id)) {
                            // Moves the ship into the neighbor's frame. With neighborOffsets[i] =
                            // (1000, 0) and the ship at (200, 0), place is (-800, 0).
                            Vector2 place = PLAYER.currentShip.position - BattleSession.neighborOffsets[i];
                            // Clearing always resets target, targetLocked and lockProgress
                            // together, so no lock survives without a target.
                            if(Vector2.Distance(place, PLAYER.currentConsole.target.position) > PLAYER.currentShip.scanRange) {
                                PLAYER.currentConsole.target = null;
                                PLAYER.currentConsole.targetLocked = false;
                                PLAYER.currentConsole.lockProgress = 0;
                            }
                            break;
                        }
                    }
                } else {
                    // Same grid: the target is dropped past scanRange. It is also dropped when its
                    // exact type is Ship (subclasses fail the GetType check) and checkMassFast
                    // reports under 50.
                    if(Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentConsole.target.position) > PLAYER.currentShip.scanRange) {
                        PLAYER.currentConsole.target = null;
                        PLAYER.currentConsole.targetLocked = false;
                        PLAYER.currentConsole.lockProgress = 0;
                    } else if(PLAYER.currentConsole.target.GetType() == typeof(Ship) && ((PLAYER.currentConsole.target as Ship).checkMassFast()) < 50) {
                        PLAYER.currentConsole.target = null;
                        PLAYER.currentConsole.targetLocked = false;
                        PLAYER.currentConsole.lockProgress = 0;
                    }
                }
            }
            CHAT_MANAGER.Update(elapsed);
            if(PLAYER.currentShip != null) {
                // Above a speed of 400 the fade rises by elapsed, otherwise it falls. The clamp
                // keeps it in 0..1, so a full fade takes one unit of elapsed.
                if(PLAYER.currentShip.velocity.Length() > 400) {
                    speedLSFade += elapsed;
                } else {
                    speedLSFade -= elapsed;
                }
                speedLSFade = MathHelper.Clamp(speedLSFade, 0, 1);
            }
            // An empty console sets goInside, which is acted on after the HUD block, near the end
            // of Update.
            if(PLAYER.currentConsole.crew == null) {
                PLAYER.goInside = true;
            } else {
                // Input, camera and glow pulse run only while the game window has focus. The
                // launcher, target box and graph updates below run either way.
                if(Game1.instance.IsActive) {
                    placeStatusIcons();
                    if(SCREEN_MANAGER.dialogue == null) {
                        updateInput(elapsed);
                    } else {
                        // With a dialogue open, the camera is pinned over the ship and scrollRate
                        // is zeroed, so cameraLogic does not zoom.
                        cameraPos.X = PLAYER.currentShip.position.X;
                        cameraPos.Y = PLAYER.currentShip.position.Y;
                        scrollRate = 0;
                        cameraLogic(elapsed);
                        // tan(PiOver4) is 1, so the height is 2 * Z. Z = 5000 gives a height of
                        // 10000 and a width of 10000 * aspectRatio, centered on the camera.
                        PLAYER.viewableArea.Height = (int)(2.0f * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
                        PLAYER.viewableArea.Width = (int)(PLAYER.viewableArea.Height * aspectRatio);
                        PLAYER.viewableArea.X = (int)(cameraPos.X - PLAYER.viewableArea.Width / 2);
                        PLAYER.viewableArea.Y = (int)(cameraPos.Y - PLAYER.viewableArea.Height / 2);
                    }
                    PARTICLE.setCamera(this.view);
                    // Grows by 200 per unit of elapsed and wraps to 0 past 90000.
                    damageGlowPulse += elapsed * 200;
                    if(damageGlowPulse > 90000) {
                        damageGlowPulse = 0;
                    }
                }
                // Launchers are counted only while locked onto a target. mouseMAlpha is tested
                // with <= 1 before adding, so it can end one step above 1. When not locked, it
                // falls and is floored at 0.
                if(PLAYER.currentShip.launchers != null && PLAYER.currentShip.launchers.Count() > 0 && PLAYER.currentConsole.targetLocked) {
                    readyLaunchers = 0;
                    for(int i = 0; i < PLAYER.currentShip.launchers.Count(); i++) {
                        if(PLAYER.currentShip.launchers[i].ready) {
                            readyLaunchers++;
                        }
                    }
                    if(mouseMAlpha <= 1) {
                        mouseMAlpha += elapsed * 5;
                    }
                } else {
                    if(mouseMAlpha > 0) {
                        mouseMAlpha -= elapsed * 5;
                    } else {
                        mouseMAlpha = 0;
                    }
                }
                // Exact-type check. In a BattleSessionSC, the session's own count replaces the
                // local tally every frame.
                if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                    BattleSessionSC castSession = PLAYER.currentSession as BattleSessionSC;
                    readyLaunchers = castSession.readyLaunchers;
                }
                // gateWayTimer ramps up to a cap of 1. While capped, each frame emits a system 28
                // particle on a radius-200 circle around gateSpot, with velocity -0.8 times its
                // offset, so it moves toward the gate. Every time gateWayTickTimer passes 0.8, a
                // system 30 pulse scaled by gateWayTimer is emitted. gateWayTickTimer is not reset
                // when the gate is inactive.
                if(PLAYER.nearWarp != null && PLAYER.nearWarp.Contains("_active")) {
                    gateWayTimer += elapsed;
                    gateWayTickTimer += elapsed;
                    if(gateWayTimer >= 1.0f) {
                        gateWayTimer = 1.0f;
                        Vector3 newParticlePosition = RANDOM.getCirclePoint3(200 * gateWayTimer);
                        PARTICLE.systems[28].addParticle(new Vector3(PLAYER.currentSession.gateSpot.X, PLAYER.currentSession.gateSpot.Y, 0) + newParticlePosition, -newParticlePosition * 0.8f, new Vector3(255, 105, 15), 0.4f, 1);
                    }
                    if(gateWayTickTimer > 0.8f) {
                        PARTICLE.systems[30].addParticle(new Vector3(PLAYER.currentSession.gateSpot.X, PLAYER.currentSession.gateSpot.Y, 0), new Vector3(0, 0, 1.0f), 0.45f * gateWayTimer, 1.7f);
                        gateWayTickTimer = 0;
                    }
                } else {
                    // Away from an active gate, the timer decays at 1 per unit of elapsed and is
                    // floored at 0.
                    gateWayTimer -= elapsed;
                    if(gateWayTimer <= 0) {
                        gateWayTimer = 0;
                    }
                }
                if(PLAYER.currentConsole != null && PLAYER.currentConsole.beamInRange) {
                    // The test is <= 0.7 before adding, so the alpha can settle one step above
                    // 0.7.
                    if(mouseBAlpha <= 0.7f) {
                        mouseBAlpha += elapsed * 5;
                    }
                } else {
                    if(mouseBAlpha > 0) {
                        mouseBAlpha -= elapsed * 5;
                    } else {
                        mouseBAlpha = 0;
                    }
                }
                if(PLAYER.currentConsole.target != null) {
                    // The target's bBox is centered on its position. Each corner is transformed by
                    // view * project and divided by W to give normalized coordinates in -1..1.
                    // These are mapped by * screenCenter + screenCenter: with screenCenter (960,
                    // 540), an x of 0.5 becomes 1440.
                    float minX = PLAYER.currentConsole.target.position.X - PLAYER.currentConsole.target.bBox.Width / 2.0f;
                    float maxX = minX + PLAYER.currentConsole.target.bBox.Width;
                    float minY = PLAYER.currentConsole.target.position.Y - PLAYER.currentConsole.target.bBox.Height / 2;
                    float maxY = minY + PLAYER.currentConsole.target.bBox.Height;
                    Vector2 topLeft;
                    Vector2 bottomLeft;
                    Vector2 topRight;
                    Vector2 bottomRight = Vector2.Zero;
                    Vector4 point1 = new Vector4(minX, minY, 0, 1);
                    Vector4 point2 = new Vector4(maxX, minY, 0, 1);
                    Vector4 point3 = new Vector4(minX, maxY, 0, 1);
                    Vector4 point4 = new Vector4(maxX, maxY, 0, 1);
                    var matrix = Matrix.Multiply(this.view, this.project);
                    point1 = Vector4.Transform(point1, matrix);
                    point2 = Vector4.Transform(point2, matrix);
                    point3 = Vector4.Transform(point3, matrix);
                    point4 = Vector4.Transform(point4, matrix);
                    point1 /= point1.W;
                    point2 /= point2.W;
                    point3 /= point3.W;
                    point4 /= point4.W;
                    topLeft = new Vector2(point1.X, point1.Y) * screenCenter + screenCenter;
                    // As named, bottomLeft holds the (maxX, minY) corner and topRight holds (minX,
                    // maxY). The width below is therefore the X span between point1 and point2,
                    // and the height is the Y span between point1 and point3.
                    bottomLeft = new Vector2(point2.X, point2.Y) * screenCenter + screenCenter;
                    topRight = new Vector2(point3.X, point3.Y) * screenCenter + screenCenter;
                    bottomRight = new Vector2(point4.X, point4.Y) * screenCenter + screenCenter;
                    float offset;
                    // The box is kept at least 170 px on each axis, grown symmetrically. A
                    // projected width of 100 gives an offset of 70, moving each side out by 35.
                    float minLock = 150 + 20;
                    if(bottomLeft.X - topLeft.X < minLock) {
                        offset = minLock - (bottomLeft.X - topLeft.X);
                        topLeft.X -= offset / 2.0f;
                        bottomLeft.X += offset / 2.0f;
                        topRight.X -= offset / 2.0f;
                        bottomRight.X += offset / 2.0f;
                    }
                    if(topRight.Y - topLeft.Y < minLock) {
                        offset = minLock - (topRight.Y - topLeft.Y);
                        topLeft.Y -= offset / 2.0f;
                        bottomLeft.Y -= offset / 2.0f;
                        topRight.Y += offset / 2.0f;
                        bottomRight.Y += offset / 2.0f;
                    }

                    float boundWidth = bottomLeft.X - topLeft.X;
                    float boundHeight = topRight.Y - topLeft.Y;
                    // True when any other console is crewed by someone other than the player whose
                    // thoughts target the same object. The lock box receives this flag.
                    bool consoleCheck = false;
                    if(PLAYER.currentShip != null && PLAYER.currentShip.consoles != null) {
                        foreach(Console con in PLAYER.currentShip.consoles.Values) {
                            if(con != PLAYER.currentConsole && con.crew != null && con.crew != PLAYER.avatar && con.crew.conThoughts != null && con.crew.conThoughts.target != null && con.crew.conThoughts.target == PLAYER.currentConsole.target) {
                                consoleCheck = true;
                            }
                        }
                    }
                    // The lock fraction passed in is lockProgress / lockDuration.
                    targetBox.Update(topLeft, bottomLeft, topRight, bottomRight, boundWidth, boundHeight, (PLAYER.currentConsole.lockProgress / PLAYER.currentConsole.lockDuration), PLAYER.currentConsole.targetLocked, PLAYER.currentConsole.target, consoleCheck, cameraTargetLock, clickPos, screenWidth, screenHeight);
                    consoleCheck = false;
                } else {
                    // With no target, cameraTargetLock is cleared.
                    cameraTargetLock = false;
                }
                SOUND.placeEar(cameraPos);
                if(!SCREEN_MANAGER.showUI) {
                    // Alpha moves by 8 per frame regardless of elapsed. The guards keep the byte
                    // from wrapping past 0 or 255. A full fade from 255 takes 32 frames: 31 steps
                    // reach 7, then it snaps to 0.
                    if(uiAlpha.A > 8) {
                        uiAlpha.A -= 8;
                    } else {
                        uiAlpha.A = 0;
                    }
                } else {
                    if(uiAlpha.A < 255 - 8) {
                        uiAlpha.A += 8;
                    } else {
                        uiAlpha.A = 255;
                    }
                }
                // uiAlphaPhase (0..1) fades the graph vertices later. The raw alpha is copied into
                // the three HUD colors.
                uiAlphaPhase = uiAlpha.A / 255.0f;
                turretBarColor.A = uiAlpha.A;
                turretAimColor.A = uiAlpha.A;
                coneActiveColor.A = uiAlpha.A;
                if(engineReader != null) {
                    engineBar.animate(engineReader.energyPercent);
                    engineReader.update(elapsed);
                    // On each reader change, the time since the previous change becomes
                    // updateGraphDelta, the span that the graph interpolation uses. Math.Max
                    // guards against zero reactors: 3 active of 4 gives 0.75. changed is cleared
                    // so the next change is detected.
                    if(engineReader.changed) {
                        updateGraphDelta = readerElapsed;
                        readerElapsed = 0;
                        reactorsCurrentCount = engineReader.overheatingCount + engineReader.coldCount + engineReader.warmCount + engineReader.hotCount;
                        reactorsCount = engineReader.numReactors;
                        reactorCountPrev = reactorCountNext;
                        reactorCountNext = reactorsCurrentCount / Math.Max((float)reactorsCount, 1);
                        updateGraphs(engineReader.heatCatValue, engineReader.capacitorsCatValue, engineReader.capacitorCurrent);
                        engineReader.changed = false;
                    }
                }
                readerElapsed += elapsed;
                minimap.makeTransform(mapScale, PLAYER.currentShip.scanRange);
                // Throttle is forced to 1 every frame.
                PLAYER.currentShip.throttle = 1;
                travel.glow = PLAYER.currentShip.boostStage != 0;
                // The light comes from the near star relative to the current grid, flattened to
                // the plane, then tilted by a z of 0.21 before normalizing.
                lightDirPlane = new Vector2(PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X, PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y);
                lightDirPlane.Normalize();
                lightDirection = Vector3.Normalize(new Vector3(lightDirPlane, 0.21f));
                // Outside debugMode, the ship is kept on the avatar's faction.
                if(PLAYER.currentShip.faction != PLAYER.avatar.faction && !PLAYER.debugMode) {
                    PLAYER.currentShip.setFaction(PLAYER.avatar.faction);
                }
                float currentSpeed = PLAYER.currentShip.velocity.Length();
                // Displayed speed is half the velocity length, labeled "m" below 1000. A velocity
                // of 3000 shows as 1500 with "km".
                travelRead = SCREEN_MANAGER.formatSpeedStringShort(currentSpeed / 2);
                if(currentSpeed / 2 < 1000) {
                    travelLabel = "m";
                } else {
                    travelLabel = "km";
                }
                // The speedo gets topSpeed divided by tempSpeed, doubled in scoop mode.
                float maxTrueSpeed = PLAYER.currentShip.topSpeed / PLAYER.currentShip.tempSpeed;
                if(PLAYER.currentShip.scoopMode) {
                    maxTrueSpeed *= 2;
                }
                speedo.reportValues(currentSpeed, PLAYER.currentShip.topSpeed, maxTrueSpeed);
                // Stage 1 progress is boostStorage / 350, so 175 shows 0.5. Stage 2 with storage
                // left shows boostStorage / 3. Any other state hides the travel widget.
                boostCharging = PLAYER.currentShip.boostStage == 1;
                if(boostCharging) {
                    SCREEN_MANAGER.widgetExterior.SetTravelProgress(PLAYER.currentShip.boostStorage / 350.0f);
                    SCREEN_MANAGER.widgetExterior.SetTravelText("Preparing Travel drive");
                } else if(PLAYER.currentShip.boostStage == 2 && PLAYER.currentShip.boostStorage > 0) {
                    SCREEN_MANAGER.widgetExterior.SetTravelText("Preparing Higgs drive");
                    SCREEN_MANAGER.widgetExterior.SetTravelProgress(PLAYER.currentShip.boostStorage / 3.0f);
                } else {
                    SCREEN_MANAGER.widgetExterior.SetTravelVisibility(false);
                }
                // Aim velocity is computed only while checkedVelocity is false. Setting it here
                // means it runs again only if something clears the flag.
                if(!checkedVelocity) {
                    checkedVelocity = true;
                    calculateAimVelocity();
                }
                if(PLAYER.currentConsole.target != null && PLAYER.currentConsole.targetLocked) {
                    // The lead eases toward the intercept point by elapsed * 20 of the remaining
                    // gap. At elapsed 0.01, 20% of the gap closes per frame. Without a lock, both
                    // leads are zeroed at once.
                    desiredLead = ConsoleThought.firstOrderIntercept(avgBulletSpeed, PLAYER.currentShip, PLAYER.currentConsole.target);
                    currentLead = Vector2.Lerp(currentLead, desiredLead, elapsed * 20);
                } else {
                    desiredLead = Vector2.Zero;
                    currentLead = Vector2.Zero;
                }
                sensorTimer += elapsed;
                // sensorPer steps only once per sensorFreq. Zoomed out past Z 8500, or holding
                // LeftControl, it grows by 0.0085, which takes 118 ticks from 0. Otherwise it
                // shrinks by 0.025. It can pass 1 or 0 by one step before the next tick pins it.
                if(sensorTimer >= sensorFreq) {
                    sensorTimer = 0;
                    if(cameraPos.Z > 8500 || oldState.IsKeyDown(Keys.LeftControl)) {
                        if(sensorPer < 1) {
                            sensorPer += 0.0085f;
                        } else {
                            sensorPer = 1;
                        }
                    } else {
                        if(sensorPer > 0) {
                            sensorPer -= 0.025f;
                        } else {
                            sensorPer = 0;
                        }
                    }
                }
                sensorRangeVisual = PLAYER.currentConsole.viewRange * sensorPer;
                foreach(Crew corpse in PLAYER.currentSession.corpses) {
                    corpse.updateExternalDraw(elapsed);
                }
                // currentPer is the fraction of one histogram period (updateGraphDelta *
                // updateHistogram) elapsed since the last push, capped at 1. Each of the 13 bars
                // lerps from entry i to entry i+1, so the graph slides one slot per period. The
                // list needs at least 14 entries.
                updateGraphTimer += elapsed;
                updateHistogramTimer += elapsed;
                float currentPer = Math.Min(updateHistogramTimer / (updateGraphDelta * updateHistogram), 1);
                for(int i = 0; i < 13; i++) {
                    capacitorsArrayCurrent[i] = MathHelper.Lerp(capacitorsListNext.ElementAt(i), capacitorsListNext.ElementAt(i + 1), currentPer);
                    // Each bar is a vertex pair: a base at y 0 and a top at -25 * uiScale * value,
                    // spaced 10 * uiScale apart. Colors blend by value * 2 clamped, so any value
                    // of 0.5 or more gets the full C (base) or B (top) color.
                    capacitorsVertexArray[i * 2] = new VertexPositionColor(new Vector3(i * 10 * CONFIG.uiScale, 0, 0), Color.Lerp(this.capacityGraphR, this.capacityGraphC, MathHelper.Clamp(capacitorsArrayCurrent[i] * 2.0f, 0, 1)) * uiAlphaPhase);
                    capacitorsVertexArray[i * 2 + 1] = new VertexPositionColor(new Vector3(i * 10 * CONFIG.uiScale, capacitorsArrayCurrent[i] * -25 * CONFIG.uiScale, 0), Color.Lerp(this.capacityGraphR, this.capacityGraphB, MathHelper.Clamp(capacitorsArrayCurrent[i] * 2.0f, 0, 1)) * uiAlphaPhase);
                }
                // The drag vector runs from screen center to the mouse, capped at
                // maxVelVectorLength. speedMulti is 0 below 40% of that length and rises to 1 at
                // full length: at 70%, (0.7 - 0.4) / 0.6 = 0.5. The opacity factor 0.165/0.165
                // equals 1.
                if(leftClickDown) {
                    shipScreenPos = new Vector2(screenWidth / 2, screenHeight / 2);
                    shipMouseDir = new Vector2(oldMouse.X, oldMouse.Y) - shipScreenPos;
                    if(OpacityMouseVector < 1f) {
                        OpacityMouseVector += opacityGain * (0.165f / 0.165f);
                    }
                    velVectorLength = shipMouseDir.Length();
                    if(velVectorLength > maxVelVectorLength) {
                        velVectorLength = maxVelVectorLength;
                    }
                    speedMulti = MathHelper.Clamp(((velVectorLength / maxVelVectorLength) - 0.4f) / 0.6f, 0, 1);
                    // The single & evaluates both operands. The ship is steered by the mouse only
                    // when arrowDragging is enabled.
                    if(PLAYER.currentShip != null & CONFIG.arrowDragging) {
                        PLAYER.currentShip.mouseGo = true;
                        PLAYER.currentShip.mouseVector = speedMulti;
                    }
                } else {
                    if(OpacityMouseVector > 0f) {
                        OpacityMouseVector -= opacityGain;
                    }
                }
                // The first region under clickPos wins. If none matches, the index is left at 6.
                // If the array is empty, the index is not touched.
                for(int i = 0; i < tooltipArray.Length; i++) {
                    if(clickPos.Intersects(tooltipArray[i].region)) {
                        tooltipDrawIndex = i;
                        break;
                    } else {
                        tooltipDrawIndex = 6;
                    }
                }
                // Copies 2 * 12 = 24 vertices, starting at index 0, from the array filled above.
                capacitorVertexBuffer.SetData<VertexPositionColor>(capacitorsVertexArray, 0, 2 * 12);
                // Heat, capacity and reactor readouts ease from their previous to their next
                // values over updateGraphDelta after each updateGraphs call.
                currentPer = MathHelper.Clamp(updateGraphTimer / updateGraphDelta, 0, 1);
                heatGraphCurrent = Vector4.Lerp(heatGraphPrevious, heatGraphNext, currentPer);
                capacityCatCurrent = Vector4.Lerp(capacityCatPrev, capacityCatNext, currentPer);
                reactorCountCurrent = MathHelper.Lerp(reactorCountPrev, reactorCountNext, currentPer);
                // Junk is recycled only below a speed of 80000.
                if(PLAYER.currentShip.velocity.Length() < 80000) {
                    updateJunk();
                }
                BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);
            }
            // If a cosm is active, the avatar's goal is failed first. A BattleSessionSC handles
            // the move itself and the flag is cleared there. Otherwise the screen switches only
            // when the avatar has a cosm. Both branches return before base.Update.
            if(PLAYER.goInside) {
                if(PROCESS_REGISTER.currentCosm != null) {
                    PLAYER.avatar.goalFailed();
                }
                if(PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                    (PLAYER.currentSession as BattleSessionSC).goInside();
                    PLAYER.goInside = false;
                    return;
                }
                if(PLAYER.avatar.currentCosm != null) {
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                return;
            }
            base.Update(elapsed);
        }
        /// <summary>
        /// Called on each engine-reader change. Shifting next into prev gives the lerps in Update
        /// fresh endpoints. The modulo is tested before the increment, so with updateHistogram 3 a
        /// value is pushed on calls 1, 4, 7 and so on. AddLast plus RemoveFirst keeps the list
        /// length fixed.
        /// </summary>
        public void updateGraphs(Vector4 heatCatValue, Vector4 capacitorsCatValue, float capacitorCurrent) {
            this.capacityCatPrev = this.capacityCatNext;
            this.capacityCatNext = capacitorsCatValue;
            this.heatGraphPrevious = this.heatGraphNext;
            this.heatGraphNext = heatCatValue;
            if(updateCycle % this.updateHistogram == 0) {
                this.capacitorsListNext.AddLast(capacitorCurrent);
                this.capacitorsListNext.RemoveFirst();
                this.updateCycle = 0;
                this.updateHistogramTimer = 0;
            }
            this.updateGraphTimer = 0;
            this.updateCycle++;
        }
        /// <summary>
        /// Refreshes the ship metric, then averages bulletSpeed over non-null, non-beam turrets,
        /// doubling each with heightenedReflexes, and tracks the longest range. Speeds 800 and 1200
        /// average to 1000, or 2000 with the talent. With no projectile turrets, the average is set
        /// to 1000000000. With a null turret list, both values stay 0.
        /// </summary>
        private void calculateAimVelocity() {
            CoOpSpRpG.Actors.Misc.ShipMetric.UpdateConsole(PLAYER.currentShip.shipMetric, PLAYER.currentShip, PLAYER.currentConsole);
            this.avgBulletSpeed = 0;
            this.maxShotRange = 0;
            if(PLAYER.currentConsole.turrets != null) {
                int countForAverage = 0;
                foreach(CoOpSpRpG.Turret laser in PLAYER.currentConsole.turrets) {
                    if(laser != null && !laser.isBeam) {
                        countForAverage++;
                        if(PLAYER.talents.heightenedReflexes) {
                            this.avgBulletSpeed += laser.bulletSpeed * 2;
                        } else {
                            this.avgBulletSpeed += laser.bulletSpeed;
                        }
                        if(laser.range > this.maxShotRange) {
                            this.maxShotRange = laser.range;
                        }
                    }
                }
                if(countForAverage > 0) {
                    this.avgBulletSpeed /= countForAverage;
                } else {
                    this.avgBulletSpeed = 1000000000;
                }
            }
        }
        /// <summary>
        /// Junk farther than 9000 from the ship is moved onto a radius-9000 circle around it at a
        /// random angle. The loop stops after the 11th relocation in a call.
        /// </summary>
        public void updateJunk() {
            int junkReset = 0; //ensures we're not hammering for these, otherwise. You just need a few to slip by
            for(int i = 0; i < junk.Length; i++) {
                if(Vector2.Distance(new Vector2(junk[i].X, junk[i].Y), PLAYER.currentShip.position) > 9000) {
                    junkReset++;
                    double randRad = RANDOM.NextDouble() * (2 * Math.PI);
                    junk[i].X = PLAYER.currentShip.position.X + (float)(Math.Cos(randRad) * 9000);
                    junk[i].Y = PLAYER.currentShip.position.Y + (float)(Math.Sin(randRad) * 9000);
                    if(junkReset > 10) {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Works in radians. A horizontal field of view of 90° at aspect 16/9 gives tan 45° = 1, 1
        /// / 1.778 = 0.5625, atan = 29.36°, so about 58.7° vertical.
        /// </summary>
        private double CalculateVerticalFov(double horizontalFov, double aspectRatio) {
            return 2 * Math.Atan(Math.Tan(horizontalFov / 2) / aspectRatio);
        }
        /// <summary>
        /// Inverse of the above: 58.7° vertical at aspect 16/9 returns about 90° horizontal.
        /// </summary>
        public static double CalculateHorizontalFov(double verticalFov, double aspectRatio) {
            return 2 * Math.Atan(aspectRatio * Math.Tan(verticalFov / 2));
        }
        /// <summary>
        /// While a pan is running, lerpTime grows by a fixed 1/60 per call, not by elapsed. A reset
        /// eases from lerpStart toward the current cameraPos, then ends the pan and the blur
        /// suppression. A forward pan eases to lerpEnd and then holds there with blur suppressed
        /// until a reset pan arrives.
        /// </summary>
        private void cameraLogic(float elapsed) {
            if(cameraLerpd) {
                overlayBlurSupress = true;
                lerpTime += 1.0f / 60.0f;
                if(cameraResetting) {
                    if(lerpTime >= lerpDuration) {
                        cameraLerpd = false;
                        overlayBlurSupress = false;
                    } else {
                        cameraPos = ToolBox.easeInEaseOut(lerpStart, cameraPos, lerpTime / lerpDuration);
                    }
                } else {
                    if(lerpTime >= lerpDuration) {
                        cameraPos = lerpEnd;
                        overlayBlurSupress = true;
                    } else {
                        cameraPos = ToolBox.easeInEaseOut(lerpStart, lerpEnd, lerpTime / lerpDuration);
                    }
                }
            } else {
                // Without a pan, Z moves by scrollRate * elapsed, so the sign of scrollRate sets
                // the direction. It snaps to scrollSpot once the gap is no larger than one step.
                // For example, Z 5000, spot 6000, rate 2000 and elapsed 0.1 give a step of 200.
                if(scrollSpot != cameraPos.Z) {
                    float targetMove = (scrollRate * elapsed);
                    if(Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(targetMove)) {
                        cameraPos.Z += targetMove;
                    } else {
                        cameraPos.Z = scrollSpot;
                    }
                }
            }
            // A pan request is consumed by zeroing panCamDuration, and is ignored while panMap is
            // set. A positive duration pans to panCamSpot. A negative one resets over its
            // magnitude, with Z jumped to scrollSpot after lerpStart is captured. A value of -0.5
            // runs 30 calls at 1/60.
            if(PLAYER.panCamDuration != 0 && !PLAYER.panMap) {
                cameraLerpd = true;
                lerpTime = 0;
                if(PLAYER.panCamDuration > 0) {
                    lerpDuration = PLAYER.panCamDuration;
                    lerpStart = cameraPos;
                    lerpEnd = PLAYER.panCamSpot;
                    cameraResetting = false;
                } else {
                    lerpDuration = -PLAYER.panCamDuration;
                    lerpStart = cameraPos;
                    cameraPos.Z = scrollSpot;
                    cameraResetting = true;
                }
                PLAYER.panCamDuration = 0;
            }
            // The view looks straight down from cameraPos to the same XY at Z 0, with Vector3.Up
            // as the up vector.
            cameraTarget = cameraPos;
            cameraTarget.Z = 0;
            this.view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
        }
    }
}
