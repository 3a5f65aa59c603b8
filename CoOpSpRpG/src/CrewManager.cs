/*
 * Runs the upkeep of the non-player crew in one MicroCosm: it gathers damaged or burning tiles as
 * work orders, hands them to idle crew in turn, sends idle crew to free consoles, cancels the
 * goals of operating crew when monsters or crew of another faction are present, and applies air,
 * fire and healing to every living crew member. update is the single entry point and drives
 * everything on timers. The orders list and the rotation queue carry state from order and
 * findIdlers into assignOrders. murder runs every frame, while the order pass runs about every 0.8
 * seconds and the console check about every 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using Lidgren.Network;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class CrewManager
    {
        /// <summary>
        /// Seconds gathered toward the next order pass, which fires at 0.8 and resets this to 0.
        /// Starting at 0.1 makes the first pass come about 0.7 seconds after creation.
        /// </summary>
        private float updateTimer = 0.1f;
        /// <summary>
        /// Seconds since the last console check. It starts at 30 and the test needs more than 30,
        /// so the first check comes on the second update, once one frame's elapsed time has pushed
        /// it past 30.
        /// </summary>
        private float didCrewOrderThing = 30f;

        public MicroCosm currentCosm;
        /// <summary>
        /// Gathers elapsed time for murder, which applies its air and health changes once per full
        /// second.
        /// </summary>
        float airTimer = 0;
        float moveTimer = 0;

        /// <summary>
        /// Non-player crew that take orders in turn. assignOrders takes one from the front and puts
        /// it back at the end while it is still in the cosm.
        /// </summary>
        public Queue<Crew> rotation;
        /// <summary>
        /// Pending damaged or burning tiles. order never adds a tile that is already here;
        /// assignOrders takes tiles from either end.
        /// </summary>
        List<ModTile> orders;
        /// <summary>
        /// Keys of crew who went through a portal during the current murder pass, removed from the
        /// cosm's crew once the scan ends.
        /// </summary>
        List<byte> removal = new List<byte>();

        /// <summary>
        /// Flips after each handed-out order, so assignOrders alternates between the oldest and the
        /// newest pending order.
        /// </summary>
        bool switcharoo = false;

        /// <summary>
        /// The rotation starts with every non-player crew member whatever their state; the first
        /// findIdlers pass narrows it to idle ones.
        /// </summary>
        public CrewManager(MicroCosm cosm, ConcurrentDictionary<byte, Crew> whatToManage)
        {
            currentCosm = cosm;
            rotation = new Queue<Crew>();
            foreach (Crew c in whatToManage.Values)
            {
                if (!c.isPlayer)
                { rotation.Enqueue(c); }
            }
            orders = new List<ModTile>();
        }

        public void update(float elapsed)
        {
            try
            {
                updateTimer += elapsed;

                // The order of these calls matters: findIdlers refreshes the rotation before
                // assignOrders draws from it.
                if (updateTimer >= 0.8f)
                {
                    updateTimer = 0;
                    findIdlers();
                    assignOrders();
                    findIntruders();
                }

                if (didCrewOrderThing > 30f)
                {
                    checkConsoles();
                    didCrewOrderThing = 0;
                }
                else
                {
                    didCrewOrderThing += elapsed;
                }

                murder(elapsed);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// queue nearby burning or damaged tiles as orders
        /// </summary>
        /// <param name="order"></param>
        public void order(ModTile order)
        {
            // A burning tile gathers burning neighbours only, and a damaged repairable tile
            // gathers damaged repairable neighbours only. A tile that is neither adds nothing.
            if (order.burning > 0)
            {
                for (int i = -2; i < 3; i++)
                {
                    for (int j = -2; j < 3; j++)
                    {
                        // order.X is used as a flat tile index, so i steps whole rows and j steps
                        // columns over a 5x5 block. For example, with width 10 and X 55, the
                        // corner i=-2, j=-2 is 55-20-2=33.
                        int index = order.X + (i * currentCosm.width) + j;
                        if (index >= 0 && index < currentCosm.tiles.Length && currentCosm.tiles[index] != null &&
                            currentCosm.tiles[index].burning > 0 && !orders.Contains(currentCosm.tiles[index]))
                        {
                            orders.Add(currentCosm.tiles[index]);
                        }
                    }
                }
            }
            else if (order.A < 255 && order.repairable)
            {
                //loop fixin up 2 squares away
                for (int i = -2; i < 3; i++)
                {
                    for (int j = -2; j < 3; j++)
                    {
                        // Same 5x5 flat-index scan as the fire case. An index outside the tile
                        // array or a null tile is skipped.
                        int index = order.X + (i * currentCosm.width) + j;
                        if (index >= 0 && index < currentCosm.tiles.Length && currentCosm.tiles[index] != null &&
                            currentCosm.tiles[index].A < 255 && currentCosm.tiles[index].repairable && !orders.Contains(currentCosm.tiles[index]))
                        {
                            orders.Add(currentCosm.tiles[index]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts idle non-player crew and rebuilds the rotation only when that count differs from
        /// the queue length, so changes that keep the count equal leave the queue as it is.
        /// </summary>
        private void findIdlers()
        {
            int idlers = 0;
            foreach (Crew rookie in currentCosm.crew.Values)
            {
                if (!rookie.isPlayer && rookie.state == CrewState.idle)
                {
                    ++idlers;
                }
            }
            if (idlers != rotation.Count)
            {
                rotation.Clear();
                foreach (Crew rookie in currentCosm.crew.Values)
                {
                    if (!rookie.isPlayer && rookie.state == CrewState.idle)
                    {
                        rotation.Enqueue(rookie);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the goals of operating non-player crew when something hostile shares the cosm.
        /// </summary>
        private void findIntruders()
        {
            if (currentCosm.crew.Count > 0)
            {
                foreach (Crew victim in currentCosm.crew.Values)
                {
                    if (!victim.isPlayer && victim.state == CrewState.operating)
                    {
                        // With any monster present, only the first operating crew member found has
                        // its goal failed, and the whole check then stops.
                        if (currentCosm.monsters.Count > 0)
                        {
                            victim.goalFailed();
                            return;
                        }
                        else
                        {
                            foreach (Crew intruder in currentCosm.crew.Values)
                            {
                                // goalFailed is called once for each living crew member of another
                                // faction, so it can run several times for one victim. A victim of
                                // faction 9 is never failed on this path.
                                if (intruder != victim && intruder.state != CrewState.dead &&
                                    intruder.faction != victim.faction && victim.faction != 9)
                                {
                                    victim.goalFailed();
                                }
                            }
                        }
                    }
                }
            }
        }

        //task methods
        public void registerTask(int task)
        {

        }
        public void reportFailure(object task)
        {

        }
        public void reportCompletion(object task)
        {
        }

        /// <summary>
        /// Runs every frame. Portal use and ejection are checked each frame, but air, fire damage
        /// and healing apply only on the frame where the one-second airTimer rolls over.
        /// </summary>
        public void murder(float elapsed)
        {
            bool recoverAir = false;
            airTimer += elapsed;
            if (airTimer >= 1.0)
            {
                recoverAir = true;
                airTimer = 0f;
            }

            // make victims of the tiles for air and burning

            removal.Clear();
            foreach (byte key in currentCosm.crew.Keys)
            {
                Crew victim;
                if (currentCosm.crew.TryGetValue(key, out victim))
                {
                    if (victim.state != CrewState.dead)
                    {
                        int air = 0;

                        // The remaining indices turn the crew member's node into the four tiles
                        // around it, treating node rows as width-1 long. For example, with width
                        // 11 and node 23: row 23/10=2, the first tile is 23+2=25, then 26 to its
                        // right, 36 below and 37 below-right.
                        int topLeftIndex = currentCosm.nodeAt(victim.position);
                        int xWidth = currentCosm.width - 1;
                        int yHeight = topLeftIndex / xWidth;
                        int topRightIndex = topLeftIndex + yHeight;
                        int botLeftIndex = topRightIndex + 1;
                        int botRightIndex = topRightIndex + currentCosm.width;
                        int botRightmostIndex = botRightIndex + 1;

                        //assume to be on the map aka nodes, but maybe not

                        if (topLeftIndex == -1)//special case
                        { air = 4; }//assume
                        // A node that is out of range or missing counts as fully open (4). When
                        // nodeAt gives -1, the line above already set 4, so air reaches 8.
                        if (topLeftIndex < 0 || topLeftIndex >= currentCosm.smartNodes.Length || currentCosm.smartNodes[topLeftIndex] == null)
                        {
                            air += 4;//assume
                        }
                        else
                        {
                            // Each corner tile that is missing or has alpha below 100 counts as
                            // one open side, giving 0 to 4.
                            if (currentCosm.smartNodes[topLeftIndex].topLeft == null || currentCosm.smartNodes[topLeftIndex].topLeft.A < 100)
                            { ++air; }
                            if (currentCosm.smartNodes[topLeftIndex].topRight == null || currentCosm.smartNodes[topLeftIndex].topRight.A < 100)
                            { ++air; }
                            if (currentCosm.smartNodes[topLeftIndex].botLeft == null || currentCosm.smartNodes[topLeftIndex].botLeft.A < 100)
                            { ++air; }
                            if (currentCosm.smartNodes[topLeftIndex].botRight == null || currentCosm.smartNodes[topLeftIndex].botRight.A < 100)
                            { ++air; }
                        }

                        bool hasPassed = false;
                        //are we standing in the door?
                        if (air > 0 && currentCosm.portals.Length > 0)
                        {
                            // A crew member on a visible portal while any side is open uses the
                            // portal's lock. The crew key is queued for removal after the scan,
                            // and hasPassed stops the ejection below.
                            foreach (InsideDockSpot portal in currentCosm.portals)
                            {
                                if (portal.visible && victim.bbox.Intersects(portal.collideRegion))
                                {
                                    portal.lockToUse.tryUse(victim);
                                    removal.Add(key);
                                    hasPassed = true;
                                }
                            }
                        }

                        // Three or more open sides eject the crew member once their EVA grace has
                        // run out, unless they used a portal or already belong to another cosm.
                        if (air > 2 && victim.evaGrace <= 0)
                        {
                            if (!hasPassed && victim.currentCosm == currentCosm)
                            { currentCosm.ejectCrew(victim); }
                        }
                        else if (recoverAir && !currentCosm.isStation)
                        {
                            // The branch is skipped on stations. Here air is the sum of the four
                            // surrounding tiles' air.
                            air = (currentCosm.tiles[topRightIndex].air + currentCosm.tiles[botLeftIndex].air +
                                currentCosm.tiles[botRightIndex].air + currentCosm.tiles[botRightmostIndex].air);
                            //factor in armor

                            if (air < 200)
                            {
                                // Damage scales from 8 at zero air down to 0 at 200. For example,
                                // air 100 gives 1-0.5=0.5, so 8*0.5 gives 4 damage.
                                float airAmt = air / 200f;
                                airAmt = 1 - airAmt;
                                byte airDmg = (byte)(8f * airAmt);

                                // Armor oxygen absorbs the damage first. If it covers all of it,
                                // no health is lost; otherwise the oxygen is drained to 0 and only
                                // the rest reaches health.
                                if (victim.heldArmor != null && airDmg <= victim.heldArmor.oxygen)
                                {
                                    victim.heldArmor.oxygen -= airDmg;
                                    airDmg = 0;
                                }
                                else if (victim.heldArmor != null && victim.heldArmor.oxygen > 0)
                                {
                                    // For example, damage 6 against 2 oxygen leaves 4 damage and
                                    // empties the armor's oxygen.
                                    airDmg -= (byte)victim.heldArmor.oxygen;
                                    victim.heldArmor.oxygen = 0;
                                }

                                if (airDmg > 0)
                                {
                                    // Health is clamped to 0 instead of going below it. The kill
                                    // happens further down, after the fire damage.
                                    if (victim.health <= airDmg)
                                    {
                                        victim.health = 0;
                                    }
                                    else
                                    {
                                        victim.health -= airDmg;
                                        victim.suffocating = true;
                                        if (victim == PLAYER.avatar)
                                        { SCREEN_MANAGER.playerDamaged(); }
                                    }
                                }

                            }
                            else
                            {
                                // Breathing uses 5 air from each surrounding tile that has at
                                // least 5, so a tile never drops below 0.
                                if (currentCosm.tiles[topRightIndex].air >= 5)
                                { currentCosm.tiles[topRightIndex].air -= 5; }
                                if (currentCosm.tiles[botLeftIndex].air >= 5)
                                { currentCosm.tiles[botLeftIndex].air -= 5; }
                                if (currentCosm.tiles[botRightIndex].air >= 5)
                                { currentCosm.tiles[botRightIndex].air -= 5; }
                                if (currentCosm.tiles[botRightmostIndex].air >= 5)
                                { currentCosm.tiles[botRightmostIndex].air -= 5; }

                                if (victim.heldArmor != null)
                                { victim.heldArmor.gatherAir(); }
                                // Healing adds 1, then the armor's healthRegen, capped at 255, and
                                // clears the suffocating flag.
                                if (victim.health < 255)
                                {
                                    victim.health += 1;
                                    if (victim.heldArmor != null && victim.health < 255)
                                    {
                                        victim.health = (byte)Math.Min(255, victim.health + victim.heldArmor.healthRegen);
                                    }
                                    victim.suffocating = false;

                                }
                            }

                            // Each of the four tiles burning above 3 takes up to 16 health, and
                            // Math.Min keeps health from going below 0.
                            if (currentCosm.tiles[topRightIndex].burning > 3)
                            {
                                victim.health -= Math.Min((byte)16, victim.health);
                            }
                            if (currentCosm.tiles[botLeftIndex].burning > 3)
                            {
                                victim.health -= Math.Min((byte)16, victim.health);
                            }
                            if (currentCosm.tiles[botRightIndex].burning > 3)
                            {
                                victim.health -= Math.Min((byte)16, victim.health);
                            }
                            if (currentCosm.tiles[botRightmostIndex].burning > 3)
                            {
                                victim.health -= Math.Min((byte)16, victim.health);
                            }
                            // This catches deaths from both suffocation and fire in this pass.
                            if (victim.health == 0)
                            {
                                victim.kill();
                            }
                        }
                        else if (recoverAir)
                        {
                            // On stations, the per-second step only heals and refills armor air;
                            // there is no suffocation and no fire damage.
                            if (victim.heldArmor != null)
                            { victim.heldArmor.gatherAir(); }
                            if (victim.health < 255)
                            {
                                victim.health += 1;
                                if (victim.heldArmor != null && victim.health < 255)
                                {
                                    victim.health = (byte)Math.Min(255, victim.health + victim.heldArmor.healthRegen);
                                }
                                victim.suffocating = false;

                            }
                        }
                    }
                }
            }

            // Crew who used a portal are taken out of this cosm only after the key scan above has
            // finished.
            foreach (byte guy in removal)
            {
                Crew c;
                currentCosm.crew.TryRemove(guy, out c);
            }
        }

        /// <summary>
        /// assigns asks to idle crew
        /// </summary>
        public void assignOrders()//gathers up crew, tell them what's broke and who's sober
        {
            // Gives out at most one order per call, and only when both an order and a rotation
            // member exist.
            if (orders.Count > 0 && rotation.Count > 0)
            {
                Crew nextCrew = null;
                nextCrew = rotation.Dequeue();

                if (nextCrew != null && !nextCrew.isPlayer && currentCosm.crew.ContainsKey(nextCrew.id) &&
                    !nextCrew.isPlayer)
                {
                    // A crew member no longer in the cosm's crew is dropped from the rotation
                    // because it is not re-queued.
                    rotation.Enqueue(nextCrew);

                    if (nextCrew.state == CrewState.idle)//still idle?
                    {
                        // The chosen order is removed even when it is no longer burning or
                        // damaged; in that case it is discarded and no goal is set.
                        if (switcharoo)
                        {
                            ModTile order = orders.First();
                            orders.Remove(orders.First());

                            if (order.burning > 0 || order.A < 255)
                            {
                                nextCrew.setGoal(order);
                            }
                        }
                        else
                        {
                            ModTile order = orders.Last();
                            orders.Remove(orders.Last());

                            if (order.burning > 0 || order.A < 255)
                            {
                                nextCrew.setGoal(order);
                            }
                        }

                        switcharoo = !switcharoo;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the cosm is not the player team's owned ship and no player crew is
        /// present. Each free console then gets at most one idle non-player crew member.
        /// </summary>
        public void checkConsoles()
        {
            bool checkit = true;
            if (currentCosm.ship != null && currentCosm.ship.id == PLAYER.currentTeam.ownedShip)
            {
                checkit = false;
            }
            else
            {
                foreach (Crew c in currentCosm.crew.Values)
                {
                    if (c.isPlayer)
                    {
                        checkit = false;
                    }
                }
            }

            if (checkit)
            {
                foreach (ConsoleAccess console in currentCosm.consoles)
                {
                    if (console.console != null && console.console.isFree())
                    {
                        bool assigned = false;
                        foreach (byte key in currentCosm.crew.Keys)//for every crew
                        {
                            if (assigned) { break; }

                            if (currentCosm.crew[key].state == CrewState.idle && !currentCosm.crew[key].isPlayer)//get who's idle
                            {
                                // The scan only checks that some console tile is non-blocking; the
                                // goal set is always the console's first tile.
                                foreach (ModTile tile in console.tiles)
                                {
                                    if (!tile.blocking)//find tile that is not blocking
                                    {
                                        currentCosm.crew[key].setGoal(console.tiles[0]);
                                        assigned = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
