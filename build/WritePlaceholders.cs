// Build task: writes the blank placeholder content that the game loads (the game's own art, fonts,
// shaders and sounds are not in the repository). It reads one list, placeholders.txt, and writes
// each entry beside the executable in the form the game's loader reads:
//   texture   Content/<name>.xnb   a blank (transparent) Texture2D, or one whose pixels take the
//                                  listed RGBA colours as a png line's do
//   textures  Content/<folder>/<n>.xnb, one blank Texture2D for each n of a range
//   texture3d Content/<name>.xnb   a blank Texture3D (a colour grading table)
//   font      Content/<name>.xnb   a SpriteFont for ASCII 32..126 with blank glyphs
//   effect    Content/<name>.xnb   a MonoGame effect (MGFX, OpenGL/GLSL) declaring the listed
//                                  techniques and parameters; its pixel shader draws the texture
//                                  unchanged (times the vertex colour, as SpriteBatch does)
//   sound     Content/<name>.xnb   a silent SoundEffect (0.1 s)
//   xgs/xsb/xwb                    XACT settings, sound bank and wave bank with the listed
//                                  categories, variables and cues, every cue playing one silent wave
//   png       <path>               a PNG of the given size whose pixels take the listed RGBA colours
//                                  in row order (RRGGBBAA*n: n of one colour), the last colour
//                                  filling the rest
//   dir       <path>               an empty folder that the game lists
// Files that are already up to date (newer than the list and this writer) are left alone. Where
// two lines name one file, the later line's file is the one written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class WritePlaceholders : Task
{
    [Required]
    public string ListFile { get; set; }

    [Required]
    public string OutputDirectory { get; set; }

    /// <summary>This source file: a change to it writes every placeholder again.</summary>
    public string WriterFile { get; set; }

    public override bool Execute()
    {
        try
        {
            DateTime listTime = File.GetLastWriteTimeUtc(ListFile);
            if (!string.IsNullOrEmpty(WriterFile) && File.GetLastWriteTimeUtc(WriterFile) > listTime)
                listTime = File.GetLastWriteTimeUtc(WriterFile);
            int written = 0;
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(ListFile))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|');
                for (int i = 0; i < f.Length; i++)
                    f[i] = f[i].Trim();
                string kind = f[0];
                if (kind == "textures")
                {
                    string[] range = f[2].Split('-');
                    int tw = 64, th = 64;
                    if (f.Length > 3)
                        ParseSize(f[3], out tw, out th);
                    byte[] blank = Xnb.Texture(tw, th);
                    for (int n = int.Parse(range[0]); n <= int.Parse(range[1]); n++)
                        written += Write(Path.Combine("Content", f[1], n + ".xnb"), blank, listTime);
                    continue;
                }
                string path;
                byte[] data;
                switch (kind)
                {
                    case "texture":
                        path = Path.Combine("Content", f[1] + ".xnb");
                        int w = 64, h = 64;
                        if (f.Length > 2)
                            ParseSize(f[2], out w, out h);
                        data = f.Length > 3 ? Xnb.Texture(w, h, Colours(f[3])) : Xnb.Texture(w, h);
                        break;
                    case "texture3d":
                        path = Path.Combine("Content", f[1] + ".xnb");
                        data = Xnb.Texture3D(16);
                        break;
                    case "font":
                        path = Path.Combine("Content", f[1] + ".xnb");
                        data = Xnb.Font();
                        break;
                    case "effect":
                        path = Path.Combine("Content", f[1] + ".xnb");
                        data = Xnb.Effect(Mgfx.Write(Words(f[2]), f.Length > 3 ? Words(f[3]) : new string[0]));
                        break;
                    case "sound":
                        path = Path.Combine("Content", f[1] + ".xnb");
                        data = Xnb.Sound();
                        break;
                    case "xgs":
                        path = f[1];
                        data = Xact.Settings(Words(Field(f, "categories")), Words(Field(f, "globals")), Words(Field(f, "cuevars")));
                        break;
                    case "xsb":
                        path = f[1];
                        data = Xact.SoundBank(Field(f, "wavebank"), int.Parse(Field(f, "category")), Words(Field(f, "cues")));
                        break;
                    case "xwb":
                        path = f[1];
                        data = Xact.WaveBank(Field(f, "name"));
                        break;
                    case "dir":
                        Directory.CreateDirectory(Path.Combine(OutputDirectory, f[1]));
                        continue;
                    case "png":
                        path = f[1];
                        int pw, ph;
                        ParseSize(f[2], out pw, out ph);
                        data = Png.Fill(pw, ph, Colours(f[3]));
                        break;
                    default:
                        Log.LogError(ListFile + "(" + lineNo + "): unknown kind '" + kind + "'");
                        return false;
                }
                written += Write(path, data, listTime);
            }
            Log.LogMessage(MessageImportance.Normal, "Placeholders: wrote " + written + " files to " + OutputDirectory);
            return true;
        }
        catch (Exception e)
        {
            Log.LogError("Placeholders: " + e);
            return false;
        }
    }

    readonly HashSet<string> writtenNow = new HashSet<string>();

    /// <summary>Writes one placeholder unless it is already newer than the list; returns 1 if written.</summary>
    int Write(string path, byte[] data, DateTime listTime)
    {
        string full = Path.Combine(OutputDirectory, path);
        if (File.Exists(full) && File.GetLastWriteTimeUtc(full) >= listTime && !writtenNow.Contains(full))
            return 0;
        writtenNow.Add(full);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, data);
        return 1;
    }

    static string[] Words(string s)
    {
        return s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>RGBA colours in hex; "RRGGBBAA*n" stands for n of that colour in a row.</summary>
    static uint[] Colours(string s)
    {
        List<uint> colours = new List<uint>();
        foreach (string word in Words(s))
        {
            string[] p = word.Split('*');
            for (int n = p.Length > 1 ? int.Parse(p[1]) : 1; n > 0; n--)
                colours.Add(Convert.ToUInt32(p[0], 16));
        }
        return colours.ToArray();
    }

    static string Field(string[] f, string key)
    {
        foreach (string s in f)
            if (s.StartsWith(key + ":"))
                return s.Substring(key.Length + 1).Trim();
        return "";
    }

    static void ParseSize(string s, out int w, out int h)
    {
        string[] p = s.Split('x');
        w = int.Parse(p[0]);
        h = int.Parse(p[1]);
    }
}

