/*
 * Generates energy each update, tracks the heat that generation causes, and pushes charge into the
 * network. While heat divided by scaled heat capacity stays at or below maxTemp, update adds
 * output up to capacity. Heat grows by the waste share of that output, with an extra 1.5 factor on
 * output above the scaled optimum. givePower spreads up to a goal amount breadth-first through the
 * attached conduits and capacitors, limited by each node's spare rate and spare capacity.
 * whenBroken picks a blast tile, triggers an explosion and may dump loot. The temp fields scale
 * efficiency, heat capacity and optimal output.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;

    public class Reactor : Powered
    {
        public float thermEfficiency;
        public float suggestedMaxOutput;
        public float cycleCapacity;
        public float heat;
        public float heatCapacity;
        public float maxTemp;
        public ExplosionType explosionCreated;
        public uint explosionOffset;
        /// <summary>
        /// Counts down by one per update; while it is above zero, repeat overheat warnings are held
        /// back.
        /// </summary>
        private int messageCooldown;
        /// <summary>
        /// Multipliers on thermEfficiency, heatCapacity and suggestedMaxOutput that update and
        /// getStat_OptimalOutput apply.
        /// </summary>
        public float tempEfficient = 1.0F;
        public float tempHeatCap;
        public float tempMaxOut;

        public Reactor(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.reactor;
            this.attached = new List<Powered>();
            this.explosionCreated = ExplosionType.standard_reactor;
        }

        public Reactor() 
        {
            this.type = ModuleType.reactor;
            this.attached = new List<Powered>();
            this.explosionCreated = ExplosionType.standard_reactor;
        }

        /// <summary>
        /// Links only objects whose type is exactly Conduit or Capacitor, not subclasses, and
        /// ignores duplicates.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if (mod.GetType() == typeof(Conduit) || mod.GetType() == typeof(Capacitor))
            {
                Powered localMod = mod as Powered;
                if (!this.attached.Contains(localMod))
                {
                    this.attached.Add(localMod);
                }
            }
        }

        public override void whenBroken(bool shardRemoval)
        {
            // Breaks from shard removal skip the announcement, explosion and loot.
            if (shardRemoval == false)
            {
                this.cosm.announce("-reactor", 80);
                bool local = this.cosm == PROCESS_REGISTER.currentCosm;

                // The player's lessExploding talent can cancel the blast, but only on the player's
                // current cosm and only after the announcement.
                if (local && PLAYER.talents.lessExploding && RANDOM.chance(PLAYER.talents.reducedSplodeChance))
                {
                    return;
                }

                // reactors pick a blocking spot to explode, unless all spots are lost.
                bool blockingFound = false;
                // The first tile with A 0 is the preferred blast point, otherwise the first with A
                // below 255. If neither exists, explosionOffset keeps its earlier value.
                foreach (ModTile t in this.tiles)
                {
                    if (t.A == 0)
                    {
                        blockingFound = true;
                        this.explosionOffset = (uint)t.X;
                        break;
                    }
                }
                if (!blockingFound)  // no more core blockers, but try to find any.
                {
                    foreach (ModTile t in this.tiles)
                    {
                        if (t.A < 255)  // a blocking spot has touched but perhaps not eliminated.
                        {
                            this.explosionOffset = (uint)t.X;
                            break;
                        }
                    }
                }

                // cause explosion and provide loot.
                ExplosionMessage temp = new ExplosionMessage();
                temp.location = this.explosionOffset;
                temp.type = this.explosionCreated;
                this.cosm.makeExplosion(temp);

                // Loot is dumped only when the ship exists and its faction is not 2. Any exception
                // in this step is caught, so the rest of the break still runs.
                try
                {
                    if (this.cosm.ship != null && this.cosm.ship.faction != 2UL)
                    {
                        int explosionLoot = LOOTBAG.explosionLoot(this.explosionCreated);
                        for (int i = 0; i < explosionLoot; i++)
                        {
                            this.cosm.ship.threadDumpCargo(new InventoryItem(InventoryItemType.exotic_matter));
                        }
                    }
                } 
                catch {}

                if (local)
                {
                    // Turns the flat offset into x and y with the cosm width, then multiplies both
                    // by 16 for the effect position.
                    InteriorExplosion.emit(new Vector3((float)(this.explosionOffset % this.cosm.width) * 16, (float)(this.explosionOffset / this.cosm.width) * 16, 0), 180);
                }
            }
        }

        /// <summary>
        /// When heat is over the cutoff, no power is made and no heat is added. The warning is
        /// announced only when functioning and the cooldown is 0, and it then holds back repeats
        /// for 60 updates.
        /// </summary>
        public override void update(float elapsed)
        {
            // determine output state based on heat.
            if (this.heat / (this.heatCapacity * this.tempHeatCap) <= this.maxTemp && this.functioning)
            {
                // Efficiency is capped at 1, and heatRatio is the waste share: efficiency 0.8
                // gives 0.2.
                float localTempEfficient = Math.Min(1, this.thermEfficiency * this.tempEfficient);
                float heatRatio = (1 - localTempEfficient);
                float use = 0;
                float generation = 0;
                // Above the scaled optimum S, output is S plus a surplus cut twice. Example with
                // tempMaxOut 1, cycle 10, S 5 and efficiency 0.8: 8 > 5, extra = 5 - 5*0.2 = 4,
                // then 4 - 4*0.3 = 2.8, so use = 7.8.
                if (this.cycleCapacity * localTempEfficient > (this.suggestedMaxOutput * this.tempMaxOut))
                {
                    use = (this.suggestedMaxOutput * this.tempMaxOut);
                    float extra = this.cycleCapacity - (this.suggestedMaxOutput * this.tempMaxOut);
                    extra -= (this.suggestedMaxOutput * this.tempMaxOut) * (heatRatio);
                    extra -= extra * (heatRatio * 1.5f);
                    use += extra;
                }
                else
                {
                    // At or below the optimum, output is cycleCapacity times efficiency: cycle 4
                    // at 0.8 gives 3.2.
                    use = this.cycleCapacity * localTempEfficient;
                }
                // A reactor already at capacity makes nothing, so it also adds no heat.
                if (this.currentPower < this.capacity)
                {
                    // Generation is clipped to spare capacity. Heat then adds heatRatio on output
                    // up to S and 1.5 times heatRatio on the part above it: the 7.8 example adds
                    // 5*0.2 + 2.8*0.3 = 1.84.
                    if (this.currentPower + use <= this.capacity)
                    {
                        generation += use;
                        this.currentPower += use;
                    }
                    else
                    {
                        generation = this.capacity - this.currentPower;
                        this.currentPower += generation;
                    }
                }

                // check if what is used is greater than what is produced.
                if (generation > (this.suggestedMaxOutput * this.tempMaxOut))
                {
                    // standard heat.
                    this.heat += (this.suggestedMaxOutput * this.tempMaxOut) * (heatRatio);

                    // add bonus.
                    this.heat += (generation - (this.suggestedMaxOutput * this.tempMaxOut)) * (1.5f * heatRatio);
                }
                else
                {
                    // standard heat.
                    this.heat += generation * heatRatio;
                }
            }
            else if (this.functioning && this.messageCooldown == 0)
            {
                this.cosm.announce("overheat!", 0);
                if (this.cosm == PROCESS_REGISTER.currentCosm)
                {
                    SCREEN_MANAGER.widgetChat.AddMessage(
                        "Warning: A reactor has limited its output to prevent overheating",
                        MessageTarget.Blue_Screen);
                }
                this.messageCooldown = 60;
            }

            if (this.messageCooldown > 0)
            {
                this.messageCooldown--;
            }
        }

        /// <summary>
        /// Returns the part of globalGoal that was not delivered. For each target, the amount is
        /// the smallest spare rate on its route, capped by the target's spare capacity and the
        /// remaining goal. The search for a link starts only while the whole call has not finished.
        /// </summary>
        public float givePower(float globalGoal)
        {
            float distribute = globalGoal;
            bool finished = false;
            float localGoal;
            Powered localCap;
            Powered localWalker;

            // standard BFS setup.
            Queue<Powered> pool = new Queue<Powered>();
            List<Powered> touched = new List<Powered>();

            foreach (Powered p in this.attached)
            {
                if (p.functioning && !finished)
                {
                    p.parent = this;
                    pool.Enqueue(p);
                    touched.Add(p);
                    while (pool.Count > 0 && !finished)
                    {
                        bool bail = false;
                        Powered walker = pool.Dequeue();
                        // Any working node with room is a target; a full node is still walked
                        // through to reach nodes beyond it.
                        if (walker.functioning && walker.capacity - walker.currentPower > 0)
                        {
                            // do search.
                            List<Powered> used = new List<Powered>();
                            used.Add(walker);
                            used.Add(walker.parent);
                            localWalker = walker;

                            // get how much can be dealt to this object.
                            localGoal = localWalker.rate - localWalker.transferred;

                            // look up to determine target object and ensure true source.
                            localCap = localWalker.parent;

                            while (localCap != this && localGoal > 0)
                            {
                                used.Add(localCap.parent);
                                localGoal = Math.Min(localGoal, localCap.rate - localCap.transferred);
                                localCap = localCap.parent;
                            }

                            // Reaching this means every node on the route had spare rate.
                            // Otherwise the walk stopped early and the node is skipped.
                            if (localCap == this)  // hope that the walker was first because we don't store a reference to the final walker!
                            {
                                // find what is available.
                                localGoal = Math.Min(localGoal, Math.Min(localWalker.capacity - localWalker.currentPower, distribute));

                                // check if greater than amount required.
                                if (localGoal > this.currentPower)
                                {
                                    // The reactor cannot cover the amount, so it gives all its
                                    // charge and the call ends. Example: a target wanting 6 from a
                                    // reactor holding 4 receives 4, and distribute falls by 4.
                                    finished = true;
                                    localGoal = this.currentPower;
                                    this.currentPower -= localGoal;
                                    distribute -= localGoal;
                                    localWalker.currentPower += localGoal;

                                    // everyone in path used that power.
                                    foreach (Powered p2 in used)
                                    {
                                        p2.transferred = p2.transferred + localGoal;
                                    }
                                }
                                else  // more power to go.
                                {
                                    this.currentPower -= localGoal;
                                    localWalker.currentPower += localGoal;
                                    distribute -= localGoal;
                                    // Each transfer takes at most the remaining goal, so
                                    // distribute reaches exactly 0 when one transfer takes all of
                                    // it, and that ends the call.
                                    if (distribute == 0)
                                    {
                                        finished = true;
                                    }

                                    // everyone in path used that power.
                                    foreach (Powered p2 in used)
                                    {
                                        p2.transferred = p2.transferred + localGoal;
                                    }
                                }
                            }
                            else
                            {
                                bail = true;  // can't reach this object.
                            }
                        }
                        if (!finished && !bail && walker.transferred < walker.rate)
                        {
                            // add forward only.
                            foreach (Powered p3 in walker.attached)
                            {
                                // Objects whose type is exactly Reactor are never queued, so
                                // charge does not pass through one reactor into another.
                                if (p3.functioning && p3.parent == null && p3.transferred < p3.rate && p3.GetType() != typeof(Reactor))
                                {
                                    p3.parent = walker;
                                    touched.Add(p3);
                                    pool.Enqueue(p3);
                                }
                            }
                        }
                    }

                    // reset for next round.
                    foreach (Powered p3 in touched)
                    {
                        p3.parent = null;
                    }
                    touched.Clear();
                }
            }
            // Reversing attached changes which link the next call searches first, so supply does
            // not keep favouring the same branch.
            this.attached.Reverse();
            return distribute;
        }

        public float getStat_OptimalOutput()
        {
            return this.suggestedMaxOutput * this.tempMaxOut * 5;
        }

        public float getStat_PreWasteProduction()  // max peak output in single second causing heat.
        {
            return this.cycleCapacity * 5;
        }

        public float getStat_HeatWaste()
        {
            return 1.0F - this.thermEfficiency;
        }

        public float getStat_OptimalHeatProduction()  // heat per second when going along optimal routes.
        {
            return this.suggestedMaxOutput * (1.0F - this.thermEfficiency) * 5;
        }

        /// <summary>
        /// Uses the full cycleCapacity, counts output above suggestedMaxOutput twice, ignores the
        /// temp multipliers and multiplies by 5. Example: suggested 5, cycle 10 and efficiency 0.8
        /// give (1 + 2) * 5 = 15.
        /// </summary>
        public float getStat_MaxHeatProduction()  // max possible heat produced in a single second.
        {
            return ((this.suggestedMaxOutput * (1.0F - this.thermEfficiency)) + 
                ((this.cycleCapacity - this.suggestedMaxOutput) * 2 * (1.0F - this.thermEfficiency))) * 5;
        }

        public float getStat_ThermalCapacity()  // after this much heat is put in, explosion will happen.
        {
            return this.heatCapacity;
        }

        /// <summary>
        /// Matches the cutoff in update only when tempHeatCap is 1, because update divides heat by
        /// heatCapacity * tempHeatCap.
        /// </summary>
        public float getStat_ThermalCutoffPoint()  // output will stop after this much heat is in the system, trying to protect it from overheat.
        {
            return this.heatCapacity * maxTemp;
        }
    }
}
