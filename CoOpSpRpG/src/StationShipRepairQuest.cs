/*
 * Runs a docked repair job in which a service station sends repair drones to a customer ship until
 * its hull pixels are whole. Both ships are known only by id, so test resolves them from the
 * current session and waits while either one is missing. Every 4 seconds it either cancels the job
 * because the ships have drifted apart, or scans the hull and launches one drone while fewer than
 * count are alive. At either end it recalls its drones and removes itself from the active quests.
 * Only the ids and attitude are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Used when docked, allows the player to get a repair order rolling by just waiting
    /// </summary>
    public class StationShipRepairQuest : TriggerEvent
    {
        UInt64 source;
        UInt64 target;
        Ship sourceShip;
        Ship ship;
        List<DroneControlAnim> drones = new List<DroneControlAnim>();
        /// <summary>
        /// Starts at 4 so the first check runs on the first test after both ships are found.
        /// </summary>
        float timer = 4;
        int count = 6;
        /// <summary>
        /// Only a value of 1 lets the station send one nitpicking chat line, after which it is set
        /// to 0.
        /// </summary>
        int attitude = 1;

        public StationShipRepairQuest(Ship serviceProvider, Ship customer)
        {
            source = serviceProvider.id;
            target = customer.id;
            this.attitude = RANDOM.Next(10);

            this.name = "repairing_at_station";
        }

        /// <summary>
        /// Reads in the same order writeData writes: source, target, attitude.
        /// </summary>
        public StationShipRepairQuest(System.IO.BinaryReader r)
        {
            source = r.ReadUInt64();
            target = r.ReadUInt64();
            this.attitude = r.ReadInt32();

            this.name = "repairing_at_station";
        }

        public override bool test(float elapsed)
        {
            bool completed = false;

            if (ship == null)
            {
                completed = true;

                if (PLAYER.currentSession != null && PLAYER.currentSession.allShips.ContainsKey(target))
                {
                    ship = PLAYER.currentSession.allShips[target];
                    completed = false;
                }
            }

            if (sourceShip == null)
            {
                completed = true;

                if (PLAYER.currentSession != null)
                {
                    foreach (Station s in PLAYER.currentSession.stations)
                    {
                        if (s.id == source)
                        {
                            sourceShip = s;
                            completed = false;
                            break;
                        }
                    }
                }
            }

            // Nothing else runs until both ships resolve, and the lookups repeat on every call.
            if (ship == null || sourceShip == null)
            {
                return false;
            }

            // Drones that were destroyed or have returned no longer count toward the limit.
            drones.RemoveAll(r => r.destroyed || r.returned);

            timer += elapsed;

            if (timer >= 4)
            {
                timer = 0;

                // A different grid or more than 5000 units of separation means the customer left.
                // The job is cancelled without the completion alert.
                if (sourceShip.grid != ship.grid || Vector2.Distance(sourceShip.position, ship.position) > 5000)
                {
                    completed = true;

                    foreach (DroneControlAnim anim in drones)
                    {
                        anim.returnRequested = true;
                    }

                    PLAYER.currentGame.removeQuest(this);

                    return true;
                }
                else
                {
                    completed = true;

                    //bottom to top direction
                    for (int x = ship.botD.Length - 1; x >= 0; x--)
                    {
                        Color color = ship.botD[x];
                        //check for nonblank
                        if (color.R + color.G + color.B > 0 && !TILEBAG.isShieldTileColor(color))
                        {
                            //check the top, only break once we check both, if they are broken
                            Color colorTop = ship.topD[x];
                            if (color.A < 255 || colorTop.A < 255) 
                            {
                                //hull not repaired
                                completed = false;
                                break;
                            }
                        }
                    }

                    // Launches at most one drone per 4-second check, from a random spot on the
                    // station, aimed at the customer.
                    if (!completed && drones.Count < count)
                    {
                        Missile drone = MISSILEBAG.createMissile(MissileType.repair_drone_t1);
                        drone.position = sourceShip.randomValidPixelSpot();
                        drone.grid = sourceShip.grid;
                        drone.target = ship;
                        drone.sourceFaction = ship.faction;
                        PLAYER.currentSession.localFireShot(drone);
                        // Only drones with a controller are tracked. Their home is set to the
                        // station so recalled drones have a place to go.
                        if (drone.controller != null)
                        {
                            DroneControlAnim anim = drone.controller as DroneControlAnim;
                            anim.home = sourceShip;
                            drones.Add(anim);
                        }

                        if (attitude == 1 && RANDOM.chance(0.2) && sourceShip != null)
                        {
                            sourceShip.AddChatMessage(AiChatter.RepairNitpickMessage());
                            attitude = 0;
                        }
                    }

                    if (completed)
                    {
                        foreach (DroneControlAnim anim in drones)
                        {
                            anim.returnRequested = true;
                        }

                        SCREEN_MANAGER.alerts.Enqueue("Repair contract completed");

                        if (sourceShip != null)
                        {
                            sourceShip.AddChatMessage(AiChatter.RepairCompleteMessage());
                        }

                        // Removed from the active list here, as when the customer leaves above,
                        // and true is returned.
                        PLAYER.currentGame.removeQuest(this);

                        return true;
                    }
                }
            }

            return false;
        }

        public override void writeData(System.IO.BinaryWriter w)
        {
            w.Write(this.source);
            w.Write(this.target);
            w.Write(this.attitude);
        }
    }
}