/// <summary>Little-endian writer with the .NET 7-bit length-prefixed strings the readers use.</summary>
class Bin
{
    public readonly MemoryStream S = new MemoryStream();
    public readonly BinaryWriter W;
    public Bin() { W = new BinaryWriter(S, new UTF8Encoding(false)); }
    public long Pos { get { return S.Position; } }
    public byte[] Bytes() { W.Flush(); return S.ToArray(); }
    public void Str(string s) { W.Write(s); }
    public void U8(int v) { W.Write((byte)v); }
    public void U16(int v) { W.Write((ushort)v); }
    public void I32(int v) { W.Write(v); }
    public void U32(uint v) { W.Write(v); }
    public void F32(float v) { W.Write(v); }
    public void Raw(byte[] b) { W.Write(b); }
    public void Fixed(string s, int size)
    {
        byte[] b = new byte[size];
        byte[] t = Encoding.UTF8.GetBytes(s);
        Array.Copy(t, b, Math.Min(t.Length, size - 1));
        W.Write(b);
    }
    public void Seven(int v)
    {
        uint u = (uint)v;
        while (u >= 0x80) { W.Write((byte)(u | 0x80)); u >>= 7; }
        W.Write((byte)u);
    }
    public void At(long pos, uint v)
    {
        W.Flush();
        long keep = S.Position;
        S.Position = pos;
        W.Write(v);
        W.Flush();
        S.Position = keep;
    }
}

/// <summary>XNB files (uncompressed, DesktopGL) as ContentManager reads them.</summary>
static class Xnb
{
    const string Ns = "Microsoft.Xna.Framework.Content.";

