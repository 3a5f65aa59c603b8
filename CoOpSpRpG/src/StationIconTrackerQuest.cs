/*
 * Passive trigger for marking stations as explored. Whenever the player's current ship changes to
 * a station within 200 units of an unexplored station_r1_a point, it marks that point explored in
 * both the sector terrain data and the map icons. test always returns false, so it never completes
 * on its own, and tested limits the scan to once per change of ship.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Check for stations, and update the map icons once found, works as a passive globaltrigger
    /// </summary>
    public class StationIconTrackerQuest : TriggerEvent
    {
        UInt64 tested;

        public StationIconTrackerQuest()
        {
            name = "track_gates";
        }

        void swapIcon()
        {
            // Icons for the session's current grid. A null list only skips the icon step.
            List<POEIcon> sectorIcons = PLAYER.currentWorld.getIcons(PLAYER.currentSession.grid);

            //update the real poi list
            SectorTerrainList terrain = PLAYER.currentSession.terrainInfo;
            if (terrain != null && terrain.interestValues != null)
            {
                for (int i = 0; i < terrain.interestValues.Length; i++)
                {
                    // Uses the terrain's own point arrays and the same 200-unit radius as test.
                    // Every matching point is renamed, not just the first.
                    if (Vector2.Distance(terrain.interestPoints[i], PLAYER.currentShip.position) < 200 &&
                        terrain.interestValues[i] == "station_r1_a")
                    {
                        terrain.interestValues[i] = "station_r1_a_explored";
                    }
                }

                // Points the session's values at the terrain's array, so later checks see the
                // explored name and no longer match station_r1_a.
                PLAYER.currentSession.valuesOfInterest = terrain.interestValues;
            }

            //update the icon on the ui
            if (sectorIcons != null && BACKDROP.interestIcons.ContainsKey("station_r1_a_explored"))
            {
                for (int i = 0; i < sectorIcons.Count; i++)
                {
                    if (sectorIcons[i].flag == "station_r1_a" && Vector2.Distance(sectorIcons[i].position, PLAYER.currentShip.position) < 200)
                    {
                        POEIcon newIcon = BACKDROP.interestIcons["station_r1_a_explored"];
                        newIcon.flag = "station_r1_a_explored";
                        newIcon.position = sectorIcons[i].position;

                        sectorIcons[i] = newIcon; 
                    }
                }
            }
        }

        public override bool test(float elapsed)
        {
            if (PLAYER.currentShip != null && PLAYER.currentShip.id != tested)
            {
                tested = PLAYER.currentShip.id;

                if (PLAYER.currentShip.GetType() == typeof(Station) && PLAYER.currentSession.pointsOfInterest != null)
                {
                    for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length; i++)
                    {
                        if (Vector2.Distance(PLAYER.currentSession.pointsOfInterest[i], PLAYER.currentShip.position) < 200 &&
                            PLAYER.currentSession.valuesOfInterest[i] == "station_r1_a")
                        {
                            swapIcon();
                            break;
                        }
                    }
                }
            }

            return false;
        }
    }
}
