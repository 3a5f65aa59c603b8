/*
 * Removes heat from reactors reached through the power network. linkReactors rebuilds heaters by a
 * breadth-first search from the radiator's links that passes only through conduits and capacitors
 * and collects the working reactors it finds. removeHeat then takes up to dissopationRate of heat
 * per call from those reactors in list order. heaters reflects the network as of the last
 * linkReactors call.
 */
namespace CoOpSpRpG
{
    using System.Collections.Generic;

    /** A powered heater radiator. */
    public class Radiator : PowerUser, HeatRemover
    {
        public List<Reactor> heaters;
        public float dissopationRate;

        public Radiator(ModTile[] list) : base(list) 
        {
            this.heaters = new List<Reactor>();
            this.type = ModuleType.radiator;
        }

        /// <summary>
        /// Also sets capacity to 1, which the constructor that takes tiles does not.
        /// </summary>
        public Radiator() 
        {
            this.attached = new List<Powered>();
            this.heaters = new List<Reactor>();
            this.type = ModuleType.radiator;
            this.capacity = 1;
        }

        /// <summary>
        /// Announces the loss unless the break comes from shard removal.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            if (shardRemoval == false && this.cosm != null)
            {
                this.cosm.announce("-radiator", 2);
            }
        }

        /** Pull heat out of all linked reactors. */
        public float removeHeat()
        {
            float heatRemoved = 0F;
            if (this.functioning && this.heaters.Count > 0)
            {
                // rate is the heat budget still left for this call, used up reactor by reactor.
                // Example: rate 10 and heats 4 then 9: the first reactor drops to 0 (4 removed),
                // the second to 3 (6 removed), for 10 in total.
                float rate = this.dissopationRate;
                foreach (Reactor react in this.heaters)
                {
                    if (react.heat >= rate)
                    {
                        react.heat -= rate;
                        heatRemoved += rate;
                        rate = 0;
                        break;
                    }
                    else
                    {
                        rate -= react.heat;
                        heatRemoved += react.heat;
                        react.heat = 0;
                    }
                }
            }
            return heatRemoved;
        }

        /** Find all connected reactors. */
        public void linkReactors()
        {
            if (this.functioning)
            {
                this.heaters.Clear();

                // set up BFS.
                Queue<Powered> pool = new Queue<Powered>();
                List<Powered> touched = new List<Powered>();
                touched.Add(this);  // block from moving backwards.

                // store all items this radiator can reach.
                foreach (Powered p in this.attached)
                {
                    if (p.functioning)
                    {
                        p.parent = this;
                        pool.Enqueue(p);
                        touched.Add(p);
                    }
                }

                // run BFS.
                while (pool.Count > 0)
                {
                    bool bail = false;
                    Powered walker = pool.Dequeue();
                    // Reactors are collected but not expanded, so the search never passes through
                    // one reactor to reach another.
                    if (walker.type == ModuleType.reactor)
                    {
                        if (walker.functioning)
                        {
                            Reactor hold = walker as Reactor;
                            if (!this.heaters.Contains(hold))
                            {
                                this.heaters.Add(hold);
                            }
                        }
                    }
                    else if (walker.type == ModuleType.conduit || walker.type == ModuleType.capacitor)
                    {
                        if (!walker.functioning)
                        {
                            bail = true;
                        }
                        if (!bail && walker.functioning)
                        {
                            for (int i = 0; i < walker.attached.Count; i++)
                            {
                                // Only nodes without a parent are queued, so each is visited at
                                // most once per search. A queued reactor is checked for
                                // functioning only when it is taken off the queue.
                                if (walker.attached[i].parent == null)
                                {
                                    walker.attached[i].parent = walker;
                                    touched.Add(walker.attached[i]);
                                    pool.Enqueue(walker.attached[i]);
                                }
                            }
                        }
                    }
                }

                // reset for future operations.
                foreach (Powered p in touched)
                {
                    // parent is the same field the takePower searches use, so it is cleared for
                    // them.
                    p.parent = null;
                }
                touched.Clear();
            }
        }

        /// <summary>
        /// Reports five times the per-call rate, the same factor of 5 used by the Reactor stat
        /// methods.
        /// </summary>
        public float getStat_HeatDissipation()
        {
            return this.dissopationRate * 5;
        }
    }
}