    static byte[] File(string[] readers, Action<Bin> body)
    {
        Bin b = new Bin();
        b.Raw(Encoding.ASCII.GetBytes("XNBd"));
        b.U8(5);
        b.U8(0);
        b.U32(0);
        b.Seven(readers.Length);
        foreach (string r in readers)
        {
            b.Str(r);
            b.I32(0);
        }
        b.Seven(0);
        body(b);
        b.At(6, (uint)b.Pos);
        return b.Bytes();
    }

    static void TextureData(Bin b, int w, int h, byte[] rgba)
    {
        b.I32(0); // SurfaceFormat.Color
        b.U32((uint)w);
        b.U32((uint)h);
        b.I32(1);
        b.I32(rgba.Length);
        b.Raw(rgba);
    }

    public static byte[] Texture(int w, int h, uint[] colours = null)
    {
        byte[] rgba = new byte[w * h * 4];
        for (int i = 0; colours != null && i < w * h; i++)
        {
            uint c = colours[Math.Min(i, colours.Length - 1)];
            rgba[i * 4] = (byte)(c >> 24); rgba[i * 4 + 1] = (byte)(c >> 16); rgba[i * 4 + 2] = (byte)(c >> 8); rgba[i * 4 + 3] = (byte)c;
        }
        return File(new[] { Ns + "Texture2DReader" }, b =>
        {
            b.Seven(1);
            TextureData(b, w, h, rgba);
        });
    }

    public static byte[] Texture3D(int size)
    {
        return File(new[] { Ns + "Texture3DReader" }, b =>
        {
            b.Seven(1);
            b.I32(0); // SurfaceFormat.Color
            b.I32(size);
            b.I32(size);
            b.I32(size);
            b.I32(1);
            b.I32(size * size * size * 4);
            b.Raw(new byte[size * size * size * 4]);
        });
    }

    public static byte[] Font()
    {
        const int first = 32, last = 126, cw = 8, ch = 12, perRow = 16;
        int count = last - first + 1;
        int tw = cw * perRow, th = ch * ((count + perRow - 1) / perRow);
        string[] readers =
        {
            Ns + "SpriteFontReader",
            Ns + "Texture2DReader",
            Ns + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]",
            Ns + "RectangleReader",
            Ns + "ListReader`1[[System.Char, System.Private.CoreLib]]",
            Ns + "CharReader",
            Ns + "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]",
            Ns + "Vector3Reader",
        };
        return File(readers, b =>
        {
            b.Seven(1);
            b.Seven(2);
            TextureData(b, tw, th, new byte[tw * th * 4]);
            b.Seven(3);
            b.I32(count);
            for (int i = 0; i < count; i++)
            {
                b.I32((i % perRow) * cw); b.I32((i / perRow) * ch); b.I32(cw); b.I32(ch);
            }
            b.Seven(3);
            b.I32(count);
            for (int i = 0; i < count; i++)
            {
                b.I32(0); b.I32(0); b.I32(cw); b.I32(ch);
            }
            b.Seven(5);
            b.I32(count);
            for (int c = first; c <= last; c++)
                b.U8(c);
            b.I32(ch);
            b.F32(0);
            b.Seven(7);
            b.I32(count);
            for (int i = 0; i < count; i++)
            {
                b.F32(0); b.F32(cw); b.F32(0);
            }
            b.W.Write(true);
            b.U8('?');
        });
    }

    public static byte[] Sound()
    {
        return File(new[] { Ns + "SoundEffectReader" }, b =>
        {
            b.Seven(1);
            b.I32(18); // WAVEFORMATEX: PCM, mono, 22050 Hz, 16 bits
            b.U16(1); b.U16(1); b.I32(22050); b.I32(44100); b.U16(2); b.U16(16); b.U16(0);
            b.I32(Silence.Length);
            b.Raw(Silence);
            b.I32(0); // loop start
            b.I32(0); // loop length
            b.I32(100); // duration in ms
        });
    }

    public static readonly byte[] Silence = new byte[22050 / 10 * 2]; // 0.1 s of 16-bit mono

    public static byte[] Effect(byte[] mgfx)
    {
        return File(new[] { Ns + "EffectReader" }, b =>
        {
            b.Seven(1);
            b.I32(mgfx.Length);
            b.Raw(mgfx);
        });
    }
}

