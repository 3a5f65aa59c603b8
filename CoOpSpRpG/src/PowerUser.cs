/*
 * Pulls energy into a consuming module from a network of Powered nodes, using a breadth-first
 * search that starts over from each attached link. A search sets parent links outward from the
 * consumer. For each reached node that holds charge, it walks those links back to the consumer to
 * find the smallest spare per-call rate (rate minus transferred) on the route, moves that much
 * charge and adds it to transferred on every node of the route. Parent links are cleared after
 * each search, while transferred keeps growing, and only the consumer's own transferred is zeroed
 * at the start of a call. hunger ranks consumers for CompareTo, and reorder changes which link the
 * next call tries first.
 */
namespace CoOpSpRpG
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /** Active uses of energy on a microcosm or attached equipment. */
    public class PowerUser : Powered, IComparable
    {
        /// <summary>
        /// Rises by one on each parameterless takePower call that starts short of capacity, falls
        /// by one per partial transfer, and returns to 0 when the consumer fills or cannot draw at
        /// all.
        /// </summary>
        public int hunger;

        public PowerUser(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.power_user;
            this.attached = new List<Powered>();
            this.parent = this;  // longest path goes through here.
        }

        public PowerUser() 
        {
            this.type = ModuleType.power_user;
            this.attached = new List<Powered>();
            this.parent = this;  // longest path goes through here.
        }

        /// <summary>
        /// Sorts by hunger in descending order, because the argument's hunger is compared with this
        /// one's. Example: this 5 and other 2 give 2.CompareTo(5) = -1, so this user comes first. A
        /// null argument returns 1, so null ranks ahead of any user.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            PowerUser local = obj as PowerUser;

            return local.hunger.CompareTo(this.hunger);
        }

        /// <summary>
        /// takePower walks attached in order and stops starting searches once the rate is met, so
        /// this order decides which neighbours supply first. With three or more links, a random one
        /// is removed, the rest are reversed and it is put back at the end: [A,B,C,D] with B drawn
        /// becomes [D,C,A,B]. With exactly two links they swap places.
        /// </summary>
        private void reorder()
        {
            if (this.attached.Count > 2)
            {
                Powered hold = this.attached.ElementAt(RANDOM.Next(this.attached.Count));
                this.attached.Remove(hold);
                this.attached.Reverse();
                this.attached.Add(hold);
            }
            else if (this.attached.Count > 1)
            {
                this.attached.Reverse();
            }
        }

        /// <summary>
        /// Called after each transfer in the bonusRate form of takePower; it does nothing here, so
        /// subclasses can override it to react.
        /// </summary>
        public virtual void onBoosted()
        {
        }

        /// <summary>
        /// Runs the same search as the parameterless form, with two differences. bonusRate is added
        /// to every per-node rate limit, and nodes from sources that link to the current node join
        /// the search as feeders. It does not raise hunger on entry.
        /// </summary>
        public void takePower(float bonusRate, List<Module> sources)
        {
            this.transferred = 0;
            if (this.currentPower < this.capacity && this.functioning && !this.disabled)
            {
                bool finished = false;
                float use;
                Powered localCap;
                Powered localWalker;

                // standard BFS setup.
                Queue<Powered> pool = new Queue<Powered>();
                List<Powered> touched = new List<Powered>();

                // setup.
                foreach (Powered source in sources)
                {
                    // Sources start with no parent, so the feeder check below can tell which of
                    // them are not yet in this search.
                    source.parent = null;
                }
                    // Intake ceiling for this call, e.g. rate 10 and bonusRate 2 allow 12. Each
                    // new search starts only while transferred is below it.
                    float max = this.rate + bonusRate;

                    foreach (Powered p in this.attached)
                    {
                        if (p.functioning && this.transferred < max)
                        {
                            p.parent = this;
                            pool.Enqueue(p);
                            touched.Add(p);
                            while (pool.Count > 0 && !finished)
                            {
                                bool bail = false;
                                Powered walker = pool.Dequeue();
                                // Only a working node with charge can supply. A working node with
                                // no charge is still expanded through, so charge further out can
                                // be reached.
                                if (walker.currentPower > 0 && walker.functioning)
                                {
                                    // do search.
                                    List<Powered> used = new List<Powered>();
                                    used.Add(walker);
                                    used.Add(walker.parent);
                                    localWalker = walker;

                                    // get how much can be dealt to this object.
                                    use = Math.Min(localWalker.rate + bonusRate - localWalker.transferred, max - this.transferred);

                                    // look up to determine target object and ensure true source.
                                    localCap = localWalker.parent;

                                    // Walks parent links back to the consumer, narrowing use to
                                    // the smallest spare rate on the route and collecting every
                                    // node on it into used, the consumer included. Example: walker
                                    // spare 6, consumer spare 10 and an intermediate conduit with
                                    // rate 5 and transferred 4 give use = min(6, 10) = 6, then
                                    // min(6, 1) = 1.
                                    while (localCap != this && use > 0)
                                    {
                                        used.Add(localCap.parent);
                                        use = Math.Min(use, localCap.rate + bonusRate - localCap.transferred);
                                        localCap = localCap.parent;
                                    }

                                    // Reaching this means the route is intact. If use fell to 0 or
                                    // below partway up, the walk stops early and the node is
                                    // skipped.
                                    if (localCap == this)  // hope that the walker was first because we don't store a reference to the final walker!
                                    {
                                        // find what is available.
                                        use = Math.Min(use, localWalker.currentPower);

                                        // check if greater than amount required.
                                        if (this.currentPower + use >= this.capacity)
                                        {
                                            // This amount would fill the consumer, so only the
                                            // shortfall is taken: capacity 20, charge 18 and use 5
                                            // move 2. finished stays set, so later searches in
                                            // this call queue their start node but never run.
                                            finished = true;
                                            use = this.capacity - this.currentPower;  // overwrite to just what is needed, as the current use is too much.
                                            this.currentPower += use;
                                            this.transferred += use;
                                            this.hunger = 0;
                                            localWalker.currentPower -= use;

                                            // everyone in path used that power.
                                            foreach (Powered p2 in used)
                                            {
                                                p2.transferred += use;
                                            }
                                        }
                                        else  // more power to go.
                                        {
                                            this.currentPower += use;
                                            if (this.hunger > 0)
                                            {
                                                this.hunger--;
                                            }
                                            localWalker.currentPower -= use;

                                            // everyone in path used that power.
                                            foreach (Powered p2 in used)
                                            {
                                                p2.transferred += use;
                                            }
                                        }

                                        // run special event, in case object needs something to happen because it was used.
                                        this.onBoosted();
                                    }
                                    else
                                    {
                                        bail = true;  // can't reach this object.
                                    }
                                }
                                else if (walker.functioning == false)
                                {
                                    bail = true;
                                }
                                // Expansion continues only while the node and the consumer both
                                // have spare rate. A node that is itself in sources is never
                                // expanded from, so a feeder can supply but is not used as a
                                // route.
                                if (!finished && !bail && 
                                    walker.transferred < walker.rate + bonusRate && walker.functioning && 
                                    this.transferred < this.rate + bonusRate && !sources.Contains(walker))
                                {
                                    // add back feeders.
                                    foreach (Powered back in sources)
                                    {
                                        // A feeder joins only if it is working, not yet visited,
                                        // below its rate, and lists the current node among its own
                                        // links. Its parent is then the current node, so its route
                                        // runs through that node.
                                        if (back.functioning && back.parent == null && back.transferred < back.rate + bonusRate && back.attached.Contains(walker))
                                        {
                                            back.parent = walker;
                                            touched.Add(back);
                                            pool.Enqueue(back);
                                        }
                                    }

                                    // add forward availables.
                                    foreach (Powered p3 in walker.attached)
                                    {
                                        // Forward expansion skips reactors, so in this form a
                                        // reactor reaches the search only as a feeder from
                                        // sources.
                                        if (p3.functioning && p3.parent == null && p3.transferred < p3.rate + bonusRate && p3.type != ModuleType.reactor)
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
                                // Clearing parents lets the next attached link search the whole
                                // network again. transferred is not cleared, so rate already used
                                // on a route stays used for the rest of the call.
                                p3.parent = null;
                            }
                            touched.Clear();
                        }
                    }
                    // Changing the order spreads which neighbour is tried first on the next call.
                    this.reorder();
            }
            else
            {
                // A full, broken or disabled consumer is not counted as hungry.
                this.hunger = 0;
            }
        }

        /** Pull power through attached conduits and capacitors. */
        public void takePower()
        {
            this.transferred = 0;
            if (this.currentPower < this.capacity && this.functioning && !this.disabled)
            {
                // One point per call made while short. Each partial transfer below takes one back,
                // so hunger climbs over calls in which the network delivers little.
                this.hunger++;
                bool finished = false;
                float use;
                Powered localCap;
                Powered localWalker;

                // standard BFS setup.
                Queue<Powered> pool = new Queue<Powered>();
                List<Powered> touched = new List<Powered>();

                foreach (Powered p in this.attached)
                {
                    if (p.functioning && this.transferred < this.rate)
                    {
                        p.parent = this;
                        pool.Enqueue(p);
                        touched.Add(p);
                        while (pool.Count > 0 && !finished)
                        {
                            bool bail = false;
                            Powered walker = pool.Dequeue();
                            if (walker.currentPower > 0 && walker.functioning)
                            {
                                // do search.
                                List<Powered> used = new List<Powered>();
                                used.Add(walker);
                                used.Add(walker.parent);
                                localWalker = walker;

                                // get how much can be dealt to this object.
                                use = Math.Min(localWalker.rate - localWalker.transferred, this.rate - this.transferred);

                                // look up to determine target object and ensure true source.
                                localCap = localWalker.parent;

                                while (localCap != this && use > 0)
                                {
                                    used.Add(localCap.parent);
                                    use = Math.Min(use, localCap.rate - localCap.transferred);
                                    localCap = localCap.parent;
                                }

                                if (localCap == this && use > 0)  // hope that the walker was first because we don't store a reference to the final walker!
                                {
                                    // find what is available.
                                    use = Math.Min(use, localWalker.currentPower);

                                    // check if greater than amount required.
                                    if (this.currentPower + use >= this.capacity)
                                    {
                                        finished = true;
                                        use = this.capacity - this.currentPower;  // overwrite to just what is needed, as the current use is too much.
                                        this.currentPower += use;
                                        this.transferred += use;
                                        this.hunger = 0;
                                        localWalker.currentPower -= use;

                                        // everyone in path used that power.
                                        foreach (Powered p2 in used)
                                        {
                                            p2.transferred += use;
                                        }
                                    }
                                    else  // more power to go.
                                    {
                                        this.currentPower += use;
                                        if (this.hunger > 0)
                                        {
                                            this.hunger--;
                                        }
                                        localWalker.currentPower -= use;

                                        // everyone in path used that power.
                                        foreach (Powered p2 in used)
                                        {
                                            p2.transferred = p2.transferred + use;
                                        }
                                    }
                                }
                                else
                                {
                                    bail = true;  // can't reach this object.
                                }
                            }
                            else if (walker.functioning == false)
                            {
                                bail = true;
                            }
                            // Unlike the bonusRate form, this has no feeder list and no reactor
                            // exclusion: any working node not yet visited and below its rate is
                            // queued.
                            if (!finished && !bail && 
                                walker.transferred < walker.rate && walker.functioning && this.transferred < this.rate)
                            {
                                // add new outputs.
                                foreach (Powered p3 in walker.attached)
                                {
                                    if (p3.functioning && p3.parent == null && p3.transferred < p3.rate)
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
                this.reorder();
            }
            else
            {
                this.hunger = 0;
            }
        }

        /// <summary>
        /// Adds any Powered module except PowerUser and its subclasses, and ignores duplicates.
        /// Only this user's list changes; the other module's links are left as they are.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if ((mod.GetType() == typeof(Powered) || 
                (mod.GetType().IsSubclassOf(typeof(Powered)) && mod.GetType() != typeof(PowerUser) && 
                !mod.GetType().IsSubclassOf(typeof(PowerUser)))))
            {
                Powered localMod = mod as Powered;
                if (!this.attached.Contains(localMod))
                {
                    this.attached.Add(localMod);
                }
            }
        }
    }
}
