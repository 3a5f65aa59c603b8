/*
 * Renders one frame of the in-sector navigation view as a fixed sequence of batches that share one
 * effect, SCREEN_MANAGER.spriteBasic, whose technique and intensity are reassigned between passes,
 * so the order of the steps decides how each group looks. World-space passes come first: animation
 * beams and lines, shards, missiles, bullets, additive glows, ship distortion, animations, corpses
 * and hint text. Particles, lightshafts, sensor-range overlays, guide lines and post-processing
 * follow. After that come world GUI, icons, screen-space UI, the software cursor, optional debug
 * overlays, tooltips and the pause overlay fade. Per-frame state is consumed along the way:
 * complexWorldGui is emptied and LIGHTBAG reset after use.
 */
using System;
using System.Linq;
using CoOpSpRpG.Gameplay_Management;
using CoOpSpRpG.Static;
using CoOpSpRpG.Structs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    /// <summary>
    /// The view navigation screen: where the player sees their ship in the sector (3/4 top-down view) and interacts with the environment.
    /// </summary>
    public partial class VNavigationRev3 : Screen
    {
        /// <summary>
        /// Draws all on-screen elements with appropriate transformations and parameterizations.
        /// </summary>
        /// <param name="gameTime">Current time in game.</param>
        /// <param name="batch">The spriteBatch that draws all elements to the screen.</param>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Every sprite, line and primitive pass in this method renders through one of these
            // two effects, so the camera matrices are set once, before any batch begins.
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            SCREEN_MANAGER.primitivesEffect.Parameters["View"].SetValue(view);
            SCREEN_MANAGER.primitivesEffect.Parameters["Projection"].SetValue(project);

            // The player's grid is cached here; the shard, missile, bullet, station, ship-icon and
            // missile-line filters below compare against it to skip objects on other grids.
            grid = PLAYER.currentShip.grid;

            //turn animation phases forward
            foreach (var anim in PLAYER.currentSession.animations)
            {
                // Every session animation has resetPhase called before any of its draw methods
                // (drawBeam, drawLine, drawUnder, drawAdd, draw) runs later in this frame.
                anim.resetPhase();
            }
            //add animation lights
            Color color = new Color(255, 105, 15, 255);

            // The gateway light exists only while gateWayTimer is positive. For timer 1.0 the
            // bid's vector is (1, 500); for 0.25 it is (0, 125), because the first component stays
            // at zero until the timer passes 0.5.
            if (gateWayTimer > 0)
            {
                // This bid is made before the backdrop and post-processing run, and LIGHTBAG.reset
                // further down discards it at the end of the frame.
                LIGHTBAG.bid(PLAYER.currentSession.gateSpot, color, new Vector2(1f * Math.Max((gateWayTimer- 0.5f)*2,0), 500f * gateWayTimer));
            }

            //handle backdrop and glows
            BACKDROP.draw(out backdrop, diffuseRT, depthRT, lightRT, shieldsRT, batch, PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor, PLAYER.currentSession.lightIntensity, lightDirection, ref cloudsColor);

            // The extra rendering runs after the backdrop and before any world sprite, so anything
            // it draws lies beneath the passes that follow.
            drawPasses(batch); //do any additionally needed rendering

            // Linear clamp sampling is set on the device because quadBatch.Begin receives only the
            // effect and not a sampler.
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

            //sprite should handle its own size
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPoint;
            // The point technique renders at base intensity, and the effect's rotation is the
            // negated ship angle, counter-rotating the junk points against the ship.
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            SCREEN_MANAGER.spriteBasicRotation.SetValue(-PLAYER.currentShip.rotationAngle);

            // The velocity factor stays at 1 below speed 1000. From 1000 up it is 1 +
            // (speed/1000)^3, capped at 280: speed 1000 gives 2, speed 2000 gives 9, and the cap
            // is reached near speed 6535.
            float length = PLAYER.currentShip.velocity.Length();
            float maxVelocity = 1000f;
            if (length < maxVelocity)
                SCREEN_MANAGER.spriteBasicVelocity.SetValue(1f);
            else
                SCREEN_MANAGER.spriteBasicVelocity.SetValue(Math.Min((1f + (float)Math.Pow(length / maxVelocity, 3.0)), 280));

            // The junk alpha is 255 while camera Z is at most 15000, then falls linearly to 0 at
            // 20000. For example, Z 17500 gives 1 - 0.5, so alpha 127.
            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);
            Color junkColorZ = PLAYER.currentSession.lightColor;
            junkColorZ.A = (byte)(255f * MathHelper.Clamp(1f - (cameraPos.Z - 15000f) / 5000f, 0f, 1f));

            // Junk is skipped at speeds of 80000 and above or camera Z of 25000 and above; between
            // Z 20000 and 25000 it is still submitted but with alpha 0.
            if (length < 80000 && cameraPos.Z < 25000)
            {
                foreach (Vector4 item in junk)
                {
                    // Each junk entry packs its position in X, Y and Z, and its W is passed
                    // through as DrawPoint's final argument.
                    quadBatch.DrawPoint(SCREEN_MANAGER.GameArt[(int)GraphicID.Point], new Vector3(item.X, item.Y, item.Z), junkColorZ, item.W);
                }
            }

            // The point batch must end before lineBatch begins on the same effect, because the
            // technique is switched right after.
            quadBatch.End();

            // lineBatch.Begin takes only the effect, so culling, blending, the beam technique, its
            // texture01 texture and the sampler are all set directly on the device and effect.
            lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicBeam;
            SCREEN_MANAGER.spriteBasic.Parameters["texture01"].SetValue(SCREEN_MANAGER.GameArt[(int)GraphicID.RadeonRing]);
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

            foreach (var anim in PLAYER.currentSession.animations)
            {
                anim.drawBeam(lineBatch);
            }

            lineBatch.End();

            // The second line pass reuses the effect with the lineWorld technique and
            // phaseContrast at 0, for the animations' plain world-space lines.
            lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["lineWorld"];
            SCREEN_MANAGER.spriteBasic.Parameters["phaseContrast"].SetValue(0.0f);

            foreach (var anim in PLAYER.currentSession.animations)
            {
                anim.drawLine(lineBatch);
            }

            lineBatch.End();

            //draw terrain
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;

            // Deferred sorting draws in call order, so the layerDepth values given below do not
            // reorder anything; later draws simply cover earlier ones, and with
            // DepthStencilState.None there is no depth test.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            
            //draw deposits
            if (PLAYER.debugMode)
            {
                // Deposit bodies are drawn only in debug mode; their icons are drawn later in the
                // icon pass whenever that pass runs.
                foreach(DepositeBasic deposit in PLAYER.currentSession.deposits)
                {
                    deposit.Draw(batch);
                }
            }

            // whiteTemp is a local Color copy, so overwriting its alpha per shard leaves
            // Color.White itself unchanged.
            Color whiteTemp = Color.White;

            foreach (var shard in PLAYER.currentSession.shards)
            {
                // Shards are culled twice: they must be on the player's grid, and their bounding
                // box must intersect PLAYER.viewableArea.
                if (shard.grid == grid && shard.bBox.Intersects(PLAYER.viewableArea))
                {
                    whiteTemp.A = shard.fadeOut;

                    batch.Draw(shard.top, shard.position, null, whiteTemp, shard.rotationAngle, shard.artOrigin, 1f, SpriteEffects.None, 0.4f);
                }
            }

            // Missiles appear in this pass only if they are on the player's grid, have no
            // controller or a controller with simpleRendering set, and have drawNormal false. They
            // are tinted with the session light at 80 percent.
            foreach (var m in PLAYER.currentSession.allMissiles)
            {
                if (m.grid == grid)
                {
                    if (m.controller == null || m.controller.simpleRendering)
                    {
                        if (!m.drawNormal)
                        {
                            batch.Draw(m.art, m.position, null, PLAYER.currentSession.lightColor * 0.8f, m.rotationAngle, m.artOrigin, m.scale, SpriteEffects.None, 0f);
                        }
                    }
                }
            }

            //draw animations that appear under ships
            foreach (var anim in PLAYER.currentSession.animations)
            {
                // Under-ship animations are drawn after missiles and before bullets, so bullets
                // and everything in the later ship pass cover them.
                anim.drawUnder(batch);
            }
            // While a spawn is being picked and spawned2 is still null, the chosen profile's top
            // texture follows the mouse; spawnSelectIndex must be a valid index into
            // PROGRESS.ShipProfiles.
            if (selectingSpawn && spawned2 == null)
            {
                batch.Draw(PROGRESS.ShipProfiles[spawnSelectIndex].top, mousePos, null, Color.White, 0, spawnSelectOrigin, 1f, SpriteEffects.None, 0);
            }

            // A Deferred batch is submitted at End, so the intensity the effect holds when End
            // runs (4.6) is the one used for this whole batch, shards and missiles included.
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(4.6f);

            //draw bullets
            foreach (var bullet in PLAYER.currentSession.myBullets)
            {
                // A bullet without an animation needs to be on the player's grid; a bullet with an
                // animation is drawn only when showBullet is set, and its grid is not checked.
                if (bullet.anim == null && bullet.grid == grid)
                {
                    batch.Draw(bullet.art, bullet.position, null, bullet.color, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0);
                }
                else if (bullet.anim != null && bullet.anim.showBullet)
                {
                    batch.Draw(bullet.art, bullet.position, null, bullet.color, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0);
                }
            }
            // Network bullets follow the same two rules as the local bullets above.
            foreach (var bullet in PLAYER.currentSession.netBullets)
            {
                if (bullet.anim == null && bullet.grid == grid)
                {
                    batch.Draw(bullet.art, bullet.position, null, bullet.color, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0);
                }
                else if (bullet.anim != null && bullet.anim.showBullet)
                {
                    batch.Draw(bullet.art, bullet.position, null, bullet.color, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0);
                }
            }

            batch.End();


            //some additive stuff draw here
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.8f);

            // The device blend state is set as well, so any draw in this pass that bypasses the
            // batch also blends additively.
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            //beams that should glow
            foreach (var sA in PLAYER.currentSession.animations)
            {
                sA.drawAdd(batch);
            }

            batch.End();

            //draw Forces and ships
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);

            // Intensity returns to 1 for the ship effects, animations and corpses drawn in this
            // batch.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            //some "final" ship rendering effects
            foreach (var ship in PLAYER.currentSession.allShips.Values)
            {
                // Distortion needs visualEffectActive with tempDodge of at least 0.1. Normal
                // visibility also requires the player's ship to detect the other ship or debug
                // mode to be on; visible ships skip that check; any other state is never
                // distorted.
                switch (ship.visibility)
                {
                    case VisibilityState.normal:
                        if (PLAYER.currentShip.canDetect(ship) || PLAYER.debugMode)
                        {
                            if (ship.visualEffectActive && ship.tempDodge >= 0.1f)
                            {
                                STATELESS_ANIMS.Distort(ship, batch, ship.visualEffectTimer);
                            }
                        }
                        break;
                    case VisibilityState.visible:
                        if (ship.visualEffectActive && ship.tempDodge >= 0.1f)
                        {
                            STATELESS_ANIMS.Distort(ship, batch, ship.visualEffectTimer);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Session animations are drawn before the screen manager's world-space animations, so
            // the latter land on top.
            foreach (var anim in PLAYER.currentSession.animations)
            {
                anim.draw(batch);
            }
            foreach (var anim in SCREEN_MANAGER.worldSpaceAnims)
            {
                anim.draw(batch);
            }

            foreach (var crew in PLAYER.currentSession.corpses)
            {
                // Corpses are drawn with constantScale in the same pass as ships; their status
                // bars come later in the masked-bar pass.
                crew.drawExternalNeutral(batch, constantScale);
            }

            // Intensity 1.15 is set while this batch is still open.
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.15f);//change for lights
#region strings
            // Any exception thrown while building or drawing these hints is swallowed, and
            // batch.End below still runs, so a failed hint never leaves the batch open.
            try
            {
                if (gateWayTimer > 0)
                {
                    // The map hint fades with gateWayTimer times uiAlphaPhase, so it disappears
                    // together with the gateway light.
                    batch.DrawString(SCREEN_MANAGER.FF16, CONFIG.keyBindings[(int)ControlCommand.MapToggle].tip + " to open Map and pick destination", gatewayTTpos, CONFIG.BaseColor * gateWayTimer * uiAlphaPhase, 0, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                }

                // targetTT is used directly as the colour multiplier, so the target hint is hidden
                // once it reaches 0.
                if (targetTT > 0)
                {
                    batch.DrawString(SCREEN_MANAGER.FF16, CONFIG.keyBindings[(int)ControlCommand.TargetToggle].tip + " to target", targetTTpos, CONFIG.BaseColor * targetTT, 0, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                }

                // Dock hints show only for a console in group 0. The dock string wins when an
                // enter slot is available; otherwise undock appears if the ship carries docked
                // ships or is itself docked.
                if (dockTTalpha > 0 && PLAYER.currentConsole != null && PLAYER.currentConsole.group == 0)
                {
                    if (PLAYER.currentShip.dockAvailable[(int)DockingIndex.enter] != null)
                    {
                        batch.DrawString(SCREEN_MANAGER.FF16, dockString, dockTTpos - dockStringOffset * constantScale, CONFIG.BaseColor * dockTTalpha, 0, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                    }
                    else if (PLAYER.currentShip.docked.Count > 0 || PLAYER.currentShip.dockedAt != null)
                    {
                        batch.DrawString(SCREEN_MANAGER.FF16, undockString, dockTTpos - dockStringOffset * constantScale, CONFIG.BaseColor * dockTTalpha, 0, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                    }
                }
            }
            catch
            {
                // ignored
            }
#endregion
            batch.End();

            //do some particles
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            // Particle set 1 is drawn with culling off, after the world sprites and before the
            // lightshaft composite.
            PARTICLE.drawSet(1);

            // With a null effect, SpriteBatch uses its default screen-space projection, so the
            // lightshaft target is stretched over the whole screen rather than placed in the
            // world.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);

            //draw lightshafts
            batch.Draw(SCREEN_MANAGER.postProcessing.lightshaftsRT, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);

            batch.End();

            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);//change for lights

            //GUI features

            if (sensorPer != 0)
            {
                #region distance circles
                // Texture sorting on this short batch groups the range label's glyph draws. Its
                // text is sensorRangeVisual divided by 2000 and rounded to two places, placed at
                // the circle's right edge and faded by sensorPer.
                batch.Begin(SpriteSortMode.Texture, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                // A failure while formatting or drawing the label is swallowed so that End still
                // runs.
                try
                {
                    batch.DrawString(SCREEN_MANAGER.FFMed, Math.Round(sensorRangeVisual / 2000, 2).ToString() + "km", new Vector2(PLAYER.currentShip.position.X + sensorRangeVisual, PLAYER.currentShip.position.Y), new Color(110, 125, 130) * (sensorPer) * uiAlphaPhase, 0, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                }
                catch
                {
                    // ignored
                }
                batch.End();
                #endregion

                #region Ranges

                batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicSensor;

                // The square's side is twice the range, cast to int before doubling, and it is
                // centred on the ship; a range of 3000 covers 6000 by 6000 world units.
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - sensorRangeVisual), (int)(PLAYER.currentShip.position.Y - sensorRangeVisual), (int)sensorRangeVisual * 2, (int)sensorRangeVisual * 2);
                // depthRT is sampled through the sensor technique: the visual sensor range is
                // drawn at four times sensorPer, and the scan range below at 0.4 times.
                batch.Draw(depthRT, sensorReach, null, Color.White * (sensorPer) * 4f * uiAlphaPhase, 0, Vector2.Zero, SpriteEffects.None, 0f);

                // sensorReach is reused for the scan-range square, so after this block it holds
                // the scan range rather than the visual range.
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - PLAYER.currentShip.scanRange), (int)(PLAYER.currentShip.position.Y - PLAYER.currentShip.scanRange), (int)PLAYER.currentShip.scanRange * 2, (int)PLAYER.currentShip.scanRange * 2);
                batch.Draw(depthRT, sensorReach, null, Color.White * (sensorPer) * 0.4f * uiAlphaPhase, 0, Vector2.Zero, SpriteEffects.None, 0f);

                batch.End();

                #endregion
            }
            
            // Guide lines for missiles and auto-turn are drawn in world space with culling off,
            // through the lineWorld technique.
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicLineWorld;

            lineBatch.Begin(SCREEN_MANAGER.spriteBasic);

            foreach(Missile m in PLAYER.currentSession.allMissiles)
            {
                // A missile line needs the player's grid, showsGUI, a positive phaseGUI and a
                // controller, and runs from the missile to its destination at width 5.
                if(m.grid == grid && m.showsGUI && m.phaseGUI > 0 && m.controller != null)
                {
                    if(m.showsGUI)
                        lineBatch.DrawSegment(m.position, m.destination, m.colorGUI, 5);
                }
            }

            // The turn guide shows while auto-turn is on or the ship is aimed, and only with
            // CONFIG.smartTurning; it runs from the ship along turnVector.
            if (autoTurn || PLAYER.currentShip.aimed)
            {
                if (CONFIG.smartTurning)
                    lineBatch.DrawSegment(PLAYER.currentShip.position, PLAYER.currentShip.position + turnVector, autoTurnOpacity * uiAlphaPhase, 3f);
            }

            lineBatch.End();

            // The masked-bar technique with FrontToBack sorting renders the corpse status bars
            // over the corpses drawn earlier.
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicMaskedBar;

            batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

            foreach(Crew c in PLAYER.currentSession.corpses)
            {
                c.drawExternalNeutralBars(batch, constantScale);
            }

            batch.End();

            //blurs

            if (PLAYER.currentSession.paused || overlayColor.A != 0)
            {
                SCREEN_MANAGER.postProcessing.DrawOverlayBlur(lightRT, diffuseRT);
            }

            // Main post-processing consumes lightRT and shieldsRT after every world pass above has
            // drawn.
            SCREEN_MANAGER.postProcessing.Draw(lightRT, shieldsRT, null);

            // The world GUI draws below receive no batch, so culling, depth and blending are fixed
            // on the device first.
            SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
            SCREEN_MANAGER.Device.DepthStencilState = DepthStencilState.None;
            SCREEN_MANAGER.Device.BlendState = BlendState.AlphaBlend;

            // The loop is bounded by hotBar.Length, yet only indices that also exist in the
            // console's systems array, with a non-null entry, draw anything.
            for (int i = 0; i < hotBar.Length; i++)
            {
                if (PLAYER.currentConsole != null)
                    if (PLAYER.currentConsole.systems != null)
                    {
                        if (i < PLAYER.currentConsole.systems.Length)
                        {
                            if (PLAYER.currentConsole.systems[i] != null)
                            {
                                PLAYER.currentConsole.systems[i].WorldGuiDraw();
                            }
                        }
                    }
            }

            // complexWorldGui is emptied after drawing, so an entry must be added again every
            // frame to stay on screen; staticComplexWorldGui is not cleared here.
            for(int cG = 0; cG < complexWorldGui.Count; cG++)
            {
                if (complexWorldGui[cG] != null)
                {
                    complexWorldGui[cG].Draw();
                }
            }

            complexWorldGui.Clear();

            for (int cG = 0; cG < staticComplexWorldGui.Count; cG++)
            {
                if (staticComplexWorldGui[cG] != null)
                {
                    staticComplexWorldGui[cG].Draw();
                }
            }

            // The light bag is reset once per frame, after the gateway bid made at the top and the
            // post-processing that followed it.
            LIGHTBAG.reset();

            //special icons
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;

            // Turret status, strafe arrows, lead marker, cargo, debug rings, all world icons and
            // chat share this one Deferred batch, which closes only after CHAT_MANAGER.Draw.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            // This branch reads PLAYER.currentConsole without a null check, so it relies on a
            // console being set whenever uiAlphaPhase is positive.
            if (uiAlphaPhase > 0)
            {
                if (PLAYER.currentConsole.turrets != null)
                {
                    foreach (Turret t in PLAYER.currentConsole.turrets)
                    {
                        if (t != null)
                            if (t.visible)
                            {
                                // The energy bar is shown when the turret uses no ammo or can
                                // afford a shot. Its width is 12 times energy over maxEnergy, so
                                // 30 of 40 energy gives 9 pixels.
                                if (!t.useAmmo || t.energy >= t.shotCost)
                                {
                                    // turretBarColor and turretBarSource are shared fields,
                                    // mutated for each turret just before it is drawn.
                                    turretBarColor.A = uiAlpha.A;
                                    turretBarSource.Width = (int)(12f * (t.energy / t.maxEnergy));
                                    //draw turret components
                                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Sieve12], t.position, null, uiAlpha, 0, turretStatusOrigin, 1f, SpriteEffects.None, 1f);
                                    batch.Draw(SCREEN_MANAGER.white, t.position, turretBarSource, turretBarColor, 0, turretBarOrigin, 1f, SpriteEffects.None, 1f);
                                    // The magazine marker appears only for ammo turrets whose
                                    // energyReports list is not empty.
                                    if (t.useAmmo && t.energyReports.Count > 0)
                                    {
                                        batch.Draw(SCREEN_MANAGER.white, t.position, turretMagSource, turretBarColor, 0, turretMagOrigin, 1f, SpriteEffects.None, 1f);
                                    }
                                }
                                else if (t.useAmmo)
                                {
                                    turretBarColorReload.A = uiAlpha.A;
                                    // While reloading, the same bar shows progress instead: 12
                                    // times reloadTimer over reloadDuration, so 1.5 of 3 seconds
                                    // gives 6 pixels, drawn in the reload colour.
                                    turretBarSource.Width = (int)(12f * (t.reloadTimer / t.reloadDuration));
                                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Sieve12], t.position, null, uiAlpha, 0, turretStatusOrigin, 1f, SpriteEffects.None, 1f);
                                    batch.Draw(SCREEN_MANAGER.white, t.position, turretBarSource, turretBarColorReload, 0, turretBarOrigin, 1f, SpriteEffects.None, 1f);
                                    if (t.energyReports.Count > 0)
                                    {
                                        batch.Draw(SCREEN_MANAGER.white, t.position, turretMagSource, turretBarColor, 0, turretMagOrigin, 1f, SpriteEffects.None, 1f);
                                    }
                                }
                            }
                    }
                }

                if (PLAYER.currentShip != null)
                {
                    // Each strafe arrow's origin is shifted sideways by half the ship texture's
                    // width divided by constantScale, offsetting for the draw scale of
                    // constantScale times 0.75. The left arrow is the same art flipped, and each
                    // arrow's alpha comes from its strafe opacity.
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.RightArrow], PLAYER.currentShip.position, null, new Color(1f, 1f, 1f, opacityStrafeRight), PLAYER.currentShip.rotationAngle, new Vector2(-PLAYER.currentShip.top.Width * (1.0f / constantScale) / 2f + 0.0f, 20.0f), constantScale * 0.75f, SpriteEffects.None, 1f);

                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.RightArrow], PLAYER.currentShip.position, null, new Color(1f, 1f, 1f, opacityStrafeLeft), PLAYER.currentShip.rotationAngle, new Vector2(PLAYER.currentShip.top.Width * (1.0f / constantScale) / 2f + 20.0f, 20.0f), constantScale * 0.75f, SpriteEffects.FlipHorizontally, 1f);
                }

                // The lead marker needs a locked target on the session's grid. It is drawn at
                // currentLead and rotated to the target's heading, with Atan2(y, x) of the
                // normalised velocity, so (0, 5) gives pi/2.
                if (PLAYER.currentConsole.targetLocked && PLAYER.currentConsole.target != null && PLAYER.currentConsole.target.grid == PLAYER.currentSession.grid)
                {
                    if (PLAYER.currentShip != null)
                    {
                        Vector2 dir = Vector2.Normalize(PLAYER.currentConsole.target.velocity);
                        float rotOff = (float)Math.Atan2(dir.Y, dir.X);

                        batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.DroneIcon], currentLead, null, uiAlpha, rotOff, leadOrigin, constantScale * 0.6f, SpriteEffects.None, 0);
                    }
                }
            }
            // Cargo icons ignore the uiAlphaPhase gate above, but they fade with it through the
            // colour multiplier.
            foreach (var i in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Bounty], i.position, null, Color.White * uiAlphaPhase, 0, UNavigation.cargoOffset, constantScale / 2f, SpriteEffects.None, 0.3f);
            }
            // The terrain rings scale as radius / 64, so radius 640 draws at scale 10. Nav areas
            // use fixed scales: 25/16 (1.5625) for Main areas and 12.5/16 (0.78125) for every
            // other type.
            if (CONFIG.debugCollisionAvoidance && CONFIG.debugAI_DrawNavAreas)
            {
                Color areaColor = new Color(255, 255, 255, 140);
                Color navColor = new Color(20, 255, 20, 200);
                Color navColorFuzzy = new Color(20, 255, 250, 180);
                
                foreach (var terrain in rocks)
                {
                    batch.Draw(SCREEN_MANAGER.ring, terrain.position, null, areaColor, 0, SCREEN_MANAGER.ringOrigin, terrain.radius/64f, SpriteEffects.None, .9f);
                }

                if (PLAYER.currentSession != null)
                {
                    CoOpSpRpG.Gameplay_Management.NavigationManager navManager = PLAYER.currentSession.NavManager;
                    if (navManager.NavAreas != null && navManager.AreNavAreasReady)
                    {
                        foreach (CoOpSpRpG.Gameplay_Management.NavArea navArea in navManager.NavAreas)
                        {
                            if (navArea.Type == CoOpSpRpG.Gameplay_Management.NavArea.AreaType.Main)
                            {
                                batch.Draw(SCREEN_MANAGER.ring, navArea.Position, null, navColor, 0, SCREEN_MANAGER.ringOrigin, 25 / 16f, SpriteEffects.None, .9f);
                            }
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.ring, navArea.Position, null, navColorFuzzy, 0, SCREEN_MANAGER.ringOrigin, 12.5f / 16f, SpriteEffects.None, .9f);
                            }
                        }
                    }
                }
            }
            // World icons show while the sensor overlay is active or the camera is above Z 4000.
            if (sensorPer > 0 || cameraPos.Z > 4000)
            {
                #region Ships Icons
                foreach (Ship s in PLAYER.currentSession.allShips.Values)
                {
                    // Ship icons need the player's grid, an icon and a visible bounding box;
                    // detection by the player's ship is always required, with no debug override as
                    // in the distortion pass.
                    if (s.grid == grid && s.icon != null && s.bBox.Intersects(PLAYER.viewableArea))
                    {
                        if (PLAYER.currentShip.canDetect(s))
                            batch.Draw(s.icon, s.position, s.iconSource, s.iconColor * uiAlphaPhase, s.rotationAngle, s.iconOrigin, constantScale, SpriteEffects.None, 0.3f);
                    }
                }

                #endregion
                #region Deposit Icons
                // Every deposit gets an icon, with no view or grid culling, using a fixed 32 by 32
                // origin at three quarters of constantScale.
                foreach (DepositeBasic d in PLAYER.currentSession.deposits)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[225], d.position, d.iconSource, d.iconColor * uiAlphaPhase, 0, new Vector2(32f, 32f), constantScale * 0.75f, SpriteEffects.None, 0.3f);
                }
                #endregion

                #region Scenario Objective Pointers
                //Red Star
                if (PLAYER.currentSession.GetType() != typeof(BattleSessionSC) && SCREEN_MANAGER.questJournal != null && SCREEN_MANAGER.questJournal.ScrollCanvas.elementList != null)
                {
                    for (int q = 0; q < SCREEN_MANAGER.questJournal.entriesRef.Count; q++)
                    {
                        if (SCREEN_MANAGER.questJournal.entriesRef[q].quest.tracked && SCREEN_MANAGER.questJournal.entriesRef[q].quest.targets != null)
                        {
                            for (int t = 0; t < SCREEN_MANAGER.questJournal.entriesRef[q].quest.targets.Count; t++)
                            {
                                // Quest targets are keys into allShips, and targets not present in
                                // the current session are skipped.
                                if (PLAYER.currentSession.allShips.ContainsKey(SCREEN_MANAGER.questJournal.entriesRef[q].quest.targets[t]))
                                {
                                    Vector2 loc = PLAYER.currentSession.allShips[SCREEN_MANAGER.questJournal.entriesRef[q].quest.targets[t]].position;
                                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.RedStar], loc, null, CONFIG.iconMpPlayer * uiAlphaPhase, 0, questShipOrigin, constantScale, SpriteEffects.None, 1f);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Rocks, Stations and Homebase Icons

                // A question mark marks a visible rock lying in a band around the ship: farther
                // than the console's viewRange and nearer than scanRange. With 2000 and 5000, a
                // rock at 3000 is marked and one at 1500 is not.
                Vector2 iconQOffset = new Vector2(16, 16);
                foreach (SpaceTerrain rock in rocks)
                {
                    if (uiAlphaPhase > 0 && rock.bBox.Intersects(PLAYER.viewableArea) && Vector2.Distance(rock.position, PLAYER.currentShip.position) > PLAYER.currentConsole.viewRange && Vector2.Distance(rock.position, PLAYER.currentShip.position) < PLAYER.currentShip.scanRange)
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Qmark], rock.position, null, uiAlpha, 0, iconQOffset, constantScale * 0.5f, SpriteEffects.None, 0.3f);
                    }
                }
                // Up to eight neighbour sessions are checked; a neighbour contributes only when
                // the view overlaps its neighborCollides rectangle.
                for (int i = 0; i < 8; i++)
                {
                    if (PLAYER.currentSession.neighbors[i] != null && PLAYER.viewableArea.Intersects(BattleSession.neighborCollides[i]))
                    {
                        BattleSession bs = PLAYER.currentSession.neighbors[i];
                        Rectangle virtualView = PLAYER.viewableArea;
                        Vector2 dir = BattleSession.neighborOffsets[i];
                        // The view rectangle is shifted by the neighbour's offset into that
                        // session's coordinates. With offset (100000, 0), view X 95000 becomes
                        // -5000 there, and a rock found at -4000 is drawn back at 96000.
                        virtualView.X -= (int)dir.X;
                        virtualView.Y -= (int)dir.Y;

                        // The rocks field receives this query's result and is then iterated; its
                        // positions are moved back into local space by adding dir.
                        bs.terrain.GetItems(virtualView, ref rocks);

                        foreach (SpaceTerrain rock in rocks)
                        {
                            Vector2 vRock = rock.position + dir;
                            // Neighbour rocks need only be within scanRange; the viewRange lower
                            // bound used for local rocks is not applied here.
                            if (Vector2.Distance(vRock, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Qmark], vRock, null, uiAlpha, 0, iconQOffset, constantScale * 0.5f, SpriteEffects.None, 0.3f);
                            }
                        }
                    }
                }

                foreach (Station station in PLAYER.currentSession.stations)
                {
                    if (station.bBox.Intersects(PLAYER.viewableArea))
                    {
                        // The home base icon depends only on the station being in view, not on
                        // grid or distance; other stations need the player's grid and scanRange.
                        if (PLAYER.currentGame != null && station.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.HomeBase], station.position, null, Color.White, 0, UNavigation.iconHomeffset, constantScale, SpriteEffects.None, 0.3f);
                        }
                        else if (station.grid == grid && station.bBox.Intersects(PLAYER.viewableArea) && Vector2.Distance(station.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.Industrial1], station.position, null, Color.White, 0, UNavigation.icon2Offset, constantScale * 0.5f, SpriteEffects.None, 0.3f);
                        }
                    }
                }
                #endregion

                #region remote ship position signals
                // Remote ship signals reuse the home-base art tinted light green and are drawn
                // only for the session's grid.
                if (PLAYER.greenArrows.Count > 0)
                {
                    foreach (GreenArrow g in PLAYER.greenArrows.Values)
                    {
                        if (g.grid == PLAYER.currentSession.grid)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.HomeBase], g.position, null, Color.LightGreen, 0, UNavigation.iconHomeffset, constantScale, SpriteEffects.None, 0.3f);
                        }
                    }
                }

                #endregion
            }

            // Chat is drawn inside the icon batch before End, so it shares that batch's pixel
            // technique and blend settings.
            CHAT_MANAGER.Draw(batch);
            batch.End();


            //GUI Stuff - Non-filtered bilinear sampler, premultiplied alpha
            if (uiAlphaPhase > 0)
            {
                // Screen-space UI uses point sampling and FrontToBack sorting, and is skipped
                // entirely while uiAlphaPhase is 0.
                batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

                //vector
                if (leftClickDown & PLAYER.currentShip.boostStage == 2 & CONFIG.arrowDragging)
                {
                    // The drag arrow needs all three conditions; with & every operand is
                    // evaluated. It is drawn with the gradient technique, wrap sampling, a
                    // gradientCorrection of (velVectorLength, arrow height) and depthRT as
                    // maskTex.
                    SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicGradient;
                    SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
                    SCREEN_MANAGER.spriteBasic.Parameters["gradientCorrection"].SetValue(new Vector2(velVectorLength, SCREEN_MANAGER.GameArt[(int)GraphicID.ShipRotationArrow].Height));
                    SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(depthRT);

                    Vector2 mouseArrow = shipScreenPos + Vector2.Normalize(shipMouseDir) * velVectorLength;
                    // Atan2 receives X before Y, so rot is shipMouseDir's angle measured from the
                    // +Y axis and is applied negated. The arrowhead sits velVectorLength pixels
                    // from the ship along that direction.
                    float rot = (float)Math.Atan2(shipMouseDir.X, shipMouseDir.Y);

                    Rectangle velocityArrowSource = new Rectangle(0, 0, 31, (int)velVectorLength);
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.ShipRotationArrow], shipScreenPos, velocityArrowSource, new Color(1f, 1f, 1f, 0.55f * OpacityMouseVector), -rot, new Vector2(16f, 0f), 1f, SpriteEffects.None, 0.9f);
                    SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
                    batch.Draw(SCREEN_MANAGER.GameArt[(int)GraphicID.DrRed2], mouseArrow, null, new Color(1f, 1f, 1f, 0.55f * OpacityMouseVector), -rot, new Vector2(26f, 0f), 1f, SpriteEffects.None, 1f);
                }
                else
                {
                    // Without the drag arrow the screen technique is set directly. The full-screen
                    // fog tint is then drawn in this batch before the UI.
                    SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
                }
                //fog

                batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor);

                // Point clamp is restored after the arrow path may have switched the device to
                // wrap sampling.
                SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;

                drawUI(batch);

                // drawGraphs runs after this End, so it receives the batch already ended.
                batch.End();
                //graphs
                drawGraphs(batch);
            }
            //mouse
            if (!CONFIG.hardwareCursor && !radialState)
            {
                // The software cursor is drawn only when the hardware cursor is off and the radial
                // state is not active.
                batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);

                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

                batch.Draw(SCREEN_MANAGER.AnimSheets[(byte)AnimationsSheetID.BlueRing], mouse - mouseOrigin, mouseSource, Color.White);
                if (mouseBAlpha > 0)
                {
                    // The bracket pulse adds 0 to 0.3 to mouseBAlpha, because (sin(5t)/2 + 0.5)
                    // spans 0 to 1 and is scaled by 0.3.
                    float phase = ((float)Math.Sin(MouseBTimer*5) / 2f + 0.5f) * 0.3f;
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(byte)AnimationsSheetID.BracketPixel9], mouse - mouseBOffset, Color.White * (mouseBAlpha + phase));
                }

                if (mouseMAlpha > 0)
                {
                    // The missile cursor shows the launcher icon and the readyLaunchers count,
                    // both faded by mouseMAlpha.
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(byte)AnimationsSheetID.MissileIcon], mouse + mouseMOffset, Color.White * mouseMAlpha);
                    batch.DrawString(SCREEN_MANAGER.FF10, readyLaunchers.ToString(), mouse + mouseMSOffset, CONFIG.textBrightColor * mouseMAlpha);
                }

                batch.End();
            }
            if (CONFIG.debugCollisionAvoidance)
            {
                // The session is cast to the three types in turn, and a later match overrides an
                // earlier one; any other session type draws no collision debug.
                BattleSessionTA bsDebugTA = (PLAYER.currentSession as BattleSessionTA);
                BattleSessionSP bsDebugSP = (PLAYER.currentSession as BattleSessionSP);
                BattleSessionSA bsDebugSA = (PLAYER.currentSession as BattleSessionSA);

                BattleSession bs = null;
                if (bsDebugTA != null)
                    bs = bsDebugTA;
                if (bsDebugSP != null)
                    bs = bsDebugSP;
                if (bsDebugSA != null)
                    bs = bsDebugSA;

                if (bs != null)
                {
                    SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
                    SCREEN_MANAGER.Device.BlendState = BlendState.NonPremultiplied;
                    SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicLineWorld;

                    lineBatch.Begin(SCREEN_MANAGER.spriteBasic);
                    if (CONFIG.debugAI_DrawNavSections)
                    {
                        for (int i = 0; i < bs.NavManager.NavSectionCount; i++)
                        {
                            for (int j = 0; j < bs.NavManager.NavSectionCount; j++)
                            {
                                // Sections are indexed i + j * count. Each ready section gets its
                                // outline at width 2 and both diagonals at width 5, with corners
                                // taken from the helper at offsets (0, 0) and (1, 1).
                                if (bs.NavManager.IsNavSectionReady(i + j * bs.NavManager.NavSectionCount))
                                {
                                    Vector2 sectionMin = CoOpSpRpG.Gameplay_Management.NavigationManager.GetNavAreaLocationForNavSection(i, j, 0, 0, bs.NavManager.NavSectionCount, 2);
                                    Vector2 sectionMax = CoOpSpRpG.Gameplay_Management.NavigationManager.GetNavAreaLocationForNavSection(i, j, 1, 1, bs.NavManager.NavSectionCount, 2);

                                    lineBatch.DrawSegment(sectionMin, new Vector2(sectionMax.X, sectionMin.Y), Color.GreenYellow, 2f);
                                    lineBatch.DrawSegment(new Vector2(sectionMax.X, sectionMin.Y), sectionMax, Color.GreenYellow, 2f);
                                    lineBatch.DrawSegment(sectionMax, new Vector2(sectionMin.X, sectionMax.Y), Color.GreenYellow, 2f);
                                    lineBatch.DrawSegment(new Vector2(sectionMin.X, sectionMax.Y), sectionMin, Color.GreenYellow, 2f);

                                    lineBatch.DrawSegment(sectionMin, sectionMax, Color.GreenYellow, 5f);
                                    lineBatch.DrawSegment(new Vector2(sectionMin.X, sectionMax.Y), new Vector2(sectionMax.X, sectionMin.Y), Color.GreenYellow, 5f);
                                }
                            }
                        }
                    }

                    foreach (ulong key in bs.allShips.Keys)
                    {
                        Ship ship = bs.allShips[key];
                        if (CONFIG.debugShips_DrawVelocities)
                        {
                            // The cyan line is navRadius long along +X and shows the radius; blue
                            // shows velocity, and magenta shows desiredStrafingDir scaled by
                            // navRadius.
                            lineBatch.DrawSegment(ship.position, ship.position + new Vector2(ship.navRadius, 0), Color.Cyan, 8f);
                            lineBatch.DrawSegment(ship.position, ship.position + ship.velocity, Color.Blue, 5f);
                            lineBatch.DrawSegment(ship.position, ship.position + ship.desiredStrafingDir * ship.navRadius, Color.Magenta, 5f);
                        }
                        if (CONFIG.debugAI_DrawAvoidance)
                        {
                            foreach (var nearby in ship.NearbyObstacles)
                            {
                                Vector2 positionObstacle = nearby.Position;
                                var avoidance = UTILITIES.GetAvoidanceStrength(ref ship.position, 10, ref positionObstacle, nearby.Radius);
                                // Colour shifts from green to red as avoidance rises. For
                                // avoidance 0.5 the colour is (0.5, 0.5, 0) with alpha 0.65.
                                Color colorAvoidance = new Color(avoidance, (1 - avoidance), 0, (avoidance / 2) + .4f);
                                lineBatch.DrawSegment(nearby.Position, ship.position, colorAvoidance, 4);
                            }
                        }
                        // Inside this namespace, Console resolves to the game's own console type
                        // ahead of System.Console brought in by the using directive.
                        Console consolePilot;
                        if (ship.consoles.ContainsKey((byte)ConsoleType.navigation))
                        {
                            consolePilot = ship.consoles[(byte)ConsoleType.navigation];
                            if (consolePilot != null)
                                if (consolePilot.crew != null)
                                {
                                    if (consolePilot.crew.conThoughts != null)
                                    {
                                        ConsoleThought conThoughts = consolePilot.crew.conThoughts;
                                        if (CONFIG.debugAI_DrawPathfinding && conThoughts.navigationPath != null && conThoughts.navigationPath.Path != null && conThoughts.navigationPath.Path.Length >= 2)
                                        {
                                            Vector2 lastItem = conThoughts.navigationPath.Path[0];
                                            for (int i = 1; i < conThoughts.navigationPath.Path.Length; i++)
                                            {
                                                // progress is i over the path length. For a 5-point
                                                // path, segment 1 gets progress 0.2, colour (120,
                                                // 145, 180) and width 4.6; segment 4 gets 0.8,
                                                // colour (180, 205, 120) and width 6.4.
                                                float progress = (float)i / conThoughts.navigationPath.Path.Length;
                                                lineBatch.DrawSegment(lastItem, conThoughts.navigationPath.Path[i], new Color((byte)(100 + 100 * progress), (byte)(125 + 100 * progress), (byte)(200 - 100 * progress)), 4f + progress * 3);
                                                // A yellow line links the ship to its next path
                                                // point; index 0 is handled during the first
                                                // segment. A nextPathTarget outside the path draws
                                                // no yellow line.
                                                if (conThoughts.nextPathTarget == 0 && i == 1)
                                                {
                                                    lineBatch.DrawSegment(ship.position, conThoughts.navigationPath.Path[0], Color.Yellow, 6);
                                                }
                                                else if (conThoughts.nextPathTarget == i)
                                                {
                                                    lineBatch.DrawSegment(ship.position, conThoughts.navigationPath.Path[i], Color.Yellow, 6);
                                                }
                                                lastItem = conThoughts.navigationPath.Path[i];
                                            }
                                        }
                                        if (CONFIG.debugAI_DrawAim)
                                            if (conThoughts.aimingBehavior != null)
                                            {
                                                // The red line runs from the ship to the point its
                                                // aiming behaviour reports.
                                                lineBatch.DrawSegment(ship.position, conThoughts.aimingBehavior.GetAimLoc(), Color.Red, 3);
                                            }
                                    }
                                }
                        }
                    }
                    lineBatch.End();
                }
            }
            //tooltips - Non-filtered bilinear sampler, blendAlpha
            if (displayToolOver)
            {
                // While a tooltip is shown, the whole screen is dimmed with black at alpha 128
                // before the tooltip itself.
                batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, null, null);
                batch.Draw(SCREEN_MANAGER.white, screenRect, new Color(0, 0, 0, 128));
                if (tooltipDrawIndex > -1)
                {
                    // Tooltips are authored for a 1920-wide screen, so a 1280-wide viewport scales
                    // them by about 0.667; an index of -1 draws only the dim layer.
                    float scale = (float)SCREEN_MANAGER.Device.Viewport.Width / 1920.0f;
                    batch.Draw(tooltipArray[tooltipDrawIndex].info, tooltipArray[tooltipDrawIndex].position, null, Color.White, 0, tooltipArray[tooltipDrawIndex].origin, scale, SpriteEffects.None, 1f);
                }
                batch.End();
            }

            // && binds tighter than ||, so this reads as (paused and not suppressed) or unfocused.
            if (PLAYER.currentSession.paused && !overlayBlurSupress || PLAYER.unfocus)
            {
                if (overlayColor.A < 243)
                {
                    // Each frame the fade-in adds turretBarWidth to the byte alpha; once it
                    // reaches 243 it snaps to 255, so a step of up to 12 cannot pass 255 (242 + 12
                    // = 254).
                    overlayColor.A += turretBarWidth;
                }
                else
                {
                    overlayColor.A = 255;
                }

                batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);

                // diffuseRT is laid over the finished frame with overlayColor, giving the paused
                // or unfocused look.
                batch.Draw(diffuseRT, Vector2.Zero, overlayColor);

                batch.End();
            }
            else
            {
                if (overlayColor.A != 0)
                {
                    if (overlayColor.A > 10)
                    {
                        // Fading out removes 10 per frame and clamps the last step to 0: from 255
                        // it takes 26 frames, ending 5, then 0. The overlay keeps drawing until
                        // alpha reaches 0.
                        overlayColor.A -= 10;
                    }
                    else
                    {
                        overlayColor.A = 0;
                    }
                    batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);

                    batch.Draw(diffuseRT, Vector2.Zero, overlayColor);

                    batch.End();
                }
            }

            // The base screen draw runs last, over everything this method rendered.
            base.Draw(gameTime, batch);
        }
    }
}