/// <summary>
/// MonoGame effect files, format version 11, OpenGL profile. One pixel shader (GLSL) samples the
/// texture in slot 0 and multiplies it by the vertex colour; the vertex shader is left to the
/// caller (SpriteBatch's), so a placeholder drawn through SpriteBatch shows its texture unchanged.
/// </summary>
static class Mgfx
{
    const string PixelShader =
        "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n\n" +
        "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n\n" +
        "void main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n";

    // EffectParameterClass: Scalar 0, Vector 1, Matrix 2, Object 3.
    // EffectParameterType: Bool 1, Int32 2, Single 3, Texture2D 7.
    static void Parameter(Bin b, string name, string type)
    {
        int elements = 0;
        int open = type.IndexOf('[');
        if (open >= 0)
        {
            elements = int.Parse(type.Substring(open + 1, type.Length - open - 2));
            type = type.Substring(0, open);
        }
        int cls, typ, rows, cols;
        switch (type)
        {
            case "float": cls = 0; typ = 3; rows = 1; cols = 1; break;
            case "int": cls = 0; typ = 2; rows = 1; cols = 1; break;
            case "bool": cls = 0; typ = 1; rows = 1; cols = 1; break;
            case "float2": cls = 1; typ = 3; rows = 1; cols = 2; break;
            case "float3": cls = 1; typ = 3; rows = 1; cols = 3; break;
            case "float4": cls = 1; typ = 3; rows = 1; cols = 4; break;
            case "matrix": cls = 2; typ = 3; rows = 4; cols = 4; break;
            case "texture": cls = 3; typ = 7; rows = 0; cols = 0; break;
            default: throw new ArgumentException("unknown parameter type " + type + " of " + name);
        }
        b.U8(cls);
        b.U8(typ);
        b.Str(name);
        b.Str("");
        b.I32(0); // annotations
        b.U8(rows);
        b.U8(cols);
        b.I32(elements);
        for (int i = 0; i < elements; i++)
            Parameter(b, "", type);
        b.I32(0); // struct members
        if (elements == 0 && cls != 3)
            for (int i = 0; i < rows * cols; i++)
                b.F32(0);
    }

    public static byte[] Write(string[] techniques, string[] parameters)
    {
        List<string> names = new List<string>();
        List<string> types = new List<string>();
        int sampled = -1;
        foreach (string p in parameters)
        {
            int colon = p.IndexOf(':');
            names.Add(p.Substring(0, colon));
            types.Add(p.Substring(colon + 1));
            if (sampled < 0 && types[types.Count - 1] == "texture")
                sampled = types.Count - 1;
        }
        if (sampled < 0)
        {
            // The sampler must name a texture parameter.
            names.Add("Texture");
            types.Add("texture");
            sampled = names.Count - 1;
        }

        Bin body = new Bin();
        body.I32(0); // constant buffers
        body.I32(1); // shaders
        body.W.Write(false); // pixel shader
        body.Str("placeholder.fx");
        body.Str("PixelShaderFunction");
        byte[] glsl = Encoding.ASCII.GetBytes(PixelShader);
        body.I32(glsl.Length);
        body.Raw(glsl);
        body.U8(1); // samplers
        body.U8(0); // Sampler2D
        body.U8(0); // texture slot
        body.U8(0); // sampler slot
        body.W.Write(false); // no sampler state
        body.Str("ps_s0");
        body.U8(sampled);
        body.U8(0); // constant buffers used
        body.U8(0); // attributes
        body.I32(names.Count);
        for (int i = 0; i < names.Count; i++)
            Parameter(body, names[i], types[i]);
        body.I32(techniques.Length);
        foreach (string t in techniques)
        {
            body.Str(t);
            body.I32(0); // annotations
            body.I32(1); // passes
            body.Str("P0");
            body.I32(0);
            body.I32(-1); // no vertex shader
            body.I32(0); // pixel shader 0
            body.W.Write(false); // blend state
            body.W.Write(false); // depth-stencil state
            body.W.Write(false); // rasterizer state
        }
        byte[] bytes = body.Bytes();

        // The effect key identifies the effect in the device's effect cache, so each distinct
        // effect needs its own.
        uint key = 2166136261;
        foreach (byte x in bytes)
            key = (key ^ x) * 16777619;

        Bin b = new Bin();
        b.Raw(Encoding.ASCII.GetBytes("MGFX"));
        b.U8(11);
        b.U8(0); // OpenGL
        b.U32(key);
        b.Raw(bytes);
        b.Raw(Encoding.ASCII.GetBytes("MGFX"));
        return b.Bytes();
    }
}

