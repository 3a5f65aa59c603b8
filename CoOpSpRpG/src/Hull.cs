/*
 * Stores one ship hull as three binary files in a folder, all named after hashName: ".hbin" holds
 * height, width and the top, emit, spec and bump layers, ".dbin" holds fixed-size design records,
 * and ".nbin" holds a design count followed by name and cost pairs. The constructors either build
 * these files from pixel arrays, load an existing set, or move a set to a new folder and load it
 * from there. Designs are addressed by position, so the i-th entry of designs and costs must match
 * the i-th record in ".dbin", and saveDesign, getDesign and updateCost keep that order.
 * spawnDesign joins the hull layers with one design to build a Ship, and pushToDatabase hands the
 * same data to CHARACTER_DATA. Static helpers give MD5 hashes of pixel data and a module-based
 * cost.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using CoOpSpRpG;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Keeps only the preview texture and the design names and costs in memory; the pixel layers
    /// are read from disk again on each spawn, push or design lookup.
    /// </summary>
    public class Hull : IDisposable
    {
        public string hashName;
        /// <summary>
        /// Folder holding the three files; the moving constructor points it at the new folder once
        /// the move is done.
        /// </summary>
        private string folderPath;
        public Texture2D preview;
        /// <summary>
        /// Design names, parallel to costs and to the record order in ".dbin"; index 0 is the
        /// default design.
        /// </summary>
        public string[] designs;
        public ulong[] costs;
        public int height;
        public int width;
        const float hullCostMultiplier = .75f;
        /// <summary>
        /// Byte size of one design record in ".dbin": a 4-byte pixel count plus 4 bytes per pixel.
        /// For a 32 by 16 hull that is 4 + 32*16*4 = 2052, so design 2 starts at byte 4104. Records
        /// only line up if every design holds exactly width*height pixels.
        /// </summary>
        private int length;

        /// <summary>
        /// Hashes the top layer as RGB only, leaving out its alpha, then the emit, spec and bump
        /// layers as full RGBA when they are given. A null optional layer adds no bytes, so it
        /// hashes the same as leaving the layer out.
        /// </summary>
        public static string makeShipHash(Color[] topD, Color[] emitD, Color[] specD, Color[] bumpD)
        {
            MemoryStream ms = new MemoryStream();
            using (var writer = new BinaryWriter(ms))
            {
                foreach (Color c in topD)
                {
                    writer.Write(c.R);
                    writer.Write(c.G);
                    writer.Write(c.B);
                }
                if (emitD != null)
                {
                    foreach (Color c in emitD)
                    {
                        writer.Write(c.R);
                        writer.Write(c.G);
                        writer.Write(c.B);
                        writer.Write(c.A);
                    }
                }
                if (specD != null)
                {
                    foreach (Color c in specD)
                    {
                        writer.Write(c.R);
                        writer.Write(c.G);
                        writer.Write(c.B);
                        writer.Write(c.A);
                    }
                }
                if (bumpD != null)
                {
                    foreach (Color c in bumpD)
                    {
                        writer.Write(c.R);
                        writer.Write(c.G);
                        writer.Write(c.B);
                        writer.Write(c.A);
                    }
                }
                return streamToMD5(ms);
            }
        }
        /// <summary>
        /// Hashes a design layer by its RGB bytes alone, so designs that differ only in alpha hash
        /// the same.
        /// </summary>
        public static string makeDesignHash(Color[] botD)
        {
            MemoryStream ms = new MemoryStream();
            using (var writer = new BinaryWriter(ms))
            {
                foreach (Color c in botD)
                {
                    writer.Write(c.R);
                    writer.Write(c.G);
                    writer.Write(c.B);
                }
                return streamToMD5(ms);
            }
        }
        /// <summary>
        /// Rewinds first, because the BinaryWriter has left the position at the end and hashing
        /// from there would read no bytes. The 16-byte MD5 digest becomes 32 uppercase hex
        /// characters, two per byte, so 0x0A becomes "0A". The stream is closed here, before the
        /// caller's using block disposes the writer.
        /// </summary>
        private static string streamToMD5(Stream stream)
        {
            stream.Position = 0;
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            md5.ComputeHash(stream);
            stream.Close();
            byte[] hash = md5.Hash;
            StringBuilder sb = new StringBuilder();
            foreach (byte h in hash)
                sb.Append(h.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Creates a new hull and writes all three files, overwriting any existing ones. botD must
        /// hold at least as many pixels as topD, because the alpha pass below indexes botD by
        /// topD's length. The arrays passed in are changed in place.
        /// </summary>
        public Hull(string path, string fileName, Color[] topD, Color[] emitD, Color[] specD, Color[] bumpD, Color[] botD, int width, int height)
        {
            this.width = width;
            this.height = height;
            this.length = 4 + height * width * 4;
            hashName = fileName;
            folderPath = path;
            string filePath = Path.Combine(folderPath, hashName + ".hbin");
            // Cost is taken from botD before pure white pixels are cleared below, so it reflects
            // the design exactly as it was passed in.
            ulong cost = getCost(botD);
            
            // Pure white in the design layer is turned into black, which the rest of the code
            // treats as an empty tile.
            for (int i = 0; i < botD.Length; i++)
            {
                if (botD[i].R == 255 && botD[i].G == 255 && botD[i].B == 255)
                {
                    botD[i].R = 0;
                    botD[i].G = 0;
                    botD[i].B = 0;
                }
            }

            // Every top pixel over a non-empty design tile becomes fully opaque, unless TILEBAG
            // treats that tile's colour as a shield tile, in which case its alpha is left as it
            // was.
            for (int i = 0; i < topD.Length; i++)
            {
                if (botD[i].R != 0 || botD[i].G != 0 || botD[i].B != 0)
                {
                    if (!TILEBAG.isShieldTileColor(ref botD[i]))
                    {
                        topD[i].A = 255;
                    }
                }
            }

            // A missing layer, or one whose size differs from the top layer, is replaced with a
            // default-filled array, so ".hbin" always holds four layers of equal length.
            if (emitD == null || emitD.Length != topD.Length)
            {
                emitD = new Color[topD.Length];
                for (int i = 0; i < topD.Length; i++)
                {
                    emitD[i] = Color.Black;
                }
            }
            if (specD == null || specD.Length != topD.Length)
            {
                specD = new Color[topD.Length];
                for (int i = 0; i < topD.Length; i++)
                {
                    specD[i] = new Color(178, 178, 178, 255);
                }
            }
            if (bumpD == null || bumpD.Length != topD.Length)
            {
                bumpD = new Color[topD.Length];
                for (int i = 0; i < topD.Length; i++)
                {
                    // (127, 127, 255) is the usual flat value for a tangent-space normal map, so
                    // the default bump layer adds no relief.
                    bumpD[i] = new Color(127, 127, 255, 255);
                }
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write(height);
                    w.Write(width);
                    writeTex(topD, w, false);
                    writeTex(emitD, w, false);
                    writeTex(specD, w, false);
                    writeTex(bumpD, w, false);
                }
            }
            filePath = Path.Combine(folderPath, hashName + ".dbin");
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    // The design is written in design mode, so every non-black pixel is stored
                    // with alpha 255.
                    writeTex(botD, w, true);
                }
            }
            designs = new string[1];
            designs[0] = "default";
            costs = new ulong[1];
            costs[0] = cost;
            preview = new Texture2D(SCREEN_MANAGER.Device, width, height);
            preview.SetData<Color>(topD);
            // The new ".nbin" lists a single design, "default", with the cost worked out above, in
            // the same format updateCost writes.
            filePath = Path.Combine(folderPath, hashName + ".nbin");
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write(1);
                    w.Write("default");
                    w.Write(cost);
                }
            }
        }
        /// <summary>
        /// Loads an existing hull. Only the top layer is read, to build the preview. If ".hbin"
        /// does not exist, nothing is loaded and designs and costs stay null, so later calls that
        /// walk designs will fail.
        /// </summary>
        public Hull(string path, string fileName)
        {
            hashName = fileName;
            folderPath = path;
            string filePath = Path.Combine(folderPath, hashName + ".hbin");
            if (File.Exists(filePath))
            {
                
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        height = r.ReadInt32();
                        width = r.ReadInt32();
                        // Recomputed from the stored size so that getDesign and saveDesign seek to
                        // the right records.
                        length = 4 + height * width * 4;
                        Color[] top = readTex(r);
                        preview = new Texture2D(SCREEN_MANAGER.Device, width, height);
                        preview.SetData<Color>(top);
                    }
                }

                filePath = Path.Combine(folderPath, hashName + ".nbin");
                if (File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            int designCount = r.ReadInt32();
                            designs = new string[designCount];
                            costs = new ulong[designCount];
                            for (int i = 0; i < designCount; i++)
                            {
                                designs[i] = r.ReadString();
                                costs[i] = r.ReadUInt64();
                            }
                        }
                    }
                }
                else
                {
                    // When ".nbin" is missing, a single "default" entry with cost 0 is assumed and
                    // written to disk, so the next load finds it.
                    designs = new string[1];
                    designs[0] = "default";
                    costs = new ulong[1];
                    costs[0] = 0;
                    
                    filePath = Path.Combine(folderPath, hashName + ".nbin");
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            w.Write(1);
                            w.Write("default");
                            w.Write((UInt64)0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves the hull's three files from path to newPath, creating newPath if needed, then
        /// loads the preview and design list from the new place. Each move swallows its own
        /// failure, so a file that could not be moved, for example because the target already
        /// exists, is still read from newPath when present there.
        /// </summary>
        public Hull(string path, string newPath, string fileName)
        {
            if (!Directory.Exists(newPath))
            {
                Directory.CreateDirectory(newPath);
            }
            hashName = fileName;
            folderPath = path;
            string oldFilePath = Path.Combine(folderPath, hashName + ".hbin");
            string newFilePath = Path.Combine(newPath, hashName + ".hbin");
            if (File.Exists(oldFilePath))
            {
                
                try
                {
                    File.Move(oldFilePath, newFilePath);
                }
                catch
                {

                }
                // Reads from the new location whether or not the move just above succeeded, so a
                // copy already in newPath is used.
                if (File.Exists(newFilePath))
                {
                    using (FileStream fs = new FileStream(newFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            height = r.ReadInt32();
                            width = r.ReadInt32();
                            length = 4 + height * width * 4;
                            Color[] top = readTex(r);
                            preview = new Texture2D(SCREEN_MANAGER.Device, width, height);
                            preview.SetData<Color>(top);
                        }
                    }
                }

                oldFilePath = Path.Combine(folderPath, hashName + ".nbin");
                newFilePath = Path.Combine(newPath, hashName + ".nbin");
                try
                {
                    File.Move(oldFilePath, newFilePath);
                }
                catch
                {

                }
                if (File.Exists(newFilePath))
                {
                    using (FileStream fs = new FileStream(newFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            int designCount = r.ReadInt32();
                            designs = new string[designCount];
                            costs = new ulong[designCount];
                            for (int i = 0; i < designCount; i++)
                            {
                                designs[i] = r.ReadString();
                                costs[i] = r.ReadUInt64();
                            }
                        }
                    }
                }
                else
                {
                    designs = new string[1];
                    designs[0] = "default";
                    costs = new ulong[1];
                    costs[0] = 0;
                    oldFilePath = Path.Combine(newPath, hashName + ".nbin");
                    using (FileStream fs = new FileStream(oldFilePath, FileMode.Create, FileAccess.Write))
                    {
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            w.Write(1);
                            w.Write("default");
                            w.Write((UInt64)0);
                        }
                    }
                }
            }
            // ".dbin" is moved even when ".hbin" was absent; its records are only read later,
            // through getDesign.
            oldFilePath = Path.Combine(folderPath, hashName + ".dbin");
            newFilePath = Path.Combine(newPath, hashName + ".dbin");
            if (File.Exists(oldFilePath))
            {
                try
                {
                    File.Move(oldFilePath, newFilePath);
                }
                catch
                {

                }
            }
            // Updated last, so every later file access in this object goes to the new folder.
            folderPath = newPath;
        }

        /// <summary>
        /// Reads all four hull layers and stores them with CHARACTER_DATA, then stores every design
        /// by name. The design loop runs even when ".hbin" is missing, and a design that fails to
        /// read is passed on as null.
        /// </summary>
        public void pushToDatabase()
        {
            Color[] top = null, emit = null, spec = null, bump = null, bot = null;
            string filePath = Path.Combine(folderPath, hashName + ".hbin");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        height = r.ReadInt32();
                        width = r.ReadInt32();
                        top = readTex(r);
                        emit = readTex(r);
                        spec = readTex(r);
                        bump = readTex(r);
                        CHARACTER_DATA.storeHull(hashName, top, emit, spec, bump, width, height);
                    }
                }
            }
            for (int i = 0; i < designs.Length; i++)
            {
                bot = getDesign(i);
                CHARACTER_DATA.storeDesign(hashName, designs[i], bot);
            }
        }

        /// <summary>
        /// Adds up the cost of every pixel that TILEBAG maps to a module, then scales by
        /// hullCostMultiplier and truncates. Modules costing 100, 50 and 10 give 160, and 160 *
        /// 0.75 = 120. Pixels with no module add nothing, so an empty design costs 0.
        /// </summary>
        public static ulong getCost(Color[] bot)
        {
            Module mod;
            ulong cost = 0;
            for (int i = 0; i < bot.Length; i++)
            {
                mod = TILEBAG.getModule(bot[i]);
                if (mod != null)
                {
                    cost += (ulong)mod.cost;
                }
            }
            return (ulong)((float)cost * hullCostMultiplier);
        }

        /// <summary>
        /// The finalizer and Dispose both end in Dispose(bool), which releases the preview texture.
        /// </summary>
        ~Hull()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Any exception from disposing the texture is swallowed.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (preview != null)
            {
                try { preview.Dispose(); }
                catch {}
            }
        }

        /// <summary>
        /// Looks up the design name at index and spawns by name, so an index outside designs
        /// throws.
        /// </summary>
        public Ship spawnDesign(int index, bool loadTurrets)
        {
            return spawnDesign(designs[index], loadTurrets);
        }
        /// <summary>
        /// Builds a ship from the hull layers and the named design, or returns null when ".hbin" is
        /// missing, the name is not found, or the design record cannot be read. The first design
        /// with a matching name is used. It also reloads height and width from ".hbin".
        /// </summary>
        public Ship spawnDesign(string design, bool loadTurrets)
        {
            Color[] top = null, emit = null, spec = null, bump = null, bot = null;
            string filePath = Path.Combine(folderPath, hashName + ".hbin");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        height = r.ReadInt32();
                        width = r.ReadInt32();
                        top = readTex(r);
                        emit = readTex(r);
                        spec = readTex(r);
                        bump = readTex(r);
                    }
                }
            }
            int index = -1;
            for (int i = 0; i < designs.Length; i++)
            {
                if (designs[i] == design)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                bot = getDesign(index);
            }
            
            if (top != null && bot != null)
            {
                Ship ship = new Ship(top, bot, emit, spec, bump, width, height);
                // Each powered_mount module in the design is one turret slot, so the turret array
                // always has one entry per mount.
                int smuCount = 0;
                for (int i = 0; i < bot.Length; i++)
                {
                    Module mod = TILEBAG.getModule(bot[i]);
                    if (mod != null && mod.type == ModuleType.powered_mount)
                    {
                        smuCount++;
                    }
                }
                if (loadTurrets && PLAYER.currentGame != null)
                {
                    TurretType[] prevT = PLAYER.currentGame.getLastTurrets(bot);
                    // Saved turrets from the current game are reused only when their count matches
                    // the number of mounts; otherwise the ship gets empty slots. Each reused
                    // turret is linked back to the ship and takes the ship's id as its source.
                    if (prevT != null && prevT.Length == smuCount)
                    {
                        ship.turrets = TURRET_BAG.makeTurrets(prevT);
                        foreach (Turret turret in ship.turrets)
                        {
                            if (turret != null)
                            {
                                turret.ship = ship;
                                turret.source = ship.id;
                            }
                        }
                    }
                    else
                    {
                        ship.turrets = new Turret[smuCount];
                    }
                }
                else
                {
                    ship.turrets = new Turret[smuCount];
                }
                ship.data = new CosmMetaData();
                if (loadTurrets && PLAYER.currentGame != null)
                {
                    // Saved route lists are only restored under the same conditions as the
                    // turrets.
                    ship.data.routeLists = PLAYER.currentGame.getLastRoutes(bot);
                }
                ship.data.reload = true;
                // The MicroCosm is built from the ship's own topD and botD, and its centre of mass
                // becomes the art origin the ship is drawn around.
                MicroCosm microCosm = new MicroCosm(ship, ship.topD, ship.botD, 0);
                ship.cosm = microCosm;
                ship.artOrigin = microCosm.centerOfMass;
                return ship;
            }
            return null;
        }

        /// <summary>
        /// Rewrites all of ".nbin" from the in-memory designs and costs; it must be called after
        /// any change to those arrays to keep the file in step.
        /// </summary>
        private void updateCost()
        {
            using (FileStream fs = new FileStream(Path.Combine(folderPath, hashName + ".nbin"), FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write(designs.Length);
                    for (int i = 0; i < designs.Length; i++)
                    {
                        w.Write(designs[i]);
                        w.Write(costs[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Makes designData the default design. If it already matches some stored design by RGB,
        /// nothing changes. Otherwise the current default is first saved under the first free name
        /// "alternateDefault0", "alternateDefault1" and so on, and only then is slot 0 overwritten.
        /// Reversing the two saves would lose the old default.
        /// </summary>
        public void updateDefault(Color[] designData)
        {
            Color[] D = null;
            for (int i = 0; i < designs.Length; i++)
            {
                D = getDesign(i);
                if (compareDesigns(D, designData))
                {
                    return;
                }
            }
            D = getDesign(0);
            int suffix = 0;
            string newName = "alternateDefault" + suffix.ToString();
            while (designs.Contains(newName))
            {
                suffix++;
                newName = "alternateDefault" + suffix.ToString();
            }
            saveDesign(newName, D);
            saveDesign(0, designData);
        }
        /// <summary>
        /// Adds designData as a new design named "unlockedVariantN", using the first free N, unless
        /// it already matches a stored design. Every exception is swallowed, so a failed unlock
        /// leaves no trace.
        /// </summary>
        public void offerNewUnlock(Color[] designData)
        {
            try
            {
                Color[] D = null;
                for (int i = 0; i < designs.Length; i++)
                {
                    D = getDesign(i);
                    if (compareDesigns(D, designData))
                    {
                        return;
                    }
                }
                int suffix = 0;
                string newName = "unlockedVariant" + suffix.ToString();
                while (designs.Contains(newName))
                {
                    suffix++;
                    newName = "unlockedVariant" + suffix.ToString();
                }
                saveDesign(newName, designData);
            }
            catch { }
        }
        /// <summary>
        /// Compares only the R, G and B channels, so designs differing only in alpha count as
        /// equal.
        /// </summary>
        private bool compareDesigns(Color[] design1, Color[] design2)
        {
            if (design1.Length != design2.Length)
            {
                return true;
            }
            for (int i = 0; i < design1.Length; i++)
            {
                if (design1[i].R != design2[i].R)
                {
                    return false;
                }
                if (design1[i].G != design2[i].G)
                {
                    return false;
                }
                if (design1[i].B != design2[i].B)
                {
                    return false;
                }
            }
            return true;
        }
        public void saveDesign(int index, Color[] designData)
        {
            saveDesign(designs[index], designData);
        }
        /// <summary>
        /// A new name is appended: names and costs grow by one, ".nbin" is rewritten, and the
        /// pixels are appended to ".dbin" so the record index matches the new name's position. An
        /// existing name is updated in place: its cost is replaced, ".nbin" is rewritten, and the
        /// record at index * length is overwritten. Both paths write ".dbin" only if the file
        /// already exists, and in-place writes keep their neighbours intact only when designData
        /// has width*height pixels.
        /// </summary>
        public void saveDesign(string name, Color[] designData)
        {
            if (!designs.Contains(name))
            {
                string[] newD = new string[designs.Length + 1];
                ulong[] newC = new ulong[costs.Length + 1];
                bool[] newU = new bool[designs.Length + 1];
                int i = 0;
                for (; i < designs.Length; i++)
                {
                    newD[i] = designs[i];
                    newC[i] = costs[i];
                }
                newD[i] = name;
                newC[i] = getCost(designData);
                newU[i] = true;
                designs = newD;
                costs = newC;
                updateCost();
                string filePath = Path.Combine(folderPath, hashName + ".dbin");
                if (File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                    {
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            writeTex(designData, w, true);
                        }
                    }
                }
            }
            else
            {
                int index = -1;
                for (int i = 0; i < designs.Length; i++)
                {
                    if (designs[i] == name)
                    {
                        index = i;
                        break;
                    }
                }
                costs[index] = getCost(designData);
                updateCost();
                long modLength = index * length;
                string filePath = Path.Combine(folderPath, hashName + ".dbin");
                if (File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Write))
                    {
                        fs.Position = modLength;
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            writeTex(designData, w, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the pixel count, then 4 bytes per pixel. With ignoreAlpha set, which is used for
        /// designs, every non-black pixel is written with alpha 255 and black pixels keep their own
        /// alpha. Otherwise all four channels are written as given.
        /// </summary>
        private void writeTex(Color[] tex, BinaryWriter w, bool ignoreAlpha)
        {
            w.Write(tex.Length);
            if (ignoreAlpha)
            {
                for (int i = 0; i < tex.Length; i++)
                {
                    w.Write(tex[i].R);
                    w.Write(tex[i].G);
                    w.Write(tex[i].B);
                    if (tex[i].R != 0 || tex[i].G != 0 || tex[i].B != 0)
                    {
                        w.Write((byte)255);
                    }
                    else
                    {
                        w.Write(tex[i].A);
                    }
                }
            }
            else
            {
                for (int i = 0; i < tex.Length; i++)
                {
                    w.Write(tex[i].R);
                    w.Write(tex[i].G);
                    w.Write(tex[i].B);
                    w.Write(tex[i].A);
                }
            }
        }
        /// <summary>
        /// Copies the design at index under a new name. It returns false for a null or empty name
        /// or a name already in use, and true once the copy is saved.
        /// </summary>
        public bool cloneDesign(int index, string name)
        {
            if (name == null || name == "")
            {
                return false;
            }
            if (!designs.Contains(name))
            {
                Color[] data = getDesign(index);
                saveDesign(name, data);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the top layer only, skipping the height and width at the start of ".hbin";
        /// returns null when the file is missing.
        /// </summary>
        public Color[] getTop()
        {
            Color[] top = null;
            string filePath = Path.Combine(folderPath, hashName + ".hbin");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        r.ReadInt32();
                        r.ReadInt32();
                        top = readTex(r);
                    }
                }
            }
            return top;
        }
        /// <summary>
        /// Seeks to index * length and reads one record, so design 1 of a 32 by 16 hull is read
        /// from byte 2052. It returns null when ".dbin" is missing or when seeking or reading
        /// throws.
        /// </summary>
        public Color[] getDesign(int index)
        {
            long modLength = index * length;
            string filePath = Path.Combine(folderPath, hashName + ".dbin");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        fs.Position = modLength;
                        using (BinaryReader r = new BinaryReader(fs))
                        {
                            return readTex(r);
                        }
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a pixel count and then that many RGBA quadruples. The array comes from
        /// COLOR_ARRAY.getArray, and every element is assigned here.
        /// </summary>
        private Color[] readTex(BinaryReader r)
        {
            int length = r.ReadInt32();
            Color[] tex = COLOR_ARRAY.getArray(length);
            for (int i = 0; i < length; i++)
            {
                tex[i] = new Color()
                {
                    R = r.ReadByte(),
                    G = r.ReadByte(),
                    B = r.ReadByte(),
                    A = r.ReadByte()
                };
            }
            return tex;
        }
        /// <summary>
        /// Moves the stream past one texture record, a 4-byte count plus 4 bytes per pixel, without
        /// building an array.
        /// </summary>
        private void skipTex(BinaryReader r)
        {
            int length = r.ReadInt32();
            r.BaseStream.Position += length * 4;
        }
    }
}
