/*
 * Spawns enemy ships of one type and faction at the session's points of interest whose label
 * equals the given string. With no count (count left at -1), every matching point gets one enemy
 * on each call of test. With a count, the matching positions are collected, shuffled once and used
 * in turn until that many enemies exist. Both paths build and register each ship the same way, and
 * test always returns false, so spawning is its only effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class AttackPlayerWithNonFactionStage : QuestStage
    {
        string point;
        public int enemytype;
        /// <summary>
        /// -1 means no count was given; the three-argument constructor leaves it there, and that
        /// selects the one-enemy-per-point path in test.
        /// </summary>
        public int count = -1;
        public ulong fac = 0;

        public AttackPlayerWithNonFactionStage(ulong faction, int type, string pointOfInterest)
        {
            point = pointOfInterest;
            enemytype = type;
            fac = faction;
        }

        public AttackPlayerWithNonFactionStage(ulong faction, int type, string pointOfInterest, int howMany)
        {
            point = pointOfInterest;
            enemytype = type;
            count = howMany;
            fac = faction;
        }

        public override bool test(float elapsed)
        {
            // Example: if three points carry the label in point, this call spawns three enemies,
            // one on each.
            if (count == -1)
            {
                if (point != null && PLAYER.currentSession.valuesOfInterest != null)
                {
                    for (int i = 0; i < PLAYER.currentSession.valuesOfInterest.Length; i++)
                    {
                        // valuesOfInterest and pointsOfInterest are read with the same index, so
                        // the label at i names the position at i.
                        if (PLAYER.currentSession.valuesOfInterest[i] == point)
                        {
                            Ship enemy = SHIPBAG.makeEnemy(enemytype);
                            enemy.position = PLAYER.currentSession.pointsOfInterest[i];
                            enemy.grid = PLAYER.currentSession.grid;
                            enemy.setID(PLAYER.currentWorld.getUID());
                            enemy.setFaction(fac);
                            enemy.hackingAvailable = 0;
                            // In both paths the ship is added to the session before cosm.init runs
                            // on it.
                            PLAYER.currentSession.addLocalShip(enemy, SessionEntry.flyin);
                            enemy.cosm.init();
                        }
                    }
                }
            }
            else
            {
                //heads up, don't run this section every frame or you will get a lot of ships
                List<Vector2> spawnpoints = new List<Vector2>();

                //add known spawnpoints
                if (point != null && PLAYER.currentSession.valuesOfInterest != null)
                {
                    // Each matching position is added once, so a count larger than the number of
                    // points reuses positions through the wrap-around below.
                    for (int i = 0; i < PLAYER.currentSession.valuesOfInterest.Length; i++)
                    {
                        if (PLAYER.currentSession.valuesOfInterest[i] == point)
                        {
                            spawnpoints.Add(PLAYER.currentSession.pointsOfInterest[i]);
                        }
                    }
                }

                //shuffle them so I don't have to shuffle later
                RANDOM.shuffle<Vector2>(ref spawnpoints);


                //spawn enemies
                int whichPoint = 0;
                // If no point matches, spawnpoints is empty and no enemy is spawned.
                for (int i = 0; i < count && spawnpoints.Count > 0; i++)
                {
                    //wrap around when there are more enemies than spawn points
                    if (whichPoint >= spawnpoints.Count)
                    {
                        whichPoint = 0;
                    }
                    Ship enemy = SHIPBAG.makeEnemy(enemytype);
                    enemy.position = spawnpoints[whichPoint];
                    enemy.grid = PLAYER.currentSession.grid;
                    enemy.setID(PLAYER.currentWorld.getUID());
                    enemy.setFaction(fac);
                    enemy.hackingAvailable = 0;
                    PLAYER.currentSession.addLocalShip(enemy, SessionEntry.flyin);
                    enemy.cosm.init();

                    // Example: count 5 with shuffled points A and B gives whichPoint 0,1,0,1,0,
                    // placing enemies at A, B, A, B, A.
                    whichPoint += 1;
                }
            }

            return false;
        }
    }
}