/// <summary>XACT 3 files as MonoGame's AudioEngine, SoundBank and WaveBank read them.</summary>
static class Xact
{
    public static byte[] Settings(string[] categories, string[] globals, string[] cueVariables)
    {
        Bin b = new Bin();
        b.Raw(Encoding.ASCII.GetBytes("XGSF"));
        b.U16(0); b.U16(42); b.U16(0); b.U32(0); b.U32(0); b.U8(3);
        b.U16(categories.Length);
        b.U16(globals.Length + cueVariables.Length);
        b.U16(0x16); b.U16(0x16);
        b.U16(0); b.U16(0); b.U16(0); // rpc curves, dsp presets, dsp parameters
        long offsets = b.Pos;
        for (int i = 0; i < 11; i++)
            b.U32(0);
        // offsets: 0 categories, 1 variables, 6 category names, 7 variable names
        b.At(offsets + 0 * 4, (uint)b.Pos);
        foreach (string c in categories)
        {
            b.U8(0xff); // no instance limit
            b.U16(0); b.U16(0); b.U8(0); b.U16(0);
            b.U8(0xb3); // volume: just under 0 dB (0xb4 reads as a gain above 1, which MonoGame refuses)
            b.U8(2); // public
        }
        b.At(offsets + 1 * 4, (uint)b.Pos);
        foreach (string v in globals)
        {
            b.U8(1); // public, global
            b.F32(0); b.F32(0); b.F32(1000000);
        }
        foreach (string v in cueVariables)
        {
            b.U8(1 | 4); // public, per cue
            b.F32(0); b.F32(-1000000); b.F32(1000000);
        }
        b.At(offsets + 6 * 4, (uint)b.Pos);
        foreach (string c in categories)
            b.Raw(Encoding.UTF8.GetBytes(c + "\0"));
        b.At(offsets + 7 * 4, (uint)b.Pos);
        foreach (string v in globals)
            b.Raw(Encoding.UTF8.GetBytes(v + "\0"));
        foreach (string v in cueVariables)
            b.Raw(Encoding.UTF8.GetBytes(v + "\0"));
        return b.Bytes();
    }

    public static byte[] SoundBank(string waveBank, int category, string[] cues)
    {
        StringBuilder names = new StringBuilder();
        foreach (string c in cues)
            names.Append(c).Append('\0');
        byte[] nameBytes = Encoding.UTF8.GetBytes(names.ToString());

        Bin b = new Bin();
        b.Raw(Encoding.ASCII.GetBytes("SDBK"));
        b.U16(0); b.U16(43); b.U16(0); b.U32(0); b.U32(0); b.U8(1);
        b.U16(cues.Length); // simple cues
        b.U16(0); // complex cues
        b.U16(0);
        b.U16(cues.Length);
        b.U8(1); // wave banks
        b.U16(1); // sounds
        b.U16(nameBytes.Length);
        b.U16(0);
        long offsets = b.Pos;
        for (int i = 0; i < 10; i++)
            b.U32(0);
        // offsets: 0 simple cues, 2 cue names, 6 wave bank names, 9 sounds
        b.At(offsets + 6 * 4, (uint)b.Pos);
        b.Fixed(waveBank, 64);
        b.At(offsets + 2 * 4, (uint)b.Pos);
        b.Raw(nameBytes);
        long sound = b.Pos;
        b.At(offsets + 9 * 4, (uint)sound);
        b.U8(0); // simple sound, no RPC or DSP
        b.U16(category);
        b.U8(0xb3); // volume: just under 0 dB (0xb4 reads as a gain above 1, which MonoGame refuses)
        b.U16(0); // pitch
        b.U8(0); // priority
        b.U16(0); // filter
        b.U16(0); // track 0
        b.U8(0); // wave bank 0
        b.At(offsets + 0 * 4, (uint)b.Pos);
        foreach (string c in cues)
        {
            b.U8(0);
            b.U32((uint)sound);
        }
        return b.Bytes();
    }

