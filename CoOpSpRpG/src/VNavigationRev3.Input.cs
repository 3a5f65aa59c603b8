/*
 * Turns each call's keyboard and mouse state into actions on the navigation screen: widget
 * updates, ship movement and boost, docking, weapons, camera placement, cursor picking and debug
 * tools. Edge tests compare the current KeyboardState, pressed-key array and MouseState with
 * oldState, oldKeys and oldMouse, which are overwritten only at the very end, so every "just
 * released" check in between sees the previous call. Many actions branch on whether
 * PLAYER.currentSession is a BattleSessionSC: there the change goes out through the session's send
 * methods, otherwise it is applied to PLAYER.currentShip or the console directly. The camera
 * branch sets view, project and mousePos before the picking code runs, and picking and firing read
 * those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lidgren.Network;
using QuikGraph;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace CoOpSpRpG {
    
    public partial class VNavigationRev3 : Screen {

        /// <summary>
        /// Runs once per call with elapsed scaling the continuous changes (zoom, turning, fades,
        /// timers). Per-call steps such as opacityGain, the 5% camera lerp and the autoTurnOpacity
        /// decrement are not scaled by elapsed, so they follow the call rate.
        /// </summary>
        public void updateInput(float elapsed) {
            KeyboardState state = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();
            // A 1x1 rectangle at the cursor, used for every Intersects test against widget and
            // panel regions; the radial menu block below can replace it with its anchor point.
            clickPos = new Rectangle(mouseState.X, mouseState.Y, 1, 1);
            Keys[] pressed = state.GetPressedKeys();
            mouse = new Vector2((float)mouseState.X, (float)mouseState.Y);
            // Gets the previous MouseState while oldMouse still holds it, before it is overwritten
            // at the end of this method.
            updateMouseAction(mouseState, oldMouse);
            // Set where the movement keys and the travel button are read, so the panel's own travel
            // click below acts only when that check did not run this frame.
            bool travelChecked = false;
                        
            // Route widgets run only when the current cosm has at least one route; the route
            // widget's state is copied straight into the cosm's active route.
            if (PROCESS_REGISTER.currentCosm.routes > 0) {
                widget_routes.Update(elapsed, clickPos, mouseClickState, PROCESS_REGISTER.currentCosm.routes);
                PROCESS_REGISTER.currentCosm.route = widget_routes.state;

                Vector2 radialOffSet = new Vector2(0f, 0f);
                // radialState is set further down from the H key, so this test uses the value from
                // the previous call.
                if (radialState) {
                    widgetRadialMenu.deactivated = false;
                    // The offset is how far the cursor has moved from where the menu opened;
                    // clickPos and mouse are then pinned to that anchor and the hardware cursor is
                    // warped back, so each call measures a fresh offset from the same point.
                    // Example: anchor (400,300), cursor now at (430,290) gives an offset of
                    // (30,-10).
                    radialOffSet = new Vector2((clickPos.X - radialMenuOldMouse.X), (clickPos.Y - radialMenuOldMouse.Y));
                    clickPos = new Rectangle((int)radialMenuOldMouse.X, (int)radialMenuOldMouse.Y, 1, 1);
                    mouse = new Vector2(radialMenuOldMouse.X, radialMenuOldMouse.Y);
                    widgetRadialMenu.Update(radialOffSet, clickPos, elapsed, true, mouseClickState);
                    Mouse.SetPosition((int)radialMenuOldMouse.X, (int)radialMenuOldMouse.Y);
                    PROCESS_REGISTER.currentCosm.route = widgetRadialMenu.routeState;
                }
                else {
                    widgetRadialMenu.Update(radialOffSet, clickPos, elapsed, false, mouseClickState);
                    // While the menu is closed the anchor follows the cursor, so opening the menu
                    // fixes it wherever the cursor is at that moment.
                    radialMenuOldMouse = new Vector2(clickPos.X, clickPos.Y);
                }
            }
            
            // Acts on the Enter release (down last call, up now): the first release focuses chat,
            // a release while focused sends the typed message.
            if (SCREEN_MANAGER.widgetChat != null && oldState.IsKeyDown(Keys.Enter) && state.IsKeyUp(Keys.Enter)) {
                if (!SCREEN_MANAGER.widgetChat.hasFocus) {
                    SCREEN_MANAGER.widgetChat.Focus();
                }
                else {
                    SCREEN_MANAGER.widgetChat.CreateMessage(null);
                }
            }
            
            // Each shared widget is updated only if it exists, with the possibly re-anchored
            // clickPos from the radial menu block.
            if (SCREEN_MANAGER.widgetChat != null) {
                SCREEN_MANAGER.widgetChat.Update(elapsed, mouseClickState, clickPos);
            }
            if (SCREEN_MANAGER.widgetTutorial != null) {
                SCREEN_MANAGER.widgetTutorial.Update(elapsed, mouseClickState, clickPos);
            }
            if (SCREEN_MANAGER.widgetParty != null) {
                SCREEN_MANAGER.widgetParty.Update(elapsed, mouseClickState, clickPos);
            }
            SCREEN_MANAGER.widgetExterior.Update(elapsed, mouseClickState, clickPos);
            // The resource display shows the battle session's credits and capacity in a
            // BattleSessionSC and the character's displayCredits and capacity otherwise.
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                BattleSessionSC bsp = PLAYER.currentSession as BattleSessionSC;
                SCREEN_MANAGER.widgetResources.SetResources(SCREEN_MANAGER.formatCreditStringSeparate((float)bsp.credits), SCREEN_MANAGER.formatCreditStringSeparate((float)bsp.capacity));
            }
            else {
                SCREEN_MANAGER.widgetResources.SetResources(SCREEN_MANAGER.formatCreditStringSeparate((float)CHARACTER_DATA.displayCredits), SCREEN_MANAGER.formatCreditStringSeparate((float)CHARACTER_DATA.capacity));
            }

            if (SCREEN_MANAGER.widgetResources != null) {
                SCREEN_MANAGER.widgetResources.Update(elapsed, mouseClickState, clickPos);
            }
            // All gameplay keys below run only while chat is absent or unfocused, so typing a
            // message does not steer the ship or fire; the else branch further down handles Escape
            // for a focused chat.
            if (SCREEN_MANAGER.widgetChat == null || (SCREEN_MANAGER.widgetChat != null && !SCREEN_MANAGER.widgetChat.hasFocus)) {  
                // Full screen toggles on the first call after Alt+Enter stops being held together:
                // the previous call had both, this one does not. Example: holding Alt and letting
                // go of Enter toggles once; holding both keeps nothing happening.
                if (!(state.IsKeyDown(Keys.Enter) && (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt)))) {
                    if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))) {
                        CONFIG.toggleFullScreen();
                    }
                }
                // Held-state of H, read at the top of the next call to open or keep open the
                // radial menu.
                if (state.IsKeyDown(Keys.H)) {
                    radialState = true;
                }
                else {
                    radialState = false;
                }

                #region Different stuff
                if (SCREEN_MANAGER.questJournal != null) {
                    // J toggles the journal on release; the journal is updated every call while it
                    // exists, open or not.
                    if (state.IsKeyUp(Keys.J) && oldState.IsKeyDown(Keys.J)) {
                        if (SCREEN_MANAGER.questJournal.journalActive) {
                            SCREEN_MANAGER.questJournal.Close();
                        }
                        else {
                            SCREEN_MANAGER.questJournal.Open();
                        }
                    }
                    SCREEN_MANAGER.questJournal.Update(elapsed, mouseClickState, clickPos, uiAlphaPhase);
                    
                }
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                    BattleSessionSC bsp = PLAYER.currentSession as BattleSessionSC;
                    // Both values are divided by 10 and truncated to int. Example: lootProgress
                    // 1234 and lootGoal 5000 give a bar of 123 out of 500.
                    SCREEN_MANAGER.widgetSectorProgress.progressBar.currentValue = (int)(bsp.lootProgress / 10);
                    SCREEN_MANAGER.widgetSectorProgress.progressBar.maxValue = (int)(bsp.lootGoal / 10);
                    SCREEN_MANAGER.widgetSectorProgress.Update(elapsed, mouseClickState, clickPos);
                    // newAffixes works as a one-shot flag: the affixes and near-star coordinates
                    // are pushed once and the flag cleared so the widget is not rebuilt every
                    // call.
                    if (bsp.newAffixes) {
                        SCREEN_MANAGER.widgetSectorProgress.SetAffixes(bsp.affixes);
                        SCREEN_MANAGER.widgetSectorProgress.SetCoords("X:" + bsp.nearStarX.ToString() + " Y:" + bsp.nearStarY.ToString());
                        bsp.newAffixes = false;
                    }
                }
                #endregion

                #region nav console stuff
                // Everything in this region needs the player to be at the navigation console.
                if (isNavConsole) {
                    // Switches interior lighting between battlestations and normal; in a battle
                    // session the new mode is also sent so others see the change.
                    if (CONFIG.keyBindings[48].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                        if (PROCESS_REGISTER.currentCosm.interiorLightType != InteriorLightType.battlestations) {
                            PROCESS_REGISTER.currentCosm.interiorLightType = InteriorLightType.battlestations;
                            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                (PLAYER.currentSession as BattleSessionSC).sendInteriorLightMode(PROCESS_REGISTER.currentCosm.interiorLightType);
                            }
                        }
                        else {
                            PROCESS_REGISTER.currentCosm.interiorLightType = InteriorLightType.normal;
                            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                (PLAYER.currentSession as BattleSessionSC).sendInteriorLightMode(PROCESS_REGISTER.currentCosm.interiorLightType);
                            }
                        }
                    }
                    // A hail needs a locked target whose type is Ship or derived from Ship.
                    if (CONFIG.keyBindings[49].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState) && PLAYER.currentConsole.target != null && PLAYER.currentConsole.targetLocked) {
                        if (PLAYER.currentConsole.target.GetType().IsSubclassOf(typeof(Ship)) || PLAYER.currentConsole.target.GetType() == typeof(Ship)) {
                            bool canHail = true;
                            // Any running HailAnimation with the player's ship as source or target
                            // blocks a new one, so repeated presses do not stack hails.
                            foreach (Animation anim in PLAYER.currentSession.animations) {
                                if (anim.GetType() == typeof(HailAnimation)) {
                                    HailAnimation ha = anim as HailAnimation;
                                    if (ha.sourceShip == PLAYER.currentShip || ha.targetShip == PLAYER.currentShip) {
                                        canHail = false;
                                    }
                                }
                            }
                            
                            if (canHail) {
                                HailAnimation ha = new HailAnimation(PLAYER.currentShip, PLAYER.currentConsole.target as Ship);
                                PLAYER.currentSession.animations.Add(ha);
                            }
                        }
                    }
                    //get movementKeys
                    if ((PLAYER.currentShip.docked.Count == 0 && PLAYER.currentShip.dockedAt == null) || (PLAYER.currentSession.GetType() != typeof(BattleSessionSC))) {
                        // Movement is read when the ship has no docked ships and is not docked
                        // itself, or whenever the session is not a BattleSessionSC; setting
                        // travelChecked here keeps the panel's travel click later in the method
                        // from acting a second time.
                        travelChecked = true;
                        // tryGo and tryStop are only set here, never cleared, so they stay true
                        // until code outside this method resets them.
                        if (CONFIG.keyBindings[0].isPressed(pressed, mouseState) && !pause)  {
                            PLAYER.currentShip.tryGo = true;
                        }

                        if (CONFIG.keyBindings[3].isPressed(pressed, mouseState) && !pause) {
                            PLAYER.currentShip.tryStop = true;
                        }

                        #region handle strafing and turning
                        // Record whether strafe input happened this call so the matching indicator
                        // fades out when it did not.
                        bool manualStrafeLeft = false,
                        manualStrafeRight = false;

                        if (CONFIG.keyBindings[45].isPressed(pressed, mouseState) && !pause) {
                            PLAYER.currentShip.slideLeft(elapsed);
                            manualStrafeLeft = true;
                            // The indicator rises by a fixed opacityGain per call (right side 1.5
                            // times that) and the check is made before adding, so it can end
                            // slightly above 1, for example 0.95 plus 0.1 gives 1.05.
                            if (opacityStrafeLeft < 1f) opacityStrafeLeft += opacityGain;
                        }

                        if (CONFIG.keyBindings[46].isPressed(pressed, mouseState) && !pause) {
                            PLAYER.currentShip.slideRight(elapsed);
                            manualStrafeRight = true;
                            if (opacityStrafeRight < 1f) opacityStrafeRight += opacityGain * 1.5f;
                        }

                        // The auto-turn indicator loses one alpha step per call while this block
                        // runs and is reset to 255 by smart turning or mouse aiming.
                        if (autoTurnOpacity.A > 0) {
                            autoTurnOpacity.A--;
                        }

                        // Turn-left has three modes: with binding 10 also held it strafes instead,
                        // with smart turning it moves a target heading, otherwise it turns the
                        // ship directly.
                        if (CONFIG.keyBindings[1].isPressed(pressed, mouseState) && !pause) {
                            if (CONFIG.keyBindings[10].isPressed(pressed, mouseState)) {
                                PLAYER.currentShip.slideLeft(elapsed);
                                manualStrafeLeft = true;
                                if (opacityStrafeLeft < 1f) opacityStrafeLeft += opacityGain;
                            }
                            else if (CONFIG.smartTurning) {
                                autoTurnOpacity.A = 255;
                                autoTurn = true;
                                // The turn rate is clamped to between 0.19634955 and PiOver4, then
                                // scaled by 4 and elapsed. Example: turnRate 0.1 and elapsed 0.016
                                // clamp to 0.19634955 and subtract about 0.0126 rad; the ship's
                                // current rotationVelocity times elapsed is then added on top.
                                turnAngle -= MathHelper.Clamp(PLAYER.currentShip.turnRate, 0.19634955f, MathHelper.PiOver4) * 4f * elapsed;
                                turnAngle += PLAYER.currentShip.rotationVelocity * elapsed;
                            }
                            else {
                                PLAYER.currentShip.turnLeft(elapsed);
                                if (opacityStrafeLeft > 0) opacityStrafeLeft -= opacityGain;
                            }
                        } 

                        // Fades the left indicator whenever no left strafe happened this call,
                        // including when turn-left was used in direct mode.
                        if(!manualStrafeLeft && opacityStrafeLeft > 0) {
                            opacityStrafeLeft -= opacityGain;
                        }

                        // Mirror of turn-left, with the same three modes and the 1.5 times faster
                        // right indicator.
                        if (CONFIG.keyBindings[2].isPressed(pressed, mouseState) && !pause) {
                            if (CONFIG.keyBindings[10].isPressed(pressed, mouseState)) {
                                PLAYER.currentShip.slideRight(elapsed);
                                manualStrafeRight = true;
                                if (opacityStrafeRight < 1f) opacityStrafeRight += opacityGain * 1.5f;
                            }
                            else if (CONFIG.smartTurning) {
                                autoTurnOpacity.A = 255;
                                autoTurn = true;
                                turnAngle += MathHelper.Clamp(PLAYER.currentShip.turnRate, 0.19634955f, MathHelper.PiOver4) * 4f * elapsed;
                                turnAngle += PLAYER.currentShip.rotationVelocity * elapsed;
                            }
                            else {
                                PLAYER.currentShip.turnRight(elapsed);
                                if (opacityStrafeRight > 0) opacityStrafeRight -= opacityGain * 1.5f;
                            }
                        }

                        // With smart turning, while autoTurn is set the ship aims at a point 50
                        // units out along turnAngle; otherwise turnAngle is resynced to the real
                        // heading so the next key press starts from where the ship points. Mouse
                        // aiming below clears autoTurn.
                        if (CONFIG.smartTurning) {
                            if (autoTurn) {
                                turnVector = SCREEN_MANAGER.AngleToVector(turnAngle) * 50f;
                                PLAYER.currentShip.aim(PLAYER.currentShip.position + turnVector);
                            }
                            else {
                                turnAngle = PLAYER.currentShip.rotationAngle;
                            }
                        }

                        if (!manualStrafeRight && opacityStrafeRight > 0) {
                            opacityStrafeRight -= opacityGain * 1.5f;
                        }
                        #endregion

                        MathHelper.Clamp(PLAYER.currentShip.rotationVelocity, -0.105f, 0.105f);
                        
                        // Travel toggles on a release of binding 15 or on a left-click release
                        // over the travel button. A battle session sends true when boostStage is 0
                        // (asking to start) and false otherwise; other sessions start or end the
                        // boost locally.
                        if (CONFIG.keyBindings[15].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState) 
                            || (mouseState.LeftButton == ButtonState.Released
                            && this.oldMouse.LeftButton == ButtonState.Pressed
                            && this.clickPos.Intersects(travel.region))) {
                                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                                    (PLAYER.currentSession as BattleSessionSC).sendTravelDrive((PLAYER.currentShip.boostStage == 0));
                                }
                                else if (PLAYER.currentShip.boostStage == 0) {
                                    PLAYER.currentShip.startBoost();
                                }
                                else {
                                    PLAYER.currentShip.endBoost();
                                }
                        }
                    }
                        
                    // The new docking state is computed once and used for both the ship and the
                    // server message, so both receive the same value.
                    if (!pause && CONFIG.keyBindings[16].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                        bool newDockingState = !PLAYER.currentShip.dockingActive;
                        PLAYER.currentShip.toggleDocking(newDockingState);
                        if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                            (PLAYER.currentSession as BattleSessionSC).sendDockMode(newDockingState);
                        }
                    }

                    // Undocking is a request to the server in a battle session and a direct call
                    // otherwise.
                    if (CONFIG.keyBindings[17].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                        if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                            (PLAYER.currentSession as BattleSessionSC).sendUndockAttempt();
                        }
                        else {
                            PLAYER.currentShip.performUndock(PLAYER.currentSession);
                        }
                    }
                    if (CONFIG.keyBindings[19].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                        PLAYER.currentShip.scoopMode = !PLAYER.currentShip.scoopMode;
                    }
                }
                #endregion

                // Held zoom keys change Z by 80% of itself per second, so the speed is relative to
                // the current height. Example: Z 2000 and elapsed 0.016 go to 2025.6. scrollSpot
                // is set to the new Z so the scroll-wheel target does not pull the camera back.
                if (CONFIG.keyBindings[21].isPressed(pressed, mouseState)) {
                    cameraPos.Z += 0.8f * cameraPos.Z * elapsed;
                    cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                    scrollSpot = cameraPos.Z;
                }
                if (CONFIG.keyBindings[22].isPressed(pressed, mouseState)) {
                    cameraPos.Z -= 0.8f * cameraPos.Z * elapsed;
                    cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                    scrollSpot = cameraPos.Z;
                }

                #region more stuff
                // Salvo mode and ammo conservation are plain toggles on the console, flipped on
                // release.
                if (CONFIG.keyBindings[31].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                    PLAYER.currentConsole.salvoMode = !PLAYER.currentConsole.salvoMode;
                }
                // In a battle session reload is requested from the server and turrets reload
                // without hot swap; otherwise the player's hotSwap talent is passed through.
                if (CONFIG.keyBindings[34].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                        (PLAYER.currentSession as BattleSessionSC).reloadGuns();
                        PLAYER.currentConsole.manualReloadTurrets(false);
                    }
                    else {
                        PLAYER.currentConsole.manualReloadTurrets(PLAYER.talents.hotSwap);
                    }
                }
                if (CONFIG.keyBindings[32].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                    PLAYER.currentConsole.ammoConservation = !PLAYER.currentConsole.ammoConservation;
                }

                // Map, pause and research are opened by pushing a named screen onto the screen
                // manager.
                if (CONFIG.keyBindings[20].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                    SCREEN_MANAGER.push_screen("map");
                }
                // The chosen route is written back into both widgets so the radial menu and the
                // route widget show the same route whichever of them changed it.
                if (PROCESS_REGISTER.currentCosm.routes > 0) {

                    widgetRadialMenu.setState(PROCESS_REGISTER.currentCosm.route);
                    widget_routes.setState(PROCESS_REGISTER.currentCosm.route);
                }
                
                if (!state.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)) {
                    SCREEN_MANAGER.push_screen("pause");
                }

                // The tool overlay is shown only while F1 is held.
                if (state.IsKeyDown(Keys.F1)) {
                    displayToolOver = true;
                }
                else {
                    displayToolOver = false;
                }
                

                // Only sets PLAYER.goInside; it is not cleared here.
                if (CONFIG.keyBindings[29].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState))  {
                    PLAYER.goInside = true;
                }
                
                CONFIG.keyBindings[35].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState);

                // Scrollzoom stuff     
                if (mouseState.ScrollWheelValue != oldMouse.ScrollWheelValue && !selectingSpawn && !cameraTargetLock) {
                    // Each wheel step moves the zoom target by an amount proportional to
                    // scrollSpot plus 500, so steps grow with height and stay non-zero near the
                    // bottom; scrolling up (positive delta) lowers scrollSpot and zooms in.
                    // scrollRate is twice the gap between target and current Z, so the approach
                    // speeds up with distance.
                    scrollSpot -= (mouseState.ScrollWheelValue - oldMouse.ScrollWheelValue) * scrollFactor * (scrollSpot + 500);
                    scrollSpot = MathHelper.Clamp(scrollSpot, minScale, maxScale);
                    scrollRate = (scrollSpot - cameraPos.Z) * 2;
                }
                #endregion
                
                // Up to five console systems map in order to bindings 24 to 28; each slot is
                // checked for length and null, so a console with fewer systems skips the missing
                // ones. The alt state needs LeftAlt and the system's binding together.
                if (PLAYER.currentConsole.systems != null) {
                    if (PLAYER.currentConsole.systems.Length > 0 && PLAYER.currentConsole.systems[0] != null) {
                        PLAYER.currentConsole.systems[0].setKeyState(CONFIG.keyBindings[24].isPressed(pressed, mouseState));
                        PLAYER.currentConsole.systems[0].setAltKeyState(state.IsKeyDown(Keys.LeftAlt) && CONFIG.keyBindings[24].isPressed(pressed, mouseState));
                    }
                    if (PLAYER.currentConsole.systems.Length > 1 && PLAYER.currentConsole.systems[1] != null) {
                        PLAYER.currentConsole.systems[1].setKeyState(CONFIG.keyBindings[25].isPressed(pressed, mouseState));
                        PLAYER.currentConsole.systems[1].setAltKeyState(state.IsKeyDown(Keys.LeftAlt) && CONFIG.keyBindings[25].isPressed(pressed, mouseState));
                    }
                    if (PLAYER.currentConsole.systems.Length > 2 && PLAYER.currentConsole.systems[2] != null) {
                        PLAYER.currentConsole.systems[2].setKeyState(CONFIG.keyBindings[26].isPressed(pressed, mouseState));
                        PLAYER.currentConsole.systems[2].setAltKeyState(state.IsKeyDown(Keys.LeftAlt) && CONFIG.keyBindings[26].isPressed(pressed, mouseState));
                    }
                    if (PLAYER.currentConsole.systems.Length > 3 && PLAYER.currentConsole.systems[3] != null) {
                        PLAYER.currentConsole.systems[3].setKeyState(CONFIG.keyBindings[27].isPressed(pressed, mouseState));
                        PLAYER.currentConsole.systems[3].setAltKeyState(state.IsKeyDown(Keys.LeftAlt) && CONFIG.keyBindings[27].isPressed(pressed, mouseState));
                    }
                    if (PLAYER.currentConsole.systems.Length > 4 && PLAYER.currentConsole.systems[4] != null) {
                        PLAYER.currentConsole.systems[4].setKeyState(CONFIG.keyBindings[28].isPressed(pressed, mouseState));
                        PLAYER.currentConsole.systems[4].setAltKeyState(state.IsKeyDown(Keys.LeftAlt) && CONFIG.keyBindings[28].isPressed(pressed, mouseState));
                    }
                }

                // Toggles drawing of the UI on release of binding 33.
                if (CONFIG.keyBindings[33].wasJustReleased(oldKeys, pressed, oldMouse, mouseState)) {
                    SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;
                }

                if (CONFIG.keyBindings[30].wasJustReleased(oldKeys, pressed, oldMouse, mouseState)) {
                    SCREEN_MANAGER.push_screen("research");
                }
            }
            else {
                // While chat has focus, releasing Escape only unfocuses chat and does not open the
                // pause screen.
                if (!state.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)) SCREEN_MANAGER.widgetChat.Unfocus();
            }

            // The cinematic camera zooms continuously in the direction of zoomDir; releasing
            // either Control key flips cineCamFreeze.
            if (cineCamMod) {
                cameraPos.Z += 0.2f * zoomDir * cameraPos.Z * elapsed;
                cameraPos.Z = MathHelper.Clamp(cameraPos.Z, minScale, maxScale);
                if (!state.IsKeyDown(Keys.LeftControl) && oldState.IsKeyDown(Keys.LeftControl)) {
                    cineCamFreeze = !cineCamFreeze;
                }
                if (!state.IsKeyDown(Keys.RightControl) && oldState.IsKeyDown(Keys.RightControl)) {
                    cineCamFreeze = !cineCamFreeze;
                }
            }
            

            #region getHits
            
            // The tooltip is cleared every call and set again only while the cursor is over a
            // status rectangle; index i pairs the screen rectangle with the ship's status entry of
            // the same index, and an exception from that lookup is caught so the frame goes on.
            SCREEN_MANAGER.toolTip = null;
            
            for (int i = 0; i < status.Count; i++) {
                if (clickPos.Intersects(status[i])) {
                    try {
                        SCREEN_MANAGER.toolTip = PLAYER.currentShip.status[i].getTip();
                        SCREEN_MANAGER.toolTip.position = mouse;
                    }
                    catch {
                    }
                }
            }
            #endregion
            // Where the magic happens
            if (cineCamMod) {
                // The cinematic camera either follows the tracked actor or, when not frozen, pans
                // by the cursor's distance from screen center scaled by zoom. Example: cursor 200
                // px right of center, elapsed 0.016 and Z 5000 pan 200 * 0.016 * 5 = 16 units.
                if (tracked != null) {
                    magicSpot = tracked.position;
                }
                else if (!cineCamFreeze) {
                    magicSpot.X += (mouseState.X - screenCenter.X) * elapsed * (cameraPos.Z * 0.001f);
                    magicSpot.Y += (mouseState.Y - screenCenter.Y) * elapsed * (cameraPos.Z * 0.001f);
                }
                // The view is built with the camera at (0,0,Z) looking at the origin, so the
                // unprojected point is an offset from screen center that is then shifted by
                // magicSpot.
                cameraPos.X = 0;
                cameraPos.Y = 0;

                cameraTarget = new Vector3(Vector3.Zero.X, Vector3.Zero.Y, Vector3.Zero.Z);

                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                // Project invisible ship shadow
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f,1000000f);
                // Screen Y is flipped to y = screenHeight - mouseY before unprojecting; points at
                // depth 0 and 1 form the cursor ray, and a ray that misses shipPlane gives
                // Vector3.Zero.
                float y = -(mouseState.Y - screenHeight);
                Vector3 nearsource = new Vector3((float)mouseState.X, y, 0f);
                Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsource, project, view, Matrix.Identity);

                Vector3 farSource = new Vector3((float)mouseState.X, y, 1f);
                Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(farSource, project, view, Matrix.Identity);

                Ray pointerRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
                float? result = pointerRay.Intersects(shipPlane);
                Vector3 pointer = result.HasValue ? pointerRay.Position + (pointerRay.Direction * result.Value) : Vector3.Zero;
                // mousePos is the cursor's point in world space: the point on the plane plus the
                // camera's center.
                mousePos = new Vector2(pointer.X + magicSpot.X, pointer.Y + magicSpot.Y);
                
                // The camera is moved onto magicSpot only after picking, and cameraLogic then runs
                // on the final position.
                cameraPos.X = magicSpot.X;
                cameraPos.Y = magicSpot.Y;
                cameraLogic(elapsed);
            }
            else if (PLAYER.currentConsole.target != null && cameraTargetLock) {
                // While framing the target, the zoom target follows the framed Z and scrollRate is
                // zeroed so the wheel does not fight the framing.
                scrollSpot = cameraPos.Z;
                scrollRate = 0f;

                // The framing center lies 55% of the way from the player's ship to the target,
                // kept relative to the ship so the first view below is built around the origin.
                Vector2 nTargetSpot = Vector2.Lerp(PLAYER.currentShip.position, PLAYER.currentConsole.target.position, 0.55f);
                
                nTargetSpot -= PLAYER.currentShip.position;

                cameraPos.X = nTargetSpot.X;
                cameraPos.Y = nTargetSpot.Y;
                
                //includes ship scale in farthest point distances
                float distW = MathHelper.Distance(PLAYER.currentShip.position.X, PLAYER.currentConsole.target.position.X) + 600f;
                float distH = MathHelper.Distance(PLAYER.currentShip.position.Y, PLAYER.currentConsole.target.position.Y) + 600f;
                // Fits the camera height to whichever extent, widened by 600 on both axes, needs
                // more room. Example: ship at (0,0), target at (3000,1000), aspect 16/9 give distW
                // 3600 and distH 1600; 1600 * 1.78 = 2844 is below 3600 so width governs. In the
                // height branch, distH 4000 gives 2000 / tan(22.5 degrees) of about 4828.
                float finalPlace = 0f;
                if (distH * aspectRatio < distW) {        
                    finalPlace = distW / 2 / (float)Math.Tan(CalculateHorizontalFov(MathHelper.ToRadians(90) / 2f, aspectRatio) / 2f);

                }
                else {
                    finalPlace = distH / 2 / (float)Math.Tan(MathHelper.ToRadians(90) / 4f);     
                }

                // The fitted height is kept between 1400 and 15000.
                cameraPos.Z = MathHelper.Clamp(finalPlace, 1400f, 15000f);
                

                // This first view is ship-relative and only used for unprojecting the cursor; the
                // ship position is added to the camera after mousePos is computed.
                cameraTarget = cameraPos;
                cameraTarget.Z = 0f;

                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                
                // Project invisible ship shadow
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);
                float y = -(mouseState.Y - screenHeight);
                Vector3 nearsource = new Vector3((float)mouseState.X, y, 0f);
                Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsource, project, view, Matrix.Identity);

                Vector3 farSource = new Vector3((float)mouseState.X, y, 1f);
                Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(farSource, project, view, Matrix.Identity);

                Ray pointerRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
                float? result = pointerRay.Intersects(shipPlane);
                Vector3 pointer = result.HasValue ? pointerRay.Position + (pointerRay.Direction * result.Value) : Vector3.Zero;
                mousePos = new Vector2(pointer.X + PLAYER.currentShip.position.X, pointer.Y + PLAYER.currentShip.position.Y);

                cameraPos.X += PLAYER.currentShip.position.X;
                cameraPos.Y += PLAYER.currentShip.position.Y;
                

                Vector3 desCamPos = cameraPos;

                // Moves the current camera 5% of the way to the desired position each call.
                // Example: a 1000-unit gap closes by 50, then by 47.5 on the next call.
                cameraCurrentPos = Vector3.Lerp(cameraCurrentPos, desCamPos, 0.05f);
                cameraPos = cameraCurrentPos;
                //do not lerp because we don't want instability
                cameraTarget = cameraPos;
                cameraTarget.Z = 0f;
                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
            }
            else if (CONFIG.lockViewCam) {
                // Locked view keeps the camera straight over the ship with no smoothing;
                // cameraCurrentPos is snapped to it so a switch to the free camera starts from
                // here without a jump.
                cameraPos.X = 0;
                cameraPos.Y = 0;
                cameraTarget = new Vector3(Vector3.Zero.X, Vector3.Zero.Y, Vector3.Zero.Z);

                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                // Project invisible ship shadow
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);
                float y = -(mouseState.Y - screenHeight);
                Vector3 nearsource = new Vector3((float)mouseState.X, y, 0f);
                Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsource, project, view, Matrix.Identity);

                Vector3 farSource = new Vector3((float)mouseState.X, y, 1f);
                Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(farSource, project, view, Matrix.Identity);

                Ray pointerRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
                float? result = pointerRay.Intersects(shipPlane);
                Vector3 pointer = result.HasValue ? pointerRay.Position + (pointerRay.Direction * result.Value) : Vector3.Zero;
                mousePos = new Vector2(pointer.X + PLAYER.currentShip.position.X, pointer.Y + PLAYER.currentShip.position.Y);
                cameraPos.X = PLAYER.currentShip.position.X;
                cameraPos.Y = PLAYER.currentShip.position.Y;
                cameraCurrentPos = cameraPos;
                cameraLogic(elapsed);
            }
            else {
                // The free camera leads toward the cursor by half its offset from center, scaled
                // by Z/1000 and faded out between Z 10000 and 70000. Example: cursor 300 px right
                // at Z 2000 leads by 150 * 2 = 300 units; at Z 40000 the fade factor is 0.5.
                Vector2 newProposition = (mouse - screenCenter)/2;
                float vertFactor = (cameraPos.Z/1000f);
                
                newProposition *= vertFactor;
                newProposition *= 1 - MathHelper.Clamp((cameraPos.Z - 10000f) / 60000f, 0, 1);
                cameraPos.X = newProposition.X;
                cameraPos.Y = newProposition.Y;

                cameraTarget = cameraPos;
                cameraTarget.Z = 0f;

                view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
                
                // Project invisible ship shadow
                project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000000f);
                float y = -(mouseState.Y - screenHeight);
                Vector3 nearsource = new Vector3((float)mouseState.X, y, 0f);
                Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(nearsource, project, view, Matrix.Identity);

                Vector3 farSource = new Vector3((float)mouseState.X, y, 1f);
                Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(farSource, project, view, Matrix.Identity);

                Ray pointerRay = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
                float? result = pointerRay.Intersects(shipPlane);
                Vector3 pointer = result.HasValue ? pointerRay.Position + (pointerRay.Direction * result.Value) : Vector3.Zero;
                mousePos = new Vector2(pointer.X + PLAYER.currentShip.position.X, pointer.Y + PLAYER.currentShip.position.Y);

                cameraPos.X += PLAYER.currentShip.position.X;
                cameraPos.Y += PLAYER.currentShip.position.Y;
                

                Vector3 desCamPos = cameraPos;

                // Only X and Y are smoothed; Z is restored from the desired position so zoom,
                // which already eases through scrollSpot and scrollRate, is not lagged again.
                cameraCurrentPos = Vector3.Lerp(cameraCurrentPos, desCamPos, 0.05f);
                cameraPos = cameraCurrentPos;
                cameraPos.Z = desCamPos.Z;
                cameraLogic(elapsed);
            }
            #region this stuff
            // The visible world area has height 2 * Z * tan(45 degrees), which is 2 * Z, and is
            // centered on the camera. Example: Z 2000 and aspect 16/9 give a 4000 by about 7111
            // rectangle.
            PLAYER.viewableArea.Height = (int)(2.0 * cameraPos.Z * Math.Tan(MathHelper.ToRadians(90) / 2));
            PLAYER.viewableArea.Width = (int)(PLAYER.viewableArea.Height * aspectRatio);
            PLAYER.viewableArea.X = (int)(cameraPos.X - PLAYER.viewableArea.Width / 2);
            PLAYER.viewableArea.Y = (int)(cameraPos.Y - PLAYER.viewableArea.Height / 2);

            // A NaN cursor position falls back to the origin so the int casts below get a number.
            if (float.IsNaN(mousePos.X) || float.IsNaN(mousePos.Y)) {
                mousePos.X = 0;
                mousePos.Y = 0;
            }
            Rectangle mouseHit = new Microsoft.Xna.Framework.Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
            
            // Picking: opt becomes the first actor whose bBox contains the cursor; secondOpt
            // tracks the nearest actor by squared distance among those checked before a hit. Only
            // actors on the player's grid count, and the player's ship is excluded.
            Actor opt = null;
            Actor secondOpt = null;
            float distOpt = float.PositiveInfinity;
            foreach (Ship ship in PLAYER.currentSession.allShips.Values) {
                if (ship.grid == PLAYER.currentShip.grid && ship != PLAYER.currentShip) {
                    if (mouseHit.Intersects(ship.bBox)) {
                        opt = ship;
                        break;
                    }
                    if (Vector2.DistanceSquared(ship.position, mousePos) < distOpt) {
                        distOpt = Vector2.DistanceSquared(ship.position, mousePos);
                        secondOpt = ship;
                    }
                }
            }
            // Stations are searched only if no ship was hit; distOpt carries over, so secondOpt
            // ends as the nearest of ships and stations together.
            if (opt == null) {                   
                Station station = null;
                for (int i = 0; i < PLAYER.currentSession.stations.Count; i++) {
                    station = PLAYER.currentSession.stations[i];
                    if (station != null && station.grid == PLAYER.currentShip.grid && station != PLAYER.currentShip) {
                        if (mouseHit.Intersects(station.bBox)) {
                            opt = station;
                            break;
                        }
                        if (Vector2.DistanceSquared(station.position, mousePos) < distOpt) {
                            distOpt = Vector2.DistanceSquared(station.position, mousePos);
                            secondOpt = station;
                        }
                    }
                }
            }

            // Terrain is searched only when neither a ship nor a station was hit; a direct ship or
            // station hit clears secondOpt.
            if (opt == null) {
                SpaceTerrain[] items = PLAYER.currentSession.terrain.GetItems(mouseHit);
                for (int i = 0; i < items.Length; i++) {
                    if (items[i].bBox.Intersects(mouseHit)) {
                        opt = items[i];
                        break;
                    }
                }
            }
            else {
                secondOpt = null;
            }
            // The docking tooltip fades in at 3 per second while docking is possible or the ship
            // is docked and fades back out otherwise, following the ship either way; alpha stays
            // between 0 and 1.
            if (PLAYER.currentShip != null) {
                if (PLAYER.currentShip.dockAvailable[1] != null || PLAYER.currentShip.docked.Count > 0 || PLAYER.currentShip.dockedAt != null) {
                    dockTTpos = PLAYER.currentShip.position;
                    dockTTalpha += elapsed * 3f;
                    dockTTalpha = Math.Min(dockTTalpha, 1f);
                }
                else {
                    if (dockTTalpha > 0f) {

                        dockTTpos = PLAYER.currentShip.position;
                        dockTTalpha -= elapsed * 3f;
                        dockTTalpha = Math.Max(dockTTalpha, 0f);
                    }
                }
            }

            // The gateway tooltip sits offset from the gate spot, its X offset scaled by
            // constantScale.
            if(gateWayTimer > 0f){
                 gatewayTTpos = new Vector2(PLAYER.currentSession.gateSpot.X - 154 * constantScale, PLAYER.currentSession.gateSpot.Y + 290);
            }
            // With floating numbers on, hovering a ship other than the current target remembers it
            // in lingeringHit and fades targetTT in at 2 per second, but only for a bBox wider or
            // taller than 14. Once hover ends the tooltip keeps following lingeringHit, fades at 3
            // per second, and clears lingeringHit when it reaches zero.
            if (CONFIG.floatyNumbers) {
                if (opt != null && PLAYER.currentConsole.target != opt && opt.GetType() == typeof(Ship)) {
                    lingeringHit = opt;
                    targetTTpos.X = opt.position.X - 60 * constantScale;
                    targetTTpos.Y = opt.position.Y + 80;
                    if (opt.bBox.Width > 14 || opt.bBox.Height > 14) {
                        if (targetTT < 1f) {
                            targetTT += elapsed * 2f;
                        }
                        else{
                            targetTT = 1f;
                        }
                    }
                }
                else if (lingeringHit != null) {
                    if (targetTT > 0) {
                        targetTTpos.X = lingeringHit.position.X - 60 * constantScale;
                        targetTTpos.Y = lingeringHit.position.Y + 80;
                        targetTT -= elapsed * 3;
                    }
                    else {
                        targetTT = 0;
                        lingeringHit = null;
                    }
                }
            }
            else {
                targetTT = 0;
            }
            

            // Clicking the current target again deselects it; this branch also runs when nothing
            // is under the cursor and no target is set, resetting the target box. A ship is
            // selected only if the player's ship can detect it, other actors without that check,
            // and each new selection restarts locking and ends camera lock.
            if (CONFIG.keyBindings[44].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState)) {
                if (opt == PLAYER.currentConsole.target) {
                    cameraTargetLock = false;
                    PLAYER.currentConsole.target = null;
                    targetBox.isSelecting = false;
                    targetBox.isSelectingPhase = 1.0f;
                    targetBox.target = null;
                }
                else if (opt != null) {
                    if (opt.GetType() == typeof(Ship) ) {
                        Ship bSHip = opt as Ship;
                        if (PLAYER.currentShip.canDetect(bSHip)) {
                            cameraTargetLock = false;
                            PLAYER.currentConsole.target = opt;
                            EVENTS.reportTargetSelected(opt.id);
                            PLAYER.currentConsole.lockProgress = 0;
                            targetBox.isSelecting = true;
                            targetBox.isSelectingPhase = 1.0f;
                            PLAYER.currentConsole.targetLocked = false;
                            PLAYER.currentConsole.setLockDuration();
                        }
                    }
                    else {
                        cameraTargetLock = false;
                        PLAYER.currentConsole.target = opt;
                        EVENTS.reportTargetSelected(opt.id);
                        PLAYER.currentConsole.lockProgress = 0;
                        targetBox.isSelecting = true;
                        targetBox.isSelectingPhase = 1.0f;
                        PLAYER.currentConsole.targetLocked = false;
                        PLAYER.currentConsole.setLockDuration();

                    }
                }
                else if (secondOpt != null) {
                    // With nothing directly under the cursor, the nearest actor is taken if it
                    // lies within 0.3 * screenWidth of the cursor after both go through the view
                    // matrix with Z dropped, so the distance is in view-space units. Example:
                    // screenWidth 1920 allows up to 576.
                    Vector3 secondBest = Vector3.Transform(new Vector3(secondOpt.position, 0f), view);
                    Vector3 cursorTransform = Vector3.Transform(new Vector3(mousePos, 0f), view);
                    secondBest.Z = 0f;
                    cursorTransform.Z = 0f;
                    if (Vector3.Distance(secondBest, cursorTransform) < screenWidth * 0.3f) {
                        if (secondOpt.GetType() == typeof(Ship)) {
                            Ship bSHip = secondOpt as Ship;
                            if (PLAYER.currentShip.canDetect(bSHip)) {
                                cameraTargetLock = false;
                                PLAYER.currentConsole.target = secondOpt;
                                EVENTS.reportTargetSelected(secondOpt.id);
                                PLAYER.currentConsole.lockProgress = 0;
                                targetBox.isSelecting = true;
                                targetBox.isSelectingPhase = 1.0f;
                                PLAYER.currentConsole.targetLocked = false;
                                PLAYER.currentConsole.setLockDuration();
                            }
                        }
                        else{
                            cameraTargetLock = false;
                            PLAYER.currentConsole.target = secondOpt;
                            EVENTS.reportTargetSelected(secondOpt.id);
                            PLAYER.currentConsole.lockProgress = 0;
                            targetBox.isSelecting = true;
                            targetBox.isSelectingPhase = 1.0f;
                            PLAYER.currentConsole.targetLocked = false;
                            PLAYER.currentConsole.setLockDuration();
                        }
                        
                    }
                        
                }
            }
            
            // Camera lock toggles only while a target exists, and the zoom target is synced to the
            // current Z so leaving lock does not snap the zoom.
            if (CONFIG.keyBindings[47].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState) && PLAYER.currentConsole.target != null) {
                cameraTargetLock = !cameraTargetLock;
                scrollSpot = cameraPos.Z;

            }
            #endregion
            // Holding the missile binding for more than 0.5 s arms fireAll once and plays a sound;
            // the release then fires one missile or all at a locked target. On the release call
            // fireAll is still set, and it is cleared in the final else on the following call.
            if (CONFIG.keyBindings[13].isPressed(pressed, mouseState) && !pause) {
                if (!fireAll) {
                    missileHeldTimer += elapsed;
                    if (missileHeldTimer > 0.5f) {
                        missileHeldTimer = 0;
                        fireAll = true;
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                }
            }
            else if (CONFIG.keyBindings[13].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState) && !pause) {
                if (PLAYER.currentConsole.target != null && PLAYER.currentConsole.targetLocked) {
                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                        (PLAYER.currentSession as BattleSessionSC).sendMissileLaunch(PLAYER.currentConsole.target.id, fireAll);
                    }
                    else{
                        // tempTarget is set only around the local fire call and cleared right
                        // after it.
                        PLAYER.currentConsole.tempTarget = PLAYER.currentConsole.target;
                        if(fireAll){
                            PLAYER.currentConsole.fireMissiles(PLAYER.currentSession);
                        }
                        else{
                            PLAYER.currentConsole.fireMissile(PLAYER.currentSession);
                        }
                        PLAYER.currentConsole.tempTarget = null;
                    }
                }
            }
            else{
                missileHeldTimer = 0;
                fireAll = false;
            }
            // The console aims at the world-space cursor every call, whatever mode is active.
            PLAYER.currentConsole.setAim(mousePos);

            // leftClickDown is reset each call and set only while binding 10 is held at the nav
            // console; that also points the ship at the cursor and clears autoTurn and dockAssist.
            leftClickDown = false;
            //Individual shots
            if (CONFIG.keyBindings[10].isPressed(pressed, mouseState) && !pause && isNavConsole) {
                autoTurnOpacity.A = 255;
                autoTurn = false;
                turnVector = Vector2.Normalize(mousePos - PLAYER.currentShip.position) * 50;
                PLAYER.currentShip.aim(mousePos);
                PLAYER.dockAssist = false;
                leftClickDown = true;
            }
            // Toggles the faction of the ship under the cursor in the team's threat list, on a
            // release of binding 7 or a left-click release while binding 6 is held. Removing a
            // faction also idles gunners on the player's other consoles that are aiming at that
            // ship.
            if (CONFIG.keyBindings[7].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState) || 
                (mouseState.LeftButton == ButtonState.Released 
                    && this.oldMouse.LeftButton == ButtonState.Pressed
                    && CONFIG.keyBindings[6].isPressed(pressed, mouseState))) {
                if (opt != null && opt.GetType() == typeof(Ship) && PLAYER.currentTeam != null) {
                    Ship chgTarget = opt as Ship;
                    if (PLAYER.currentTeam.threats.Contains(chgTarget.faction)) {
                        PLAYER.currentTeam.threats.Remove(chgTarget.faction);
                        if (PLAYER.currentShip != null && PLAYER.currentShip.consoles != null) {
                            foreach (Console con in PLAYER.currentShip.consoles.Values) {
                                if (con != PLAYER.currentConsole && con.crew != null && con.crew.conThoughts != null && con.crew.conThoughts.target == opt) {
                                    con.crew.conThoughts.SetGunnerIdle();
                                }
                            }
                        }
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                    else {

                        PLAYER.currentTeam.threats.Add(chgTarget.faction);
                        SCREEN_MANAGER.GameSounds[1].play();
                    }
                }
                
            }

            #region sounds and guns
            CONFIG.keyBindings[23].wasJustReleased(this.oldKeys, pressed, this.oldMouse, mouseState);

            minimap.hover(clickPos);

            // Unlike most actions this uses isPressed, so a dock attempt is made every call while
            // binding 18 is held and a dock is available.
            if (PLAYER.currentShip.dockAvailable[1] != null && isNavConsole) { 
                if (CONFIG.keyBindings[18].isPressed(pressed, mouseState)) {
                    if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                        (PLAYER.currentSession as BattleSessionSC).sendDockAttempt();
                    }
                    else {
                        PLAYER.currentShip.performDock(false, PLAYER.currentSession);
                    }
                }
            }

            // Panel clicks act on the left-button release, after the cursor picking above.
            if (oldMouse.LeftButton == ButtonState.Pressed && mouseState.LeftButton == ButtonState.Released) {
                if (isNavConsole) {
                    if (clickPos.Intersects(docking.region)) {
                        bool newDockingState = !PLAYER.currentShip.dockingActive;
                        PLAYER.currentShip.toggleDocking(newDockingState);
                        if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) {
                            (PLAYER.currentSession as BattleSessionSC).sendDockMode(newDockingState);
                        }
                    }
                    if (clickPos.Intersects(scoopClicker.region)) {
                        PLAYER.currentShip.scoopMode = !PLAYER.currentShip.scoopMode;
                    }
                    
                    // This runs on a release over the travel button only when the check earlier
                    // in the frame was skipped, that is while chat has focus or while docked in a
                    // battle session. It starts or ends the boost locally and sends no server message.
                    if (this.clickPos.Intersects(this.travel.region) && !travelChecked) {
                        if (PLAYER.currentShip.boostStage == 0) {
                            PLAYER.currentShip.startBoost();
                        }
                        else {
                            PLAYER.currentShip.endBoost();
                        }
                    }
                    if (this.clickPos.Intersects(this.minimap.menu)) {
                        SCREEN_MANAGER.push_screen("pause");
                    }
                }
                // Plus zooms the minimap by 1.5 up to maxMapScale; minus shrinks it by 0.75 down
                // to drawRadius / scanRange / 4. Example: drawRadius 200 and scanRange 4000 give a
                // floor of 0.0125. The new scale is saved to the config.
                if (this.clickPos.Intersects(this.minimap.plus)) {
                    mapScale *= 1.5f;
                    if (mapScale > maxMapScale) {
                        mapScale = maxMapScale;
                    }
                    CONFIG.lastMinimapScale = mapScale;
                }
                if (this.clickPos.Intersects(this.minimap.minus)) {
                    float adjustscale = this.minimap.drawRadius / PLAYER.currentShip.scanRange / 4;
                    mapScale *= 0.75f;
                    if (mapScale < adjustscale) {
                        mapScale = adjustscale;
                    }
                    CONFIG.lastMinimapScale = mapScale;
                }
                // The follow button switches the team's order between 0 and its home id.
                if (PLAYER.currentGame != null && clickPos.Intersects(PLAYER.currentGame.team.followCollide)) {
                    if (PLAYER.currentTeam.orderid == 0) {
                        PLAYER.currentTeam.orderid = PLAYER.currentTeam.homeid;
                    }
                    else {
                        PLAYER.currentTeam.orderid = 0;
                    }
                }
            }


            // Held fire shoots every call the binding is down, except while paused or choosing a
            // spawn.
            if (CONFIG.keyBindings[11].isPressed(pressed, mouseState) && !pause && !selectingSpawn)
            {
                // Standard turret shot from mouse targeting for player
                PLAYER.currentConsole.fireIfGood(0.2f, PLAYER.currentSession);
            }
            if (CONFIG.keyBindings[turretBarWidth].isPressed(pressed, mouseState) && !pause && !selectingSpawn)
            {
                // Beam turret shot for player (for burst beams)
                PLAYER.currentConsole.fireBeam(PLAYER.currentSession);
            }
            #endregion

            // Debug-only tools, active only while debug mode is on.
            if (PLAYER.debugMode) {
                if (state.IsKeyDown(Keys.Insert)) {
                    // A test bullet at the cursor with angle 0 gets velocity (sin 0 * speed,
                    // cos(pi) * speed), which is (0, -speed).
                    Bullet teb = BULLETBAG.makeBullet(TurretType.m_b_380mmautocannon);
                    teb.position = mousePos;
                    teb.rotationAngle = 0f;
                    teb.velocity = new Vector2();
                    teb.velocity.X =  (float)Math.Sin(teb.rotationAngle) * teb.speed;
                    teb.velocity.Y = (float)Math.Cos(teb.rotationAngle + Math.PI) * teb.speed;
                    teb.sourceFaction = 500;
                    teb.grid = PLAYER.currentSession.grid;
                    PLAYER.currentSession.localFireShot(teb);
                }
                // Multiply acts on the press edge (down now, up last call), unlike the release
                // edges used for the other debug keys.
                if (state.IsKeyDown(Keys.Multiply) && oldState.IsKeyUp(Keys.Multiply)) {
                    OreRock tor = ORE_BAG.getRandomAnyOre(false);
                    PLAYER.currentSession.allShips[tor.id] = tor;
                    PLAYER.currentSession.ore.Add(tor);
                    tor.position = mousePos;
                    tor.rotationAngle = RANDOM.randomRotation();
                    tor.grid = PLAYER.currentSession.grid;
                    tor.cosm.init();
                }
                // Home adds a border square of radius 20000 at the origin to the static world GUI
                // and an artillery charge at the cursor.
                if (!state.IsKeyDown(Keys.Home) && oldState.IsKeyDown(Keys.Home)) {
                    Primitive tpril = Primitive.CreateSquare(1f);
                    tpril.technique = tpril.effect.Techniques["BorderTechnique"];
                    float testRADi = 20000f;
                    tpril.SetPosition(new Vector3(0,0,0), new Vector3(0,0,0), testRADi, 0f);
                    tpril.color = new Vector4(0.8f, 0, 0, 0.7f);
                    tpril.ParameteraA = testRADi;
                    staticComplexWorldGui.Add(tpril);
                    ArtilleryCharge taa = new ArtilleryCharge(mousePos, PLAYER.currentSession, 3.0f);
                    PLAYER.currentSession.animations.Add(taa);
                }
                if (!state.IsKeyDown(Keys.End) && oldState.IsKeyDown(Keys.End)) {
                    PLAYER.currentWorld.gauntlet.fastTrigger();
                }
                // spawned is cleared on every debug call.
                spawned = null;
                // V toggles the cinematic camera starting at the player's ship with no tracked
                // actor; B tracks whatever is under the cursor and turns the cinematic camera on
                // if that is not null.
                if (CONFIG.debugCamera) {
                    if (!state.IsKeyDown(Keys.V) && oldState.IsKeyDown(Keys.V)) {
                        cineCamMod = !cineCamMod;
                        magicSpot = PLAYER.currentShip.position;
                        tracked = null;
                    }
                    if (!state.IsKeyDown(Keys.B) && oldState.IsKeyDown(Keys.B)) {
                        tracked = opt;
                        if (tracked != null) cineCamMod = true;
                    }
                }
                if (!state.IsKeyDown(Keys.OemOpenBrackets) && oldState.IsKeyDown(Keys.OemOpenBrackets)) {
                    CONFIG.uiScale += 0.5f;
                }
                if (!state.IsKeyDown(Keys.OemCloseBrackets) && oldState.IsKeyDown(Keys.OemCloseBrackets)) {
                    CONFIG.uiScale -= 0.5f;
                }
                if (!state.IsKeyDown(Keys.OemPipe) && oldState.IsKeyDown(Keys.OemPipe)) {
                    SCREEN_MANAGER.bulletTime = 1f;
                    SCREEN_MANAGER.fullPause = !SCREEN_MANAGER.fullPause;
                }
                if (!state.IsKeyDown(Keys.P) && oldState.IsKeyDown(Keys.P)) {
                    PLAYER.currentShip.faction = CONFIG.deadShipFaction;
                }
                if (!state.IsKeyDown(Keys.Delete) && oldState.IsKeyDown(Keys.Delete)) {
                    SCREEN_MANAGER.push_screen("debugspawn");
                }

                // The wheel cycles ship profiles with wraparound at both ends, and the origin is
                // centered on the selected profile's top sprite.
                if (selectingSpawn) {
                    if (mouseState.ScrollWheelValue > oldMouse.ScrollWheelValue) {
                        spawnSelectIndex++;
                        if (spawnSelectIndex >= PROGRESS.ShipProfiles.Length) {
                            spawnSelectIndex = 0;
                        }
                        spawnSelectOrigin = new Vector2(PROGRESS.ShipProfiles[spawnSelectIndex].top.Width / 2, PROGRESS.ShipProfiles[spawnSelectIndex].top.Height / 2);
                    }
                    if (mouseState.ScrollWheelValue < oldMouse.ScrollWheelValue) {
                        spawnSelectIndex--;
                        if (spawnSelectIndex < 0) {
                            spawnSelectIndex = PROGRESS.ShipProfiles.Length - 1;
                        }
                        spawnSelectOrigin = new Vector2(PROGRESS.ShipProfiles[spawnSelectIndex].top.Width / 2, PROGRESS.ShipProfiles[spawnSelectIndex].top.Height / 2);
                    }
                    // The first press creates the ship or station once; after that, left drag
                    // moves it and resets its rotation, and right drag turns it toward the cursor.
                    if (mouseState.LeftButton == ButtonState.Pressed || mouseState.RightButton == ButtonState.Pressed) {
                        selectingSpawnClicked = true;
                        if (spawned2 == null) {
                            if (!spawnAsStation) {
                                spawned2 = SHIPBAG.makeShip(PROGRESS.ShipProfiles[spawnSelectIndex]);
                                spawned2.setID(IDBAG.getUID());
                                spawned2.setFaction(900);

                                PLAYER.currentSession.addLocalShip(spawned2, SessionEntry.preexisting);
                                spawned2.position = mousePos;
                            }
                            else {
                                spawned2 = SHIPBAG.makeStation(PROGRESS.ShipProfiles[spawnSelectIndex]);
                                spawned2.setID(IDBAG.getUID());
                                PLAYER.currentSession.stations.Add(spawned2 as Station);
                                spawned2.position = mousePos;
                            }
                        }
                        else {
                            if (mouseState.LeftButton == ButtonState.Pressed) {
                                spawned2.rotationAngle = 0;
                                spawned2.position = mousePos;
                            }
                            else if (mouseState.RightButton == ButtonState.Pressed) {
                                spawned2.rotationAngle = SCREEN_MANAGER.VectorToAngle((mousePos - spawned2.position));
                            }
                        }
                    }
                    else if (selectingSpawnClicked) {
                        // On release after a click the spawn is finalised; with RightShift its
                        // crew are killed and the player jumps into it. If anything here throws,
                        // the reset lines after it are skipped and this branch runs again on the
                        // next call.
                        try {
                            if (state.IsKeyDown(Keys.RightShift)) {
                                foreach (Crew crewer in spawned2.cosm.crew.Values) {
                                    crewer.kill();
                                }
                                PLAYER.jumpToShip(spawned2, spawned2.docking.First());
                            }
                            spawned2.cosm.rearm = true;
                            spawned2.cosm.init();
                            spawned2 = null;
                            selectingSpawnClicked = false;
                            selectingSpawn = false;
                            spawnAsStation = false;
                        }
                        catch {
                            
                        }
                    }
                }
            }
            // Scale factor for on-screen offsets, Z / 1600 with a floor of 0.5. Example: Z 800
            // gives 0.5 and Z 3200 gives 2. Tooltip positions earlier in this method use the value
            // from the previous call.
            constantScale = cameraPos.Z / 1600f;
            if (constantScale < 0.5f) constantScale = 0.5f;
            // Saving the current state must stay last so every edge test above compares against
            // the previous call.
            this.oldKeys = pressed;
            this.oldState = state;
            this.oldMouse = mouseState;
        }

        
    }
}
