/*
 * Provides tooltip rows and the tooltip panel that stacks them, a per-sector biome simulation
 * saved to a binary file, and a world whose backdrop colours come from cached regions.
 * TipStatResources and TipStatProgress are TipElement rows; ToolTipBck keeps a list of such rows,
 * re-sorts it after every change and draws them top to bottom between a header image and an
 * optional footer image. BiomeData keeps node positions and three parallel population arrays; its
 * tick advances them and reads and writes a shared list of travelling spores. BackdropsOnlyWorld
 * builds a GridRegion the first time a region key is asked for and reuses it after that.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Tooltip row that shows up to six resource icons, each with its amount centred below it, in a
    /// 272-pixel-wide strip.
    /// </summary>
    public class TipStatResources : TipElement
    {
        private Vector2 nameOffset;
        private Vector2 valueOffset;
        private Color color;
        private SpriteFont font = SCREEN_MANAGER.FF12;

        public string name;
        public string value;
        public bool red;
        public Dictionary<InventoryItemType, float> resourceList;
        /// <summary>
        /// Tile drawn behind each icon. Its Width also sets the icon's drawn size: Width + 2 gives
        /// 42 pixels.
        /// </summary>
        private Rectangle iconUnderSource = new Rectangle(0, 659, 40, 40);
        /// <summary>
        /// Strip drawn at the right edge in place of the grey side fills when there are more than
        /// six resources.
        /// </summary>
        private Rectangle addUnderSource = new Rectangle(42, 659, 26, 40);
        public TipStatResources(Dictionary<InventoryItemType, float> resourceList)
        {
            this.resourceList = resourceList;
            this.order = 30;
            // Without rendering, source, color and height keep their defaults, so the row takes no
            // height in the panel layout.
            if (CONFIG.rendering)
            {
                source = new Rectangle(0, 575, 272, 79);
                color = new Color(215, 252, 255, 255);
                try
                {
                    
                    // value has not been assigned yet inside the constructor, so this first branch
                    // is the one that runs here.
                    if (value == null)
                    {
                        valueOffset = new Vector2(272, 3);
                    }
                    else
                    {
                        valueOffset = new Vector2(272 - font.MeasureString(value).X - 10f, 6);
                    }
                }
                catch
                {
                    valueOffset = new Vector2(272, 3);
                }
                // Gives 79, the source height. ToolTipBck adds this to the panel height and uses
                // it to step down to the next row.
                height = source.Height;
            }
        }

        /// <summary>
        /// Stores the text and right-aligns it 10 pixels in from the 272 edge. For example, text 30
        /// pixels wide gets x = 232.
        /// </summary>
        public void updateStat(string newValue)
        {
            value = newValue;

            try
            {
                valueOffset = new Vector2(272 - font.MeasureString(value).X - 10f, 6);
            }
            catch
            {
                valueOffset = new Vector2(272, 3);
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            Vector2 iconPosition = new Vector2(0, 1);
            int maxItems = 6;
            int count = 0;
            // With more than six entries, only the first six icons are drawn. They start at x 0,
            // and the add strip appears at x 246.
            if (resourceList.Count > 6)
            {
                // The Y here adds position.Y to the scaled icon offset, like the other draws.
                batch.Draw(SCREEN_MANAGER.white, new Rectangle((int)(246 * CONFIG.uiScale + position.X), (int)position.Y + (int)(iconPosition.Y * CONFIG.uiScale), (int)(addUnderSource.Width * CONFIG.uiScale), (int)(addUnderSource.Height * CONFIG.uiScale)), addUnderSource, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0);
            }
            else
            {
                // Each icon takes 41 pixels plus 1 extra. For example, 3 resources gives width
                // 124, so iconPosition.X = ceil((272 - 124) / 2) = 74, which centres the group.
                int width = resourceList.Count * 41 + 1;
                iconPosition.X = (float)Math.Ceiling((source.Width-width)/2.0);
                Color grayCOlor = new Color(196, 250, 255, 25);
                // Grey fill from the strip's left edge up to the first icon. Operator precedence
                // makes the width iconPosition.X minus uiScale.
                batch.Draw(SCREEN_MANAGER.white, new Rectangle((int)(position.X + 0), (int)position.Y + (int)(iconPosition.Y * CONFIG.uiScale), (int)(iconPosition.X - 1 * CONFIG.uiScale), (int)(iconUnderSource.Height * CONFIG.uiScale)), default(Rectangle?), grayCOlor, 0, Vector2.Zero, SpriteEffects.None, 0);
                // Matching grey fill that starts just after the last icon.
                batch.Draw(SCREEN_MANAGER.white, new Rectangle((int)(position.X + width) + (int)iconPosition.X - 1, (int)position.Y + (int)(iconPosition.Y * CONFIG.uiScale), (int)(iconPosition.X * CONFIG.uiScale), (int)(iconUnderSource.Height * CONFIG.uiScale)), default(Rectangle?), grayCOlor, 0, Vector2.Zero, SpriteEffects.None, 0);

            }
            foreach (KeyValuePair<InventoryItemType, float> item in resourceList)
            {
                count++;
                // The early return ends the whole draw call once six icons are out; the loop does
                // not merely skip ahead.
                if (count > maxItems)
                {
                    return;
                }
                batch.Draw(SCREEN_MANAGER.MenuArt[294], position + iconPosition, iconUnderSource, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                // An item type with no default icon is drawn with an empty source rectangle.
                Rectangle sourceIcon = new Rectangle();
                if (ITEMBAG.defaultIcons.ContainsKey(item.Key))
                {
                    sourceIcon = ITEMBAG.defaultIcons[item.Key];
                }
                // The icon is drawn 42 by 42, one pixel up and left of its 40-by-40 tile, so it
                // overlaps the tile by a pixel on every side. This size is not multiplied by
                // uiScale.
                batch.Draw(SCREEN_MANAGER.GameArt[31], new Rectangle((int)(position.X + iconPosition.X - 1), (int)(position.Y + iconPosition.Y - 1), iconUnderSource.Width + 2, iconUnderSource.Width + 2), sourceIcon, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);

                // The float is turned into text with the current culture's default format, for
                // example "1.5".
                string text = item.Value.ToString();
                Vector2 stringSize = font.MeasureString(text);

                // Centres the amount under the icon's middle, 20 scaled pixels in. With
                // iconPosition.X 74, uiScale 1 and text 18 wide: round(94) - round(9) = 85.
                float xPosition = (float)Math.Round(iconPosition.X * CONFIG.uiScale + 20 * CONFIG.uiScale) - (float)Math.Round(stringSize.X / 2f);
                batch.DrawString(font, text, position + new Vector2(xPosition, 42), color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

                // Steps 41 pixels: a 40-pixel tile plus a 1-pixel gap.
                iconPosition.X += 41;
            }
        }
    }

    /// <summary>
    /// Tooltip row with the stat name on the left, its value right-aligned, and a fill bar
    /// underneath.
    /// </summary>
    public class TipStatProgress : TipElement
    {
        private Vector2 nameOffset;
        private Vector2 valueOffset;
        private Color color;
        private SpriteFont font;
        private Rectangle progressDest;
        private Rectangle progressSource = new Rectangle(11, 456, 254, 17);
        private int progressCurrent;
        /// <summary>
        /// The full bar width in pixels matches the 254-wide bar art in progressSource.
        /// </summary>
        private int progressMax = 254;

        public string name;
        public string value;
        public float fvalue;
        public TipStatProgress(string statName, float statValue)
        {
            source = new Rectangle(0, 307, 272, 48);
            this.order = 100;
            color = new Color(215, 252, 255, 174);
            name = statName;
            fvalue = statValue;
            value = fvalue.ToString();
            nameOffset = new Vector2(12, 2);
            this.font = SCREEN_MANAGER.FF12reg;
            this.valueOffset = new Vector2(272, 0);
            // Runs the shared update so the bar width and value offset are set from the first
            // value.
            updateStat(statValue);

        }
        public void updateStat(float newValue)
        {
            fvalue = newValue;
            value = fvalue.ToString();
            // Maps the range 0.70 to 0.95 onto 0 to 254. For example, 0.825 gives 0.5 × 254 = 127.
            // The result is not clamped, so 1.0 gives 305 and 0.6 gives -102.
            this.progressCurrent = (int)Math.Round((newValue-0.70f)/(0.95f - 0.70f) * progressMax);
            // Shrinking the source width crops the bar art instead of stretching it, so the filled
            // part keeps its texture scale.
            progressSource.Width = progressCurrent;
            
            try
            {
                // Right-aligns the value text 10 pixels in from the 272 edge.
                valueOffset = new Vector2(272-font.MeasureString(value).X - 10f, 2);
            }
            catch
            {
                valueOffset = new Vector2(272, 0);
            }
        }
        public override void draw(Vector2 position, SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            // The destination width is progressCurrent times uiScale, while the height stays 17
            // unscaled. At uiScale 1 the destination matches the cropped source exactly.
            batch.Draw(SCREEN_MANAGER.MenuArt[294], new Rectangle((int)position.X + (int)(11 * CONFIG.uiScale), (int)position.Y+ (int)(25*CONFIG.uiScale), (int)(progressCurrent*CONFIG.uiScale), 17), progressSource, Color.White, 0, Vector2.Zero, SpriteEffects.None,0);
            batch.DrawString(font, name, position + nameOffset, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(font, value, position + valueOffset, CONFIG.textBrightColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// Tooltip panel: header text and two small corner texts drawn over a header image, stacked
    /// elements below it, and a footer image when no cost element exists.
    /// </summary>
    public class ToolTipBck
    {
        /// <summary>
        /// Text offsets in unscaled pixels from the panel's top-left corner. They are multiplied by
        /// uiScale when drawn.
        /// </summary>
        private static Vector2 botRightTipPos = new Vector2(214, 22);
        private static Vector2 botLeftTipPos = new Vector2(12, 22);
        private static Vector2 currentTipPos = new Vector2(12, 2);
        private static Color color = new Color(197, 250, 255, 255);
        private static Color color2 = new Color(90, 110, 112, 255);
        public string tip;
        public string botLeftText;
        public string botRightText;
        /// <summary>
        /// The cost element is created on the first set and only its text is changed on later sets.
        /// When no cost element exists, the getter returns "".
        /// </summary>
        public string cost
        {
            get
            {
                if (costElement == null)
                {
                    return "";
                }
                return costElement.c;
            }
            set
            {
                try
                {
                    if (costElement == null)
                    {
                        costElement = new TipCostElement(value);
                        elements.Add(costElement);
                    }
                    else
                    {
                        costElement.c = value;
                    }
                    // The list is re-sorted after every change, because draw walks it in list
                    // order.
                    elements.Sort();
                }
                catch
                {
                    // A failure empties the whole list, but costElement stays assigned. Later sets
                    // then change its text without adding it back to the list.
                    elements.Clear();
                }
            }
        }
        /// <summary>
        /// Setting an image replaces the element instead of changing it. Setting null removes it;
        /// List.Remove on an absent item just returns false.
        /// </summary>
        public Texture2D image
        {
            get
            {
                if (artElement == null)
                {
                    return null;
                }
                return artElement.texture;
            }
            set
            {
                try
                {

                    if (value != null)
                    {
                        if (artElement == null)
                        {
                            // Without rendering, no image element is made, and the getter keeps
                            // returning null.
                            if (CONFIG.rendering)
                            {
                                artElement = new TipImageElement(value);
                                elements.Add(artElement);
                            }
                        }
                        else
                        {
                            elements.Remove(artElement);
                            if (CONFIG.rendering)
                            {
                                artElement = new TipImageElement(value);
                                elements.Add(artElement);
                            }
                        }
                    }
                    else
                    {
                        elements.Remove(artElement);
                        artElement = null;
                    }
                    // Re-sorts after the image element is added, replaced or removed.
                    elements.Sort();
                }
                catch
                {
                    elements.Clear();
                }
            }
        }
        /// <summary>
        /// The getter returns the unformatted text that was given, not the formatted layout. It
        /// returns "" when no description element exists.
        /// </summary>
        public string description
        {
            get
            {
                if (descElement == null)
                {
                    return "";
                }
                return descElement.unformattedDesc;
            }
            set
            {
                try
                {
                    if (descElement == null)
                    {
                        // Without rendering, no description element is made, so the getter keeps
                        // returning "".
                        if (CONFIG.rendering)
                        {
                            descElement = new TipDescElement(value);
                            elements.Add(descElement);
                        }
                    }
                    else
                    {
                        elements.Remove(descElement);
                        if (CONFIG.rendering)
                        {
                            descElement = new TipDescElement(value);
                            elements.Add(descElement);
                        }
                    }
                    elements.Sort();
                }
                catch
                {
                    // On failure the reference and all elements are dropped, so the panel is left
                    // with no element rows.
                    descElement = null;
                    elements.Clear();
                }
            }
        }

        public TipImageElement artElement;
        public TipDescElement descElement;
        public TipCostElement costElement;
        /// <summary>
        /// Each small stat gets the next value starting at 100, so small stats keep their insertion
        /// order after sorting.
        /// </summary>
        private int lastTipOrder = 100;
        public Vector2 position;

        public List<TipElement> elements;

        public ToolTipBck()
        {
            tip = "";
            botLeftText = "";
            botRightText = "";
            // Default panel anchor. draw may flip the panel left or up from here.
            position = new Vector2(180, 90);
            elements = new List<TipElement>();
        }

        /// <summary>
        /// Each call adds another preview element; earlier ones are not replaced.
        /// </summary>
        public void setModulePreview(Color c)
        {
            try
            {
                elements.Add(new TipModPreview(c));
                elements.Sort();
            }
            catch
            {
                elements.Clear();
            }
        }

        /// <summary>
        /// Same replace-or-create behaviour as the description setter, but without the
        /// CONFIG.rendering check.
        /// </summary>
        public void setDescription(string desc)
        {
            try
            {
                if (descElement == null)
                {
                    descElement = new TipDescElement(desc);
                    elements.Add(descElement);
                }
                else
                {
                    elements.Remove(descElement);
                    descElement = new TipDescElement(desc);
                    elements.Add(descElement);
                }
                elements.Sort();
            }
            catch
            {
                descElement = null;

                elements.Clear();
            }
        }

        /// <summary>
        /// A null splod throws on .map, which is caught, so the caller gets null instead of a
        /// graph.
        /// </summary>
        public TipGraphElement addGraph(ProceduralDamageMap splod)
        {
            try
            {
                TipGraphElement graph = new TipGraphElement(splod.map);
                elements.Add(graph);
                elements.Sort();
                return graph;
            }
            catch
            {
                return null;
            }
        }

        public TipCrystalElement addCrystal()
        {
            try
            {
                TipCrystalElement crystal = new TipCrystalElement(null);
                elements.Add(crystal);
                elements.Sort();
                return crystal;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when not rendering. Large stats keep the order their own constructor gives
        /// them; small stats are numbered from lastTipOrder.
        /// </summary>
        public TipElement addStat(string name, string value, bool big)
        {
            if (!CONFIG.rendering)
            {
                return null;
            }
            try
            {
                TipElement stat;
                if (big)
                {
                    stat = new TipStatLarge(name, value);
                }
                else
                {
                    stat = new TipStatSmall(name, value);
                    stat.order = lastTipOrder;
                    lastTipOrder++;
                }
                elements.Add(stat);
                elements.Sort();
                return stat;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the three-argument overload, this one runs even without rendering, and red is
        /// applied only to large stats.
        /// </summary>
        public TipElement addStat(string name, string value, bool big, bool red)
        {
            try
            {
                TipElement stat;
                if (big)
                {
                    stat = new TipStatLarge(name, value) { red = red };
                }
                else
                {
                    stat = new TipStatSmall(name, value);
                    stat.order = lastTipOrder;
                    lastTipOrder++;
                }
                elements.Add(stat);
                elements.Sort();
                return stat;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens and closes its own sprite batch, so it must be called outside any other Begin/End
        /// pair on the same batch.
        /// </summary>
        public void draw(int screenWidth, int screenHeight, SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            int width = SCREEN_MANAGER.MenuArt[45].Width;
            // Height starts with the header image. Each element's height and, when there is no
            // cost element, the footer are added, then the total is scaled.
            int height = SCREEN_MANAGER.MenuArt[47].Height;
            foreach (TipElement element in elements)
            {
                height += element.height;
            }
            if (costElement == null)
            {
                height += SCREEN_MANAGER.MenuArt[49].Height;
            }
            height = (int)(height * CONFIG.uiScale);
            width = (int)(width * CONFIG.uiScale);

            Vector2 p;
            p.X = (int)position.X;
            p.Y = (int)position.Y;
            // A panel that would run off the right or bottom edge is flipped to the other side of
            // its anchor. For example, x 1800, width 300 and screen 1920 gives x 1500.
            if (p.X + width > screenWidth)
            {
                p.X -= width;
            }
            if (p.Y + height > screenHeight)
            {
                p.Y -= height;
            }

            // Text positions are taken from the top-left corner now, before p moves down through
            // the elements.
            Vector2 tipMessagePosition = p + currentTipPos * CONFIG.uiScale;
            Vector2 botleftPosition = p + botLeftTipPos * CONFIG.uiScale;
            Vector2 botrightPosition = p + botRightTipPos * CONFIG.uiScale;

            batch.Draw(SCREEN_MANAGER.MenuArt[47], p, default(Rectangle?), Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            // Elements start directly below the header image.
            p.Y += SCREEN_MANAGER.MenuArt[47].Height * CONFIG.uiScale;
            foreach (TipElement element in elements)
            {
                element.draw(p, batch);
                // Element heights are unscaled, so they are multiplied by uiScale to step to the
                // next row.
                p.Y += element.height * CONFIG.uiScale;
            }

            // The header and corner texts are drawn after the images, so they appear on top of
            // them.
            batch.DrawString(SCREEN_MANAGER.FF16, tip, tipMessagePosition, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(SCREEN_MANAGER.FFTiny, botLeftText, botleftPosition, color2, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(SCREEN_MANAGER.FFTiny, botRightText, botrightPosition, color2, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            if (costElement == null)
            {
                // The footer goes where the last element ended.
                batch.Draw(SCREEN_MANAGER.MenuArt[49], p, default(Rectangle?), Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
            batch.End();
        }
    }

    /*
     * biome data is an effort to implement a sinlgular biome system, which is why it's functions are somewhat disconnected
     * the tick function is designed to be called once every 20 ticks or so in a network safe manner
     */
    public class BiomeData
    {
        /// <summary>
        /// Landing radius in tick: a spore can seed only nodes closer than this.
        /// </summary>
        private const int width = 500;
        private const int gridSize = 400;
        private Vector2[] nodes;
        /// <summary>
        /// These arrays run parallel to nodes: index i holds each colour's population at nodes[i],
        /// in the range 0 to 255.
        /// </summary>
        private byte[] redPop;
        private byte[] bluePop;
        private byte[] greenPop;
        /// <summary>
        /// Set once data is loaded or any population is active during tick. writeData uses it to
        /// choose between saving and deleting the file.
        /// </summary>
        private bool hasStuff = false;
        /// <summary>
        /// Gathers the positions of the terrain items in the first textureIndex.Length lists, then
        /// gives each node a 1% chance to start with blue 1. hasStuff stays false until a tick
        /// finds activity.
        /// </summary>
        public BiomeData(SectorTerrainList terrain)
        {
            List<Vector2> n = new List<Vector2>();
            for(int i=0;i<terrain.textureIndex.Length;i++)
            {
                foreach(TerrainItemTeplate t in terrain.items[i])
                {
                    n.Add(t.position);
                }
            }
            nodes = n.ToArray();
            bluePop = new byte[nodes.Length];
            greenPop = new byte[nodes.Length];
            redPop = new byte[nodes.Length];
            //because shit has to get bootstrapped somehow
            for (int i = 0; i < bluePop.Length; i++)
            {
                if(RANDOM.chance(0.01))
                {
                    bluePop[i] = 1;
                }
            }
        }

        /// <summary>
        /// Opening a missing file throws. If the leading UInt32 is not 69, nothing is read, so the
        /// arrays stay null and hasStuff stays false.
        /// </summary>
        public BiomeData(String fileName)
        {
            using (FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read)) 
            {
                using (BinaryReader r = new BinaryReader(f))
                {
                    //first bytes of biome file is always 69
                    if(r.ReadUInt32() != 69)
                    {
                        return;
                    }
                    readData(r);
                }
            }
        }
        
        /// <summary>
        /// File layout: an Int32 node count, that many X,Y float pairs, then count bytes each of
        /// red, green and blue, in that order.
        /// </summary>
        private void readData(BinaryReader r)
        {
            int nodeCount = r.ReadInt32();
            nodes = new Vector2[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                nodes[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
            }
            redPop = r.ReadBytes(nodeCount);
            greenPop = r.ReadBytes(nodeCount);
            bluePop = r.ReadBytes(nodeCount);
            hasStuff = true;
        }

        /// <summary>
        /// Writes the same layout that readData reads; the byte arrays are written raw, with no
        /// length prefix. With no activity, any existing file is deleted instead.
        /// </summary>
        public void writeData(String fileName)
        {
            if (hasStuff)
            {
                using (FileStream f = new FileStream(fileName, FileMode.Create))
                {

                    using (BinaryWriter w = new BinaryWriter(f))
                    {
                        w.Write((UInt32)69);
                        w.Write(nodes.Length);
                        foreach (Vector2 x in nodes)
                        {
                            w.Write(x.X);
                            w.Write(x.Y);
                        }
                        w.Write(redPop);
                        w.Write(greenPop);
                        w.Write(bluePop);
                    }
                }
            }
            else
            {
                if(File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Moves the spores that are in this grid, lets landed blue spores seed nodes, then grows,
        /// spreads and consumes populations. Missiles for visuals are queued only when this grid is
        /// the player's grid.
        /// </summary>
        public void tick(ConcurrentQueue<Missile> spores, List<BiomeSpore> landingSpores, Point grid, Point playerGrid)
        {
            int landedCount = 0;
            bool isPlayerGrid = grid == playerGrid;
            //handle incoming spores
            foreach(BiomeSpore s in landingSpores)
            {
                // Spores in other grids, or with no duration left, are left untouched.
                if(s.grid == grid && s.duration > 0)
                {
                    s.duration--;
                    s.position += s.velocity;
                    s.position += RANDOM.squareVector(500f);
                    //because you can never be POSITIVE you're in the right grid anymmore
                    bool function = true;
                    // Positions run from -100000 to 100000 per grid. A spore that passes an edge
                    // moves to the neighbouring grid and wraps by 200000, for example X 100300
                    // becomes grid.X + 1 at -99700. Such a spore does not land this tick.
                    if(Math.Abs(s.position.X) > 100000)
                    {
                        function = false;
                        if(s.position.X > 0) 
                        {
                            s.grid.X++;
                            s.position.X -= 200000;
                        }
                        else
                        {
                            s.grid.X--;
                            s.position.X += 200000;
                        }
                    }
                    if (Math.Abs(s.position.Y) > 100000)
                    {
                        function = false;
                        if (s.position.Y > 0)
                        {
                            s.grid.Y++;
                            s.position.Y -= 200000;
                        }
                        else
                        {
                            s.grid.Y--;
                            s.position.Y += 200000;
                        }
                    }
                    
                    if(function)
                    {
                        // Every spore that stays in the grid counts as landed, whatever its
                        // colour, but only blue spores seed nodes.
                        landedCount++;
                        if (s.color == SporeType.blue)
                        {
                            for(int i=0;i<nodes.Length;i++)
                            {
                                float dist = Vector2.Distance(s.position, nodes[i]);
                                // The chance falls off linearly with distance, for example 1 - 100
                                // / 500 = 0.8 at 100 units. The first node in array order that
                                // succeeds takes the spore, and duration 0 marks the spore for
                                // removal.
                                if (bluePop[i] == 0 && dist < width && RANDOM.chance(1 - dist / width))
                                {
                                    bluePop[i] = 1;
                                    s.duration = 0;
                                    hasStuff = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Removes every spore whose duration has reached zero, including spores belonging to
            // other grids.
            landingSpores.RemoveAll(x => x.duration == 0);

            //see how far blue spores have started to spread
            int blueCount = 0;
            for(int i=0;i<nodes.Length;i++)
            {
                if(bluePop != null && bluePop[i] > 0)
                {
                    blueCount++;
                    
                }
            }

            // The base launch chance is 0.1. With more than 10 blue nodes it becomes 1 /
            // blueCount, for example 0.025 at 40 nodes, and it is quartered at more than 10
            // landings and quartered again at more than 20.
            double maxLaunchRate = 0.1;
            if(blueCount > 10)
            {
                maxLaunchRate = 1.0 / blueCount;
            }
            //increased chance of spore clusters landing nearby
            if(landedCount > 10)
            {
                maxLaunchRate /= 4;
            }
            if(landedCount > 20)
            {
                maxLaunchRate /= 4;
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                if (redPop[i] > 0 && greenPop[i] == 0)
                {
                    hasStuff = true;
                    if (RANDOM.chance(0.3))
                    {
                        // Red grows with a 30% chance per tick while the node has no green. The
                        // Math.Min on int before the byte cast keeps the value from wrapping past
                        // 255.
                        redPop[i] = (byte)Math.Min(redPop[i] + 1, 255);
                    }
                }
                if (bluePop[i] > 0 && greenPop[i] == 0)
                {
                    hasStuff = true;
                    // Blue grows by 2 each tick up to 255 while the node has no green. A node
                    // starting at 1 passes 64 after 32 ticks.
                    bluePop[i] = (byte)Math.Min(bluePop[i] + 2, 255);
                    //generate gpu missiles for blue biomes
                    if(isPlayerGrid)
                    {
                        if (bluePop[i] > 0)
                        {
                            // One visual missile per blue node per tick, placed at a random point
                            // from getCirclePoint2(50) around the node.
                            Missile m = MISSILEBAG.createMissile(MissileType.blue_biome_visuals);
                            m.position = nodes[i] + RANDOM.getCirclePoint2(50);
                            m.grid = grid;
                            spores.Enqueue(m);
                        }
                    }

                    //launch more spores
                    if (bluePop[i] > 64)
                    {
                        // A launched spore lives for 20 ticks, with a speed between 1 and about
                        // 1001 per tick and a random start offset of up to 200 around its node.
                        if(RANDOM.chance(maxLaunchRate))
                        {
                            BiomeSpore spore = new BiomeSpore();
                            spore.position = nodes[i] + RANDOM.squareVector(200);
                            spore.grid = grid;
                            spore.color = SporeType.blue;
                            spore.velocity = RANDOM.getCirclePoint2(1 + (float)(RANDOM.NextDouble() * 1000));
                            spore.duration = 20;
                            landingSpores.Add(spore);
                        }
                    }
                    //chance to spread far to a nearby node
                    if (bluePop[i] > 128 && RANDOM.chance(0.1))
                    {
                        for(int j=0;j<nodes.Length;j++)
                        {
                            if(j != i && Vector2.Distance(nodes[i], nodes[j]) < 1000)
                            {
                                if(bluePop[j] == 0 && greenPop[j] == 0) 
                                {
                                    bluePop[j] = 1;
                                }
                            }
                        }
                    }
                }
                //green spores eat red and blue spores
                if (greenPop[i] > 0)
                {
                    hasStuff = true;
                    if (RANDOM.chance(0.5)) {
                        greenPop[i] = (byte)Math.Min(greenPop[i] + 1, 255);
                    }
                    if (redPop != null && redPop[i] > 0)
                    {
                        redPop[i]--;
                    }
                    if (bluePop != null && bluePop[i] > 0)
                    {
                        bluePop[i]--;
                    }
                }

            }
        }
    }

    /// <summary>
    /// World whose backdrop key for a point comes from the GridRegion covering that point, built
    /// the first time it is needed.
    /// </summary>
    public class BackdropsOnlyWorld : World
    {
        private Dictionary<Point, GridRegion> regions;
        public BackdropsOnlyWorld()
            : base()
        {
            // Fixed seed passed to every GridRegion this world builds.
            this.seed = 0.5f;
            this.regions = new Dictionary<Point, GridRegion>();
        }
        public override Color getBackdropKey(Point p)
        {
            return getRegion(p).getKey(p);
        }

        /// <summary>
        /// Looks up the region key for a point. A new region has doGPUMagic and then prepare run
        /// before it is cached, so every cached region has had both steps, and later calls reuse
        /// it.
        /// </summary>
        private GridRegion getRegion(Point p)
        {
            Point key = GridRegion.getRegionPoint(p);
            if (regions.ContainsKey(key))
            {
                return regions[key];
            }
            else
            {
                GridRegion e = new GridRegion(key, seed);
                e.doGPUMagic(SCREEN_MANAGER.game.spriteBatch);
                e.prepare();
                regions[key] = e;
                return e;
            }
        }
    }
}
