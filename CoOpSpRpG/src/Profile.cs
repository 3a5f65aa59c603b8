/*
 * Describes one ship design: its texture layers, collision flags, turret list, crew count and
 * value, with a name taken from the last segment of a path. Layers can be copied in from other
 * textures, and the bottom layer can be derived from the top one. crewPerBed counts bedroom tiles
 * in the bottom layer. save writes a binary profile, an optional text list of mounts, and PNG
 * images into a folder named after the profile under the shared static directory, which must be
 * set first. ProfileDownload and ProfileWrapper are plain holders of related data.
 */
using CoOpSpRpG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Linq;

namespace CoOpSpRpG
{
    public class Profile
    {
        public static string directory;

        public byte crew = 1;
        public float value = 20;

        public string name;

        public Texture2D top;
        public Texture2D bot;
        public Texture2D emit;
        public Texture2D spec;
        public Texture2D bump;

        public bool[] collide;

        public TurretType[] turrets;

        public bool downloading;

        public Profile(string path)
        {
            // Only the system's separator splits the path; a path without one is kept whole as the name.
            if (path.Contains(Path.DirectorySeparatorChar))
            {
                int loc = path.LastIndexOf(Path.DirectorySeparatorChar);
                name = path.Substring(loc + 1);
            }
            else
                name = path;
        }
        /// <summary>
        /// Reads every pixel of data as Color and writes it into a new texture of the same size, so
        /// the profile keeps its own copy. setBot, setEmit, setSpec and setBump repeat this for
        /// their layers.
        /// </summary>
        public void setTop(Texture2D data)
        {
            top = new Texture2D(SCREEN_MANAGER.Device, data.Width, data.Height);
            Color[] unpacker = new Color[data.Width * data.Height];
            data.GetData<Color>(unpacker);
            top.SetData<Color>(unpacker);
        }
        public void setBot(Texture2D data)
        {
            bot = new Texture2D(SCREEN_MANAGER.Device, data.Width, data.Height);
            Color[] unpacker = new Color[data.Width * data.Height];
            data.GetData<Color>(unpacker);
            bot.SetData<Color>(unpacker);
        }
        public void setEmit(Texture2D data)
        {
            emit = new Texture2D(SCREEN_MANAGER.Device, data.Width, data.Height);
            Color[] unpacker = new Color[data.Width * data.Height];
            data.GetData<Color>(unpacker);
            emit.SetData<Color>(unpacker);
        }
        public void setSpec(Texture2D data)
        {
            spec = new Texture2D(SCREEN_MANAGER.Device, data.Width, data.Height);
            Color[] unpacker = new Color[data.Width * data.Height];
            data.GetData<Color>(unpacker);
            spec.SetData<Color>(unpacker);
        }
        public void setBump(Texture2D data)
        {
            bump = new Texture2D(SCREEN_MANAGER.Device, data.Width, data.Height);
            Color[] unpacker = new Color[data.Width * data.Height];
            data.GetData<Color>(unpacker);
            bump.SetData<Color>(unpacker);
        }
        /// <summary>
        /// Needs top to be set. Every fully opaque top pixel (alpha 255) becomes the fixed color
        /// (35, 100, 69) in the new bottom layer. All other pixels, including partly transparent
        /// ones, keep the array default of transparent black.
        /// </summary>
        public void makeBot()
        {
            bot = new Texture2D(SCREEN_MANAGER.Device, top.Width, top.Height);
            Color[] topColors = new Color[top.Width * top.Height];
            top.GetData<Color>(topColors);
            Color[] botColors = new Color[top.Width * top.Height];
            for (int i = 0; i < botColors.Length; i++)
            {
                if (topColors[i].A == 255)
                    botColors[i] = new Color(35, 100, 69);
            }
            bot.SetData<Color>(botColors);
        }
        /// <summary>
        /// Counts bottom-layer pixels whose color TILEBAG maps to a bedroom module, so 3 such
        /// pixels give crew 3. With no bottom layer, or no bedrooms, crew falls back to 1. crew is
        /// a byte, so counts beyond 255 wrap in the default unchecked context.
        /// </summary>
        public void crewPerBed()
        {
            crew = 0;
            if (bot != null)
            {
                Color[] dat = new Color[bot.Width * bot.Height];
                bot.GetData<Color>(dat);
                foreach (Color color in dat)
                {
                    Module mod = TILEBAG.getModule(color);
                    if (mod != null && mod.type == ModuleType.bedroom)
                    {
                        crew++;
                    }
                }
            }
            if (crew == 0)
                crew = 1;
        }
        /// <summary>
        /// Writes into directory/name, creating the folder if needed; FileMode.Create replaces
        /// earlier files. The binary layout is one byte for the turret count, one UInt16 per
        /// turret, then the crew byte. For example, two turrets and crew 4 take 6 bytes.
        /// </summary>
        public void save()
        {
            string fileroute = Path.Combine(directory, name);

            if (!Directory.Exists(fileroute))
            {
                Directory.CreateDirectory(fileroute);
            }

            using (FileStream stream = new FileStream(Path.Combine(fileroute, name + "Profile.tac"), FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    byte numTurrets = 0;
                    if (turrets != null)
                        numTurrets = (byte)turrets.Count();
                    writer.Write(numTurrets);
                    if (turrets != null)
                    {
                        foreach (TurretType type in turrets)
                        {
                            writer.Write((UInt16)type);
                        }
                    }
                    writer.Write(crew);
                }
                stream.Close();
            }
            // With CONFIG.debugDesign, also writes each turret as text in the form
            // "TurretType.<name>, ".
            if (CONFIG.debugDesign)
            {
                using (FileStream stream = new FileStream(Path.Combine(fileroute, name + "Mounts.tac"), FileMode.Create))
                {
                    using (TextWriter textwriter = new StreamWriter(stream))
                    {
                        if (turrets != null)
                        {
                            foreach (TurretType type in turrets)
                            {
                                textwriter.Write("TurretType.");
                                textwriter.Write(Enum.GetName(typeof(TurretType), type));
                                textwriter.Write(", ");
                            }
                        }
                    }
                    stream.Close();
                }
            }
            // top and bot are always exported, while the other layers are exported only when
            // present.
            PNG_EXPORTER.TextureToPng(Path.Combine(fileroute, name + "Top.png"), top);
            PNG_EXPORTER.TextureToPng(Path.Combine(fileroute, name + "Bot.png"), bot);
            if (emit != null)
                PNG_EXPORTER.TextureToPng(Path.Combine(fileroute, name + "Emit.png"), emit);
            if (spec != null)
                PNG_EXPORTER.TextureToPng(Path.Combine(fileroute, name + "Spec.png"), spec);
            if (bump != null)
                PNG_EXPORTER.TextureToPng(Path.Combine(fileroute, name + "Bump.png"), bump);
            SCREEN_MANAGER.debug1 = name + " saved to disk.";

        }
    }
    public class ProfileDownload
    {
        public ushort id;
        public TurretType[] turrets;
        public Texture2D top;
        public Texture2D bot;
        public ProfileDownload() { }
    }
    public class ProfileWrapper
    {
        public Profile profile;
        public Vector2 artPos;
        public ProfileWrapper() { }
    }
}
