/*
 * Renders one frame's world objects in three passes, each to its own render targets. The first
 * pass writes to four targets at once: depth, diffuse, normal and emission. It draws cargo pods,
 * ore, stations, ships, the stations, cargo and ships of neighbouring sessions, terrain, missiles
 * and particles. The second pass draws ship shields into shieldsRT, and the third draws dust
 * clouds into cloudsRT. All draws in the first pass share SCREEN_MANAGER.baseMat, and each
 * object's textures, rotation, order and size are written into its parameters just before its Draw
 * call. As a side effect, the method rebuilds seenByPlayer for the current session's ore, stations
 * and ships.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3 : Screen
    {
        #region draw groove
        #region bumpy-drawing
        /// <summary>
        /// Reads PLAYER.currentSession, currentShip, currentConsole and the grid field, so all of
        /// them must be set before the call. When it returns, cloudsRT is still bound, the device
        /// blend state is Additive and sampler 1 is LinearWrap, so any later pass has to set its
        /// own target and states.
        /// </summary>
        void drawBumpyStuff(SpriteBatch batch)
        {
            #region bumpy-2dobjects

            // With four targets bound, each shader output goes to the matching target in this
            // order, and the Clear below resets all four to backgroundClear.
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            // quadBatch2 is begun with only an effect, so the device blend state is set here
            // directly to make the cargo pods draw opaque.
            SCREEN_MANAGER.Device.BlendState = BlendState.Opaque;
            
            // The technique has to be chosen before quadBatch2.Begin takes the effect. Every pod
            // in the session is drawn, with no grid, viewport or distance test.
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["CargoPod"];
            quadBatch2.Begin(SCREEN_MANAGER.baseMat);
            Vector3 temp;
            foreach (CargoPod cp in PLAYER.currentSession.cargo)
            {
                temp = new Vector3(cp.position, 0);
                quadBatch2.DrawPoint(SCREEN_MANAGER.GameArt[196], temp, Color.White, cp.rotationAngle, (float)cp.type);
            }
            quadBatch2.End();

            // This Begin opens one sprite batch that stays open through ore, stations, ships,
            // neighbours, terrain, missiles and particles, until the End before the shield pass.
            // Immediate mode sends each draw out with the parameter values set just before it.
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            // DamageTexture is set once and stays bound for every later draw in this batch.
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Ore"];
            foreach (OreRock o in PLAYER.currentSession.ore)
            {
                // The flag is cleared before any filter runs, so a rock that is skipped because it
                // is off-grid, has no bump map, is off-screen or is out of range ends the frame as
                // not seen.
                o.seenByPlayer = false;

                // Rocks are culled by grid, by a missing normal map and by the viewable rectangle,
                // in that order.
                if (o.grid != grid || o.bump == null || !o.bBox.Intersects(PLAYER.viewableArea))
                    continue;

                // Range is measured from the player's ship, not from the camera. For example, with
                // viewRange 1000, a rock 1200 away that is inside the viewable rectangle is
                // skipped and stays unseen unless debugMode is on.
                if (Vector2.Distance(o.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange|| PLAYER.debugMode) //From the location of your ship
                {
                    o.seenByPlayer = true;
                    // Only the rock that targetBox currently targets gets scanerPhase 1.0; every
                    // other rock gets 0.0, so no scan effect is left over from an earlier draw.
                    if (o == this.targetBox.target)
                        SCREEN_MANAGER.baseMat.Parameters["scanerPhase"].SetValue(1.0f);
                    else
                        SCREEN_MANAGER.baseMat.Parameters["scanerPhase"].SetValue(0.0f);

                    SCREEN_MANAGER.baseMat.Parameters["scanPointY"].SetValue(targetBox.scanLinePosY);

                    // The lighting textures go into four effect parameters, while o.top is passed
                    // to Draw as the sprite texture itself.
                    SCREEN_MANAGER.baseBot.SetValue(o.bot);
                    SCREEN_MANAGER.baseNorm.SetValue(o.bump);
                    SCREEN_MANAGER.baseSpec.SetValue(o.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(o.emit);

                    SCREEN_MANAGER.baseRotation.SetValue(o.rotationAngle);

                    // Each rock writes its own id and the pixel size of its bot texture, so these
                    // values stay set for whatever is drawn next until something overwrites them.
                    SCREEN_MANAGER.baseOrder.SetValue(o.id);
                    SCREEN_MANAGER.baseSize.SetValue(new Vector2((float)o.bot.Width, (float)o.bot.Height));

                    // Ore is drawn at layer depth 0.0 while stations, ships and terrain use 1.0;
                    // in Immediate mode sprites are drawn in call order.
                    batch.Draw(o.top, o.position, null, Color.White, o.rotationAngle, o.artOrigin, 1.0f, SpriteEffects.None, 0.0f);
                }

            }


            // Stations, ships, neighbours and terrain are all drawn with the Solid technique.
            // baseOrder is reset to 1 because stations do not set their own, and the last ore
            // rock's id would otherwise carry over.
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];
            SCREEN_MANAGER.baseOrder.SetValue(1);
            // modVal is not touched by the station or ship code; it is reset and used as the
            // terrain draw counter further down.
            int modVal = 0;
            foreach (Station s in PLAYER.currentSession.stations)
            {
                // Stations follow the same rule as ore: clear the flag first, then set it only
                // when the station passes the grid, bump, viewport and range tests.
                s.seenByPlayer = false;

                if (s.grid != grid || s.bump == null || !s.bBox.Intersects(PLAYER.viewableArea))
                    continue;

                if (Vector2.Distance(s.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode) //From the location of your ship
                {
                    s.seenByPlayer = true;
                    SCREEN_MANAGER.baseBot.SetValue(s.bot);
                    SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                    SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(s.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);

                    batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);


                    // Turrets are drawn after the hull, so they end up in call order on top of it.
                    // Each turret overwrites the hull's texture parameters, and the next station
                    // sets its own again before its Draw.
                    if (s.turrets != null)
                    {
                        foreach (Turret t in s.turrets)
                        {
                            if (t != null && t.visible && t.art != null)
                            {
                                SCREEN_MANAGER.baseBot.SetValue(t.art);
                                SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                            }
                        }
                    }
                }
            }

             
            // Ships are filtered by grid and bump map. Entries whose runtime type is exactly
            // OreRock are skipped because ore is drawn from the ore list above; the exact type
            // comparison would still let a subclass of OreRock through.
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid != grid || s.bump == null || s.GetType() == typeof(OreRock))
                    continue;

                // In the normal state a ship must be detectable by the player's ship unless
                // debugMode is on. In the visible state it is drawn regardless of detection. Any
                // other state neither draws the ship nor changes its seenByPlayer.
                switch (s.visibility)
                {
                    #region normal
                    case VisibilityState.normal:
                        {
                            // Undetected or off-screen normal-state ships are left with the flag
                            // cleared, and the break only leaves the switch case.
                            s.seenByPlayer = false;
                            if (!s.bBox.Intersects(PLAYER.viewableArea) || (!PLAYER.currentShip.canDetect(s) && !PLAYER.debugMode))
                                break;
                            s.seenByPlayer = true;
                            SCREEN_MANAGER.baseBot.SetValue(s.bot);
                            SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(s.emit);

                            // cloakValue is the inverse of the ship's opticalCloak; for example,
                            // opticalCloak 0.25 writes 0.75. Every ship drawn here sets it, so no
                            // ship inherits the previous ship's value.
                            SCREEN_MANAGER.cloakValue.SetValue(1.0f - s.opticalCloak);

                            SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                            SCREEN_MANAGER.baseOrder.SetValue(s.id);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2((float)s.bot.Width, (float)s.bot.Height));

                            batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);



                            // The turret pass is the same as for stations. Turret textures replace
                            // the hull's, and the next ship rebinds its own before drawing.
                            if (s.turrets != null)
                            {
                                foreach (Turret t in s.turrets)
                                {
                                    if (t != null && t.visible && t.art != null)
                                    {
                                        SCREEN_MANAGER.baseBot.SetValue(t.art);
                                        SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                        SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                        SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                        SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                        batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                                    }
                                }
                            }
                        }


                        break;
                    #endregion

                    #region visible
                    case VisibilityState.visible:
                        {
                            // The flag is set before the viewport test, so a ship in the visible
                            // state counts as seen even when it is off-screen and not drawn.
                            s.seenByPlayer = true;
                            if (!s.bBox.Intersects(PLAYER.viewableArea))
                                break;
                            SCREEN_MANAGER.baseBot.SetValue(s.bot);
                            SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(s.emit); 
                            
                            // Visible-state ships go through the same cloak and order setup as
                            // normal ones; only the detection check and the order of the seen flag
                            // differ.
                            SCREEN_MANAGER.cloakValue.SetValue(1.0f - s.opticalCloak);
                            SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                            SCREEN_MANAGER.baseOrder.SetValue(s.id);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2((float)s.bot.Width, (float)s.bot.Height));
                            batch.Draw(s.top, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);


                            if (s.turrets != null)
                            {
                                foreach (Turret t in s.turrets)
                                {
                                    if (t != null && t.visible && t.art != null)
                                    {
                                        SCREEN_MANAGER.baseBot.SetValue(t.art);
                                        SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                        SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                        SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                        SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                        batch.Draw(t.art, t.position, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                                    }
                                }
                            }
                        }


                        break;
                    #endregion

                    default:
                        break;
                }
            }




            // Neighbour draws never set cloakValue, so they all use this 1.0.
            SCREEN_MANAGER.cloakValue.SetValue(1.0f);
            // Eight neighbour slots are checked. Empty slots are skipped, and so are slots whose
            // neighborCollides rectangle does not overlap the view.
            for(int i = 0; i < 8; i ++)
            {
                if (PLAYER.currentSession.neighbors[i] == null)
                    continue;
                if (!PLAYER.viewableArea.Intersects(BattleSession.neighborCollides[i]))
                    continue;

                BattleSession sess = PLAYER.currentSession.neighbors[i];

                // Rectangle is a struct, so this is a copy. Shifting it by the neighbour's offset
                // moves the view into that session's own coordinates for the bBox tests. For
                // example, an offset X of 10000 turns a view X of 9500 into -500. Draw positions
                // go the other way by adding context.
                Rectangle localizedViewport = PLAYER.viewableArea;
                Vector2 context = BattleSession.neighborOffsets[i];
                // The offset is cast to int before subtracting, so any fractional part of the
                // offset is dropped from the culling rectangle only.
                localizedViewport.X -= (int)context.X;
                localizedViewport.Y -= (int)context.Y;


                // Neighbour stations have no grid test and never update seenByPlayer.
                foreach (Station s in sess.stations)
                {
                    if (s.bump == null || !s.bBox.Intersects(localizedViewport))
                        continue;

                    // Adding context to the position gives current-session coordinates, so the
                    // range check against the player's ship is valid across the border.
                    if (Vector2.Distance(s.position + context, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode) //From the location of your ship
                    {
                        SCREEN_MANAGER.baseBot.SetValue(s.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(s.emit);

                        SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);

                        batch.Draw(s.top, s.position + context, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);

                        if (s.turrets != null)
                        {
                            foreach(Turret t in s.turrets)
                            {
                                if (t != null && t.visible && t.art != null)
                                {
                                    SCREEN_MANAGER.baseBot.SetValue(t.art);
                                    SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                    SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                    SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                    SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                    batch.Draw(t.art, t.position + context, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                                }
                            }
                        }
                    }
                }
                // When the flag is on, neighbour cargo pods are drawn in this batch with the Solid
                // technique and fixed art slots. The textures are bound once for all pods, pods
                // get no viewport or range test, and they are drawn at layer depth 0.6.
                if (CONFIG.fancySessionCargoDrawing)
                {
                    SCREEN_MANAGER.baseBot.SetValue(SCREEN_MANAGER.GameArt[101]);
                    SCREEN_MANAGER.baseNorm.SetValue(SCREEN_MANAGER.GameArt[103]);
                    SCREEN_MANAGER.baseSpec.SetValue(SCREEN_MANAGER.GameArt[104]);
                    SCREEN_MANAGER.baseEmit.SetValue(SCREEN_MANAGER.GameArt[102]);
                    foreach (CargoPod cp in sess.cargo)
                    {
                        SCREEN_MANAGER.baseRotation.SetValue(cp.rotationAngle);
                        batch.Draw(SCREEN_MANAGER.GameArt[101], cp.position + context, null, Color.White, cp.rotationAngle, CargoPod.origin, 1.0f, SpriteEffects.None, 0.6f);
                    }
                }


                // Neighbour ships are filtered by bump map, viewport and detection but not by
                // grid, and seenByPlayer is not changed for them.
                foreach (Ship s in sess.allShips.Values)
                {
                    if (s.bump == null)
                        continue;

                    switch (s.visibility)
                    {
                        #region Normal Visibility
                        case VisibilityState.normal:
                            // Same detection rule as for current-session ships, but tested against
                            // the shifted viewport.
                            if (!s.bBox.Intersects(localizedViewport) || (!PLAYER.currentShip.canDetect(s) && !PLAYER.debugMode))
                                break;

                            SCREEN_MANAGER.baseBot.SetValue(s.bot);
                            SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(s.emit);



                            SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                            SCREEN_MANAGER.baseOrder.SetValue(s.id);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2((float)s.bot.Width, (float)s.bot.Height));
                            batch.Draw(s.top, s.position + context, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);


                            if (s.turrets != null)
                            {
                                foreach (Turret t in s.turrets)
                                {
                                    if (t != null && t.visible && t.art != null)
                                    {
                                        SCREEN_MANAGER.baseBot.SetValue(t.art);
                                        SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                        SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                        SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                        SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                        batch.Draw(t.art, t.position + context, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                                    }
                                }
                            }

                            break;
                        #endregion

                        #region Full Visibility
                        case VisibilityState.visible:
                            // Fully visible neighbour ships need only to overlap the shifted
                            // viewport.
                            if (!s.bBox.Intersects(localizedViewport))
                                break;

                            SCREEN_MANAGER.baseBot.SetValue(s.bot);
                            SCREEN_MANAGER.baseNorm.SetValue(s.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(s.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(s.emit);


                            SCREEN_MANAGER.baseRotation.SetValue(s.rotationAngle);
                            SCREEN_MANAGER.baseOrder.SetValue(s.id);
                            SCREEN_MANAGER.baseSize.SetValue(new Vector2((float)s.bot.Width, (float)s.bot.Height));
                            batch.Draw(s.top, s.position + context, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);


                            if (s.turrets != null)
                            {
                                foreach (Turret t in s.turrets)
                                {
                                    if (t != null && t.visible && t.art != null)
                                    {
                                        SCREEN_MANAGER.baseBot.SetValue(t.art);
                                        SCREEN_MANAGER.baseNorm.SetValue(t.bump);
                                        SCREEN_MANAGER.baseSpec.SetValue(t.spec);
                                        SCREEN_MANAGER.baseEmit.SetValue(t.emit);
                                        SCREEN_MANAGER.baseRotation.SetValue(t.rotationAngle);

                                        batch.Draw(t.art, t.position + context, null, Color.White, t.rotationAngle, t.origin, 1.0f, SpriteEffects.None, 1.0f);
                                    }
                                }
                            }
                            break;
                        #endregion
                        default:
                            break;
                    }
                }
            }

            // The last ship drawn left its id in baseOrder, so it is reset to 1 before terrain.
            SCREEN_MANAGER.baseOrder.SetValue(1);
            #region terrain
            // GetItems fills the reused rocks list, passed by ref, with the terrain items that
            // overlap the view.
            PLAYER.currentSession.terrain.GetItems(PLAYER.viewableArea, ref rocks);
            modVal = 0;
            // Rocks are drawn one batch number at a time, and every pass scans the whole list.
            // With terrainBatches 3 and 50 rocks, that is 150 checks. Within a batch, the texture
            // parameters are bound from the first rock drawn and kept for the rest of that batch;
            // only the rotation changes per rock.
            for (int tcBatch = 0; tcBatch < PLAYER.currentSession.terrainBatches; tcBatch ++)
            {
                bool setTheTextures = true;
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch != tcBatch)
                        continue;
                    if (Vector2.Distance(rock.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode) //From the location of your ship
                    {
                        // setTheTextures is reset for each batch, so a batch that has no rock in
                        // range binds nothing.
                        if (setTheTextures)
                        {
                            SCREEN_MANAGER.baseBot.SetValue(rock.top);
                            SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                            SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                            SCREEN_MANAGER.baseEmit.SetValue(rock.emit);
                            setTheTextures = false;
                        }

                        SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);

                        batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1.0f, SpriteEffects.None, 1.0f);
                        // modVal counts every rock drawn in the batched passes; rocks skipped by
                        // batch or range are not counted.
                        modVal++;
                    }
                }
            }

            // The unbatched pass for rocks whose batch is -1 runs only when fewer rocks were drawn
            // than collected. For example, 10 collected and 7 drawn runs it. Here each rock binds
            // its own textures.
            if (modVal < rocks.Count)
            {
                foreach (SpaceTerrain rock in rocks)
                {
                    if (rock.batch != -1)
                        continue;
                    if (Vector2.Distance(rock.position, PLAYER.currentShip.position) <= PLAYER.currentConsole.viewRange || PLAYER.debugMode) //From the location of your ship
                    {
                        SCREEN_MANAGER.baseBot.SetValue(rock.top);
                        SCREEN_MANAGER.baseNorm.SetValue(rock.bump);
                        SCREEN_MANAGER.baseSpec.SetValue(rock.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(rock.emit);

                        SCREEN_MANAGER.baseRotation.SetValue(rock.rotationAngle);

                        batch.Draw(rock.top, rock.position, null, Color.White, rock.rotationAngle, rock.artOrigin, 1.0f, SpriteEffects.None, 1.0f);
                    }
                }
            }
            #endregion
            
            #endregion

            #region particles and missiles

            // Missiles are drawn with the SingleSheet technique and only their rotation is set, so
            // the other texture parameters keep the last terrain rock's values.
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["SingleSheet"];

            // An indexed loop over the missile list that draws only missiles on this grid with
            // drawNormal set.
            for (int i = 0; i < PLAYER.currentSession.allMissiles.Count; i++)
            {
                if (PLAYER.currentSession.allMissiles[i].grid != grid || !PLAYER.currentSession.allMissiles[i].drawNormal)
                    continue;
                SCREEN_MANAGER.baseRotation.SetValue(PLAYER.currentSession.allMissiles[i].rotationAngle);
                // The scale squashes height to a quarter of width. For example, scale 2 gives (2,
                // 0.5). Layer depth is 0.0.
                batch.Draw(PLAYER.currentSession.allMissiles[i].art, PLAYER.currentSession.allMissiles[i].position, null, Color.White, PLAYER.currentSession.allMissiles[i].rotationAngle, PLAYER.currentSession.allMissiles[i].artOrigin, new Vector2(1.0f, 0.25f) * PLAYER.currentSession.allMissiles[i].scale, SpriteEffects.None, 0.0f);
            }

            // Particles are drawn while the lighting batch is still open and the four targets are
            // still bound.
            PARTICLE.draw3DParticles();

            #endregion

            #region shield rendering
            // The lighting batch is ended before the target changes, and the shield pass opens
            // its own batch on shieldsRT.
            batch.End();
            // shieldsRT is cleared to black. In Deferred mode the sprites are queued and sent at
            // End, so the technique set after Begin still applies to all of them.
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            // Every ship on this grid that has a bump map and overlaps the view gets a shield
            // sprite from its bot texture, with no detection or visibility test.
            foreach (Ship s in PLAYER.currentSession.allShips.Values)
            {
                if (s.grid != grid || s.bump == null || !s.bBox.Intersects(PLAYER.viewableArea))
                    continue;

                batch.Draw(s.bot, s.position, null, Color.White, s.rotationAngle, s.artOrigin, 1.0f, SpriteEffects.None, 1.0f);

                
            }

            batch.End();
            #endregion

            #region cloud rendering pass

            // The cloud effect needs the camera projection, the view matrix and the viewport size
            // in pixels.
            SCREEN_MANAGER.environmentEffect_projection.SetValue(project);
            SCREEN_MANAGER.environmentEffect_view.SetValue(view);
            SCREEN_MANAGER.environmentEffect_viewport.SetValue(new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height));
            SCREEN_MANAGER.Device.SetRenderTarget(cloudsRT);
            SCREEN_MANAGER.environmentEffect.CurrentTechnique = SCREEN_MANAGER.environmentEffect.Techniques["dustSimple"];

            quadBatch2.Begin(SCREEN_MANAGER.environmentEffect);
            // Sampler slot 1 is set to LinearWrap and blending to Additive, so overlapping clouds
            // brighten each other.
            SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.LinearWrap;
            SCREEN_MANAGER.Device.BlendState = BlendState.Additive;
            // With no cloud collider set, nothing is drawn, but quadBatch2 is still begun and
            // ended.
            if (PLAYER.currentSession.cloudyColliders != null) {
                PLAYER.currentSession.cloudyColliders.GetItems(PLAYER.viewableArea, ref clouds);
                for (int i = 0; i < clouds.Count; i++) {

                    // Clouds within viewRange + 300 of the ship are drawn, and the squared
                    // distance avoids a square root for the ones that are rejected.
                    float distSq = Vector2.DistanceSquared(clouds[i].position, PLAYER.currentShip.position);
                    float within = PLAYER.currentConsole.viewRange + 300;
                    if (distSq < within * within || PLAYER.debugMode) {
                        // Fade: rad is distance over range, and (1 - rad) * 4 is capped at 1. With
                        // viewRange 1000, within is 1300; a cloud at 1105 gives rad 0.85 and a
                        // tint of 0.6, and anything nearer than 975 is drawn at full strength.
                        float rad = (float)Math.Sqrt(distSq) / within;
                        rad = Math.Min((1.0f - rad) * 4.0f, 1.0f);
                        // The quad is four times the cloud's radius, placed at its 3D position
                        // with its own rotation.
                        quadBatch2.DrawPoint(SCREEN_MANAGER.CloudAssets[0], clouds[i].position3D, clouds[i].color * rad, clouds[i].rotation, clouds[i].radius * 4);
                    }
                }
            }
            quadBatch2.End();
            #endregion
        }
        #endregion
        #endregion

    }
}
