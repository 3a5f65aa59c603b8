/*
 * Power-storing module whose loss can start a fire elsewhere in the power network. tryAttach
 * builds the attached list that whenBroken walks, and animate turns the stored charge into the
 * fill level of its CapacitorAnim. whenBroken empties the charge and, on real damage, may walk a
 * random route through attached modules and set the first tile of the last one burning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class Capacitor : Powered
    {
        public Capacitor(ModTile[] list)
            : base(list)
        {
            type = ModuleType.capacitor;
            attached = new List<Powered>();
        }

        public Capacitor()
        {
            type = ModuleType.capacitor;
            attached = new List<Powered>();
        }

        /// <summary>
        /// Accepts exactly Powered, any Powered subclass (power users included) or a Reactor; each
        /// module is added only once.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if ((mod.GetType() == typeof(Powered))
                || mod.GetType().IsSubclassOf(typeof(Powered))
                || ((mod.GetType() == typeof(Reactor)) &&
                 (mod.GetType() != typeof(PowerUser))
                    && !mod.GetType().IsSubclassOf(typeof(PowerUser))))
            {
                Powered init = mod as Powered;
                if (!attached.Contains(init))
                {
                    attached.Add(init);
                }
            }
        }

        public override void animate(float elapsed)
        {
            if (animation != null)
            {
                CapacitorAnim anim = animation as CapacitorAnim;
                if (functioning)
                {
                    // Fill fraction: 30 power in a capacity of 120 gives 0.25.
                    anim.filled = currentPower / capacity;
                }
                else
                {
                    anim.filled = 0;
                }
            }
        }

        public override void whenBroken(bool shardRemoval)
        {
            currentPower = 0;
            if (animation != null)
            {
                (animation as CapacitorAnim).filled = 0;
            }
            if (!shardRemoval)
            {
                if (cosm != null)
                {
                    cosm.announce("-capacitor");
                }
                // The base fire chance is 0.7; a player talent on the current cosm scales it, for
                // example by 0.5 to give 0.35.
                double chanceToCatch = 0.7;
                if (cosm == PROCESS_REGISTER.currentCosm)
                {
                    if (PLAYER.talents.lessExploding)
                    {
                        chanceToCatch *= PLAYER.talents.reducedFireChance;
                    }
                }
                if (attached.Count > 0 && RANDOM.chance(chanceToCatch))
                {
                    // Random walk: route records the modules already left, chanceToExtend caps the
                    // number of steps, and backEnd is the current module, starting at a random
                    // attached one. With a cap of 0, the fire lands on that first module.
                    List<Powered> route = new List<Powered>();
                    int chanceToExtend = RANDOM.Next(30);
                    bool complete = false;
                    Powered backEnd = attached[RANDOM.Next(attached.Count)];
                    for (int i = 0; i < chanceToExtend && !complete; )
                    {
                        // With more than two links, the walk takes the first unvisited non-reactor
                        // neighbour, and it ends when there is none.
                        if (backEnd.attached.Count > 2)//try to find a route that doesn't go through the reactor...leaving it last
                        {
                            Powered skip = null;
                            foreach (Powered p in backEnd.attached)
                            {
                                if (!route.Contains(p))
                                {
                                    if (p.type != ModuleType.reactor)
                                    {
                                        skip = p;
                                        break;
                                    }
                                }
                            }
                            if (skip == null)
                            {
                                complete = true;
                            }
                            else
                            {
                                route.Add(backEnd);
                                backEnd = skip;
                                i++;
                            }
                        }
                        else if (backEnd.attached.Count > 1)
                        {
                            // With exactly two links, it moves to the first neighbour not yet in
                            // route. The step counts even when no such neighbour is found, so the
                            // walk then stays on the same module until it reaches the cap.
                            foreach (Powered p in backEnd.attached)
                            {
                                if (!route.Contains(p))
                                {
                                    route.Add(backEnd);
                                    backEnd = p;
                                    break;
                                }
                            }
                            i++;
                        }
                        else
                        {
                            // A dead end with one link or none ends the walk there.
                            complete = true;
                        }
                    }
                    // The tile gains one more than RANDOM.Next(3) in burning, and only while its
                    // burning is under 25.
                    int sum = RANDOM.Next(3);
                    sum++;
                    if (backEnd.tiles[0].burning < 25)
                    {
                        backEnd.tiles[0].burning += (byte)(sum);
                        if (cosm != null)
                        {
                            // The fire is announced with ten times the usual granularity, and the
                            // chat message appears only on the player's current cosm.
                            cosm.announce("+fire", CONFIG.granularity * 10);
                            if (cosm == PROCESS_REGISTER.currentCosm)
                            {
                                SCREEN_MANAGER.widgetChat.AddMessage("A fire has started on your ship.", MessageTarget.subject);
                            }
                        }
                    }
                }
            }
        }
    }
}
