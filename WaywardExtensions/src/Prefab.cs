/*
 * Stores a set of terrain item placements grouped under string keys, plus named points of interest
 * and named generation flags, all read from and written to one binary file. Constructing with a
 * path calls preload, which reads only the leading exclusion radius. load reads the whole file
 * once and sets loaded, and unload clears the arrays so load can run again. saveData writes the
 * layout load expects: the radius, the count and keys of non-empty groups, each group's item count
 * and three floats per item, then the point and flag sections, each as a count followed by x, y
 * and a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace WaywardExtensions
{
    public class Prefab
    {
        /// <summary>
        /// Parallel with items: items[a] holds the placements stored under key itemDifs[a], so both
        /// arrays must have the same length when saving.
        /// </summary>
        public string[] itemDifs;
        public List<TerrainItemTeplate>[] items;
        /// <summary>
        /// Parallel with poeNames, and generationFlags with genFlagNames; saveData reads a name at
        /// every index of the position array.
        /// </summary>
        public Vector2[] pointsOfInterest;
        public string[] poeNames;
        public Vector2[] generationFlags;
        public string[] genFlagNames;
        /// <summary>
        /// Base radius, used as is when no file has been read.
        /// </summary>
        public float _exclusionRadius = 10000;
        public float bonusRadius = 0;
        /// <summary>
        /// The getter adds bonusRadius, but the setter replaces only the base, e.g. base 10000 with
        /// bonus 500 reads 10500, and setting 200 then reads 700; load and preload go through this
        /// setter, so a bonus set earlier is kept.
        /// </summary>
        public float exclusionRadius { get { return _exclusionRadius + bonusRadius; } set { _exclusionRadius = value; } }

        public bool loaded = false;

        private string path;

        public Prefab()
        {

        }
        /// <summary>
        /// The path is kept for load and preload; preload runs here so the radius is known before
        /// the item data is read.
        /// </summary>
        public Prefab(string filePath)
        {
            this.path = filePath;
            preload();
        }


        public void saveData(string fileName)
        {

            // FileMode.CreateNew throws if the file exists, so any old file is removed first.
            if (File.Exists(fileName))
                File.Delete(fileName);
            using (FileStream stream = new FileStream(fileName, FileMode.CreateNew))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Only the base radius is written, so bonusRadius is never persisted.
                    writer.Write(_exclusionRadius);
                    // Groups that are null or empty are dropped from the key list, e.g. keys
                    // {"a","b"} with items[1] empty writes count 1 and key "a".
                    List<string> validDifs = new List<string>();
                    for (int a = 0; a < itemDifs.Length; a++)
                    {
                        if (items[a] != null && items[a].Count > 0)
                        {
                            validDifs.Add(itemDifs[a]);
                        }
                    }
                    writer.Write(validDifs.Count);
                    for (int a = 0; a < validDifs.Count; a++)
                    {
                        writer.Write(validDifs[a]);
                    }
                    // Groups are matched by key string, so their data follows itemDifs order, the
                    // same order the key list was written in.
                    for (int a = 0; a < itemDifs.Length; a++)
                    {
                        if (validDifs.Contains(itemDifs[a]))
                        {
                            writer.Write(items[a].Count);
                            foreach (TerrainItemTeplate item in items[a])
                            {
                                // Each item is three floats in the order X, Y, rotation, matching
                                // the argument order of the constructor call in load.
                                writer.Write(item.position.X);
                                writer.Write(item.position.Y);
                                writer.Write(item.rotation);
                            }
                        }
                    }
                    if (pointsOfInterest != null)
                    {
                        writer.Write(pointsOfInterest.Length);
                        for (int a = 0; a < pointsOfInterest.Length; a++)
                        {
                            writer.Write(pointsOfInterest[a].X);
                            writer.Write(pointsOfInterest[a].Y);
                            writer.Write(poeNames[a]);
                        }
                    }
                    else
                    {
                        // A zero count lets load skip the section; the same holds for the flag
                        // section below.
                        writer.Write(0);
                    }
                    if (generationFlags != null)
                    {
                        writer.Write(generationFlags.Length);
                        for (int a = 0; a < generationFlags.Length; a++)
                        {
                            writer.Write(generationFlags[a].X);
                            writer.Write(generationFlags[a].Y);
                            writer.Write(genFlagNames[a]);
                        }
                    }
                    else
                    {
                        writer.Write(0);
                    }
                }
            }
        }
        /// <summary>
        /// Runs only while loaded is false; if the file is missing, the arrays stay as they were
        /// and loaded still becomes true.
        /// </summary>
        public void load()
        {
            if (!loaded)
            {
                if (File.Exists(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            exclusionRadius = reader.ReadSingle();
                            int numberItems = reader.ReadInt32();
                            itemDifs = new string[numberItems];
                            items = new List<TerrainItemTeplate>[numberItems];
                            for (int a = 0; a < itemDifs.Length; a++)
                            {
                                itemDifs[a] = reader.ReadString();
                            }
                            for (int a = 0; a < itemDifs.Length; a++)
                            {
                                int numberItemsInList = reader.ReadInt32();
                                items[a] = new List<TerrainItemTeplate>(numberItemsInList);
                                for (int b = 0; b < numberItemsInList; b++)
                                {
                                    // C# evaluates arguments left to right, so the three reads
                                    // take X, Y and rotation in file order.
                                    items[a].Add(new TerrainItemTeplate(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                                }
                            }
                            int POIs = reader.ReadInt32();
                            // With a zero count the arrays are left untouched, which is null after
                            // unload or on a new instance.
                            if (POIs > 0)
                            {
                                pointsOfInterest = new Vector2[POIs];
                                poeNames = new string[POIs];
                                for (int a = 0; a < POIs; a++)
                                {
                                    pointsOfInterest[a] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                                    poeNames[a] = reader.ReadString();
                                }
                            }
                            POIs = reader.ReadInt32();
                            if (POIs > 0)
                            {
                                generationFlags = new Vector2[POIs];
                                genFlagNames = new string[POIs];
                                for (int a = 0; a < POIs; a++)
                                {
                                    generationFlags[a] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                                    genFlagNames[a] = reader.ReadString();
                                }
                            }
                        }
                    }
                }
                loaded = true;
            }
        }
        /// <summary>
        /// Drops all loaded data but keeps both radius fields, so exclusionRadius stays valid
        /// without reloading.
        /// </summary>
        public void unload()
        {
            this.itemDifs = null;
            this.items = null;
            this.pointsOfInterest = null;
            this.poeNames = null;
            this.generationFlags = null;
            this.genFlagNames = null;
            this.loaded = false;
        }
        /// <summary>
        /// Reads just the first float of the file; when the file is missing the default radius
        /// stays.
        /// </summary>
        public void preload()
        {
            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        exclusionRadius = reader.ReadSingle();
                    }
                }
            }
        }
    }
}
