/*
 * Moves this charger's stored power into powered turret mounts. Mounts attached directly are
 * served first; if power is left, a breadth-first search over the network of attached powered
 * devices reaches the rest. A search path carries only the smallest spare throughput (rate minus
 * transferred) among the devices between the mount's host and this charger. Every device on a path
 * that delivers power has transferred raised by the amount sent. The search records its tree in
 * each device's parent field and sets those fields back to null when each search ends. tryAttach
 * fills the attached list that both phases read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class GunCharger : PowerUser
    {
        /// <summary>
        /// Both constructors create attached, so tryAttach and chargeGuns can use it straight away.
        /// </summary>
        public GunCharger(ModTile[] list)
            : base(list)
        {
            type = ModuleType.gun_charger;
            attached = new List<Powered>();
        }

        public GunCharger()
            : base()
        {
            type = ModuleType.gun_charger;
            attached = new List<Powered>();
        }
        /// <summary>
        /// Matches exact runtime types, so subclasses of the three accepted types are not attached.
        /// A device already in the list is not added twice.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if (mod.GetType() == typeof(Conduit) || mod.GetType() == typeof(Capacitor) ||
                mod.GetType() == typeof(PoweredTurretMount))
            {
                Powered mout = mod as Powered;
                if (!attached.Contains(mout))
                {
                    attached.Add(mout);
                }
            }
        }
        public void chargeGuns()
        {
            if (functioning)
            {
                if (currentPower > 0)
                {
                    // done is set once this charger's power is spent or its work is finished; once set, no
                    // further mounts or searches are served this call.
                    bool done = false;
                    // Direct phase: attached powered mounts are filled in list order. For example,
                    // with 10 in the charger, a first mount with 4 spare becomes full and leaves
                    // 6. A second mount with 8 spare then takes all 6 and sets done. Mounts that
                    // are already full are passed over. This phase changes no transferred totals.
                    foreach (Powered attachedgun in attached)
                    {
                        if (attachedgun.type == ModuleType.powered_mount)
                        {
                            if (attachedgun.functioning)
                            {
                                if (!done)
                                {
                                    float attachedgunspareCapacity = (attachedgun.capacity - attachedgun.currentPower);
                                    if (currentPower > 0)
                                    {
                                        if (attachedgunspareCapacity >= currentPower)
                                        {
                                            attachedgun.currentPower += currentPower;
                                            currentPower = 0;
                                            done = true;
                                        }
                                        else if (attachedgunspareCapacity > 0)
                                        {
                                            currentPower -= attachedgunspareCapacity;
                                            attachedgun.currentPower = attachedgun.capacity;
                                        }
                                    }
                                    else
                                    {
                                        done = true;
                                    }
                                }
                            }
                        }
                        //if this gun doesnt alow progression of algorithm, then we check those connected to it. 
                    }
                    // The search phase runs only while power is left after the direct phase.
                    if (!done)
                    {
                        // min is the search queue, and toclear lists every device whose parent
                        // gets set, so those links can be reset afterward.
                        Queue<Powered> min = new Queue<Powered>();
                        List<Powered> toclear = new List<Powered>();
                        // Each functioning attached device roots its own search, with this charger
                        // as its parent. Because parents are cleared after every search, a device
                        // reached from one root can be reached again from the next.
                        foreach (Powered device in attached)
                        {
                            if (device.functioning)
                            {
                                if (!done)
                                {
                                    device.parent = this;
                                    min.Enqueue(device);
                                    toclear.Add(device);
                                    while (min.Count > 0 && !done)
                                    {
                                        bool skip = false;
                                        Powered dev = min.Dequeue();
                                        if (dev.functioning)
                                        {
                                            if (dev.guns.Count > 0)
                                            {

                                                // Total spare capacity of the mounts hosted by this
                                                // device. A device with no spare capacity passes
                                                // straight on to expanding its neighbours.
                                                float totalgunspence = 0;
                                                foreach (PoweredTurretMount mount in dev.guns)
                                                {
                                                    totalgunspence += mount.capacity - mount.currentPower;
                                                }
                                                if (totalgunspence > 0)
                                                {
                                                    // totalPath collects dev and then its ancestors up
                                                    // to and including this charger. These are the
                                                    // devices whose transferred totals rise if power is
                                                    // sent.
                                                    List<Powered> totalPath = new List<Powered>();
                                                    totalPath.Add(dev);

                                                    totalPath.Add(dev.parent);

                                                    // Walks parent links toward this charger, narrowing
                                                    // thru to the smallest rate minus transferred seen.
                                                    // For example, take the chain charger, A, B, with B
                                                    // hosting mounts, 5 spare throughput on B and 3 on
                                                    // A. thru becomes 3 and the path is B, A, charger.
                                                    // The charger's own throughput is not part of the
                                                    // minimum.
                                                    Powered lastNotNullDevice = dev;
                                                    float thru = lastNotNullDevice.rate - lastNotNullDevice.transferred;
                                                    Powered tempDev = lastNotNullDevice.parent;
                                                    while (tempDev != this && thru > 0)
                                                    {
                                                        totalPath.Add(tempDev.parent);
                                                        thru = Math.Min(thru, tempDev.rate - tempDev.transferred);
                                                        tempDev = tempDev.parent;
                                                    }
                                                    // Reaching this charger means every link had
                                                    // throughput left. Stopping earlier marks the device
                                                    // skipped, so it delivers nothing and its neighbours
                                                    // are not queued.
                                                    if (tempDev == this)
                                                    {
                                                        // The amount is also capped by what the host's
                                                        // mounts can hold.
                                                        thru = Math.Min(thru, totalgunspence);
                                                        // When the path could carry more than the charger
                                                        // holds, all remaining power is sent and the search
                                                        // ends. Mounts are filled in list order until the
                                                        // power runs out.
                                                        if (thru > currentPower)
                                                        {
                                                            done = true;
                                                            thru = currentPower;
                                                            foreach (PoweredTurretMount mount in lastNotNullDevice.guns)
                                                            {
                                                                totalgunspence = mount.capacity - mount.currentPower;
                                                                if (totalgunspence >= currentPower)
                                                                {
                                                                    mount.currentPower += currentPower;
                                                                    currentPower = 0;
                                                                }
                                                                else
                                                                {
                                                                    currentPower -= totalgunspence;
                                                                    mount.currentPower = mount.capacity;
                                                                }
                                                            }
                                                            foreach (Powered pathway in totalPath)
                                                            {
                                                                pathway.transferred += thru;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Otherwise the charger pays thru up front and
                                                            // mythru is spread over the mounts in order. For
                                                            // example, thru 6 across mounts with 4 and 5 spare
                                                            // fills the first and adds 2 to the second. If thru
                                                            // exactly equals the remaining power, this branch
                                                            // runs and leaves power at 0 without setting done.
                                                            currentPower -= thru;
                                                            float mythru = thru;

                                                            foreach (PoweredTurretMount mount in lastNotNullDevice.guns)
                                                            {
                                                                totalgunspence = mount.capacity - mount.currentPower;
                                                                if (totalgunspence >= mythru)
                                                                {
                                                                    mount.currentPower += mythru;
                                                                    mythru = 0;
                                                                }
                                                                else
                                                                {
                                                                    mythru -= totalgunspence;
                                                                    mount.currentPower = mount.capacity;
                                                                }
                                                            }
                                                            foreach (Powered pathway in totalPath)
                                                            {
                                                                pathway.transferred += thru;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        skip = true;
                                                    }
                                                }
                                            }
                                        }
                                        // Neighbours are queued only while the search continues,
                                        // the path to dev was usable, and dev still has
                                        // throughput. A neighbour joins when it is functioning,
                                        // has no parent yet, has throughput left and is not a
                                        // Reactor. Setting its parent marks it as visited.
                                        if (!done && !skip && dev.transferred < dev.rate)
                                        {
                                            foreach (Powered attached in dev.attached)
                                            {
                                                if (attached.functioning && attached.parent == null &&
                                                    attached.transferred < attached.rate &&
                                                    attached.GetType() != typeof(Reactor))
                                                {
                                                    attached.parent = dev;
                                                    toclear.Add(attached);
                                                    min.Enqueue(attached);
                                                }
                                            }
                                        }
                                    }
                                    // Resets every parent set during this root's search, so the
                                    // parent == null test works for the next root and for later
                                    // calls.
                                    foreach (Powered clear in toclear)
                                    {
                                        clear.parent = null;
                                    }
                                    toclear.Clear();
                                }
                            }
                        }

                    }
                }
            }
        }
    }
}
