/*
 * Turns ships, stations, ore rocks, shards and terrain into WorldActor records made of plain
 * fields and pixel arrays, and turns those records back into live game objects. Every serialized
 * record starts with a uint format tag. From the third draft on, an Int64 byte count and the
 * payload follow. parse reads the tag, copies exactly that many bytes into a private stream and
 * hands them to the readDataN method that knows that layout. The instance writeData always emits
 * the newest layout, while the static nondestructWrite methods and exportStationFlotilla write
 * older layouts straight from a live object without building an actor. The object constructors
 * take over the item's data, point the item's cosm at this actor, clear writeFinished and dispose
 * the item; the getShard, getShip, getOre and getStation methods rebuild an object only when type
 * is their own kind and return null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Steamworks;
using System.Management;
using System.IO;

namespace CoOpSpRpG
{
    // a binary blob of actor data representing a customized ship, station, shard, or any custom ship-like structure. can be read/written to file and resent via networking. pass it a byte[] if you can.
    public class WorldActor
    {
        /// <summary>
        /// Chooses which getX method can rebuild this actor; each of them returns null unless type
        /// matches its own kind, so a station record asked for a ship yields null rather than an
        /// exception.
        /// </summary>
        public ActorType type;
        /// <summary>
        /// In getShip's template path a value of 0 is treated as having no id, and a fresh one is
        /// drawn from IDBAG.getUID instead.
        /// </summary>
        public ulong id;
        /// <summary>
        /// Holds the unlock index for ships and stations, the shard's mass truncated to an int for
        /// actors built from a Shard, and the terrain index for terrain. When a ship record carries
        /// no pixel data, getShip passes it to SHIPBAG.makeEnemy to pick the template.
        /// </summary>
        public int intval;
        public Point grid;
        public Vector2 position;
        /// <summary>
        /// Filled from the item's artOrigin when built from a live object. getStation overwrites it
        /// with the pixel centroid it computes before using it as the station's art origin.
        /// </summary>
        public Vector2 centerOfMass;
        public Vector2 velocity;
        public float rotation;
        public float rotationVelocity;
        /// <summary>
        /// Set to 2000 by the ship constructors, 0 for stations, ore and fading ships, or the
        /// cosm's top speed when console 0 is crewed. None of the getX methods copies it onto the
        /// rebuilt object.
        /// </summary>
        public float speed;
        // is this station accepting ships for docking purposes?
        public bool dockingActive;
        /// <summary>
        /// Slots may be null. Every writer marks each slot with a presence flag so null slots
        /// survive a round trip, and the getX methods substitute an empty array when the whole
        /// array is null.
        /// </summary>
        public Turret[] turrets;
        /// <summary>
        /// One flag per entry. Only the station writer, the Station constructor and writeData ever
        /// store it; ship, ore and shard records always write it as absent.
        /// </summary>
        public bool[] collision;
        public int height;
        public int width;
        public bool skipTop;
        public bool skipBot;
        public bool skipBump;
        public bool skipSpec;
        public bool skipEmit;
        /// <summary>
        /// Pixel layers in row-major order, index y * width + x, which is how getStation's centroid
        /// walk steps through them. Each layer is written as its own optional PNG block and may be
        /// null.
        /// </summary>
        public Color[] top;
        public Color[] bot;
        public Color[] bump;
        public Color[] spec;
        public Color[] emit;
        private CosmMetaData _data;
        /// <summary>
        /// Besides storing the value, picks dominantTeam from the crew: the last living crew member
        /// whose faction equals the current owner (the last ownership entry) wins, because the loop
        /// never stops early. With members on teams X then Y, both of faction 5 and owner 5, the
        /// result is Y. With no matching member or an empty history, dominantTeam keeps its
        /// previous value, so ownershipHistory must be filled before data is assigned.
        /// </summary>
        public CosmMetaData data { get { return _data; } set { _data = value; if (value != null && value.crew != null && ownershipHistory.Count > 0) { ulong fac = ownershipHistory.Last(); for (int i = 0; i < value.crew.Count(); i++) { Crew test = value.crew.ElementAt(i); if (test.faction == fac && test.state != CrewState.dead) { dominantTeam = test.team; } } } } }

        /// <summary>
        /// Reads and edits the ownership history under a lock on the list. An empty history reads
        /// as CONFIG.deadShipFaction, and setting the current owner again changes nothing. Other
        /// values are appended, except that a trailing dead-ship entry is removed first. History
        /// [3, dead] set to 3 becomes [3]; set to 7 it becomes [3, 7].
        /// </summary>
        public ulong faction { get { lock (ownershipHistory) { if (ownershipHistory.Count == 0) { return CONFIG.deadShipFaction; } return ownershipHistory.Last(); } } set { lock (ownershipHistory) { if (ownershipHistory.Count == 0) { ownershipHistory.Add(value); } else { if(value != ownershipHistory.Last()) { if(ownershipHistory.Last() == CONFIG.deadShipFaction) { ownershipHistory.Remove(CONFIG.deadShipFaction); if (ownershipHistory.Count == 0 ||value != ownershipHistory.Last()) { ownershipHistory.Add(value); } } else { ownershipHistory.Add(value); } } } } } }
        /// <summary>
        /// Oldest entry first; the last entry is the current owner. writeData stores the whole
        /// list, while every older layout carries a single owner value that becomes a one-entry
        /// history when read.
        /// </summary>
        public List<ulong> ownershipHistory = new List<ulong>();
        /// <summary>
        /// Null when nothing is docked. Each entry names the partner ship's id and the pivot tile
        /// on each side, and getShip and getStation hand the list on unchanged as docksToPerform.
        /// </summary>
        public List<DockStatus> dockedShips;
        /// <summary>
        /// On read it is copied into a buffer of Ship.tuningLength bytes, so a stored block of
        /// another size is cut short or padded with zero bytes.
        /// </summary>
        public byte[] tuning;
        /// <summary>
        /// Cleared by the object constructors when they hand this actor to the item's cosm. While
        /// it is false, writeData writes nothing at all and returns false.
        /// </summary>
        public bool writeFinished = true;
        /// <summary>
        /// writeData stores it only when there is no crew list to derive it from. getShip's
        /// template path creates a new team when it is still null and keeps it here.
        /// </summary>
        public CrewTeam dominantTeam;
        /// <summary>
        /// Defaults to 1 and is carried unchanged between every object kind and every layout.
        /// </summary>
        public float hackingAvailable = 1.0f;
        /// <summary>
        /// The default of -10 is also what shards are always written with. The Ship constructor
        /// treats any value above -5 as fading and sets speed to 0.
        /// </summary>
        public float fadeOutTimer = -10.0f;
        /// <summary>
        /// -1 means no outfit quality: getShip only calls outfit on crew when the value differs
        /// from -1, and every static writer stores -1.
        /// </summary>
        public float crewOutfitQuality = -1.0f;

        /// <summary>
        /// Leaves every field at its default, including an empty ownership history (so faction
        /// reads as the dead-ship faction) and writeFinished true.
        /// </summary>
        public WorldActor() { }

        /// <summary>
        /// Parses one complete record, format tag included, from a byte array such as the one
        /// nondestructWriteShip returns. An unknown tag leaves the actor at its defaults.
        /// </summary>
        public WorldActor(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(ms))
                {
                    parse(r);
                }
            }
        }

        /// <summary>
        /// Parses one record from the reader's current position. Records with a length prefix leave
        /// the reader exactly at the next record, so several can be read back to back.
        /// </summary>
        public WorldActor(BinaryReader r)
        {
            parse(r);
        }

        //read method variants (they also appear below with the writes)
        private void parse(BinaryReader r)
        {
            //read in the format indicator. if this number isn't one that corresponds to a known output format, then don't parse anything and just return - probably originally written when on a different version of the game and we're opening it in one where it has to send it over the network or something. don't crash
            BinarySaveDataType format = (BinarySaveDataType)r.ReadUInt32();
            // The first and second drafts are parsed directly from the outer stream with no length
            // prefix. The third to sixth drafts are wrapped in an Int64 byte count.
            switch (format)
            {
                case BinarySaveDataType.actordata_first_draft:
                    readData1(r);
                    // readData1 has no fade timer field, so the default of -10 is set explicitly
                    // for these records.
                    fadeOutTimer = -10;
                    break;
                case BinarySaveDataType.actordata_second_draft:
                    readData2(r);
                    break;
                case BinarySaveDataType.actordata_third_draft:
                    {
                        // The payload is copied into its own stream so the outer reader always
                        // advances by exactly streamLength bytes, however much the inner parser
                        // consumes. ReadByte throws EndOfStreamException if the outer stream ends
                        // before the count is reached.
                        long streamLength = r.ReadInt64();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (BinaryWriter w = new BinaryWriter(ms))
                            {
                                for (long i = 0; i < streamLength; i++)
                                {
                                    w.Write(r.ReadByte());
                                }
                                // Rewinds the copy so the inner reader starts at the first payload
                                // byte instead of at the end, where the writer left it.
                                ms.Position = 0;
                                using (BinaryReader ar = new BinaryReader(ms))
                                {
                                    // The third draft keeps the readData2 field layout and only
                                    // adds the length prefix around it.
                                    readData2(ar);
                                }
                            }
                        }
                    }
                    break;
                case BinarySaveDataType.actordata_draft_4:
                    {
                        // Same wrapping as above. Draft 4 payloads, written by the ore and shard
                        // writers, use the readData3 layout with full Turret records per slot.
                        long streamLength = r.ReadInt64();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (BinaryWriter w = new BinaryWriter(ms))
                            {
                                for (long i = 0; i < streamLength; i++)
                                {
                                    w.Write(r.ReadByte());
                                }
                                ms.Position = 0;
                                using (BinaryReader ar = new BinaryReader(ms))
                                {
                                    // readData3 sees only the copied payload, so reading past its
                                    // end throws inside the copy rather than eating into the next
                                    // record.
                                    readData3(ar);
                                }
                            }
                        }
                    }
                    break;
                case BinarySaveDataType.actordata_draft_5:
                    {
                        // Draft 5 is what nondestructWriteShip, nondestructWriteStation and
                        // exportStationFlotilla emit. It adds docked-ship records and drops the
                        // phantom flag.
                        long streamLength = r.ReadInt64();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (BinaryWriter w = new BinaryWriter(ms))
                            {
                                for (long i = 0; i < streamLength; i++)
                                {
                                    w.Write(r.ReadByte());
                                }
                                ms.Position = 0;
                                using (BinaryReader ar = new BinaryReader(ms))
                                {
                                    // readData4 differs from readData5 only in storing a single
                                    // owner instead of the ownership list.
                                    readData4(ar);
                                }
                            }
                        }
                    }
                    break;
                case BinarySaveDataType.actordata_draft_6:
                    {
                        // Draft 6 is the writeData layout and the only one that keeps the full
                        // ownership history.
                        long streamLength = r.ReadInt64();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (BinaryWriter w = new BinaryWriter(ms))
                            {
                                for (long i = 0; i < streamLength; i++)
                                {
                                    w.Write(r.ReadByte());
                                }
                                ms.Position = 0;
                                using (BinaryReader ar = new BinaryReader(ms))
                                {
                                    // readData5 must stay field for field in step with writeData,
                                    // since this tag is only ever produced there.
                                    readData5(ar);
                                }
                            }
                        }
                    }
                    break;
                // Only the four tag bytes have been consumed here; all fields keep their defaults
                // and no exception is raised.
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the writeData layout in exactly the order writeData emits it; changing either
        /// method means changing the other to match.
        /// </summary>
        private void readData5(BinaryReader r)
        {
            //basic stuff
            type = (ActorType)r.ReadUInt32();
            id = r.ReadUInt64();
            intval = r.ReadInt32();
            hackingAvailable = r.ReadSingle();
            grid = new Point(r.ReadInt32(),r.ReadInt32());
            // The full ownership list, oldest first, so the faction getter returns the same owner
            // it did before saving.
            int ownCount = r.ReadInt32();
            for (int i = 0; i < ownCount; i++)
            {
                ownershipHistory.Add(r.ReadUInt64());
            }
            // The third vector pair is the object's art origin, stored here as centerOfMass.
            position = new Vector2(r.ReadSingle(),r.ReadSingle());
            velocity = new Vector2(r.ReadSingle(),r.ReadSingle());
            centerOfMass = new Vector2(r.ReadSingle(),r.ReadSingle());
            rotation = r.ReadSingle();
            speed = r.ReadSingle();

            //docked ships
            int numDocked = r.ReadInt32();
            if (numDocked > 0)
            {
                dockedShips = new List<DockStatus>();
                for (int i = 0; i < numDocked; i++)
                {
                    DockStatus sd = new DockStatus();
                    sd.partner = r.ReadUInt64();
                    sd.myTile = r.ReadUInt32();
                    sd.theirTile = r.ReadUInt32();
                    dockedShips.Add(sd);
                }
            }

            //more stuff
            dockingActive = r.ReadBoolean();
            // A false flag leaves turrets null. A true flag is followed by a slot count and, for
            // each slot, a presence flag and an optional Turret record.
            bool hasTurrets = r.ReadBoolean();
            if (hasTurrets)
            {
                int numTurrets = r.ReadInt32();
                // Each slot takes at least its one flag byte, so a count larger than the remaining
                // stream throws before the array is allocated.
                requireBytes(r, numTurrets, 1);
                Turret[] make = new Turret[numTurrets];
                for (int i = 0; i < numTurrets; i++)
                {
                    bool hasScan = r.ReadBoolean();
                    if (hasScan)
                    {
                        make[i] = new Turret(r);
                    }
                    else
                    {
                        make[i] = null;
                    }
                }
                turrets = make;
            }
            // Collision entries are one byte each, hence one byte per entry in the bounds check.
            bool hasCollision = r.ReadBoolean();
            if (hasCollision)
            {
                int numPoints = r.ReadInt32();
                requireBytes(r, numPoints, 1);
                collision = new bool[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    collision[i] = r.ReadBoolean();
                }
            }

            //visuals
            width = r.ReadInt32();
            height = r.ReadInt32();
            top = readTex1(r);
            bot = readTex1(r);
            bump = readTex1(r);
            spec = readTex1(r);
            emit = readTex1(r);

            //crew stuff
            bool hasData = r.ReadBoolean();
            if (hasData)
            {
                data = new CosmMetaData(r);
                // Repeats the setter's scan with the same rule, so the last living crew member of
                // the owning faction decides the team.
                if (data.crew != null && ownershipHistory.Count > 0)
                {
                    ulong fac = ownershipHistory.Last();
                    for (int i = 0; i < data.crew.Count(); i++)
                    {
                        Crew test = data.crew.ElementAt(i);
                        if (test.faction == fac && test.state != CrewState.dead)
                        {
                            dominantTeam = test.team;
                        }
                    }
                }
            }
            // A team flag is only present when there is no crew list, the same condition under
            // which writeData emits it. Reading it under any other condition would shift every
            // later field.
            bool hasTeam = false;
            if (data == null || data.crew == null)
            {
                hasTeam = r.ReadBoolean();
            }
            if (hasTeam)
            {
                dominantTeam = new CrewTeam(r);
            }

            //stuff
            fadeOutTimer = r.ReadSingle();
            crewOutfitQuality = r.ReadSingle();

            //extra non-data bits
            bool hasTuning = r.ReadBoolean();
            if (hasTuning)
            {
                // The block is bounds-checked, then copied into a fresh Ship.tuningLength buffer.
                // Shorter blocks leave zero tail bytes, and longer ones lose their excess.
                int length = r.ReadInt32();
                requireBytes(r, length, 1);
                byte[] readTune = r.ReadBytes(length);
                tuning = new byte[Ship.tuningLength];
                for (int i = 0; i < readTune.Length && i < tuning.Length; i++)
                {
                    tuning[i] = readTune[i];
                }
                // Consumes the spare flag that every writer appends after the tuning bytes; its
                // value is not used.
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// Reads the draft 5 layout. It is the same as readData5 except that one owner id stands
        /// where the ownership count and list would be.
        /// </summary>
        private void readData4(BinaryReader r)
        {
            //basic stuff
            type = (ActorType)r.ReadUInt32();
            id = r.ReadUInt64();
            intval = r.ReadInt32();
            hackingAvailable = r.ReadSingle();
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            // Only one owner is stored in this layout, which gives a one-entry history.
            ownershipHistory.Add(r.ReadUInt64());
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
            centerOfMass = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            speed = r.ReadSingle();

            //docked ships
            int numDocked = r.ReadInt32();
            if (numDocked > 0)
            {
                dockedShips = new List<DockStatus>();
                for (int i = 0; i < numDocked; i++)
                {
                    DockStatus sd = new DockStatus();
                    sd.partner = r.ReadUInt64();
                    sd.myTile = r.ReadUInt32();
                    sd.theirTile = r.ReadUInt32();
                    dockedShips.Add(sd);
                }
            }

            //more stuff
            dockingActive = r.ReadBoolean();
            bool hasTurrets = r.ReadBoolean();
            if (hasTurrets)
            {
                // Turret slots, each with a presence flag and an optional Turret record,
                // bounds-checked at one byte per slot.
                int numTurrets = r.ReadInt32();
                requireBytes(r, numTurrets, 1);
                Turret[] make = new Turret[numTurrets];
                for (int i = 0; i < numTurrets; i++)
                {
                    bool hasScan = r.ReadBoolean();
                    if (hasScan)
                    {
                        make[i] = new Turret(r);
                    }
                    else
                    {
                        make[i] = null;
                    }
                }
                turrets = make;
            }
            bool hasCollision = r.ReadBoolean();
            if (hasCollision)
            {
                // One bool per collision entry.
                int numPoints = r.ReadInt32();
                requireBytes(r, numPoints, 1);
                collision = new bool[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    collision[i] = r.ReadBoolean();
                }
            }

            //visuals
            width = r.ReadInt32();
            height = r.ReadInt32();
            top = readTex1(r);
            bot = readTex1(r);
            bump = readTex1(r);
            spec = readTex1(r);
            emit = readTex1(r);

            //crew stuff
            bool hasData = r.ReadBoolean();
            if (hasData)
            {
                // Through the setter, with the single stored owner already in the history.
                data = new CosmMetaData(r);
                if (data.crew != null && ownershipHistory.Count > 0)
                {
                    ulong fac = ownershipHistory.Last();
                    for (int i = 0; i < data.crew.Count(); i++)
                    {
                        Crew test = data.crew.ElementAt(i);
                        if (test.faction == fac && test.state != CrewState.dead)
                        {
                            dominantTeam = test.team;
                        }
                    }
                }
            }
            bool hasTeam = false;
            // Team flag only when there is no crew list, as in the writers.
            if (data == null || data.crew == null)
            {
                hasTeam = r.ReadBoolean();
            }
            if (hasTeam)
            {
                dominantTeam = new CrewTeam(r);
            }

            //stuff
            fadeOutTimer = r.ReadSingle();
            crewOutfitQuality = r.ReadSingle();

            //extra non-data bits
            bool hasTuning = r.ReadBoolean();
            if (hasTuning)
            {
                // Tuning is cut or zero-padded to Ship.tuningLength, as in readData5.
                int length = r.ReadInt32();
                requireBytes(r, length, 1);
                byte[] readTune = r.ReadBytes(length);
                tuning = new byte[Ship.tuningLength];
                for (int i = 0; i < readTune.Length && i < tuning.Length; i++)
                {
                    tuning[i] = readTune[i];
                }
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// Reads the draft 4 layout written by the ore and shard writers. It has a phantom flag
        /// after speed and no docked-ship records.
        /// </summary>
        private void readData3(BinaryReader r)
        {
            //basic stuff
            type = (ActorType)r.ReadUInt32();
            id = r.ReadUInt64();
            intval = r.ReadInt32();
            hackingAvailable = r.ReadSingle();
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            ownershipHistory.Add(r.ReadUInt64());
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
            centerOfMass = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            speed = r.ReadSingle();

            //phantom id
            r.ReadBoolean();

            //docking stuff
            dockingActive = r.ReadBoolean();
            // This flag and count describe turret slots, not docked ships: each slot is a presence
            // flag plus an optional Turret record, and the result is stored in turrets.
            bool hasDocked = r.ReadBoolean();
            if (hasDocked)
            {
                int numDocked = r.ReadInt32();
                requireBytes(r, numDocked, 1);
                Turret[] turs = new Turret[numDocked];
                for (int i = 0; i < numDocked; i++)
                {
                    bool hasNext = r.ReadBoolean();
                    if (hasNext)
                    {
                        turs[i] = new Turret(r);
                    }
                    else
                    {
                        turs[i] = null;
                    }
                }
                turrets = turs;
            }
            // Collision flags, one byte each.
            bool hasCollision = r.ReadBoolean();
            if (hasCollision)
            {
                int numPoints = r.ReadInt32();
                requireBytes(r, numPoints, 1);
                collision = new bool[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    collision[i] = r.ReadBoolean();
                }
            }
            // Width, height, then the five optional layers.
            width = r.ReadInt32();
            height = r.ReadInt32();
            top = readTex1(r);
            bot = readTex1(r);
            bump = readTex1(r);
            spec = readTex1(r);
            emit = readTex1(r);
            
            //crew stuff
            bool hasData = r.ReadBoolean();
            if (hasData)
            {
                data = new CosmMetaData(r);
                if (data.crew != null && ownershipHistory.Count > 0)
                {
                    ulong fac = ownershipHistory.Last();
                    for (int i = 0; i < data.crew.Count(); i++)
                    {
                        Crew test = data.crew.ElementAt(i);
                        if (test.faction == fac && test.state != CrewState.dead)
                        {
                            dominantTeam = test.team;
                        }
                    }
                }
            }
            // Team record only when there is no crew list.
            bool hasTeam = false;
            if (data == null || data.crew == null)
            {
                hasTeam = r.ReadBoolean();
            }
            if (hasTeam)
            {
                dominantTeam = new CrewTeam(r);
            }

            //stuff
            fadeOutTimer = r.ReadSingle();
            crewOutfitQuality = r.ReadSingle();

            //extra non-data bits
            bool hasTuning = r.ReadBoolean();
            if (hasTuning)
            {
                int length = r.ReadInt32();
                requireBytes(r, length, 1);
                byte[] readTune = r.ReadBytes(length);
                tuning = new byte[Ship.tuningLength];
                for (int i = 0; i < readTune.Length && i < tuning.Length; i++)
                {
                    tuning[i] = readTune[i];
                }
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// Reads the second draft layout, which third draft records also use inside their length
        /// prefix. It is like readData3, but turrets are stored as bare 16-bit TurretType values
        /// and rebuilt through TURRET_BAG.makeTurrets.
        /// </summary>
        private void readData2(BinaryReader r)
        {
            //basic stuff
            type = (ActorType)r.ReadUInt32();
            id = r.ReadUInt64();
            intval = r.ReadInt32();
            hackingAvailable = r.ReadSingle();
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            ownershipHistory.Add(r.ReadUInt64());
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
            centerOfMass = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            speed = r.ReadSingle();

            //phantom id
            r.ReadBoolean();

            //docking stuff
            dockingActive = r.ReadBoolean();
            bool hasDocked = r.ReadBoolean();
            if (hasDocked)
            {
                int numDocked = r.ReadInt32();
                // Each TurretType takes two bytes on the stream, so the bounds check counts two
                // bytes per entry.
                requireBytes(r, numDocked, 2);
                TurretType[] turs = new TurretType[numDocked];
                for (int i = 0; i < numDocked; i++)
                {
                    turs[i] = (TurretType)r.ReadUInt16();
                }
                // Turret objects are built from their types, not read back with any per-turret
                // state.
                turrets = TURRET_BAG.makeTurrets(turs);
            }
            bool hasCollision = r.ReadBoolean();
            if (hasCollision)
            {
                int numPoints = r.ReadInt32();
                requireBytes(r, numPoints, 1);
                collision = new bool[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    collision[i] = r.ReadBoolean();
                }
            }
            // Dimensions and layers, as in the later drafts.
            width = r.ReadInt32();
            height = r.ReadInt32();
            top = readTex1(r);
            bot = readTex1(r);
            bump = readTex1(r);
            spec = readTex1(r);
            emit = readTex1(r);

            //crew stuff
            bool hasData = r.ReadBoolean();
            if (hasData)
            {
                data = new CosmMetaData(r);
                if (data.crew != null && ownershipHistory.Count > 0)
                {
                    ulong fac = ownershipHistory.Last();
                    for (int i = 0; i < data.crew.Count(); i++)
                    {
                        Crew test = data.crew.ElementAt(i);
                        if (test.faction == fac && test.state != CrewState.dead)
                        {
                            dominantTeam = test.team;
                        }
                    }
                }
            }
            // Team flag only without a crew list.
            bool hasTeam = false;
            if (data == null || data.crew == null)
            {
                hasTeam = r.ReadBoolean();
            }
            if (hasTeam)
            {
                dominantTeam = new CrewTeam(r);
            }

            //stuff
            fadeOutTimer = r.ReadSingle();
            crewOutfitQuality = r.ReadSingle();

            //extra non-data bits
            bool hasTuning = r.ReadBoolean();
            if (hasTuning)
            {
                int length = r.ReadInt32();
                requireBytes(r, length, 1);
                byte[] readTune = r.ReadBytes(length);
                tuning = new byte[Ship.tuningLength];
                for (int i = 0; i < readTune.Length && i < tuning.Length; i++)
                {
                    tuning[i] = readTune[i];
                }
                r.ReadBoolean();
            }
        }

        /// <summary>
        /// Reads the oldest layout, which ends right after the optional team record, so the fade
        /// timer, outfit quality and tuning keep their defaults.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            //basic stuff
            type = (ActorType)r.ReadUInt32();
            id = r.ReadUInt64();
            intval = r.ReadInt32();
            hackingAvailable = r.ReadSingle();
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            ownershipHistory.Add(r.ReadUInt64());
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            velocity = new Vector2(r.ReadSingle(), r.ReadSingle());
            centerOfMass = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            speed = r.ReadSingle();

            //phantom id
            r.ReadBoolean();

            //docking and turret stuff
            dockingActive = r.ReadBoolean();
            bool hasTurretTypes = r.ReadBoolean();
            if (hasTurretTypes)
            {
                int numTypes = r.ReadInt32();
                // Turret types at two bytes each, as in readData2.
                requireBytes(r, numTypes, 2);
                TurretType[] turretTypes = new TurretType[numTypes];
                for (int i = 0; i < numTypes; i++)
                {
                    turretTypes[i] = (TurretType)r.ReadUInt16();
                }
                turrets = TURRET_BAG.makeTurrets(turretTypes);
            }
            bool hasCollision = r.ReadBoolean();
            if (hasCollision)
            {
                int numPoints = r.ReadInt32();
                requireBytes(r, numPoints, 1);
                collision = new bool[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    collision[i] = r.ReadBoolean();
                }
            }
            width = r.ReadInt32();
            height = r.ReadInt32();
            top = readTex1(r);
            bot = readTex1(r);
            bump = readTex1(r);
            spec = readTex1(r);
            emit = readTex1(r);

            //crew stuff
            bool hasData = r.ReadBoolean();
            // Same last-match rule, written as a foreach over the crew.
            if (hasData)
            {
                data = new CosmMetaData(r);
                if (data.crew != null && ownershipHistory.Count > 0)
                {
                    ulong fac = ownershipHistory.Last();
                    foreach (Crew member in data.crew)
                    {
                        if (member.faction == fac && member.state != CrewState.dead)
                        {
                            dominantTeam = member.team;
                        }
                    }
                }
            }
            // Team flag only without a crew list, which is the final field of this layout.
            bool hasTeam = false;
            if (data == null || data.crew == null)
            {
                hasTeam = r.ReadBoolean();
            }
            if (hasTeam)
            {
                dominantTeam = new CrewTeam(r);
            }
        }

        //actual write code that is also available directly without involving making a bactor (for multi-point construction saving it directly to file to avoid memory dumpage)
        //ships:
        public static byte[] nondestructWriteShip(Ship item)
        {
            // Serializes a live ship into one standalone draft 5 record that WorldActor(byte[])
            // can parse, without building an actor or disposing the ship.
            byte[] output;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms))
                {
                    nondestructWriteShip(item, w);
                }
                // MemoryStream.ToArray still works after disposing the writer has closed the
                // stream, so the bytes are taken once the writer's using block ends.
                output = ms.ToArray();
            }
            return output;
        }

        /// <summary>
        /// Writes a ship straight from the live object in the draft 5 layout that readData4
        /// consumes. Unlike the Ship constructor it leaves the item alive and its cosm untouched,
        /// though a ship under construction has its pixel alphas finished in place first.
        /// </summary>
        public static void nondestructWriteShip(Ship item, BinaryWriter w0)
        {
            //finish construction??
            if (item.constructionAnim != null)
            {
                // For every pixel whose bottom colour is not black, the top layer becomes fully
                // opaque unless it is a shield tile, and the bottom layer becomes opaque with
                // dataChangedB set. The loop runs to topD.Length and indexes botD, so botD must be
                // at least as long.
                for (int i = 0; i < item.topD.Length; i++)
                {
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        if (!TILEBAG.isShieldTileColor(ref item.botD[i]))
                        {
                            item.topD[i].A = 255;
                        }
                    }
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        item.dataChangedB = true;
                        item.botD[i].A = 255;
                    }
                }
            }

            w0.Write((uint)BinarySaveDataType.actordata_draft_5); //write the data format version indicator
            //set up temp space for writes (since we need to know the data length in advance)
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream survives this writer's disposal and can
                // still be measured and copied afterwards.
                using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    w.Write((uint)(ActorType.ship)); //write the type
                    w.Write(item.id); //write the guid
                    w.Write(item.unlockIndex); //set up intval as the ship's unlock index. this should only be used to offer players the chance to unlock the ship when buying it.
                    w.Write(item.hackingAvailable); //chance to get victim to join faction when hacking
                    w.Write(item.grid.X); //store grid location
                    w.Write(item.grid.Y);
                    w.Write(item.faction);
                    w.Write(item.position.X);
                    w.Write(item.position.Y);
                    w.Write(item.velocity.X);
                    w.Write(item.velocity.Y);
                    // artOrigin fills the slot the readers store as centerOfMass.
                    w.Write(item.artOrigin.X);
                    w.Write(item.artOrigin.Y);
                    w.Write(item.rotationAngle);
                    //choose the best available CosmMetaData
                    CosmMetaData data = null;
                    // Speed stays 0 unless the ship has no data of its own but has a cosm whose
                    // console 0 is crewed; only then is the cosm's top speed stored.
                    float spe = 0f;
                    if (item.data != null)
                    {
                        data = item.data;
                    }
                    else if (item.cosm != null)
                    {
                        data = item.cosm.getData();
                        if (item.consoles != null && item.consoles.ContainsKey(0) && item.consoles[0].crew != null)
                        {
                            spe = item.cosm.topSpeed.data;
                        }
                        else
                        {
                            spe = 0;
                        }
                    }
                    w.Write(spe);
                    // Only docked ships found on one of this ship's dock spots get a record, and
                    // the count written is the number of records built, so the reader's count
                    // always matches the entries that follow.
                    if (item.docked != null && item.docked.Count > 0)
                    {
                        List<DockStatus> sd = new List<DockStatus>();
                        foreach (Ship s in item.docked)
                        {
                            foreach (DockSpot ds in item.docking)
                            {
                                if (ds.docked != null && ds.docked.parent == s)
                                {
                                    uint myTile = ds.pivotTile;
                                    uint theirTile = ds.docked.pivotTile;
                                    DockStatus n = new DockStatus();
                                    n.partner = s.id;
                                    n.myTile = myTile;
                                    n.theirTile = theirTile;
                                    sd.Add(n);
                                    break;
                                }
                            }
                        }
                        w.Write(sd.Count);
                        foreach (DockStatus s in sd)
                        {
                            w.Write(s.partner);
                            w.Write(s.myTile);
                            w.Write(s.theirTile);
                        }
                    }
                    else
                    {
                        w.Write((int)0);
                    }
                    // Stored as active when docking is switched on, when the ship is docked to
                    // something, or when ships are docked to it.
                    w.Write(item.dockingActive || item.dockedAt != null || item.docked.Count() > 0);
                    if (item.turrets != null)
                    {
                        w.Write(true);
                        w.Write(item.turrets.Length);
                        for (int i = 0; i < item.turrets.Length; i++)
                        {
                            if (item.turrets[i] != null)
                            {
                                w.Write(true);
                                item.turrets[i].writeData(w);
                            }
                            else
                            {
                                w.Write(false);
                            }
                        }
                    }
                    else
                    {
                        w.Write(false);
                    }
                    // Ships are always written without collision flags.
                    w.Write(false);
                    w.Write(item.Width);
                    w.Write(item.Height);
                    writeTex(item.topD, w, item.Width, item.Height);
                    writeTex(item.botD, w, item.Width, item.Height);
                    writeTex(item.bumpD, w, item.Width, item.Height);
                    writeTex(item.specD, w, item.Width, item.Height);
                    writeTex(item.emitD, w, item.Width, item.Height);

                    // Data presence flag, then the data. The team flag below is only written when
                    // there is no crew list, matching the reader's condition.
                    w.Write(data != null);
                    if (data != null)
                    {
                        data.writeData(w);
                    }
                    if (data == null || data.crew == null)
                    {
                        // Always false here, so a ship without crew data reloads with no stored
                        // team.
                        w.Write(false);
                    }

                    //stuff
                    w.Write(item.fadeOutTimer);
                    // -1 tells getShip not to outfit the crew when the record is loaded.
                    w.Write((float)-1);

                    //extra non-data bits
                    w.Write(item.tuning != null);
                    if (item.tuning != null)
                    {
                        w.Write(item.tuning.Length);
                        w.Write(item.tuning);
                        w.Write(false);
                    }
                }
                //write down the data length preceded by the data length
                ms.Position = 0;
                w0.Write(ms.Length);
                // Copies the buffer byte by byte into the caller's writer. Disposing this reader
                // also closes the buffer, which is no longer needed.
                using (BinaryReader r = new BinaryReader(ms))
                {
                    for (long i = 0; i < ms.Length; i++)
                        w0.Write(r.ReadByte());
                }
            }
        }

        //ore:
        public static void nondestructWriteOre(OreRock item, BinaryWriter w0)
        {
            // Writes an ore rock in the draft 4 layout read by readData3. Owner, position, art
            // origin and layers are real, while turrets, collision, crew data, team and tuning are
            // all written as absent.
            w0.Write((uint)BinarySaveDataType.actordata_draft_4); //write the data format version indicator
            //set up temp space for writes (since we need to know the data length in advance)
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    w.Write((uint)(ActorType.ore)); //write the type
                    w.Write(item.id); //write the guid
                    w.Write(item.unlockIndex); //set up intval as the ship's unlock index. this should only be used to offer players the chance to unlock the ship when buying it.
                    w.Write(item.hackingAvailable); //chance to get victim to join faction when hacking
                    w.Write(item.grid.X); //store grid location
                    w.Write(item.grid.Y);
                    w.Write(item.faction);
                    w.Write(item.position.X);
                    w.Write(item.position.Y);
                    w.Write(item.velocity.X);
                    w.Write(item.velocity.Y);
                    w.Write(item.artOrigin.X);
                    w.Write(item.artOrigin.Y);
                    w.Write(item.rotationAngle);
                    // Ore is always stored with speed 0.
                    float spe = 0;
                    w.Write(spe);
                    w.Write(item.dockedAt != null); //phantom id
                    // Same docking rule as for ships. This layout has no docked-ship records, so
                    // only the flag survives.
                    w.Write(item.dockingActive || item.dockedAt != null || item.docked.Count() > 0);
                    // Turret flag and collision flag, both off.
                    w.Write(false);
                    w.Write(false);
                    w.Write(item.Width);
                    w.Write(item.Height);
                    writeTex(item.topD, w, item.Width, item.Height);
                    writeTex(item.botD, w, item.Width, item.Height);
                    writeTex(item.bumpD, w, item.Width, item.Height);
                    writeTex(item.specD, w, item.Width, item.Height);
                    writeTex(item.emitD, w, item.Width, item.Height);

                    // No crew data; with no crew list, a false team flag must follow.
                    w.Write(false);
                    w.Write(false);

                    //stuff
                    w.Write(item.fadeOutTimer);
                    w.Write((float)-1);

                    //extra non-data bits
                    w.Write(false);
                }
                //write down the data length preceded by the data length
                ms.Position = 0;
                // Length prefix, then the buffered payload.
                w0.Write(ms.Length);
                using (BinaryReader r = new BinaryReader(ms))
                {
                    for (long i = 0; i < ms.Length; i++)
                        w0.Write(r.ReadByte());
                }
            }
        }

        //stations:
        public static void nondestructWriteStation(Station item, BinaryWriter w0)
        {
            //finish construction??
            if (item.constructionAnim != null)
            {
                // Same finishing pass as for ships: opaque top except for shield tiles, opaque
                // bottom, and dataChangedB set for each non-black bottom pixel.
                for (int i = 0; i < item.topD.Length; i++)
                {
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        if (!TILEBAG.isShieldTileColor(ref item.botD[i]))
                        {
                            item.topD[i].A = 255;
                        }
                    }
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        item.dataChangedB = true;
                        item.botD[i].A = 255;
                    }
                }
            }

            // Stations share the draft 5 ship layout, but always store speed 0, docking switched
            // on and their collision flags.
            w0.Write((uint)BinarySaveDataType.actordata_draft_5); //write the data format version indicator
            //set up temp space for writes (since we need to know the data length in advance)
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    w.Write((uint)(ActorType.station)); //write the type
                    w.Write(item.id); //write the guid
                    w.Write(item.unlockIndex); //write intval as the actor's unlock index. this should only be used to offer players the chance to unlock the ship when buying it.
                    w.Write(item.hackingAvailable); //chance to get victim to join faction when hacking
                    w.Write(item.grid.X); //store grid location
                    w.Write(item.grid.Y);
                    w.Write(item.faction);
                    w.Write(item.position.X);
                    w.Write(item.position.Y);
                    w.Write(item.velocity.X);
                    w.Write(item.velocity.Y);
                    w.Write(item.artOrigin.X);
                    w.Write(item.artOrigin.Y);
                    w.Write(item.rotationAngle);
                    //choose the best available CosmMetaData
                    CosmMetaData data = null;
                    // item.data is preferred; only without it is the data taken from the cosm.
                    if (item.data != null)
                    {
                        data = item.data;
                    }
                    else if (item.cosm != null)
                    {
                        data = item.cosm.getData();
                    }
                    // Stations never store a speed.
                    w.Write(0f);
                    // Docked-ship records built the same way as for ships; a docked ship without a
                    // matching dock spot gets no record.
                    if(item.docked != null &&item.docked.Count > 0)
                    {
                        List<DockStatus> sd = new List<DockStatus>();
                        foreach(Ship s in item.docked)
                        {
                            foreach(DockSpot ds in item.docking)
                            {
                                if(ds.docked != null && ds.docked.parent == s)
                                {
                                    uint myTile = ds.pivotTile;
                                    uint theirTile = ds.docked.pivotTile;
                                    DockStatus n = new DockStatus();
                                    n.partner = s.id;
                                    n.myTile = myTile;
                                    n.theirTile = theirTile;
                                    sd.Add(n);
                                    break;
                                }
                            }
                        }
                        w.Write(sd.Count);
                        foreach(DockStatus s in sd)
                        {
                            w.Write(s.partner);
                            w.Write(s.myTile);
                            w.Write(s.theirTile);
                        }
                    }
                    else
                    {
                        w.Write((int)0);
                    }
                    // Docking is always written as active for stations, whatever
                    // item.dockingActive holds.
                    w.Write(true);
                    if (item.turrets != null)
                    {
                        w.Write(true);
                        w.Write(item.turrets.Length);
                        for (int i = 0; i < item.turrets.Length; i++)
                        {
                            if (item.turrets[i] != null)
                            {
                                w.Write(true);
                                item.turrets[i].writeData(w);
                            }
                            else
                            {
                                w.Write(false);
                            }
                        }
                    }
                    else
                    {
                        w.Write(false);
                    }
                    // The only static writer that stores collision flags, one bool per entry,
                    // which getStation passes back to the Station constructor.
                    w.Write(item.collisionData != null);
                    if (item.collisionData != null)
                    {
                        w.Write(item.collisionData.Length);
                        for (int i = 0; i < item.collisionData.Length; i++)
                        {
                            w.Write(item.collisionData[i]);
                        }
                    }
                    w.Write(item.Width);
                    w.Write(item.Height);
                    writeTex(item.topD, w, item.Width, item.Height);
                    writeTex(item.botD, w, item.Width, item.Height);
                    writeTex(item.bumpD, w, item.Width, item.Height);
                    writeTex(item.specD, w, item.Width, item.Height);
                    writeTex(item.emitD, w, item.Width, item.Height);

                    // Data flag and data, then a false team flag when there is no crew list.
                    w.Write(data != null);
                    if (data != null)
                    {
                        data.writeData(w);
                    }
                    if (data == null || data.crew == null)
                    {
                        w.Write(false);
                    }

                    //stuff
                    w.Write(item.fadeOutTimer);
                    w.Write((float)-1);

                    //extra non-data bits
                    w.Write(false);
                }
                //write down the data length preceded by the data length
                ms.Position = 0;
                // Length prefix, then the buffered payload.
                w0.Write(ms.Length);
                using (BinaryReader r = new BinaryReader(ms))
                {
                    for (long i = 0; i < ms.Length; i++)
                        w0.Write(r.ReadByte());
                }
            }
        }

        //shards:
        public static void nondestructWriteShard(Shard item, BinaryWriter w0)
        {
            //extract the textures
            Color[] t = new Color[item.Height * item.Width];
            // Shards hold textures rather than pixel arrays, so both are read into arrays first.
            // The top array is sized from the shard's dimensions and the bottom one from the
            // bottom texture's own size.
            item.top.GetData(t);

            Color[] b = new Color[item.bot.Height * item.bot.Width];
            item.bot.GetData(b);

            // Draft 4 layout with only id, grid, position, art origin, rotation and the two layers
            // filled in; everything else is zero or absent.
            w0.Write((uint)BinarySaveDataType.actordata_draft_4); //write the data format version indicator
            //set up temp space for writes (since we need to know the data length in advance)
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    w.Write((uint)(ActorType.shard)); //write the type
                    w.Write(item.id); //write the guid
                    w.Write(0); //write intval as the a placeholder value. ships are another subtype that use this parameter as their unlock index.
                    w.Write(item.hackingAvailable); //chance to get victim to join faction when hacking
                    w.Write(item.grid.X); //store grid location
                    w.Write(item.grid.Y);
                    // The owner slot is written as 0, so a reloaded shard has the one-entry
                    // history [0].
                    w.Write((ulong)0);
                    w.Write(item.position.X);
                    w.Write(item.position.Y);
                    w.Write(item.velocity.X);
                    w.Write(item.velocity.Y);
                    w.Write(item.artOrigin.X);
                    w.Write(item.artOrigin.Y);
                    w.Write(item.rotationAngle);
                    // Shards always store speed 0.
                    w.Write(0f);
                    w.Write(false); //phantom id
                    // Docking, turret and collision flags, all off.
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                    w.Write(item.Width);
                    w.Write(item.Height);
                    writeTex(t, w, item.Width, item.Height);
                    writeTex(b, w, item.Width, item.Height);
                    // Shards have no bump, specular or emissive layers, so each is written as an
                    // absent texture of one false byte.
                    writeTex(null, w, item.Width, item.Height);
                    writeTex(null, w, item.Width, item.Height);
                    writeTex(null, w, item.Width, item.Height);

                    // No crew data, and therefore a false team flag.
                    w.Write(false);
                    w.Write(false);

                    //stuff
                    w.Write((float)-10);
                    w.Write((float)-1);

                    //extra non-data bits
                    w.Write(false);
                }
                //write down the data length preceded by the data length
                ms.Position = 0;
                // Length prefix, then the buffered payload.
                w0.Write(ms.Length);
                using (BinaryReader r = new BinaryReader(ms))
                {
                    for (long i = 0; i < ms.Length; i++)
                        w0.Write(r.ReadByte());
                }
            }
        }

        //ships exported as stations:
        public static void exportStationFlotilla(Ship item, BinaryWriter w0)
        {

            // Writes a ship tagged as ActorType.station, so loading the record yields a Station
            // through getStation. It skips the construction pass and stores no speed, collision or
            // tuning.
            w0.Write((uint)BinarySaveDataType.actordata_draft_5); //write the data format version indicator
            //set up temp space for writes (since we need to know the data length in advance)
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    w.Write((uint)(ActorType.station)); //write the type
                    w.Write(item.id); //write the guid
                    w.Write(item.unlockIndex); //write intval as the actor's unlock index. this should only be used to offer players the chance to unlock the ship when buying it.
                    w.Write(item.hackingAvailable); //chance to get victim to join faction when hacking
                    w.Write(item.grid.X); //store grid location
                    w.Write(item.grid.Y);
                    w.Write(item.faction);
                    w.Write(item.position.X);
                    w.Write(item.position.Y);
                    w.Write(item.velocity.X);
                    w.Write(item.velocity.Y);
                    w.Write(item.artOrigin.X);
                    w.Write(item.artOrigin.Y);
                    w.Write(item.rotationAngle);
                    //choose the best available CosmMetaData
                    CosmMetaData data = null;
                    // item.data is preferred; only without it is the data taken from the cosm.
                    if (item.data != null)
                    {
                        data = item.data;
                    }
                    else if (item.cosm != null)
                    {
                        data = item.cosm.getData();
                    }
                    w.Write(0f);
                    // Docked-ship records built the same way as in the other writers.
                    if (item.docked != null && item.docked.Count > 0)
                    {
                        List<DockStatus> sd = new List<DockStatus>();
                        foreach (Ship s in item.docked)
                        {
                            foreach (DockSpot ds in item.docking)
                            {
                                if (ds.docked != null && ds.docked.parent == s)
                                {
                                    uint myTile = ds.pivotTile;
                                    uint theirTile = ds.docked.pivotTile;
                                    DockStatus n = new DockStatus();
                                    n.partner = s.id;
                                    n.myTile = myTile;
                                    n.theirTile = theirTile;
                                    sd.Add(n);
                                    break;
                                }
                            }
                        }
                        w.Write(sd.Count);
                        foreach (DockStatus s in sd)
                        {
                            w.Write(s.partner);
                            w.Write(s.myTile);
                            w.Write(s.theirTile);
                        }
                    }
                    else
                    {
                        w.Write((int)0);
                    }
                    // Docking is written as active, as for real stations.
                    w.Write(true);
                    if (item.turrets != null)
                    {
                        w.Write(true);
                        w.Write(item.turrets.Length);
                        for (int i = 0; i < item.turrets.Length; i++)
                        {
                            if (item.turrets[i] != null)
                            {
                                w.Write(true);
                                item.turrets[i].writeData(w);
                            }
                            else
                            {
                                w.Write(false);
                            }
                        }
                    }
                    else
                    {
                        w.Write(false);
                    }
                    // No collision flags, so getStation later passes a null collision array to the
                    // Station constructor.
                    w.Write(false);
                    w.Write(item.Width);
                    w.Write(item.Height);
                    writeTex(item.topD, w, item.Width, item.Height);
                    writeTex(item.botD, w, item.Width, item.Height);
                    writeTex(item.bumpD, w, item.Width, item.Height);
                    writeTex(item.specD, w, item.Width, item.Height);
                    writeTex(item.emitD, w, item.Width, item.Height);

                    // Data flag and data, then a false team flag when there is no crew list.
                    w.Write(data != null);
                    if (data != null)
                    {
                        data.writeData(w);
                    }
                    if (data == null || data.crew == null)
                    {
                        w.Write(false);
                    }

                    //stuff
                    w.Write(item.fadeOutTimer);
                    w.Write((float)-1);

                    //extra non-data bits
                    w.Write(false);
                }
                //write down the data length preceded by the data length
                ms.Position = 0;
                // Length prefix, then the buffered payload.
                w0.Write(ms.Length);
                using (BinaryReader r = new BinaryReader(ms))
                {
                    for (long i = 0; i < ms.Length; i++)
                        w0.Write(r.ReadByte());
                }
            }
        }

        //the full object versions:
        //write method variants (they also appear above with the reads)
        public bool writeData(BinaryWriter w0)
        {
            // Writes this actor in the draft 6 layout that readData5 expects. While writeFinished
            // is false nothing is written, not even the tag, and the return value tells the caller
            // which case happened.
            if (writeFinished)
            {
                w0.Write((uint)BinarySaveDataType.actordata_draft_6); //write the data format version indicator
                //set up temp space for writes (since we need to know the data length in advance)
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                    {
                        w.Write((uint)type); //write the type
                        w.Write(id); //write the guid
                        w.Write(intval); //write intval as the actor's unlock index. this should only be used to offer players the chance to unlock the ship when buying it.
                        w.Write(hackingAvailable); //chance to get victim to join faction when hacking
                        w.Write(grid.X);
                        w.Write(grid.Y);
                        // Count, then every owner oldest first, so the whole history round-trips.
                        w.Write(ownershipHistory.Count);
                        foreach (ulong o in ownershipHistory)
                        {
                            w.Write(o);
                        }
                        w.Write(position.X);
                        w.Write(position.Y);
                        w.Write(velocity.X);
                        w.Write(velocity.Y);
                        w.Write(centerOfMass.X);
                        w.Write(centerOfMass.Y);
                        w.Write(rotation);
                        w.Write(speed);
                        // A null list is written as a count of 0, which readData5 turns back into
                        // null.
                        if (dockedShips != null)
                        {
                            w.Write(dockedShips.Count);
                            foreach (DockStatus sd in dockedShips)
                            {
                                w.Write(sd.partner);
                                w.Write(sd.myTile);
                                w.Write(sd.theirTile);
                            }
                        }
                        else
                        {
                            w.Write((int)0);
                        }
                        w.Write(dockingActive);
                        // Per-slot presence flags keep null turret slots in place.
                        if (turrets != null)
                        {
                            w.Write(true);
                            w.Write(turrets.Length);
                            for (int i = 0; i < turrets.Length; i++)
                            {
                                if (turrets[i] != null)
                                {
                                    w.Write(true);
                                    turrets[i].writeData(w);
                                }
                                else
                                {
                                    w.Write(false);
                                }
                            }
                        }
                        else
                        {
                            w.Write(false);
                        }
                        // Collision flags are written only when present.
                        w.Write(collision != null);
                        if (collision != null)
                        {
                            w.Write(collision.Length);
                            for (int i = 0; i < collision.Length; i++)
                            {
                                w.Write(collision[i]);
                            }
                        }
                        // Dimensions, then the five optional layers in the fixed reading order.
                        w.Write(width);
                        w.Write(height);
                        writeTex(top, w, width, height);
                        writeTex(bot, w, width, height);
                        writeTex(bump, w, width, height);
                        writeTex(spec, w, width, height);
                        writeTex(emit, w, width, height);

                        w.Write(data != null);
                        if (data != null)
                        {
                            data.writeData(w);
                        }
                        // The team is stored only when there is no crew list to rebuild it from,
                        // the same condition readData5 checks before reading it.
                        if (data == null || data.crew == null)
                        {
                            w.Write(dominantTeam != null);
                            if (dominantTeam != null)
                            {
                                dominantTeam.writeData(w);
                            }
                        }

                        //stuff
                        w.Write(fadeOutTimer);
                        // Outfit quality is the only writer-side value other than -1 the readers
                        // can receive.
                        w.Write(crewOutfitQuality);

                        //extra non-data bits
                        w.Write(tuning != null);
                        if (tuning != null)
                        {
                            w.Write(tuning.Length);
                            w.Write(tuning);
                            w.Write(false);
                        }
                    }
                    //write down the data length preceded by the data length
                    ms.Position = 0;
                    // Length prefix, then the buffered payload.
                    w0.Write(ms.Length);
                    using (BinaryReader r = new BinaryReader(ms))
                    {
                        for (long i = 0; i < ms.Length; i++)
                            w0.Write(r.ReadByte());
                    }
                }
            }
            return writeFinished;
        }

        /// <summary>
        /// Every layer is written as a presence flag, then the fourth image format tag, a byte
        /// count and the PNG bytes from SCREEN_MANAGER.pngCompress. Width and height tell the
        /// compressor how to shape the flat array, and a null layer costs a single false byte.
        /// </summary>
        private static void writeTex(Color[] tex, BinaryWriter w, int width, int height)
        {
            if (tex != null)
            {
                w.Write(true);
                w.Write((uint)BinarySaveDataType.image_fourth_draft);
                byte[] data = SCREEN_MANAGER.pngCompress(tex, width, height);
                w.Write(data.Length);
                for(int i = 0; i < data.Length; i++)
                {
                    w.Write(data[i]);
                }
            }
            else
            {
                w.Write(false);
            }
        }

        /// <summary>
        /// Reads one optional layer, written by writeTex or by older writers, and dispatches on its
        /// image format tag. Unknown tags and the first draft yield null after consuming only the
        /// tag.
        /// </summary>
        private Color[] readTex1(BinaryReader r)
        {
            bool hasTex = r.ReadBoolean();
            if (hasTex)
            {
                Color[] output = null;
                BinarySaveDataType format = (BinarySaveDataType)r.ReadUInt32();
                switch (format)
                {
                    // Nothing beyond the tag is read for this format, and null is returned.
                    case BinarySaveDataType.image_first_draft:
                        break;
                    case BinarySaveDataType.image_second_draft:
                        {
                            int lenData = r.ReadInt32();
                            requireBytes(r, lenData, 1);
                            // The PNG is decoded by the WPF imaging decoder in its stored pixel
                            // format and copied out row by row; the stride is the pixel width
                            // times whole bytes per pixel.
                            System.Windows.Media.Imaging.BitmapSource bmp = new System.Windows.Media.Imaging.PngBitmapDecoder(new MemoryStream(r.ReadBytes(lenData)), System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default).Frames[0];
                            int textureWidth = bmp.PixelWidth;
                            int textureHeight = bmp.PixelHeight;
                            int length = textureWidth * textureHeight;
                            int pixelStride = textureWidth * (bmp.Format.BitsPerPixel / 8);
                            int bufferSize = (textureHeight * pixelStride);
                            byte[] pixels = new byte[bufferSize];
                            bmp.CopyPixels(pixels, pixelStride, 0);
                            // Caps the pixel count at the number of four-byte groups the buffer
                            // holds, so formats under 32 bits per pixel cannot overrun it. A 10 by
                            // 10 image at 24 bits gives a 300-byte buffer and min(100, 75) = 75
                            // pixels.
                            length = Math.Min(length, pixels.Length / 4);
                            output = COLOR_ARRAY.getArray(length);
                            for (int i = 0; i < length; i++)
                            {
                                // The four bytes of each group are taken in stream order and
                                // passed to the Color constructor in the argument order shown.
                                byte palpha = pixels[i * 4];
                                byte pblue = pixels[(i * 4) + 1];
                                byte pgreen = pixels[(i * 4) + 2];
                                byte pred = pixels[(i * 4) + 3];
                                output[i] = new Color(pgreen, pblue, palpha, pred);
                            }
                        }
                        break;
                    case BinarySaveDataType.image_third_draft:
                        {
                            // Raw pixels in R, G, B, A order, four bytes each, hence four bytes
                            // per entry in the bounds check.
                            int length = r.ReadInt32();
                            requireBytes(r, length, 4);
                            output = COLOR_ARRAY.getArray(length);
                            for (int i = 0; i < length; i++)
                            {
                                Color c = new Color();
                                c.R = r.ReadByte();
                                c.G = r.ReadByte();
                                c.B = r.ReadByte();
                                c.A = r.ReadByte();
                                output[i] = c;
                            }
                        }
                        break;
                    case BinarySaveDataType.image_fourth_draft:
                        {
                            // A length-prefixed PNG blob, the format writeTex produces, handed to
                            // SCREEN_MANAGER.pngDecompress.
                            int length = r.ReadInt32();
                            requireBytes(r, length, 1);
                            byte[] got = new byte[length];
                            for(int i = 0; i < length; i++)
                            {
                                got[i] = r.ReadByte();
                            }
                            output = SCREEN_MANAGER.pngDecompress(got);
                        }
                        break;
                    default:
                        break;
                }
                return output;
            }
            return null;
        }

        /// <summary>
        /// Throws EndOfStreamException before a caller allocates room for count items when a
        /// seekable stream has fewer than count × bytesEach bytes left. The product is taken as a
        /// long, so 2,000,000,000 × 4 does not wrap. With 1,000 bytes left, 300 four-byte items
        /// need 1,200 and throw. Zero or negative counts and non-seekable streams are not checked.
        /// </summary>
        private static void requireBytes(BinaryReader r, int count, int bytesEach)
        {
            Stream s = r.BaseStream;
            if (count > 0 && s.CanSeek && (long)count * bytesEach > s.Length - s.Position)
            {
                throw new EndOfStreamException();
            }
        }

        //creation methods to create worldactors of each subtype out of literal game objects:
        //new terrain actor:
        public WorldActor(SpaceTerrain t)
        {
            // Terrain keeps only its type, id, index, position and rotation; it has no pixel data,
            // owner or speed.
            type = ActorType.terrain;
            id = t.type;
            intval = t.index;
            position = t.position;
            rotation = t.rotationAngle;
        }

        /// <summary>
        /// Builds a ship record with no pixel data, so getShip later finds top null and builds the
        /// ship from SHIPBAG.makeEnemy with this index. The given faction becomes the only history
        /// entry, and speed starts at 2000.
        /// </summary>
        public WorldActor(int index, ulong fac, Vector2 pos, float chanceToCapture)
        {
            intval = index;
            type = ActorType.ship;
            hackingAvailable = chanceToCapture;
            rotation = RANDOM.randomRotation();
            position = pos;
            ownershipHistory.Add(fac);
            speed = 2000;
        }

        //new shard actor:
        public WorldActor(Shard item)
        {
            // Copies the shard's two textures into arrays and keeps its mass, truncated to an int,
            // in intval.
            type = ActorType.shard;
            position = item.position;
            grid = item.grid;
            centerOfMass = item.artOrigin;
            rotation = item.rotationAngle;
            intval = (int)item.mass;
            id = item.id;
            hackingAvailable = item.hackingAvailable;
            width = item.Width;
            height = item.Height;
            top = new Color[item.Height * item.Width];
            item.top.GetData(top);
            bot = new Color[item.bot.Height * item.bot.Width];
            item.bot.GetData(bot);
            // The shard is disposed only after both GetData calls, since its textures are read
            // above.
            item.Dispose();
        }

        //new ship actor (also can be used to construct the component WorldActors made by the ship's CosmMetaData container):
        public WorldActor(Ship item)
        {
            //finish construction??
            if (item.constructionAnim != null)
            {
                // Finishes the alphas of a ship still under construction with the same pass the
                // static ship writer applies, before setData runs.
                for (int i = 0; i < item.topD.Length; i++)
                {
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        if (!TILEBAG.isShieldTileColor(ref item.botD[i]))
                        {
                            item.topD[i].A = 255;
                        }
                    }
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        item.dataChangedB = true;
                        item.botD[i].A = 255;
                    }
                }
            }
            item.setData();
            // Speed starts at 2000 and is forced to 0 when the fade timer is above -5: -10 keeps
            // 2000, while 0 gives 0. A crewed console 0 can still replace it with the cosm's top
            // speed below.
            speed = 2000;
            fadeOutTimer = item.fadeOutTimer;
            if (fadeOutTimer > -5)
            {
                speed = 0;
            }
            crewOutfitQuality = -1;
            type = ActorType.ship;
            position = item.position;
            grid = item.grid;
            centerOfMass = item.artOrigin;
            rotation = item.rotationAngle;
            ownershipHistory = item.ownershipHistory;
            // Docking counts as active when it is switched on or ships are docked here.
            dockingActive = item.dockingActive || item.docked.Count() > 0;
            // Assigned through the data setter after the ownership history is set, so dominantTeam
            // can be picked from the current owner.
            data = item.data;
            id = item.id;
            intval = item.unlockIndex; //was originally made to pass over the ship's unlock index only when purchasing it, not when just saving it
            hackingAvailable = item.hackingAvailable;
            tuning = item.tuning;
            // Records each docked ship together with the first dock spot it occupies; docked ships
            // with no matching spot are left out.
            if (item.docked != null && item.docked.Count > 0)
            {
                dockedShips = new List<DockStatus>();
                foreach (Ship s in item.docked)
                {
                    foreach (DockSpot ds in item.docking)
                    {
                        if (ds.docked != null && ds.docked.parent == s)
                        {
                            uint myTile = ds.pivotTile;
                            uint theirTile = ds.docked.pivotTile;
                            DockStatus n = new DockStatus();
                            n.partner = s.id;
                            n.myTile = myTile;
                            n.theirTile = theirTile;
                            dockedShips.Add(n);
                            break;
                        }
                    }
                }
            }
            // Ships with a spawn index other than -1 keep no pixel layers or turrets here, so top
            // stays null and getShip rebuilds them from SHIPBAG.makeEnemy with intval.
            if (item.spawnIndex != -1)
            {
                if (item.cosm != null)
                {
                    if (item.consoles != null && item.consoles.ContainsKey(0) && item.consoles[0].crew != null)
                    {
                        speed = item.cosm.topSpeed.data;
                    }
                    // The cosm is pointed at this actor and marked not alive, and writeFinished is
                    // cleared, so writeData writes nothing until that flag is set true again.
                    item.cosm.actor = this;
                    item.cosm.ship = null;
                    writeFinished = false;
                    item.cosm.alive = false;
                }
                item.cosm = null;
                // Same dominant-team rule as the data setter: the last living crew member of the
                // current owner.
                if (data != null && data.crew != null && ownershipHistory.Count > 0)
                {
                    for (int i = 0; i < data.crew.Count(); i++)
                    {
                        Crew test = data.crew.ElementAt(i);
                        if (test.state != CrewState.dead && test.faction == ownershipHistory.Last())
                        {
                            dominantTeam = test.team;
                        }
                    }
                }
            }
            else
            {
                // Ships without a spawn index keep their full art layers and turret array, so
                // getShip can rebuild them from pixels.
                item.setData();
                width = item.Width;
                height = item.Height;
                top = item.topD;
                bot = item.botD;
                bump = item.bumpD;
                spec = item.specD;
                emit = item.emitD;
                turrets = item.turrets;
                // The cosm handover happens only when there is a cosm, and with it the top speed
                // for a crewed console 0.
                if (item.cosm != null)
                {
                    if (item.consoles != null && item.consoles.ContainsKey(0) && item.consoles[0].crew != null)
                    {
                        speed = item.cosm.topSpeed.data;
                    }
                    item.cosm.actor = this;
                    writeFinished = false;
                    item.cosm.ship = null;
                    item.cosm.alive = false;
                    item.cosm = null;
                }
                else
                {
                    // Without a cosm the ship is stored stationary.
                    speed = 0;
                }
            }
            // Disposed only after every field it supplies has been read.
            item.Dispose();
            // Final team pass with the same rule, covering both branches above.
            if (data != null && data.crew != null && ownershipHistory.Count > 0)
            {
                for (int i = 0; i < data.crew.Count(); i++)
                {
                    Crew test = data.crew.ElementAt(i);
                    if (test.state != CrewState.dead && test.faction == ownershipHistory.Last())
                    {
                        dominantTeam = test.team;
                    }
                }
            }
        }

        //new ore actor:
        public WorldActor(OreRock item)
        {
            // Ore keeps its art and owner but never a speed. Its cosm, if any, is handed over to
            // this actor the same way as for ships, which also clears writeFinished.
            item.setData();
            type = ActorType.ore;
            position = item.position;
            grid = item.grid;
            centerOfMass = item.artOrigin;
            rotation = item.rotationAngle;
            ownershipHistory = item.ownershipHistory;
            id = item.id;
            hackingAvailable = item.hackingAvailable;
            width = item.Width;
            height = item.Height;
            top = item.topD;
            bot = item.botD;
            bump = item.bumpD;
            spec = item.specD;
            emit = item.emitD;
            if (item.cosm != null)
            {
                item.cosm.ship = null;
                speed = 0;
                item.cosm.actor = this;
                writeFinished = false;
                item.cosm.alive = false;
                item.cosm = null;
            }
            else
            {
                speed = 0;
            }
            // Disposed after the layers and cosm have been taken.
            item.Dispose();
        }

        //new station actor:
        public WorldActor(Station item)
        {
            //finish construction??
            if (item.constructionAnim != null)
            {
                // Same construction finishing pass as for ships and the static station writer.
                for (int i = 0; i < item.topD.Length; i++)
                {
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        if (!TILEBAG.isShieldTileColor(ref item.botD[i]))
                        {
                            item.topD[i].A = 255;
                        }
                    }
                    if (item.botD[i].R != 0 || item.botD[i].G != 0 || item.botD[i].B != 0)
                    {
                        item.dataChangedB = true;
                        item.botD[i].A = 255;
                    }
                }
            }
            item.setData();
            type = ActorType.station;
            position = item.position;
            grid = item.grid;
            centerOfMass = item.artOrigin;
            rotation = item.rotationAngle;
            ownershipHistory = item.ownershipHistory;
            id = item.id;
            hackingAvailable = item.hackingAvailable;
            width = item.Width;
            height = item.Height;
            top = item.topD;
            bot = item.botD;
            bump = item.bumpD;
            spec = item.specD;
            emit = item.emitD;
            // Docked-ship records built with the same first-matching-spot rule as for ships.
            if (item.docked != null && item.docked.Count > 0)
            {
                dockedShips = new List<DockStatus>();
                foreach (Ship s in item.docked)
                {
                    foreach (DockSpot ds in item.docking)
                    {
                        if (ds.docked != null && ds.docked.parent == s)
                        {
                            uint myTile = ds.pivotTile;
                            uint theirTile = ds.docked.pivotTile;
                            DockStatus n = new DockStatus();
                            n.partner = s.id;
                            n.myTile = myTile;
                            n.theirTile = theirTile;
                            dockedShips.Add(n);
                            break;
                        }
                    }
                }
            }
            // The station's collision flags are kept, and getStation later passes them back to the
            // Station constructor.
            collision = item.collisionData;
            turrets = item.turrets;
            data = item.data;
            // Cosm handover: the station's cosm points at this actor, is marked not alive, and
            // writeFinished is cleared.
            if (item.cosm != null)
            {
                item.cosm.ship = null;
                speed = 0;
                item.cosm.actor = this;
                writeFinished = false;
                item.cosm.alive = false;
                item.cosm = null;
            }
            else
            {
                speed = 0;
            }
            // Disposed after every field it supplies has been read.
            item.Dispose();
        }

        //methods to create their actual subjects back out of worldactors to load into the world instead:
        //shards:
        public Shard getShard()
        {
            // Rebuilds a shard from its two stored layers and its placement; any other type gives
            // null.
            Shard output = null;
            switch (type)
            {
                case ActorType.shard:
                    output = new Shard(top, bot, width, height);
                    output.id = id;
                    output.hackingAvailable = hackingAvailable;
                    output.position = position;
                    output.grid = grid;
                    output.rotationAngle = rotation;
                    break;
                default:
                    break;
            }
            return output;
        }

        //ships for the player, where they're all they need:
        public Ship getConstructShip()
        {
            // Builds a ship for construction use from the stored pixels. No id, owner, position or
            // tuning is applied here, and a record without pixels gives null.
            Ship output = null;
            switch (type)
            {
                case ActorType.ship:
                    if (top != null)
                    {
                        // Clears the top layer's alpha and makes every non-black, non-shield
                        // bottom pixel opaque. This edits this actor's own arrays, and the second
                        // loop also runs to top.Length, so bot must be at least as long.
                        for (int i = 0; i < top.Length; i++)
                        {
                            top[i].A = 0;
                        }
                        for (int i = 0; i < top.Length; i++)
                        {
                            Color c = bot[i];
                            if (c.R + c.G + c.B > 0 && !TILEBAG.isShieldTileColor(c))
                            {
                                bot[i].A = 255;
                            }
                        }
                        output = new Ship(top, bot, emit, spec, bump, width, height);
                        output.unlockIndex = intval;
                        // Each turret is pointed at the new ship; a missing array becomes an empty
                        // one.
                        if (turrets != null)
                        {
                            output.turrets = turrets;
                            foreach (Turret t in output.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = output;
                                }
                            }
                        }
                        else
                        {
                            output.turrets = new Turret[0];
                        }
                        output.data = this.data;
                        output.dataChangedE = true;
                        // A cosm with 0 crew supplies the centre of mass used as the art origin.
                        MicroCosm cos = new MicroCosm(output, output.topD, output.botD, 0);
                        output.artOrigin = cos.centerOfMass;
                        output.cosm = cos;
                        output.hackingAvailable = hackingAvailable;
                        output.fadeOutTimer = fadeOutTimer;
                    }
                    break;
                default:
                    break;
            }
            return output;
        }

        //ships that have an engine:
        public Ship getShip(byte numCrew = 0)
        {
            // Builds a playable ship either from stored pixels or, when top is null, from a
            // template chosen by intval; any other type gives null. numCrew is passed to the
            // MicroCosm only in the pixel path.
            Ship output = null;
            switch (type)
            {
                case ActorType.ship:
                    if (top != null)
                    {
                        // Pixel path: the ship is built from the stored layers and given a cosm
                        // with numCrew crew.
                        output = new Ship(top, bot, emit, spec, bump, width, height);
                        output.unlockIndex = intval;
                        if (turrets != null)
                        {
                            output.turrets = turrets;
                            foreach (Turret t in output.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = output;
                                }
                            }
                        }
                        else
                        {
                            output.turrets = new Turret[0];
                        }
                        output.data = this.data;
                        MicroCosm cos = new MicroCosm(output, output.topD, output.botD, numCrew);
                        output.artOrigin = cos.centerOfMass;
                        output.cosm = cos;
                        // The stored id, history and faction are applied after the cosm exists.
                        output.setID(id);
                        output.ownershipHistory = this.ownershipHistory;
                        output.setFaction(faction);
                        output.hackingAvailable = hackingAvailable;
                        output.fadeOutTimer = fadeOutTimer;
                    }
                    else
                    {
                        // Template path: SHIPBAG.makeEnemy builds the ship from intval, with the
                        // stored CosmMetaData when there is any.
                        if (data != null)
                        {
                            output = SHIPBAG.makeEnemy(intval, data);
                        }
                        else
                        {
                            output = SHIPBAG.makeEnemy(intval);
                        }
                        // An id of 0 gets a fresh one from IDBAG.
                        if(id != 0)
                        {
                            output.setID(id);
                        }
                        else
                        {
                            output.setID(IDBAG.getUID());
                        }
                        output.ownershipHistory = this.ownershipHistory;
                        output.setFaction(faction);
                        output.hackingAvailable = hackingAvailable;
                        // A team created here is stored back on this actor, so a later call on the
                        // same actor reuses it.
                        if (dominantTeam == null)
                        {
                            //make up a team at random
                            dominantTeam = new CrewTeam();
                        }
                        // Every crew member is put on the team and given the actor's current
                        // faction, and the team records the ship's id.
                        foreach (Crew c in output.cosm.crew.Values)
                        {
                            c.team = dominantTeam;
                            c.faction = faction;
                        }
                        dominantTeam.ownedShip = output.id;
                    }
                    if (output != null)
                    {
                        output.position = position;
                        output.grid = grid;
                        output.rotationAngle = rotation;
                        output.tuning = tuning;
                        // May be null when nothing was docked.
                        output.docksToPerform = dockedShips;
                        if (output.cosm != null && output.cosm.crew != null)
                        {
                            foreach (byte by in output.cosm.crew.Keys)
                            {
                                Crew test;
                                if (output.cosm.crew.TryGetValue(by, out test))
                                {
                                    // -1 means no stored outfit quality, so the crew keep whatever
                                    // outfit they have.
                                    if (crewOutfitQuality != -1)
                                    {
                                        test.outfit(crewOutfitQuality);
                                    }
                                    // Crew of the dead-ship faction get personality -1; all others
                                    // use their faction value cast to int.
                                    if (test.faction != CONFIG.deadShipFaction)
                                    {
                                        test.setPersonality((int)test.faction);
                                    }
                                    else
                                    {
                                        test.setPersonality(-1);
                                    }
                                }
                            }
                        }
                        // Crew in the stored data are outfitted the same way, but always take
                        // their faction value as personality, with no dead-ship check.
                        if (output.data != null && output.data.crew != null)
                        {
                            foreach (Crew c in output.data.crew)
                            {
                                if (crewOutfitQuality != -1)
                                {
                                    c.outfit(crewOutfitQuality);
                                }
                                c.setPersonality((int)c.faction);
                            }
                        }
                    }

                    break;
                default:
                    break;
            }
            return output;
        }

        public Ship getShip(bool noArt)
        {
            // With noArt the ship is built with the constructor's extra true flag and has no
            // template fallback, so a record without pixels gives null. Personalities are not set
            // on this path. Without noArt this is getShip() with no crew.
            if (noArt)
            {
                Ship output = null;
                switch (type)
                {
                    case ActorType.ship:
                        if (top != null)
                        {
                            output = new Ship(top, bot, emit, spec, bump, width, height, true);
                            output.unlockIndex = intval;
                            if (turrets != null)
                            {
                                output.turrets = turrets;
                                foreach (Turret t in output.turrets)
                                {
                                    if (t != null)
                                    {
                                        t.ship = output;
                                    }
                                }
                            }
                            else
                            {
                                output.turrets = new Turret[0];
                            }
                            output.data = this.data;
                            MicroCosm cos = new MicroCosm(output, output.topD, output.botD, 0);
                            output.artOrigin = cos.centerOfMass;
                            output.cosm = cos;
                            output.setID(id);
                            output.ownershipHistory = this.ownershipHistory;
                            output.setFaction(faction);
                            output.hackingAvailable = hackingAvailable;
                            output.fadeOutTimer = fadeOutTimer;
                        }
                        else
                        {
                            return null;
                        }
                        if (output != null)
                        {
                            output.position = position;
                            output.grid = grid;
                            output.rotationAngle = rotation;
                            output.tuning = tuning;
                            output.docksToPerform = dockedShips;
                            // Outfitting only runs when a quality was stored, and it covers both
                            // the cosm's crew and the stored data's crew.
                            if (crewOutfitQuality != -1)
                            {
                                if (output.cosm != null && output.cosm.crew != null)
                                {
                                    foreach (byte by in output.cosm.crew.Keys)
                                    {
                                        Crew test;
                                        if (output.cosm.crew.TryGetValue(by, out test))
                                        {
                                            test.outfit(crewOutfitQuality);
                                        }
                                    }
                                }
                                if (output.data != null && output.data.crew != null)
                                {
                                    foreach (Crew c in output.data.crew)
                                    {
                                        c.outfit(crewOutfitQuality);
                                    }
                                }
                            }
                        }

                        break;
                    default:
                        break;
                }
                return output;
            }
            return getShip();
        }

        //ore that's stationary:
        public OreRock getOre()
        {
            // Builds an ore rock with a crew-free cosm and counts its ore once the cosm exists;
            // any other type gives null.
            OreRock output = null;
            switch (type)
            {
                case ActorType.ore:
                    output = new OreRock(top, bot, emit, spec, bump, width, height);
                    output.data = this.data;
                    MicroCosm cos = new MicroCosm(output, output.topD, output.botD, 0);
                    output.artOrigin = cos.centerOfMass;
                    output.cosm = cos;
                    output.setID(id);
                    output.ownershipHistory = this.ownershipHistory;
                    output.setFaction(faction);
                    output.hackingAvailable = hackingAvailable;
                    output.fadeOutTimer = fadeOutTimer;
                    // Runs after the cosm and data are in place.
                    output.countOre();
                    //set up the OreRock = done
                    if (output != null)
                    {
                        output.position = position;
                        output.grid = grid;
                        output.rotationAngle = rotation;
                    }
                    break;
                default:
                    break;
            }
            return output;
        }

        public OreRock getOre(bool noArt)
        {
            // The noArt variant builds with the constructor's extra true flag and neither assigns
            // data nor calls countOre. Without noArt this is getOre().
            if (noArt)
            {
                OreRock output = null;
                switch (type)
                {
                    case ActorType.ore:
                        output = new OreRock(top, bot, emit, spec, bump, width, height, true);
                        MicroCosm cos = new MicroCosm(output, output.topD, output.botD, 0);
                        output.artOrigin = cos.centerOfMass;
                        output.cosm = cos;
                        output.setID(id);
                        output.ownershipHistory = this.ownershipHistory;
                        output.setFaction(faction);
                        output.hackingAvailable = hackingAvailable;
                        output.fadeOutTimer = fadeOutTimer;
                        //set up the OreRock = done
                        if (output != null)
                        {
                            output.position = position;
                            output.grid = grid;
                            output.rotationAngle = rotation;
                        }
                        break;
                    default:
                        break;
                }
                return output;
            }
            return getOre();
        }

        //stations:
        public Station getStation()
        {
            // Rebuilds a station from its layers and collision flags. A station record without
            // pixels, or any other type, gives null.
            Station output = null;
            switch (type)
            {
                case ActorType.station:
                    if (top != null)
                    {
                        output = new Station(top, bot, emit, spec, bump, width, height, collision);
                        output.data = this.data;
                        if (turrets != null)
                        {
                            output.turrets = turrets;
                            foreach (Turret t in output.turrets)
                            {
                                if (t != null)
                                {
                                    t.ship = output;
                                }
                            }
                        }
                        else
                        {
                            output.turrets = new Turret[0];
                        }
                        // Averages the coordinates of every pixel with alpha above 0, counting the
                        // bottom and top layers separately, so a pixel opaque in both counts
                        // twice. With width 2, pixel 0 at (0,0) opaque in both layers and pixel 3
                        // at (1,1) opaque only below give live 3, x 1, y 1 and a centre of (0.33,
                        // 0.33).
                        uint live = 0;
                        float x = 0;
                        float y= 0; 
                        uint px = 0;
                        uint py = 0;
                        for (int i = 0; i < top.Length; i++)
                        {
                            if (bot[i].A > 0)
                            {
                                live++;
                                x += px;
                                y += py;
                            }
                            if (top[i].A > 0)
                            {
                                live++;
                                x += px;
                                y += py;
                            }
                            px++;
                            if (px == width)
                            {
                                px = 0;
                                py++;
                            }
                        }
                        // With no live pixels the centre stays at the origin instead of dividing
                        // by zero. The result is also written into this actor's centerOfMass.
                        if (live > 0)
                        {
                            centerOfMass.X = x / (float)(live);
                            centerOfMass.Y = y / (float)(live);
                        }
                        else
                        {
                            centerOfMass.X = 0;
                            centerOfMass.Y = 0;
                        }
                        output.setID(id);
                        output.ownershipHistory = this.ownershipHistory;
                        output.setFaction(faction);
                        output.hackingAvailable = hackingAvailable;
                        output.findAirlocks();
                        output.artOrigin = centerOfMass;
                    }
                    if (output != null)
                    {
                        output.position = position;
                        output.grid = grid;
                        output.rotationAngle = rotation;
                        output.docksToPerform = dockedShips;
                        // Restores whether docking was switched on when the record was made.
                        output.toggleDocking(dockingActive);
                    }
                    break;
                default:
                    break;
            }
            return output;
        }

        public Station getStation(bool noArt)
        {
            // Same as getStation, except that the Station is built with the constructor's extra
            // true flag.
            if (noArt)
            {
                Station output = null;
                switch (type)
                {
                    case ActorType.station:
                        if (top != null)
                        {
                            output = new Station(top, bot, emit, spec, bump, width, height, collision, true);
                            output.data = this.data;
                            if (turrets != null)
                            {
                                output.turrets = turrets;
                                foreach (Turret t in output.turrets)
                                {
                                    if (t != null)
                                    {
                                        t.ship = output;
                                    }
                                }
                            }
                            else
                            {
                                output.turrets = new Turret[0];
                            }
                            // Same double-counting centroid walk as in getStation.
                            uint live = 0;
                            float x = 0;
                            float y = 0;
                            uint px = 0;
                            uint py = 0;
                            for (int i = 0; i < top.Length; i++)
                            {
                                if (bot[i].A > 0)
                                {
                                    live++;
                                    x += px;
                                    y += py;
                                }
                                if (top[i].A > 0)
                                {
                                    live++;
                                    x += px;
                                    y += py;
                                }
                                px++;
                                if (px == width)
                                {
                                    px = 0;
                                    py++;
                                }
                            }
                            // No live pixels leave the centre at the origin.
                            if (live > 0)
                            {
                                centerOfMass.X = x / (float)(live);
                                centerOfMass.Y = y / (float)(live);
                            }
                            else
                            {
                                centerOfMass.X = 0;
                                centerOfMass.Y = 0;
                            }
                            output.setID(id);
                            output.ownershipHistory = this.ownershipHistory;
                            output.setFaction(faction);
                            output.hackingAvailable = hackingAvailable;
                            output.findAirlocks();
                            output.artOrigin = centerOfMass;
                        }
                        if (output != null)
                        {
                            output.position = position;
                            output.grid = grid;
                            output.rotationAngle = rotation;
                            output.docksToPerform = dockedShips;
                            output.toggleDocking(dockingActive);
                        }
                        break;
                    default:
                        break;
                }
                return output;
            }
            return getStation();
        }
    }
}
