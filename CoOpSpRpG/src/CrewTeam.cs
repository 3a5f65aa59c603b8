/*
 * Holds the shared settings of a team of crew: its console goal type, the set of threatening
 * faction ids, aggro radius, destination and home, focus and owned ship ids. It saves and loads
 * them in binary. writeData and readData must keep the same field order, and ignoreAggression and
 * orderid are not part of that data. The threat set is changed through applyFactionThreat and
 * threaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace CoOpSpRpG
{
    public class CrewTeam
    {
        public const float deaggroRadiusCoeff = 1.5f;
        public ConsoleGoalType goalType = ConsoleGoalType.kill_enemies;
        /// <summary>
        /// Faction ids this team treats as hostile; readData and applyFactionThreat replace or
        /// extend this set.
        /// </summary>
        public HashSet<ulong> threats = new HashSet<ulong>();
        public float aggroRadius = 10000f;

        public Point destinationGrid;

        public ulong homeid = 0;
        public ulong orderid = 0;
        public ulong focus = 0;
        //controls retreat conditions
        public Vector2 destination = Vector2.Zero;//whether to go back to ship
        public ulong ownedShip = 0;

        public bool ignoreAggression = false;


        public CrewTeam()
        {

        }

        public CrewTeam(BinaryReader r)
        {
            readData(r);
        }

        public void readData(BinaryReader r)
        {
            // Reads fields in exactly writeData's order: goal, grid point, threat count and ids,
            // focus, home, destination, owned ship, aggro radius.
            goalType = (ConsoleGoalType)r.ReadUInt32();
            destinationGrid = new Point(r.ReadInt32(), r.ReadInt32());

            // The threat count is an Int32 prefix, and the set is cleared first so loaded data
            // replaces the old threats instead of merging with them.
            int threatLength = r.ReadInt32();
            threats.Clear();

            for (int i = 0; i < threatLength; ++i)
            {
                threats.Add(r.ReadUInt64());
            }

            focus = r.ReadUInt64();
            homeid = r.ReadUInt64();

            destination = new Vector2(r.ReadSingle(), r.ReadSingle());
            ownedShip = r.ReadUInt64();

            aggroRadius = r.ReadSingle();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)goalType);
            w.Write(destinationGrid.X);
            w.Write(destinationGrid.Y);

            //200804 - don't want to send repetitive info if avoidable
            IEnumerable<ulong> distinctFactions = threats.Distinct();
            // The count is written before the ids so readData knows how many UInt64 values follow.
            w.Write(distinctFactions.Count());
            foreach (ulong g in distinctFactions)
            {
                w.Write(g);
            }

            w.Write(focus);
            w.Write(homeid);

            w.Write(destination.X);
            w.Write(destination.Y);
            w.Write(ownedShip);

            w.Write(aggroRadius);
        }

        /// <summary>
        /// In both paths the threat set ends up holding exactly tfac's ids. For example, {1,2} with
        /// [2,3] is reset to {2,3}, and {1} with [1,4] gains 4.
        /// </summary>
        public void applyFactionThreat(ulong[] tfac)
        {
            //recreate list if two lists don't match up
            if (threats != null)
            {
                //200801 - if a threat is missing from the new list, definitely need reset
                for (int i = 0; i < threats.Count; ++i)
                {
                    if (!tfac.Contains(threats.ElementAt(i)))
                    {
                        threats.Clear();
                        foreach (ulong f in tfac)
                        { threats.Add(f); }
                        return;
                    }
                }

                //200801 - we verified that all the threats are already included
                //so we just add the new ones to the end of the list
                for (int i = 0; i < tfac.Length; ++i)
                {
                    if (!threats.Contains(tfac[i]))
                    {
                        threats.Add(tfac[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the faction as a threat and returns true only when it was not already present.
        /// </summary>
        public bool threaten(ulong threat)
        {
            if (!threats.Contains(threat))
            {
                threats.Add(threat);
                return true;
            }
            return false;
        }
    }
}
