/*
 * Holds one dungeon's layout and runtime state. offerPoint files named map points into event,
 * room, ambush, turret and patrol groups, and the offer/track methods record ids of stations,
 * turrets, patrols and spawned ships. calculateStats walks every point through allPoints to set a
 * center and a span. writeData and the BinaryReader constructor form a matching binary format that
 * begins with the marker 55, and readData1 must read fields in exactly the order writeData writes
 * them. clear resets the runtime state but keeps the layout points, station ids, patrol routes,
 * location, id and biome.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Lidgren.Network;
using Steamworks;
using System.Management;
using System.IO;
using System.IO.Compression;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class Dungeon
    {
        /// <summary>
        /// Grid position of the dungeon, stored as two Int32 values, X then Y.
        /// </summary>
        public Point location;
        public string id;
        /// <summary>
        /// Filled by offerPoint for any name containing "event", whatever its number of underscore
        /// parts.
        /// </summary>
        public List<Vector2> eventLocations;
        /// <summary>
        /// These three maps are keyed by the second underscore part of the point name, so points
        /// sharing that part form one group.
        /// </summary>
        public Dictionary<string, List<Vector2>> ambushPoints;
        public Dictionary<string, List<Vector2>> turretsPoints;
        public Dictionary<string, List<Vector2>> patrolPoints;
        /// <summary>
        /// roomTags, roomSpots and roomSizes are parallel lists in which index i describes one
        /// room. offerPoint creates and appends to all three together, and writeData indexes the
        /// other two by roomTags' index, so they must stay the same length.
        /// </summary>
        public List<string> roomTags;
        public List<Vector2> roomSpots;
        public List<float> roomSizes;

        /// <summary>
        /// These id lists are created lazily. Null means nothing has been recorded yet, and
        /// writeData then writes a false flag instead of a count.
        /// </summary>
        public List<ulong> stationIDs;
        public List<ulong> turretIDs;
        public List<ulong> patrolIDs;
        public List<ulong> spawnedIDs;

        /// <summary>
        /// Patrol ids mapped to patrol route names. It is not required for the route name to be in the list of patrol points!
        /// </summary>
        public Dictionary<ulong, string> patrolRoutes;

        public bool occupied;
        /// <summary>
        /// Names passed to spring, in call order, with duplicates kept; null until the first call.
        /// </summary>
        public List<string> sprung;

        public DungeonEventType eventType;
        /// <summary>
        /// timeSinceSeen and age are both reset to zero by clear and are saved by writeData.
        /// </summary>
        public float timeSinceSeen;
        public float age;
        /// <summary>
        /// averageLocation and radius are set only by calculateStats.
        /// </summary>
        public Vector2 averageLocation;
        public float radius;

        public bool completed;

        public DungeonBiome biome;

        /// <summary>
        /// Clears the completion and occupancy flags, the timers and the event type, and drops the
        /// sprung, patrol, turret and spawned id lists. Layout points, stationIDs and patrolRoutes
        /// are left as they are.
        /// </summary>
        public void clear()
        {
            completed = false;
            occupied = false;
            age = 0;
            timeSinceSeen = 0;
            eventType = DungeonEventType.none;
            sprung = null;
            patrolIDs = null;
            turretIDs = null;
            spawnedIDs = null;
        }

        /// <summary>
        /// Lazily yields event locations, then room spots, then ambush, turret and patrol points,
        /// skipping any collection that is null. Each enumeration starts again from the first
        /// collection, and room tags and sizes are not included.
        /// </summary>
        public IEnumerable<Vector2> allPoints()
        {
            if (eventLocations != null)
            {
                foreach (Vector2 vector in eventLocations)
                {
                    yield return vector;
                }
            }
            if (roomSpots != null)
            {
                foreach (Vector2 vector in roomSpots)
                {
                    yield return vector;
                }
            }
            if (ambushPoints != null)
            {
                foreach (List<Vector2> vectorList in ambushPoints.Values)
                {
                    foreach (Vector2 vector in vectorList)
                    {
                        yield return vector;
                    }
                }
            }
            if (turretsPoints != null)
            {
                foreach (List<Vector2> vectorList in turretsPoints.Values)
                {
                    foreach (Vector2 vector in vectorList)
                    {
                        yield return vector;
                    }
                }
            }
            if (patrolPoints != null)
            {
                foreach (List<Vector2> vectorList in patrolPoints.Values)
                {
                    foreach (Vector2 vector in vectorList)
                    {
                        yield return vector;
                    }
                }
            }
        }

        /// <summary>
        /// Averages all points to get the center and takes the largest distance between any two
        /// points as the radius. For example, points (0,0) and (3,4) give averageLocation (1.5,2)
        /// and radius 5.
        /// </summary>
        public void calculateStats()
        {
            float maxDist = 0f;
            Vector2 avg = Vector2.Zero;
            float count = 0f;

            foreach (Vector2 spot in allPoints())
            {
                avg += spot;
                count += 1f;

                // The inner loop enumerates allPoints again for every outer point, so the cost
                // grows with the square of the point count, and each point is also paired with
                // itself at distance 0.
                foreach (Vector2 spot2 in allPoints())
                {
                    float dist = Vector2.Distance(spot, spot2);
                    if (dist > maxDist)
                    {
                        maxDist = dist;
                    }
                }
            }

            // With no points, this guard avoids a division by zero, and averageLocation and radius
            // keep whatever values they already had.
            if (count > 0f)
            {
                averageLocation = avg / count;
                radius = maxDist;
            }
        }

        /// <summary>
        /// Creates the list on first use and then appends, so the same name can appear more than
        /// once.
        /// </summary>
        public void spring(string s)
        {
            if (sprung == null)
                sprung = new List<string>();

            sprung.Add(s);
        }

        public Dungeon() { }

        /// <summary>
        /// Reads a UInt32 marker. Only the value 55 leads to readData1. Otherwise the object keeps
        /// default field values, and the reader stays just past those four bytes.
        /// </summary>
        public Dungeon(BinaryReader r)
        {
            if (r.ReadUInt32() == 55)
                readData1(r);

            return;
        }

        /// <summary>
        /// Each optional collection is written as a bool presence flag, then an Int32 count, then
        /// its entries. Strings use BinaryWriter's length-prefixed form. readData1 depends on this
        /// exact order, so any change here must be matched there.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write((UInt32)55);
            w.Write(location.X);
            w.Write(location.Y);
            w.Write(id);

            // The enum is stored as UInt32, and readData1 casts it back without checking the
            // range.
            w.Write((UInt32)eventType);
            w.Write(timeSinceSeen);

            w.Write(completed);

            w.Write(averageLocation.X);
            w.Write(averageLocation.Y);
            w.Write(radius);

            w.Write(eventLocations != null);
            if (eventLocations != null)
            {
                w.Write(eventLocations.Count);
                foreach (Vector2 spot in eventLocations)
                {
                    w.Write(spot.X);
                    w.Write(spot.Y);
                }
            }

            w.Write(ambushPoints != null);
            if (ambushPoints != null)
            {
                w.Write(ambushPoints.Count);
                // Keys come out in the Dictionary's enumeration order. The reader rebuilds each
                // map by key, so that order does not matter.
                foreach (String key in ambushPoints.Keys)
                {
                    w.Write(key);
                    List<Vector2> value = ambushPoints[key];
                    w.Write(value.Count);
                    foreach (Vector2 spot in value)
                    {
                        w.Write(spot.X);
                        w.Write(spot.Y);
                    }
                }
            }

            w.Write(turretsPoints != null);
            if (turretsPoints != null)
            {
                w.Write(turretsPoints.Count);
                foreach (String key in turretsPoints.Keys)
                {
                    w.Write(key);
                    List<Vector2> value = turretsPoints[key];
                    w.Write(value.Count);
                    foreach (Vector2 spot in value)
                    {
                        w.Write(spot.X);
                        w.Write(spot.Y);
                    }
                }
            }

            w.Write(patrolPoints != null);
            if (patrolPoints != null)
            {
                w.Write(patrolPoints.Count);
                foreach (String key in patrolPoints.Keys)
                {
                    w.Write(key);
                    List<Vector2> value = patrolPoints[key];
                    w.Write(value.Count);
                    foreach (Vector2 spot in value)
                    {
                        w.Write(spot.X);
                        w.Write(spot.Y);
                    }
                }
            }

            // Each room entry is its tag, X, Y and size. roomSpots and roomSizes need at least
            // roomTags.Count items, or the indexing throws.
            w.Write(roomTags != null);
            if (roomTags != null)
            {
                w.Write(roomTags.Count);
                for (int a = 0; a < roomTags.Count; a ++)
                {
                    w.Write(roomTags[a]);
                    w.Write(roomSpots[a].X);
                    w.Write(roomSpots[a].Y);
                    w.Write(roomSizes[a]);
                }
            }

            w.Write(stationIDs != null);
            if (stationIDs != null)
            {
                w.Write(stationIDs.Count);
                for (int a = 0; a < stationIDs.Count; a ++)
                {
                    w.Write(stationIDs[a]);
                }
            }

            w.Write(turretIDs != null);
            if (turretIDs != null)
            {
                w.Write(turretIDs.Count);
                for (int a = 0; a < turretIDs.Count; a++)
                {
                    w.Write(turretIDs[a]);
                }
            }

            w.Write(patrolIDs != null);
            if (patrolIDs != null)
            {
                w.Write(patrolIDs.Count);
                for (int a = 0; a < patrolIDs.Count; a++)
                {
                    w.Write(patrolIDs[a]);
                }
            }

            // Each route entry is a UInt64 patrol id followed by the route name.
            w.Write(patrolRoutes != null);
            if (patrolRoutes != null)
            {
                w.Write(patrolRoutes.Count);
                foreach (UInt64 id in patrolRoutes.Keys)
                {
                    w.Write(id);
                    w.Write(patrolRoutes[id]);
                }
            }

            // Toggle!
            w.Write(true);
            // The literal true written just before this marks that the occupied/sprung block
            // follows. readData1 reads that flag first and skips the whole block when it is false.
            w.Write(occupied);
            w.Write(sprung != null);
            if (sprung != null)
            {
                w.Write(sprung.Count);
                foreach (string s in sprung)
                {
                    w.Write(s);
                }
            }

            // This second block flag covers spawnedIDs, biome, age and the trailing false.
            // readData1 reads all of them only when the flag is true.
            w.Write(true);
            w.Write(spawnedIDs != null);
            if (spawnedIDs != null)
            {
                w.Write(spawnedIDs.Count);
                for (int a = 0; a < spawnedIDs.Count; a ++)
                {
                    w.Write(spawnedIDs[a]);
                }
            }
            // The biome is stored as Int32 and cast back without a range check.
            w.Write((int)biome);
            // The false written after age is read and thrown away by readData1 but still takes one
            // byte in the stream.
            w.Write(age);

            // DEPRECATED 
            w.Write(false);
        }

        /// <summary>
        /// Reads everything after the 55 marker in the same order writeData writes it. A mismatch
        /// in any field misaligns every read after it.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            // C# evaluates arguments left to right, so X is read before Y, matching the write
            // order.
            location = new Point(r.ReadInt32(), r.ReadInt32());
            id = r.ReadString();

            eventType = (DungeonEventType)r.ReadUInt32();
            timeSinceSeen = r.ReadSingle();
            completed = r.ReadBoolean();
            averageLocation = new Vector2(r.ReadSingle(), r.ReadSingle());
            radius = r.ReadSingle();

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                // The list capacity comes straight from the stream, so a negative count makes the
                // List constructor throw ArgumentOutOfRangeException.
                eventLocations = new List<Vector2>(count);
                for (int a = 0; a < count; a++)
                {
                    eventLocations.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                ambushPoints = new Dictionary<string, List<Vector2>>();
                for (int a = 0; a < count; a++)
                {
                    string name = r.ReadString();
                    int subcount = r.ReadInt32();
                    List<Vector2> spots = new List<Vector2>(subcount);
                    for (int b = 0; b < subcount; b++)
                    {
                        spots.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                    }
                    // Assigning through the indexer means a repeated group name replaces the
                    // earlier list instead of throwing.
                    ambushPoints[name] = spots;
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                turretsPoints = new Dictionary<string, List<Vector2>>();
                for (int a = 0; a < count; a++)
                {
                    string name = r.ReadString();
                    int subcount = r.ReadInt32();
                    List<Vector2> spots = new List<Vector2>(subcount);
                    for (int b = 0; b < subcount; b++)
                    {
                        spots.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                    }
                    turretsPoints[name] = spots;
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                patrolPoints = new Dictionary<string, List<Vector2>>();
                for (int a = 0; a < count; a++)
                {
                    string name = r.ReadString();
                    int subcount = r.ReadInt32();
                    List<Vector2> spots = new List<Vector2>(subcount);
                    for (int b = 0; b < subcount; b++)
                    {
                        spots.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                    }
                    patrolPoints[name] = spots;
                }
            }

            // All three room lists are created together, even for a count of zero, which keeps
            // them the same length.
            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                roomTags = new List<string>(count);
                roomSpots = new List<Vector2>(count);
                roomSizes = new List<float>(count);

                for (int a = 0; a < count; a ++)
                {
                    roomTags.Add(r.ReadString());
                    roomSpots.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                    roomSizes.Add(r.ReadSingle());
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                stationIDs = new List<ulong>(count);
                for (int a = 0; a < count; a ++)
                {
                    stationIDs.Add(r.ReadUInt64());
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                turretIDs = new List<ulong>(count);
                for (int a = 0; a < count; a++)
                {
                    turretIDs.Add(r.ReadUInt64());
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                patrolIDs = new List<ulong>(count);
                for (int a = 0; a < count; a++)
                {
                    patrolIDs.Add(r.ReadUInt64());
                }
            }

            if (r.ReadBoolean())
            {
                int count = r.ReadInt32();
                patrolRoutes = new Dictionary<ulong, string>();
                for (int a = 0; a < count; a ++)
                {
                    ulong id = r.ReadUInt64();
                    // The id is read before the name, matching writeData, and a repeated id keeps
                    // the last name read.
                    patrolRoutes[id] = r.ReadString();
                }
            }

            // When this flag is false, occupied stays false and sprung stays null.
            if (r.ReadBoolean())
            {
                occupied = r.ReadBoolean();
                if (r.ReadBoolean())
                {
                    int count = r.ReadInt32();
                    sprung = new List<string>(count);
                    for (int a = 0; a < count; a++)
                    {
                        sprung.Add(r.ReadString());
                    }
                }
            }

            // When this flag is false, spawnedIDs stays null, biome keeps its default and age
            // stays zero.
            if (r.ReadBoolean())
            {
                if (r.ReadBoolean())
                {
                    int count = r.ReadInt32();
                    spawnedIDs = new List<ulong>(count);
                    for (int a = 0; a < count; a ++)
                    {
                        spawnedIDs.Add(r.ReadUInt64());
                    }
                }
                biome = (DungeonBiome)r.ReadInt32();
                age = r.ReadSingle();
                // Consumes the trailing bool that writeData always writes as false.
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching id, so an id added twice by offerPatrol leaves
        /// one copy. Missing ids or null collections are ignored.
        /// </summary>
        public void removePatrol(UInt64 id)
        {
            if (patrolIDs != null)
            {
                patrolIDs.Remove(id);
            }
            if (patrolRoutes != null)
            {
                patrolRoutes.Remove(id);
            }
        }

        /// <summary>
        /// Appends the id even if it is already present, while patrolRoutes keeps one entry per id,
        /// with the latest tag overwriting the old one.
        /// </summary>
        public void offerPatrol(UInt64 id, string tag)
        {
            if (patrolIDs == null)
            {
                patrolIDs = new List<ulong>();
            }
            if (patrolRoutes == null)
            {
                patrolRoutes = new Dictionary<ulong, string>();
            }
            patrolIDs.Add(id);
            patrolRoutes[id] = tag;
        }

        /// <summary>
        /// Creates the list on first use and allows duplicate ids. offerStation and trackShip
        /// behave the same way.
        /// </summary>
        public void offerTurret(UInt64 id)
        {
            if (turretIDs == null)
            {
                turretIDs = new List<ulong>();
            }
            turretIDs.Add(id);
        }

        public void offerStation(UInt64 id)
        {
            if (stationIDs == null)
            {
                stationIDs = new List<ulong>();
            }
            stationIDs.Add(id);
        }

        public void trackShip(UInt64 id)
        {
            if (spawnedIDs == null)
            {
                spawnedIDs = new List<ulong>();
            }
            spawnedIDs.Add(id);
        }

        /// <summary>
        /// Splits the name on underscores and tests it, ignoring case, against room, someturrets,
        /// ambush, randpatrol and event in that order. The first match stores the point and
        /// returns, and names that match none are ignored. A name containing "room" without exactly
        /// four parts falls through to the later tests.
        /// </summary>
        public void offerPoint(string name, Vector2 spot)
        {
            string[] splits = name.Split('_');
            if (name.ToLower().Contains("room") && splits.Length == 4)
            {
                if (roomTags == null)
                {
                    roomTags = new List<string>();
                    roomSpots = new List<Vector2>();
                    roomSizes = new List<float>();
                }
                // For "Room_1500_lab_1", the tag is "lab" and the size parsed from the second part
                // is 1500.
                roomTags.Add(splits[2]);
                roomSpots.Add(spot);

                float size = 2000;
                float.TryParse(splits[1], out size);
                roomSizes.Add(size);
                return;
            }
            // For "SomeTurrets_A_1", the point joins group "A". Ambush and randpatrol names use
            // the same three-part layout.
            if (name.ToLower().Contains("someturrets") && splits.Length == 3)
            {
                if (turretsPoints == null)
                {
                    turretsPoints = new Dictionary<string, List<Vector2>>();
                }
                if (!turretsPoints.ContainsKey(splits[1]))
                {
                    turretsPoints[splits[1]] = new List<Vector2>();
                }
                turretsPoints[splits[1]].Add(spot);
                return;
            }
            if (name.ToLower().Contains("ambush") && splits.Length == 3)
            {
                if (ambushPoints == null)
                {
                    ambushPoints = new Dictionary<string, List<Vector2>>();
                }
                if (!ambushPoints.ContainsKey(splits[1]))
                {
                    ambushPoints[splits[1]] = new List<Vector2>();
                }
                ambushPoints[splits[1]].Add(spot);
                return;
            }
            if (name.ToLower().Contains("randpatrol") && splits.Length == 3)
            {
                if (patrolPoints == null)
                {
                    patrolPoints = new Dictionary<string, List<Vector2>>();
                }
                if (!patrolPoints.ContainsKey(splits[1]))
                {
                    patrolPoints[splits[1]] = new List<Vector2>();
                }
                patrolPoints[splits[1]].Add(spot);
                return;
            }
            // Event names need no particular number of parts, so this test also catches names that
            // failed the part-count checks above.
            if (name.ToLower().Contains("event"))
            {
                if (eventLocations == null)
                {
                    eventLocations = new List<Vector2>();
                }
                eventLocations.Add(spot);
                return;
            }
        }
    }
}
