/*
 * Runs one sector as a closed arena. update steps entities, collisions, clouds and docking while
 * not paused, and base.update runs every frame. There are no neighbor steps or borrowed ships;
 * ships are kept inside the sector by clamping their positions to ±100000. localUpdate goes
 * through deposits, shards, cargo, stations, corpses, interdictors, ships, despawns, AI, newly
 * created shards, then animations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Microsoft.Xna.Framework.Audio;
using QuikGraph.Algorithms;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    public class BattleSessionTA : BattleSession
    {
        /// <summary>
        /// Sets the flag that update checks and pauses the shared PROCESS_REGISTER; unpause
        /// reverses both.
        /// </summary>
        public override void pause()
        {
            paused = true;
            PROCESS_REGISTER.pause();
        }

        public override void unpause()
        {
            paused = false;
            PROCESS_REGISTER.start();
        }

        public override void update(float elapsed)
        {
            if (!paused)
            {
                localUpdate(elapsed);
                checkCollisions(elapsed);
                doCloudInteractions();
                checkDocking(elapsed);
            }
            base.update(elapsed);
        }

        /// <summary>
        /// Updates the battle session.
        /// </summary>
        public void localUpdate(float elapsed)
        {
            foreach (var v in deposits)
            {
                v.Update(elapsed, this);
            }

            foreach (var v in shards)
            {
                v.update(elapsed);
            }
            foreach (var v in shards)
            {
                // Removes at most one faded shard per frame; the break ends the enumeration after
                // the list changes.
                if (v.fadeOut == 0)
                {
                    shards.Remove(v);
                    break;
                }
            }
            // Above 1000 shards, insignificant ones are culled. If more than 500 remain, the
            // static Shard.sigsize is raised.
            if (shards.Count > 1000)
            {
                shards.RemoveAll(isInsignificant);
                if (shards.Count > 500)
                {
                    Shard.sigsize++;
                }
            }

            foreach (var v in cargo)
            {
                if(v.update(elapsed))
                {
                    cargo.Remove(v);
                    break;
                }
            }

            foreach (var v in stations)
            {
                v.mandatoryUpdate(elapsed, this);
                if (v != PLAYER.currentShip)
                {
                    if (PLAYER.currentGame == null || v.id != PLAYER.currentGame.homeBaseId)
                    {
                        if (v.docked.Count > 0)
                        {
                            foreach (var vv in v.docked)
                            {
                                // The first docked dead-faction ship other than the team's owned
                                // ship is ejected at 100 units of speed, and a team must exist.
                                // Equal positions are skipped because normalizing a zero vector
                                // gives NaN.
                                if (vv.faction == CONFIG.deadShipFaction && PLAYER.currentTeam != null && vv.id != PLAYER.currentTeam.ownedShip)
                                {
                                    vv.performUndock(this);
                                    if (v.position != vv.position)
                                    {
                                        vv.velocity += Vector2.Normalize(vv.position - v.position) * 100f;
                                        vv.rotationVelocity += (float)((RANDOM.NextDouble() * 3.0) - 1.5);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            Crew newc;
            // Corpses are drained from the concurrent queue without duplicates. The first dead one
            // is dropped each frame and leaves no cargo.
            while (newcorpses.TryDequeue(out newc))
            {
                if (!corpses.Contains(newc))
                {
                    corpses.Add(newc);
                }
            }
            foreach (var v in corpses)
            {
                v.updateExternal(elapsed);
            }

            foreach (var v in corpses)
            {
                if (v.state == CrewState.dead)
                {
                    corpses.Remove(v);
                    break;
                }
            }

            // Interdictors are checked here in every session, one per frame in turn, with X and Y
            // the centre and Z the radius. interdict and ra are used below only when one exists.
            interdictStepper++;
            Vector2 interdict = new Vector2();
            float ra = 0f;
            if (interdictStepper >= interdictors.Count)
            {
                interdictStepper = 0;
            }
            if (interdictors.Count > 0)
            {
                interdict = new Vector2(interdictors[interdictStepper].X, interdictors[interdictStepper].Y);
                ra = interdictors[interdictStepper].Z;

                interdictTimer += elapsed;
                if (interdictTimer >= 3f)
                {
                    interdictTimer = 0f;
                    foreach (var v in interdictors)
                    {
                        PARTICLE.systems[10].addParticle(new Vector3(v.X, v.Y, 0f), 0.38f, 0.3f, 0f, 4f * v.Z, 1f, 4, 4);
                    }
                }
            }

            foreach (var v in allShips.Values)
            {
                v.mandatoryUpdate(elapsed, this);
                if (v.boostStage < 3)
                {
                    terrain.GetItems(v.bBox, ref rocks);
                    foreach (var r in rocks)
                    {
                        r.doCollision(v);
                    }
                }
                if (interdictors.Count > 0 && Vector2.Distance(interdict, v.position) < ra)
                {
                    v.endBoost();
                }

                if (v.removeThis)
                {
                    sessionGarbage.Add(v);
                }
                else
                {
                    // Ships are clamped to ±100000 instead of moving to another sector, so a ship
                    // at X = 100250 stops at X = 100000.
                    if (v.position.X > 100000f)
                    {
                        v.position.X = 100000f;
                    }
                    if (v.position.Y > 100000f)
                    {
                        v.position.Y = 100000f;
                    }
                    if (v.position.X < -100000f)
                    {
                        v.position.X = -100000f;
                    }
                    if (v.position.Y < -100000f)
                    {
                        v.position.Y = -100000f;
                    }
                }
            }

            // Despawning waits until the ship loop has ended, because allShips cannot change while
            // it is enumerated.
            foreach (var v in sessionGarbage)
            {
                despawnShip(v);
            }
            sessionGarbage.Clear();



            // AI runs before the shards created this frame are added to allShips.
            ai.stepAI(elapsed);
            while (shardsCreated.Count > 0)
            {
                Ship o = shardsCreated.Dequeue();
                allShips[o.id] = o;
            }

            while (newAnims.Count > 0)
            {
                animations.Add(newAnims.Dequeue());
            }
            // Exceptions from step are not caught here. Animations that became invisible are
            // removed after the loop.
            foreach (var v in animations)
            {
                v.step(elapsed, this);
                if (!v.visible)
                {
                    particleTrash.Add(v);
                }
            }
            foreach (var v in particleTrash)
            {
                animations.Remove(v);
            }
            particleTrash.Clear();
        }

        public BattleSessionTA() :
            base()
        {
        }
    }
}
