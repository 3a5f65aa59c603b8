/*
 * Drives AI crew on every ship in a BattleSession and answers target queries. stepAI gives a tick
 * to each non-player crew member who is operating a console and has conThoughts: group 0 consoles
 * get navigation updates and all other groups get gun updates. closestTarget picks the nearest
 * enemy ship on the same grid.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ShipAIManager
    {
        public BattleSession session;
        public Vector2 futurePos;

        public void stepAI(float elapsed)
        {
            foreach (Ship step in session.allShips.Values)
            {
                foreach (Console cons in step.consoles.Values)
                {
                    if(cons.crew != null && !cons.crew.isPlayer && cons.crew.conThoughts != null && cons.crew.state == CrewState.operating)
                    {
                        if (cons.group == 0)
                        {
                            if (CONFIG.debugAI)
                            {
                                cons.crew.conThoughts.navUpdate(cons.crew.interiorAlerts, session, step, cons, elapsed);
                            }
                            else
                            {
                                // Outside debug mode a navigation failure detaches the crew from
                                // the console, so the console is skipped on later ticks until it
                                // has crew again. With CONFIG.debugAI set, the exception
                                // propagates.
                                try
                                {
                                    cons.crew.conThoughts.navUpdate(cons.crew.interiorAlerts, session, step, cons, elapsed);
                                }
                                catch
                                {
                                    cons.crew = null;
                                }
                            }
                        }
                        else
                        {
                            cons.crew.conThoughts.gunUpdate(cons.crew.interiorAlerts, session, step, cons, elapsed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ship nearest source that is not source, not of the user's faction, not of
        /// the dead-ship faction and on the same grid, or null if there is none. A distance of -1
        /// marks that no candidate has been found yet.
        /// </summary>
        public Ship closestTarget(Ship source, Crew user)
        {
            Ship rtn = null;
            float distance = -1;
            foreach(Ship test in session.allShips.Values)
            {
                if(test != source 
                    && test.faction != user.faction
                    && test.faction != CONFIG.deadShipFaction
                    && test.grid == source.grid)
                {
                    float dist = Vector2.Distance(source.position, test.position);
                    if(distance == -1)
                    {
                        distance = dist;
                        rtn = test;
                    }
                    else if(dist < distance)
                    {
                        distance = dist;
                        rtn = test;
                    }
                }
            }
            return rtn;
        }
    }
}
