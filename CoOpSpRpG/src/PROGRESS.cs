/*
 * Keeps the player's unlocks (turret types, mod colours, ship ids, highest wave) in static lists
 * and stores the turret and mod lists in two binary files in the working directory. load reads
 * those files and then builds ShipProfiles from one folder per profile under ProfileDirectory, and
 * serverSelectProfile picks from ServerProfiles by name. unlockTurret and unlockTurrets call save
 * as soon as something new is added, while unlockMod and unlockShip change only memory. load adds
 * to the lists already in memory, and duplicate turrets and mods are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PROGRESS
    {
        //available to program
        public static List<Color> ModsUnlocked = new List<Color>();
        public static List<Int32> ShipsUnlocked = new List<Int32>();
        public static List<TurretType> TurretsUnlocked = new List<TurretType>();

        public static uint highestWave = 0;

        public static bool loaded = false;
        
        public static Profile[] ShipProfiles;
        public static List<Profile> ServerProfiles;
        public static string ProfileDirectory;
        public static void serverInit()
        {
        }
        public static void serverSelectProfile(string name)
        {
            // Cleared first, so a name that matches nothing leaves PLAYER.profile null instead of
            // the previous profile. The break makes the first profile with that name win.
            PLAYER.profile = null;
            foreach (var p in ServerProfiles)
            {
                if (p.name == name)
                {
                    PLAYER.profile = p;
                    break;
                }
            }
        }
        /// <summary>
        /// Each file is deleted and then recreated with CreateNew. The leading uint tags the
        /// format, followed by a count and then the entries. Mods are stored as RGB only, 3 bytes
        /// each, and any IO failure is ignored.
        /// </summary>
        public static void save()
        {
            try
            {
                string file1 = Path.Combine(Directory.GetCurrentDirectory(), "progg.res");
                if (File.Exists(file1))
                    File.Delete(file1);
                // CreateNew throws if the file still exists, and the catch then skips writing the
                // turret file.
                using (var writer = new FileStream(file1,FileMode.CreateNew))
                using (BinaryWriter stream = new BinaryWriter(writer))
                {
                    // load checks for this tag before reading. Each turret is written as a ushort,
                    // so for example 3 turrets take 4 + 4 + 3 * 2 = 14 bytes.
                    stream.Write(5u);
                    stream.Write(TurretsUnlocked.Count);
                    foreach(var tur in TurretsUnlocked)
                    {
                        stream.Write((ushort)tur);
                    }
                }
            }
            catch
            {
            }
            try
            {
                // With no mods unlocked, the mods file is not rewritten, so an existing one keeps
                // its old contents.
                if (ModsUnlocked.Count > 0)
                {
                    string file2 = Path.Combine(Directory.GetCurrentDirectory(), "proggm.res");
                    if (File.Exists(file2))
                        File.Delete(file2);
                    using (var writer = new FileStream(file2, FileMode.CreateNew))
                    using (BinaryWriter stream = new BinaryWriter(writer))
                    {
                        // The tag load expects for the mods file. For example, 2 mods take 4 + 4 +
                        // 2 * 3 = 14 bytes.
                        stream.Write(6u);
                        stream.Write(ModsUnlocked.Count);
                        foreach (var mod in ModsUnlocked)
                        {
                            stream.Write(mod.R);
                            stream.Write(mod.G);
                            stream.Write(mod.B);
                        }
                    }
                }
            }
            catch
            {
                
            }


               

        }
        /// <summary>
        /// Reads back what save and Profile.save write: the unlocked turrets and mods, then every
        /// ship profile, one folder each under ProfileDirectory. A missing or unreadable file is
        /// skipped, as save ignores its failures.
        /// </summary>
        public static void load()
        {
            try
            {
                using (BinaryReader stream = new BinaryReader(File.OpenRead(Path.Combine(Directory.GetCurrentDirectory(), "progg.res"))))
                {
                    // A file with a different tag is ignored without error. A count of zero or
                    // less reads no entries.
                    if (stream.ReadUInt32() == 5u)
                        for (int i = stream.ReadInt32(); i > 0; i--)
                        {
                            TurretType turret = (TurretType)stream.ReadUInt16();
                            // The duplicate check lets this merge into turrets unlocked before
                            // load ran.
                            if (!TurretsUnlocked.Contains(turret))
                                TurretsUnlocked.Add(turret);
                        }
                }
            }
            catch
            {
            }
            try
            {
                using (BinaryReader stream = new BinaryReader(File.OpenRead(Path.Combine(Directory.GetCurrentDirectory(), "proggm.res"))))
                {
                    // C# evaluates arguments left to right, so the three ReadByte calls give R, G
                    // and B in the order save wrote them.
                    if (stream.ReadUInt32() == 6u)
                        for (int i = stream.ReadInt32(); i > 0; i--)
                            unlockMod(new Color(stream.ReadByte(), stream.ReadByte(), stream.ReadByte()));
                }
            }
            catch
            {
            }
            // Built fresh on each load and replaces ShipProfiles at the end. A missing directory
            // gives an empty array.
            List<Profile> profiles = new List<Profile>();
            if (Directory.Exists(ProfileDirectory))
            {
                foreach (string folder in Directory.GetDirectories(ProfileDirectory))
                {
                    try
                    {
                        Profile profile = new Profile(folder);
                        // The suffixes are appended straight onto this path with no separator. For
                        // a profile named Alpha, the turret file is AlphaProfile.tac inside its
                        // folder.
                        string file = Path.Combine(folder, profile.name);
                        using (BinaryReader stream = new BinaryReader(File.OpenRead(file + "Profile.tac")))
                        {
                            // The turret count and crew are single bytes, so a profile holds at
                            // most 255 turrets.
                            profile.turrets = new TurretType[stream.ReadByte()];
                            for (int i = 0; i < profile.turrets.Length; i++)
                                profile.turrets[i] = (TurretType)stream.ReadUInt16();
                            profile.crew = stream.ReadByte();
                        }
                        profile.top = SCREEN_MANAGER.readTexFromPng(file + "Top.png");
                        profile.bot = SCREEN_MANAGER.readTexFromPng(file + "Bot.png");
                        profile.emit = SCREEN_MANAGER.readTexFromPng(file + "Emit.png");
                        profile.spec = SCREEN_MANAGER.readTexFromPng(file + "Spec.png");
                        profile.bump = SCREEN_MANAGER.readTexFromPng(file + "Bump.png");
                        // A profile is kept only when top and bot are non-null. Emit, spec and
                        // bump may still be null.
                        if (profile.top != null && profile.bot != null)
                            profiles.Add(profile);
                    }
                    catch
                    {
                    }
                }
            }
            ShipProfiles = profiles.ToArray();
            // Set even when no profile was loaded, so anything waiting on this flag moves on with
            // an empty array.
            SCREEN_MANAGER.profilesLoaded = true;
        }
        
        /// <summary>
        /// Alpha is forced to 255 so that the same RGB value with a different alpha does not become
        /// a duplicate entry. unlockMod does not save.
        /// </summary>
        public static void unlockMod(Color mod)
        {
            mod.A = 255;
            if(!ModsUnlocked.Contains(mod))
            ModsUnlocked.Add(mod);
        }
        public static void unlockTurrets(List<TurretType> turrets)
        {
            // Collecting new entries first means the whole batch causes at most one save, and none
            // if every turret was already unlocked.
            bool resave = false;
            
            foreach (var t in turrets)
            {
                if (!TurretsUnlocked.Contains(t))
                {
                    resave = true;
                    TurretsUnlocked.Add(t);
                }
            }
            if (resave)
                save();
        }
        public static void unlockTurret(TurretType t)
        {
            if (!TurretsUnlocked.Contains(t))
            {
                TurretsUnlocked.Add(t);
                // Only a newly added turret triggers a save.
                save();
            }
        }
        /// <summary>
        /// Only the values 0, 1 and 2 map to a ship id. Any other value does nothing, and nothing
        /// is saved.
        /// </summary>
        public static void unlockShip(int amt)
        {
            // These ifs are separate tests, but amt can equal only one of the three values, so at
            // most one id is added per call.
            if(amt == 0)
            {
                if (!ShipsUnlocked.Contains(23))
                {
                    ShipsUnlocked.Add(23);
                }
            }
            if(amt == 1)
            {
                if(!ShipsUnlocked.Contains(1))
                {
                    ShipsUnlocked.Add(1);
                }

            }
            if(amt == 2)
            {
                if (!ShipsUnlocked.Contains(10))
                {
                    ShipsUnlocked.Add(10);
                }

            }
        }

    }
}
