/*
 * Stores a group of ships as a binary file and reads it back as world actors. The file is an Int32
 * count followed by that many ship records, written by WorldActor.nondestructWriteShip and read
 * back one at a time by the WorldActor(BinaryReader) constructor. One constructor picks a fresh
 * file name in a Dumps folder under the working directory, and another takes a given name; save
 * then writes to that file and load fills actors from it. The stream constructor reads a flotilla
 * straight from an open stream instead. When CONFIG.debugFlotillas is set, save and load run
 * without their catch blocks, so exceptions reach the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections.Concurrent;
namespace CoOpSpRpG
{
    public class FlotillaCache
    {
        /// <summary>
        /// Path that save writes to and load reads from; it stays null for instances built from a
        /// stream.
        /// </summary>
        public string file;
        /// <summary>
        /// Filled by load or the stream constructor; null until one of them runs.
        /// </summary>
        public List<WorldActor> actors;
        public FlotillaCache()
        {
            // The trailing separator lets file names be appended directly below.
            string dump = Path.Combine(Directory.GetCurrentDirectory(), "Dumps") + Path.DirectorySeparatorChar;
            if(!Directory.Exists(dump))
            {
                Directory.CreateDirectory(dump);
            }
            // Probes flot1.flt, flot2.flt and so on, keeping the first name not on disk; with
            // flot1.flt and flot2.flt present, file ends as flot3.flt.
            int index = 1;
            file = dump + "flot" + index.ToString() + ".flt";
            while (File.Exists(file))
            {
                index++;
                file = dump + "flot" + index.ToString() + ".flt";
            }
        }
        public FlotillaCache(Stream fs)
        {
            // Disposing the reader also closes the stream passed in. A short or malformed stream
            // throws from here, since there is no catch.
            using (BinaryReader br = new BinaryReader(fs))
            {
                int actorCount = br.ReadInt32();
                actors = new List<WorldActor>(actorCount);
                for (int i = 0; i < actorCount; i++)
                {
                    actors.Add(new WorldActor(br));
                }
            }

        }
        /// <summary>
        /// Sets only the path; nothing is read until load is called.
        /// </summary>
        public FlotillaCache(string filename)
        {
            file = filename;
        }
        /// <summary>
        /// Writes one ship as a one-entry flotilla, in the same count-prefixed layout that load
        /// reads. FileMode.CreateNew throws if the file already exists.
        /// </summary>
        public void save(Ship ship)
        {
            using (FileStream fs = new FileStream(file, FileMode.CreateNew))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(1);
                    WorldActor.nondestructWriteShip(ship, bw);

                }
            }
        }
        /// <summary>
        /// Checks every ship and adjusts its crew first, then writes all ships; it returns true
        /// only when the file was written. The debug branch repeats the non-debug steps without the
        /// try/catch and without the invalid-ship alert.
        /// </summary>
        public bool save(Ship[] ships)
        {
            if (CONFIG.debugFlotillas)
            {
                // Checked up front so the user gets a message; otherwise CreateNew below would
                // throw.
                if (File.Exists(file))
                {
                    SCREEN_MANAGER.alerts.Enqueue("File already exists, please choose a unique name");
                    return false;
                }
                Crew temp = null;
                foreach (Ship ship in ships)
                {
                    // A ship passes only if it has an interior with crew, is not in the dead-ship
                    // faction and has nonzero forward acceleration; one failing ship aborts the
                    // whole save.
                    if (ship.cosm != null && ship.cosm.crew.Count > 0 && ship.faction != CONFIG.deadShipFaction && ship.forwardAccel != 0)
                    {
                        foreach (Crew c in ship.cosm.crew.Values)
                        {
                            // The player's avatar is removed so the saved ship holds only
                            // non-player crew. A ship crewed by the avatar alone is rejected
                            // instead, because removing the avatar would leave it with no crew.
                            // All other crew in faction 2 are moved to faction 5.
                            if (c == PLAYER.avatar)
                            {
                                if (ship.cosm.crew.Count == 1)
                                {
                                    SCREEN_MANAGER.alerts.Enqueue("Invalid ship: needs non-player crew");
                                    return false;
                                }
                                ship.cosm.crew.TryRemove(c.id, out temp);
                            }
                            else
                            {
                                if (c.faction == 2UL)
                                {
                                    c.faction = 5UL;
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                ulong addr = 0, expected = 0;
                using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(ships.Length);
                        bool report = false;
                        foreach (Ship ship in ships)
                        {
                            // Each ship is written with its index in the array as its id, and its
                            // live id is restored straight after. Ships with ids 812 and 95 are
                            // saved as 0 and 1, while the game objects keep 812 and 95.
                            addr = ship.id;
                            ship.id = expected;
                            if (ship.faction == 2UL)
                            {
                                // The ship's own faction 2 also becomes 5, through setFaction,
                                // before it is written.
                                ship.setFaction(5UL);
                            }
                            WorldActor.nondestructWriteShip(ship, bw);
                            ship.id = addr;
                            expected++;
                        }
                        if (report)
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Player faction ships converted to freelancer faction");
                        }
                    }
                }
                SCREEN_MANAGER.alerts.Enqueue("Flotilla saved: " + file);
                return true;
            }
            // Same steps as the debug branch, but I/O and other exceptions are caught and shown as
            // an alert instead of thrown.
            try
            {
                if (File.Exists(file))
                {
                    SCREEN_MANAGER.alerts.Enqueue("File already exists, please choose a unique name");
                    return false;
                }
                Crew temp = null;
                foreach (Ship ship in ships)
                {
                    if (ship.cosm != null && ship.cosm.crew.Count > 0 && ship.faction != CONFIG.deadShipFaction && ship.forwardAccel != 0)
                    {
                        foreach (Crew c in ship.cosm.crew.Values)
                        {
                            if (c == PLAYER.avatar)
                            {
                                if (ship.cosm.crew.Count == 1)
                                {
                                    SCREEN_MANAGER.alerts.Enqueue("Invalid ship: needs non-player crew");
                                    return false;
                                }
                                ship.cosm.crew.TryRemove(c.id, out temp);
                            }
                            else
                            {
                                if (c.faction == 2UL)
                                {
                                    c.faction = 5UL;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unlike the debug branch, the user is told why the save stopped.
                        SCREEN_MANAGER.alerts.Enqueue("Save failed: Flotilla contains invalid ships");
                        return false;
                    }
                }
                ulong addr = 0, expected = 0;
                using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(ships.Length);
                        bool report = false;
                        foreach (Ship ship in ships)
                        {
                            addr = ship.id;
                            ship.id = expected;
                            if (ship.faction == 2UL)
                            {
                                ship.setFaction(5UL);
                            }
                            WorldActor.nondestructWriteShip(ship, bw);
                            ship.id = addr;
                            expected++;
                        }
                        if (report)
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Player faction ships converted to freelancer faction");
                        }
                    }
                }
                SCREEN_MANAGER.alerts.Enqueue("Flotilla saved: " + file);
                return true;
            }
            catch (Exception e)
            {
                SCREEN_MANAGER.alerts.Enqueue(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns false when the file is missing. It returns true only when the file holds at
        /// least one actor, so a file with a count of 0 leaves an empty actors list and returns
        /// false.
        /// </summary>
        public bool load()
        {
            if (File.Exists(file))
            {
                // In debug mode a read error propagates to the caller; otherwise it is caught
                // below and load returns false.
                if (CONFIG.debugFlotillas)
                {
                    int actorCount;
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            actorCount = br.ReadInt32();
                            actors = new List<WorldActor>(actorCount);
                            for (int i = 0; i < actorCount; i++)
                            {
                                actors.Add(new WorldActor(br));
                            }
                        }
                    }
                    return actorCount > 0;
                }
                try
                {
                    int actorCount;
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            actorCount = br.ReadInt32();
                            actors = new List<WorldActor>(actorCount);
                            for (int i = 0; i < actorCount; i++)
                            {
                                actors.Add(new WorldActor(br));
                            }
                        }
                    }
                    return actorCount > 0;
                }
                catch
                {
                    // A read failure, such as a truncated file, returns false; actors may then
                    // keep the partial list read so far.
                    return false;
                }
            }
            return false;
        }
    }
}