    public static byte[] WaveBank(string name)
    {
        const int rate = 22050;
        byte[] silence = Xnb.Silence;
        // Mini format: codec PCM (0), 1 channel, rate, block align 2, 16 bits.
        int format = 0 | (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31);

        Bin b = new Bin();
        b.Raw(Encoding.ASCII.GetBytes("WBND"));
        b.I32(46); // version
        b.I32(44); // header version
        long segments = b.Pos;
        for (int i = 0; i < 10; i++)
            b.I32(0);
        long data = b.Pos;
        b.I32(0); // flags
        b.I32(1); // entries
        b.Fixed(name, 64);
        b.I32(24); // entry meta-data size
        b.I32(0); // entry name size
        b.I32(4); // alignment
        b.I32(0); // compact format
        b.I32(0); // build time
        b.I32(0);
        b.At(segments + 0, (uint)data);
        b.At(segments + 4, (uint)(b.Pos - data));
        long meta = b.Pos;
        b.I32(0); // flags and duration
        b.I32(format);
        b.I32(0); // offset in the play region
        b.I32(silence.Length);
        b.I32(0);
        b.I32(0);
        b.At(segments + 8, (uint)meta);
        b.At(segments + 12, (uint)(b.Pos - meta));
        long play = b.Pos;
        b.Raw(silence);
        b.At(segments + 32, (uint)play);
        b.At(segments + 36, (uint)silence.Length);
        return b.Bytes();
    }
}

/// <summary>Plain RGBA PNG files (stored, uncompressed deflate blocks).</summary>
static class Png
{
    static uint[] table;

    static uint Crc(byte[] d, int start, int len)
    {
        if (table == null)
        {
            table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
        }
        uint crc = 0xffffffff;
        for (int i = start; i < start + len; i++)
            crc = table[(crc ^ d[i]) & 0xff] ^ (crc >> 8);
        return crc ^ 0xffffffff;
    }

    static void BigEndian(Stream s, uint v)
    {
        s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] all = new byte[4 + data.Length];
        Encoding.ASCII.GetBytes(type).CopyTo(all, 0);
        data.CopyTo(all, 4);
        BigEndian(s, (uint)data.Length);
        s.Write(all, 0, all.Length);
        BigEndian(s, Crc(all, 0, all.Length));
    }

    public static byte[] Fill(int w, int h, uint[] colours)
    {
        byte[] raw = new byte[h * (1 + w * 4)];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int o = y * (1 + w * 4) + 1 + x * 4;
                uint rgba = colours[Math.Min(y * w + x, colours.Length - 1)];
                raw[o] = (byte)(rgba >> 24); raw[o + 1] = (byte)(rgba >> 16); raw[o + 2] = (byte)(rgba >> 8); raw[o + 3] = (byte)rgba;
            }
        MemoryStream z = new MemoryStream();
        z.WriteByte(0x78); z.WriteByte(0x01);
        int pos = 0;
        do
        {
            int n = Math.Min(65535, raw.Length - pos);
            z.WriteByte((byte)(pos + n == raw.Length ? 1 : 0));
            z.WriteByte((byte)n); z.WriteByte((byte)(n >> 8));
            z.WriteByte((byte)~n); z.WriteByte((byte)(~n >> 8));
            z.Write(raw, pos, n);
            pos += n;
        } while (pos < raw.Length);
        uint a = 1, bsum = 0;
        foreach (byte x in raw) { a = (a + x) % 65521; bsum = (bsum + a) % 65521; }
        BigEndian(z, (bsum << 16) | a);

        MemoryStream s = new MemoryStream();
        s.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
        MemoryStream ihdr = new MemoryStream();
        BigEndian(ihdr, (uint)w); BigEndian(ihdr, (uint)h);
        ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
        Chunk(s, "IHDR", ihdr.ToArray());
        Chunk(s, "IDAT", z.ToArray());
        Chunk(s, "IEND", new byte[0]);
        return s.ToArray();
    }
}
