/*
 * Keeps a registry of sector backdrops and sector settings keyed by color, and renders the
 * backdrop around the player. Load finds ExtensionLoader implementations in library files and lets
 * each fill shared per-color staging maps. It then files every entry into nested R, G, B
 * dictionaries through the add methods, and logs duplicates to SCREEN_MANAGER.debug1 instead of
 * stopping. At run time, loadNow and reportPosition collect the backdrop colors of the 3x3 cell
 * block around the player, queue unloaded backdrops for the worker thread started by init, and
 * shut down backdrops that left the block. reportPosition also fills up to four render slots with
 * blend weights taken from the camera offset, which update and draw then advance and render into a
 * backdrop render target. init must run before loadNow or reportPosition, because it creates the
 * queue they write to.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// All state is static, so every caller shares one registry, one set of render slots and one
    /// pair of render targets. The worker thread receives backdrops only through the concurrent
    /// queue backdropsToLoad.
    /// </summary>
    public static class BACKDROP
    {
        //each mod is keyed by a color, split into three byte identifiers
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, UniversalBackdrop>>> backdrops = new Dictionary<byte, Dictionary<byte, Dictionary<byte, UniversalBackdrop>>>();

        //these dictionaries define the per sector rules for generating levels.
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, TerrainGenerator>>> terrainGenerators = new Dictionary<byte, Dictionary<byte, Dictionary<byte, TerrainGenerator>>>();

        //all different sector settings required to view the sector (lighting, cloud/ sky art)
        public static LightSettings defaultLight;
        /// <summary>
        /// Both Load overloads assign defaultLight and defaultLightShafts. getLightSettings and
        /// getLightShaftSettings return them when a color has no entry of its own.
        /// </summary>
        public static LightShaftSettings defaultLightShafts;
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, LightSettings>>> lightSettings = new Dictionary<byte, Dictionary<byte, Dictionary<byte, LightSettings>>>();
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, LightShaftSettings>>> lightShaftSettings = new Dictionary<byte, Dictionary<byte, Dictionary<byte, LightShaftSettings>>>();
        /// <summary>
        /// Named art batches filled by extension loaders. Load replaces this dictionary before the
        /// loaders run, then calls load or onFirstLoad on every entry.
        /// </summary>
        public static Dictionary<string, TextureBatch> sectorArt;

        //audio settings perm sector
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, string[]>>> audioTracks = new Dictionary<byte, Dictionary<byte, Dictionary<byte, string[]>>>();

        //map icons + assoicated fx overridable settings
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, IconBatch>>> mapIcons = new Dictionary<byte, Dictionary<byte, Dictionary<byte, IconBatch>>>();
        /// <summary>
        /// Unlike the nested maps, tooltips are keyed by the whole Color, so alpha is part of the
        /// key here. addTooltip builds the entries, either all at once from MakeBiomeTooltips or
        /// one by one when getTip misses.
        /// </summary>
        private static Dictionary<Microsoft.Xna.Framework.Color, ToolTip> mapTips = new Dictionary<Color, ToolTip>();
        private static Dictionary<byte, Dictionary<byte, Dictionary<byte, string>>> iconTechniques = new Dictionary<byte, Dictionary<byte, Dictionary<byte, string>>>();
        /// <summary>
        /// Handed to every extension loader to fill during Load.
        /// </summary>
        public static Dictionary<string, POEIcon> interestIcons = new Dictionary<string, POEIcon>();

        //mod lists
        public static List<Color> preloadRequired = new List<Color>();
        /// <summary>
        /// Paths of PNG files appended by extension loaders. getBackdopData turns each readable one
        /// into an entry of mapData.
        /// </summary>
        public static List<string> mapDataFiles = new List<string>();
        /// <summary>
        /// Maps a rectangle to a file path. The rectangle's position comes from the file name and
        /// its size from the image. getBackdopData rebuilds it from scratch.
        /// </summary>
        public static Dictionary<Rectangle, string> mapData = new Dictionary<Rectangle, string>();

        /// <summary>
        /// Each Load overload appends four fixed colors to this list.
        /// </summary>
        public static List<Color> stationSpawnSectors = new List<Color>();
        /// <summary>
        /// Per-color biome data filled by extension loaders. getTip and MakeBiomeTooltips turn it
        /// into tooltips.
        /// </summary>
        public static Dictionary<Color, BackdropInfo> mapInfo = new Dictionary<Color, BackdropInfo>();
        /// <summary>
        /// Walks the R, G and B levels in turn and returns null as soon as one level is missing.
        /// The alpha byte of index is never read, so colors that differ only in alpha resolve to
        /// the same generator.
        /// </summary>
        public static TerrainGenerator getGenerator(Color index)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (terrainGenerators.ContainsKey(R))
            {
                if (terrainGenerators[R].ContainsKey(G))
                {
                    if (terrainGenerators[R][G].ContainsKey(B))
                    {
                        return terrainGenerators[R][G][B];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same three-level lookup as getGenerator. loadNow, reportPosition, setRenderInfo, flush
        /// and draw all treat a null result as no backdrop for that color.
        /// </summary>
        public static UniversalBackdrop getBackdrop(Color index)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (backdrops.ContainsKey(R))
            {
                if (backdrops[R].ContainsKey(G))
                {
                    if (backdrops[R][G].ContainsKey(B))
                    {
                        return backdrops[R][G][B];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the other getters, a miss returns defaultLight rather than null, so callers get
        /// the default lighting set by Load.
        /// </summary>
        public static LightSettings getLightSettings(Color index)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (lightSettings.ContainsKey(R))
            {
                if (lightSettings[R].ContainsKey(G))
                {
                    if (lightSettings[R][G].ContainsKey(B))
                    {
                        return lightSettings[R][G][B];
                    }
                }
            }
            return defaultLight;
        }
        /// <summary>
        /// A miss returns defaultLightShafts rather than null.
        /// </summary>
        public static LightShaftSettings getLightShaftSettings(Color index)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (lightShaftSettings.ContainsKey(R))
            {
                if (lightShaftSettings[R].ContainsKey(G))
                {
                    if (lightShaftSettings[R][G].ContainsKey(B))
                    {
                        return lightShaftSettings[R][G][B];
                    }
                }
            }
            return defaultLightShafts;
        }
        /// <summary>
        /// Returns the track list for the sector color, or null when none is registered. loadNow
        /// and reportPosition pass the result straight to SOUND.playTrack each time they set the
        /// center cell.
        /// </summary>
        public static String[] getAudioSettings(Color index)
        {
            //split the key def id into three byte identifiers
            if (audioTracks == null)
            {
                return null;
            }
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (audioTracks.ContainsKey(R))
            {
                if (audioTracks[R].ContainsKey(G))
                {
                    if (audioTracks[R][G].ContainsKey(B))
                    {
                        return audioTracks[R][G][B];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds tooltips lazily. A cached tip is returned first. Otherwise a tip is built from
        /// mapInfo through addTooltip and read back. Null comes back only when the color has no
        /// biome info.
        /// </summary>
        public static ToolTip getTip(Color index)
        {
            ToolTip find;
            if (mapTips.TryGetValue(index, out find))
            {
                return find;
            }
            BackdropInfo info;
            if (mapInfo.TryGetValue(index, out info))
            {
                // This runs only after the cache lookup missed, so the duplicate check inside
                // addTooltip cannot throw here.
                addTooltip(index, info);
                ToolTip find2;
                if (mapTips.TryGetValue(index, out find2))
                {
                    return find2;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the icon batch for the color, or null. As with the other nested maps, alpha is
        /// not part of the key.
        /// </summary>
        public static IconBatch getIcon(Color index)
        {


            //split the key def id into three byte identifiers
            if (mapIcons == null)
            {
                return null;
            }
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (mapIcons.ContainsKey(R))
            {
                if (mapIcons[R].ContainsKey(G))
                {
                    if (mapIcons[R][G].ContainsKey(B))
                    {
                        return mapIcons[R][G][B];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the technique string registered by addIconTechnique for the color's R, G and B,
        /// or null when there is none.
        /// </summary>
        public static string getTechnique(Color index)
        {
            //split the key def id into three byte identifiers
            if (iconTechniques == null)
            {
                return null;
            }
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            //find the mod that has the correct id key and return it on success
            if (iconTechniques.ContainsKey(R))
            {
                if (iconTechniques[R].ContainsKey(G))
                {
                    if (iconTechniques[R][G].ContainsKey(B))
                    {
                        return iconTechniques[R][G][B];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds mapData from mapDataFiles. Each file name without its extension is split on
        /// underscores, and the first two parts are parsed as x and y. The PNG's first frame
        /// supplies the width and height. For example, 12_34.png at 100 by 50 pixels becomes
        /// Rectangle(12, 34, 100, 50), mapped to its path.
        /// </summary>
        private static void getBackdopData()
        {
            // Starting from an empty dictionary means a repeated Load keeps no rectangles from an
            // earlier run.
            mapData = new Dictionary<Rectangle, string>();
            if (mapDataFiles != null && mapDataFiles.Count > 0)
            {
                // The list is copied to an array before the loop, so the loop works on a snapshot
                // of the paths.
                string[] pics = mapDataFiles.ToArray();
                for (int i = 0; i < pics.Length; i++)
                {

                    // Any failure for one file is swallowed and only that file is skipped.
                    // Examples are a name with fewer than two numeric parts, or an image that does
                    // not decode as PNG. The remaining files still load.
                    try
                    {
                        // Paths that do not exist on disk produce no entry.
                        if (File.Exists(pics[i]))
                        {
                            string[] name = Path.GetFileNameWithoutExtension(pics[i]).Split('_');
                            int x = Int32.Parse(name[0]);
                            int y = Int32.Parse(name[1]);
                            using (var imageStreamSource = new FileStream(pics[i], FileMode.Open, FileAccess.Read))
                            {
                                var decoder = new PngBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                var bitmapSource = decoder.Frames[0];
                                int width = bitmapSource.PixelWidth;
                                int height = bitmapSource.PixelHeight;
                                Rectangle key = new Microsoft.Xna.Framework.Rectangle(x, y, width, height);
                                // The indexer overwrites, so two files that yield the same
                                // rectangle leave the later path in the map.
                                mapData[key] = pics[i];
                            }
                        }
                    }
                    catch {}
                }
            }
        }
        /// <summary>
        /// attaches a key defenition index to a specific mod (can be called any time after LoadContent but before GenerateWorld)
        /// </summary>
        /// <param name="index">the declared index that refers to the mod in world generation and loading</param>
        /// <param name="mod">the instance of the mod that you are trying to overload the setting with</param>
        public static void addBackdrop(Color index, UniversalBackdrop mod)
        {
            // allBackdrops is updated before the duplicate check below. An instance whose color is
            // rejected is therefore still in the list that resize walks.
            if (!allBackdrops.Contains(mod))
            {
                allBackdrops.Add(mod);
            }
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            // Creates whichever of the R and G levels are missing, then stores the backdrop under
            // B. Only an existing full R, G, B triple counts as a duplicate. That case throws, and
            // Load catches the exception and logs its message, then continues with the next color.
            if (!backdrops.ContainsKey(R))
            {
                backdrops.Add(R, new Dictionary<byte, Dictionary<byte, UniversalBackdrop>>());
                backdrops[R].Add(G, new Dictionary<byte, UniversalBackdrop>());
                backdrops[R][G].Add(B, mod);
            }
            else if (!backdrops[R].ContainsKey(G))
            {
                backdrops[R].Add(G, new Dictionary<byte, UniversalBackdrop>());
                backdrops[R][G].Add(B, mod);
            }
            else if (!backdrops[R][G].ContainsKey(B))
            {
                backdrops[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate backdrop color detected: " + index.ToString());
            }
        }

        /// <summary>
        /// attaches a key defenition index to a specific generator settings (can be called any time after LoadContent but before GenerateWorld)
        /// </summary>
        /// <param name="index">the declared index the refers to the ext in world generation and loading</param>
        /// <param name="mod">the instance of the ext that you are trying to overload the setting with</param>
        public static void addGenerator(Color index, TerrainGenerator mod)
        {

            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            // Same three-level layout and duplicate rule as addBackdrop, but without the
            // allBackdrops list. A second generator for the same R, G, B triple throws.
            if (!terrainGenerators.ContainsKey(R))
            {
                terrainGenerators.Add(R, new Dictionary<byte, Dictionary<byte, TerrainGenerator>>());
                terrainGenerators[R].Add(G, new Dictionary<byte, TerrainGenerator>());
                terrainGenerators[R][G].Add(B, mod);
            }
            else if (!terrainGenerators[R].ContainsKey(G))
            {
                terrainGenerators[R].Add(G, new Dictionary<byte, TerrainGenerator>());
                terrainGenerators[R][G].Add(B, mod);
            }
            else if (!terrainGenerators[R][G].ContainsKey(B))
            {
                terrainGenerators[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate terrain generation color detected: " + index.ToString());
            }
        }

        /// <summary>
        /// attaches a key defenition index to a specific light setting (can be called any time after LoadContent but before GenerateWorld)
        /// </summary>
        /// <param name="index">the declared index the refers to the ext in world generation and loading</param>
        /// <param name="mod">the instance of the ext that you are trying to overload the setting with</param>
        public static void addLightSettings(Color index, LightSettings mod)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            // Stores light settings per R, G, B triple. A second registration for the same triple
            // throws, so the first one registered stays in effect.
            if (!lightSettings.ContainsKey(R))
            {
                lightSettings.Add(R, new Dictionary<byte, Dictionary<byte, LightSettings>>());
                lightSettings[R].Add(G, new Dictionary<byte, LightSettings>());
                lightSettings[R][G].Add(B, mod);
            }
            else if (!lightSettings[R].ContainsKey(G))
            {
                lightSettings[R].Add(G, new Dictionary<byte, LightSettings>());
                lightSettings[R][G].Add(B, mod);
            }
            else if (!lightSettings[R][G].ContainsKey(B))
            {
                lightSettings[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate sector light color detected: " + index.ToString());
            }
        }

        /// <summary>
        /// Registers light shaft settings per color in the same three-level layout. A repeated R,
        /// G, B triple throws.
        /// </summary>
        public static void addLightShaftSettings(Color index, LightShaftSettings mod)
        {

            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            if (!lightShaftSettings.ContainsKey(R))
            {
                lightShaftSettings.Add(R, new Dictionary<byte, Dictionary<byte, LightShaftSettings>>());
                lightShaftSettings[R].Add(G, new Dictionary<byte, LightShaftSettings>());
                lightShaftSettings[R][G].Add(B, mod);
            }
            else if (!lightShaftSettings[R].ContainsKey(G))
            {
                lightShaftSettings[R].Add(G, new Dictionary<byte, LightShaftSettings>());
                lightShaftSettings[R][G].Add(B, mod);
            }
            else if (!lightShaftSettings[R][G].ContainsKey(B))
            {
                lightShaftSettings[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate sector light shaft color detected: " + index.ToString());
            }
        }

        /// <summary>
        /// attaches a key defenition index to a specific audio track (can be called any time after LoadContent but before GenerateWorld)
        /// </summary>
        /// <param name="index">the declared index the refers to the ext in world generation and loading</param>
        /// <param name="mod">the instance of the ext that you are trying to overload the setting with</param>
        public static void addAudioSettings(Color index, string[] mod)
        {
            //split the key def id into three byte identifiers
            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            // Stores the track list per R, G, B triple. The array is kept as passed, and a
            // repeated triple throws.
            if (!audioTracks.ContainsKey(R))
            {
                audioTracks.Add(R, new Dictionary<byte, Dictionary<byte, string[]>>());
                audioTracks[R].Add(G, new Dictionary<byte, string[]>());
                audioTracks[R][G].Add(B, mod);
            }
            else if (!audioTracks[R].ContainsKey(G))
            {
                audioTracks[R].Add(G, new Dictionary<byte, string[]>());
                audioTracks[R][G].Add(B, mod);
            }
            else if (!audioTracks[R][G].ContainsKey(B))
            {
                audioTracks[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate sector audio color detected: " + index.ToString());
            }
        }

        /// <summary>
        /// Reads the deposit size from the text of a DepositeType name by substring: small gives 1,
        /// medium 2, large 4, and anything else 0. The checks run in that order, so a name that
        /// contains both small and large counts as 1.
        /// </summary>
        private static int GetDepositeAmount(string depositeString)
        {
            if (depositeString.Contains("small"))
            {
                return 1;
            }
            else if (depositeString.Contains("medium"))
            {
                return 2;
            }
            else if (depositeString.Contains("large"))
            {
                return 4;
            }
            else return 0;
        }

        /// <summary>
        /// Maps a DepositeType name to the ore it yields by substring, checked in the listed order.
        /// A name that matches none of the ores maps to trophy.
        /// </summary>
        private static InventoryItemType GetDepositeItem(string depositeString)
        {
            if (depositeString.Contains("iron"))
            {
                return InventoryItemType.iron_ore;
            }
            else if (depositeString.Contains("gold"))
            {
                return InventoryItemType.gold_ore;
            }
            else if (depositeString.Contains("ithacit"))
            {
                return InventoryItemType.ithacit_ore;
            }
            else if (depositeString.Contains("titanium"))
            {
                return InventoryItemType.titanium_ore;
            }
            else if (depositeString.Contains("rhodium"))
            {
                return InventoryItemType.rhodium_ore;
            }
            else if (depositeString.Contains("mitraxit"))
            {
                return InventoryItemType.mitraxit_ore;
            }
            else return InventoryItemType.trophy;
        }
        /// <summary>
        /// Builds a ToolTip from BackdropInfo and stores it in mapTips. The tip gets a biome title
        /// and description, then, when deposits are allowed, a per-ore resource tally and an
        /// occurrence line. Biome types with no case in the switch get no title or description
        /// assigned.
        /// </summary>
        public static void addTooltip(Color index, BackdropInfo backdropInfo)
        {
            ToolTip tip = new ToolTip();
            switch (backdropInfo.biomeType)
            {
                case BiomeType.unknown:
                    tip.tip = "Unknown nebula";
                    tip.setDescription("some stuff in here");
                    break;

                case BiomeType.domum_nebula:
                    tip.tip = "Domum belt";
                    tip.setDescription("Rich fertile land with an abundance of the low value bulk minerals needed for a massive terraforming operation. This area was under active prospecting when terraforming operations were shut down.");
                    break;

                case BiomeType.grey_nebula:
                    tip.tip = "Grey belt";
                    tip.setDescription("Bigger pockets of valuable resources and lower quantities of bulk materials made this belt less desirable for terraforming operations and more beneficial for commerce and the production of goods and services for terraforming workers.");
                    break;

                case BiomeType.wolf_nebula:
                    tip.tip = "Wolf nebula";
                    tip.setDescription("Originally a mineral rich asteroid belt, this region was drained of all valuable minerals during the early stages of terraforming. The process used genetically engineered synthetic crystals to transform the larger asteroids into inert crystalline husks and clouds of red dust which block nearly all useful solar radiation.");
                    break;
                case BiomeType.infested_nebula:
                    tip.tip = "Infested nebula";
                    tip.setDescription("This mysterious region has been labeled as totally off limits by the SSC and all information regarding it is classified top secret.");
                    break;

                case BiomeType.outer_nebula:
                    tip.tip = "Outer belt";
                    tip.setDescription("The outer limits of the system, these vast ice fields at the edge of insterstellar space seem to indicate that the local star may have had a more violent past.");
                    break;
            }
            // The resource section is added only when maxDeposites is at least 1.
            if (backdropInfo.maxDeposites >= 1)
            {
                // Sums sizes per ore over every weighted deposit type; the weight values
                // themselves are not used. Example: entries whose names read as small iron and
                // large iron give iron_ore 1 + 4 = 5, which is added as the string 5.
                Dictionary<InventoryItemType, int> depositeTally = new Dictionary<InventoryItemType, int>();
                foreach (KeyValuePair<DepositeType, float> w in backdropInfo.depositeWeights)
                {
                    string depositeName = w.Key.ToString();
                    InventoryItemType item = GetDepositeItem(depositeName);
                    int amount = GetDepositeAmount(depositeName);
                    // Several deposit types can map to the same ore, so amounts are added to an
                    // existing tally instead of creating a second key.
                    if (depositeTally.ContainsKey(item))
                    {
                        depositeTally[item] += amount;
                    }
                    else
                    {
                        depositeTally.Add(item, amount);
                    }
                }
                foreach (KeyValuePair<InventoryItemType, int> e in depositeTally)
                {
                    //items
                    tip.addBiomeResource(e.Key, e.Value.ToString());
                }
                // A minDeposites above zero labels the listed resources as guaranteed. Zero or
                // less labels them as possible.
                if (backdropInfo.minDeposites > 0)
                {
                    tip.addStat("Guaranteed occurrence", "", false);
                }
                else
                {
                    tip.addStat("Possible occurrence", "", false);
                }
            }

            // A second tooltip for the same color throws. MakeBiomeTooltips catches and logs this,
            // while getTip only reaches here after its cache missed.
            if (!mapTips.ContainsKey(index))
            {
                mapTips[index] = tip;
            }
            else
            {
                throw new Exception("duplicate icon color detected: " + index.ToString());
            }
        }
        /// <summary>
        /// Registers an icon batch per R, G, B triple. A repeated triple throws with the same
        /// message text that addIconTechnique and addTooltip use.
        /// </summary>
        public static void addIcon(Color index, IconBatch mod)
        {

            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            if (!mapIcons.ContainsKey(R))
            {
                mapIcons.Add(R, new Dictionary<byte, Dictionary<byte, IconBatch>>());
                mapIcons[R].Add(G, new Dictionary<byte, IconBatch>());
                mapIcons[R][G].Add(B, mod);
            }
            else if (!mapIcons[R].ContainsKey(G))
            {
                mapIcons[R].Add(G, new Dictionary<byte, IconBatch>());
                mapIcons[R][G].Add(B, mod);
            }
            else if (!mapIcons[R][G].ContainsKey(B))
            {
                mapIcons[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate icon color detected: " + index.ToString());
            }
        }
        /// <summary>
        /// Registers the technique string per R, G, B triple, in the same layout as addIcon.
        /// </summary>
        public static void addIconTechnique(Color index, string mod)
        {

            byte R = index.R;
            byte G = index.G;
            byte B = index.B;

            if (!iconTechniques.ContainsKey(R))
            {
                iconTechniques.Add(R, new Dictionary<byte, Dictionary<byte, string>>());
                iconTechniques[R].Add(G, new Dictionary<byte, string>());
                iconTechniques[R][G].Add(B, mod);
            }
            else if (!iconTechniques[R].ContainsKey(G))
            {
                iconTechniques[R].Add(G, new Dictionary<byte, string>());
                iconTechniques[R][G].Add(B, mod);
            }
            else if (!iconTechniques[R][G].ContainsKey(B))
            {
                iconTechniques[R][G].Add(B, mod);
            }
            else
            {
                throw new Exception("duplicate icon color detected: " + index.ToString());
            }
        }



        /// <summary>
        /// Color target that the backdrop slots are drawn into, and the alpha-only target bound
        /// next to it in draw. makeTarget sizes both to the viewport.
        /// </summary>
        private static RenderTarget2D backdropTarget;
        private static RenderTarget2D occlusionTarget;
        private static ContentManager content;
        /// <summary>
        /// reportPosition selects neighbouring cells once the absolute camera X or Y exceeds
        /// threshold. setRenderInfo fades over dynamicRange past that point and reaches zero at
        /// doubleDynamicRange.
        /// </summary>
        private const float threshold = 1000;
        private const float dynamicRange = 20000;
        private const float doubleDynamicRange = 40000;
        /// <summary>
        /// Every backdrop passed to addBackdrop, without repeats. resize walks this list.
        /// </summary>
        private static List<UniversalBackdrop> allBackdrops = new List<UniversalBackdrop>();
        /// <summary>
        /// Initialised to true and not assigned anywhere else in this class. While it is true, draw
        /// skips the screen-space light shaft extraction.
        /// </summary>
        private static bool worldSpaceVolumetry = true;
        /// <summary>
        /// loadedBackdrops holds colors that were already queued for loading, or found to have no
        /// backdrop. neededBackdrops holds the colors of the current 3x3 block. reportPosition
        /// shuts down entries of the first list that are missing from the second.
        /// </summary>
        private static List<Color> loadedBackdrops = new List<Color>();
        private static List<Color> neededBackdrops = new List<Color>();
        /// <summary>
        /// Cell of the last load. flush sets it to int.MaxValue on both axes, so the next
        /// reportPosition sees a cell change.
        /// </summary>
        private static Point current;
        #region Threading
        // structures for loading in the background

        private static ConcurrentQueue<UniversalBackdrop> backdropsToLoad;
        /// <summary>
        /// Worker that drains backdropsToLoad. init creates and starts it, and it stops after alive
        /// is set to false.
        /// </summary>
        public static Thread thread1;
        #endregion Threading
        #region rendering

        /// <summary>
        /// Instances cached per grid cell, so each cell is instantiated once while it stays in
        /// view. After a cell change, entries that are not in neededInstances are dropped.
        /// </summary>
        private static Dictionary<Point, BackdropInstance> gridInstances = new Dictionary<Point, BackdropInstance>();
        /// <summary>
        /// Cells passed to setRenderInfo since the last cell change.
        /// </summary>
        private static List<Point> neededInstances = new List<Point>();
        /// <summary>
        /// Four parallel slot arrays, all indexed the same way. Slot 0 is always the player's cell,
        /// and slots 1 to 3 are the neighbours picked by reportPosition. A null instance means
        /// update and draw skip that slot.
        /// </summary>
        private static BackdropInstance[] currentInstances = new BackdropInstance[4];
        private static float[] blendValues = new float[4];
        private static Vector3[] cameraPositions = new Vector3[4];
        private static Point[] gridPositions = new Point[4];
        /// <summary>
        /// True only during a reportPosition call that moved to a new cell. setRenderInfo reads it
        /// to decide whether to record cells in neededInstances.
        /// </summary>
        private static bool gridchange = false;
        /// <summary>
        /// Loop flag for threadProc. init sets it, and clearing it lets the thread finish after its
        /// current item or sleep.
        /// </summary>
        public static bool alive = false;
        public static bool saving = false;
        /// <summary>
        /// draw sets this to the value returned by the last slot that drew layer 0.
        /// </summary>
        public static Vector4 lightShaftSet;
        /// <summary>
        /// When set, draw renders only this scrolling backdrop. update advances it in addition to
        /// the slot instances.
        /// </summary>
        public static ScrollingBackdrop backdropOverride = null;
        #endregion
        /// <summary>
        /// Rebuilds both targets at the current viewport size with the device's multisample count.
        /// The old targets are disposed first so their GPU memory is released before the new ones
        /// are allocated. The color target is 16-bit RGBA with a 24-bit depth buffer and keeps its
        /// contents between uses. The occlusion target is alpha-only and discards its contents.
        /// </summary>
        private static void makeTarget(GraphicsDevice device)
        {
            if (backdropTarget != null)
            {
                backdropTarget.Dispose();
            }
            if (occlusionTarget != null)
            {
                occlusionTarget.Dispose();
            }
            var pp = device.PresentationParameters;
            var format = SurfaceFormat.Rgba64;
            backdropTarget = new RenderTarget2D(device, device.Viewport.Width, device.Viewport.Height, false, format, DepthFormat.Depth24, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
            occlusionTarget = new RenderTarget2D(device, device.Viewport.Width, device.Viewport.Height, false, SurfaceFormat.Alpha8, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }
        /// <summary>
        /// Device-free variant. It sets the default lighting, runs every extension loader found
        /// through DATA_FOLDER.getLibraries, files their entries into the registry, and calls load
        /// on each art batch. It creates no render targets and does not call onFirstLoad on
        /// backdrops, unlike Load(GraphicsDevice, IServiceProvider).
        /// </summary>
        public static void Load()
        {
            defaultLight = default(LightSettings);
            defaultLight.ambLightColor = new Color(.2f, .2f, .2f, 1);
            defaultLight.lightIntensity = 1.3f;
            defaultLight.lightColor = new Color(.67f, .88f, 1f, 1f);
            defaultLight.fogColor = new Color(0, 0, 0, 0);
            defaultLight.bloomSettings = new BloomSettings(0.8f, 31, 2.4f, 1f, 0.9f, 1, 0.81f);

            defaultLightShafts = new LightShaftSettings(.11f, 1.05f, .9f, .998f, 400);


            stationSpawnSectors.Add(new Color(180, 180, 180));
            stationSpawnSectors.Add(new Color(90, 90, 90));
            stationSpawnSectors.Add(new Color(255, 200, 70));
            stationSpawnSectors.Add(new Color(128, 100, 35));


            // Loaders fill these staging maps. The add methods run only after every loader has
            // finished, so registration order follows the map keys, not the loaders.
            Dictionary<Color, BackdropExt> backdropMap = new Dictionary<Color, BackdropExt>();
            Dictionary<Color, TerrainGenerator> generatorMap = new Dictionary<Color, TerrainGenerator>();
            Dictionary<Color, LightSettings> lightMap = new Dictionary<Color, LightSettings>();
            Dictionary<Color, LightShaftSettings> shaftMap = new Dictionary<Color, LightShaftSettings>();
            Dictionary<Color, string[]> audioMap = new Dictionary<Color, string[]>();
            Dictionary<Color, IconBatch> iconMap = new Dictionary<Color, IconBatch>();
            Dictionary<Color, string> iconTechMap = new Dictionary<Color, string>();

            string[] dlls = DATA_FOLDER.getLibraries();
            List<Assembly> assemblies = new List<Assembly>(dlls.Length);
            foreach (var file in dlls)
            {
                try
                {
                    // Each library file is loaded with UnsafeLoadFrom. A file that fails to load
                    // is skipped, and debug1 is set to a message naming it.
                    Assembly asm = Assembly.UnsafeLoadFrom(file);
                    assemblies.Add(asm);
                }
                catch { SCREEN_MANAGER.debug1 = "failed to load an extension:" + file; }
            }

            Type requestedType = typeof(ExtensionLoader);
            List<Type> types = new List<Type>();
            foreach (var ass in assemblies)
            {
                if (ass != null)
                {
                    try
                    {
                        // GetTypes throws when any type of the assembly cannot be loaded, and that
                        // skips the whole assembly. Otherwise every concrete class that implements
                        // ExtensionLoader, matched by the interface's full name, is collected.
                        Type[] asmTypes = ass.GetTypes();
                        foreach (var type in asmTypes)
                        {
                            if (!type.IsInterface && !type.IsAbstract && type.GetInterface(requestedType.FullName) != null)
                            {
                                types.Add(type);
                            }
                        }
                    }
                    catch { SCREEN_MANAGER.debug1 += "Skipped loading extension with invalid format\n"; }
                }
            }

            List<ExtensionLoader> loaders = new List<ExtensionLoader>(types.Count);
            foreach (Type type in types)
            {
                // Activator.CreateInstance calls the public parameterless constructor of each type
                // found.
                var obj = Activator.CreateInstance(type);
                loaders.Add((ExtensionLoader)obj);
            }
            // Fresh collections are handed to the loaders, replacing anything an earlier Load left
            // in them.
            preloadRequired = new List<Color>();
            sectorArt = new Dictionary<string, TextureBatch>();

            foreach (ExtensionLoader loader in loaders)
            {
                // With CONFIG.debugExtensions set, an exception from a loader propagates out of
                // Load, so it surfaces where it was thrown. Otherwise its message is appended to
                // debug1 and the next loader runs.
                if (CONFIG.debugExtensions)
                {
                    loader.load(backdropMap, sectorArt, generatorMap, lightMap, shaftMap, audioMap, preloadRequired, iconMap, iconTechMap, mapDataFiles, interestIcons, mapInfo);
                }
                else
                {
                    try
                    {
                        loader.load(backdropMap, sectorArt, generatorMap, lightMap, shaftMap, audioMap, preloadRequired, iconMap, iconTechMap, mapDataFiles, interestIcons, mapInfo);
                    }
                    catch (Exception e)
                    {
                        SCREEN_MANAGER.debug1 += "\nFailed to load an extension:\n" + e.Message;
                    }
                }
            }
            // getBackdopData runs only after the loaders, because they are the ones that append to
            // mapDataFiles.
            getBackdopData();
            foreach (Color color in backdropMap.Keys)
            {
                // Each BackdropExt is wrapped in a UniversalBackdrop before registration. A
                // duplicate color is logged and not registered.
                UniversalBackdrop sb = new UniversalBackdrop(backdropMap[color]);

                try
                {
                    addBackdrop(color, sb);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            // Generators, lights, shafts, audio, icons and techniques follow the same pattern:
            // each color is added on its own, and a duplicate only costs that one entry plus a
            // debug1 line.
            foreach (Color color in generatorMap.Keys)
            {
                TerrainGenerator tg = generatorMap[color];
                try
                {
                    addGenerator(color, tg);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in lightMap.Keys)
            {
                LightSettings ls = lightMap[color];
                try
                {
                    addLightSettings(color, ls);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in shaftMap.Keys)
            {
                LightShaftSettings ls = shaftMap[color];
                try
                {
                    addLightShaftSettings(color, ls);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in audioMap.Keys)
            {
                string[] audio = audioMap[color];
                try
                {
                    addAudioSettings(color, audio);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in iconMap.Keys)
            {
                IconBatch audio = iconMap[color];
                try
                {
                    addIcon(color, audio);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in iconTechMap.Keys)
            {
                string method = iconTechMap[color];
                try
                {
                    addIconTechnique(color, method);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            // Art batches load after all colors are registered.
            foreach (string key in sectorArt.Keys)
            {
                sectorArt[key].load();
            }
        }
        /// <summary>
        /// Builds tooltips for all biome info in one pass. A color that already has a tip makes
        /// addTooltip throw, and that exception is logged. Calling this after getTip has cached
        /// some colors therefore logs one message per such color.
        /// </summary>
        public static void MakeBiomeTooltips()
        {
            foreach (KeyValuePair<Color, BackdropInfo> i in mapInfo)
            {
                try
                {
                    addTooltip(i.Key, i.Value);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
        }
        /// <summary>
        /// Device variant. It also creates the ContentManager and the render targets, and scans for
        /// extensions only when an Extensions folder exists under the current directory. Each
        /// backdrop gets onFirstLoad with its color and the device before registration, and each
        /// art batch gets onFirstLoad instead of load.
        /// </summary>
        public static void Load(GraphicsDevice device, IServiceProvider services)
        {
            content = new ContentManager(services, "Content");
            defaultLight = default(LightSettings);
            defaultLight.ambLightColor = new Color(.2f, .2f, .2f, 1);
            defaultLight.lightIntensity = 1.3f;
            defaultLight.lightColor = new Color(.67f, .88f, 1f, 1f);
            defaultLight.fogColor = new Color(0, 0, 0, 0);
            defaultLight.bloomSettings = new BloomSettings(0.8f, 31, 2.4f, 1f, 0.9f, 1, 0.81f);

            defaultLightShafts = new LightShaftSettings(.11f, 1.05f, .9f, .998f, 400);

            stationSpawnSectors.Add(new Color(180, 180, 180));
            stationSpawnSectors.Add(new Color(90, 90, 90));
            stationSpawnSectors.Add(new Color(255, 200, 70));
            stationSpawnSectors.Add(new Color(128, 100, 35));
            // Targets are created before any backdrop's onFirstLoad runs.
            makeTarget(device);

            Dictionary<Color, BackdropExt> backdropMap = new Dictionary<Color, BackdropExt>();
            Dictionary<Color, TerrainGenerator> generatorMap = new Dictionary<Color, TerrainGenerator>();
            Dictionary<Color, LightSettings> lightMap = new Dictionary<Color, LightSettings>();
            Dictionary<Color, LightShaftSettings> shaftMap = new Dictionary<Color, LightShaftSettings>();
            Dictionary<Color, string[]> audioMap = new Dictionary<Color, string[]>();
            Dictionary<Color, IconBatch> iconMap = new Dictionary<Color, IconBatch>();
            Dictionary<Color, string> iconTechMap = new Dictionary<Color, string>();
            //load any extensions from the global extensions folder
            if (Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Extensions")))
            {
                string[] dlls = DATA_FOLDER.getLibraries();
                List<Assembly> assemblies = new List<Assembly>(dlls.Length);
                foreach (var file in dlls)
                {
                    try
                    {
                        Assembly asm = Assembly.UnsafeLoadFrom(file);
                        assemblies.Add(asm);
                    }
                    catch { SCREEN_MANAGER.debug1 = "failed to load an extension:" + file; }
                }

                Type requestedType = typeof(ExtensionLoader);
                List<Type> types = new List<Type>();
                foreach (var ass in assemblies)
                {
                    if (ass != null)
                    {
                        try
                        {
                            Type[] asmTypes = ass.GetTypes();
                            foreach (var type in asmTypes)
                            {
                                if (!type.IsInterface && !type.IsAbstract && type.GetInterface(requestedType.FullName) != null)
                                {
                                    types.Add(type);
                                }
                            }
                        }
                        catch { SCREEN_MANAGER.debug1 += "Skipped loading extension with invalid format\n"; }
                    }
                }

                List<ExtensionLoader> loaders = new List<ExtensionLoader>(types.Count);
                foreach (Type type in types)
                {
                    var obj = Activator.CreateInstance(type);
                    loaders.Add((ExtensionLoader)obj);
                }
                preloadRequired = new List<Color>();
                sectorArt = new Dictionary<string, TextureBatch>();
                foreach (ExtensionLoader loader in loaders)
                {
                    if (CONFIG.debugExtensions)
                    {
                        loader.load(backdropMap, sectorArt, generatorMap, lightMap, shaftMap, audioMap, preloadRequired, iconMap, iconTechMap, mapDataFiles, interestIcons, mapInfo);
                    }
                    else
                    {
                        try
                        {
                            loader.load(backdropMap, sectorArt, generatorMap, lightMap, shaftMap, audioMap, preloadRequired, iconMap, iconTechMap, mapDataFiles, interestIcons, mapInfo);
                        }
                        catch (Exception e)
                        {
                            SCREEN_MANAGER.debug1 += "\nFailed to load an extension:\n" + e.Message;
                        }
                    }
                }
                getBackdopData();
            }
            foreach (Color color in backdropMap.Keys)
            {
                UniversalBackdrop sb = new UniversalBackdrop(backdropMap[color]);
                // onFirstLoad runs before addBackdrop, so a backdrop whose color then turns out to
                // be a duplicate has already been set up.
                sb.onFirstLoad(color, device, new ModDataTextureFinder());
                try
                {
                    addBackdrop(color, sb);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in generatorMap.Keys)
            {
                TerrainGenerator tg = generatorMap[color];
                try
                {
                    addGenerator(color, tg);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in lightMap.Keys)
            {
                LightSettings ls = lightMap[color];
                try
                {
                    addLightSettings(color, ls);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in shaftMap.Keys)
            {
                LightShaftSettings ls = shaftMap[color];
                try
                {
                    addLightShaftSettings(color, ls);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in audioMap.Keys)
            {
                string[] audio = audioMap[color];
                try
                {
                    addAudioSettings(color, audio);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in iconMap.Keys)
            {
                IconBatch audio = iconMap[color];
                try
                {
                    addIcon(color, audio);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            foreach (Color color in iconTechMap.Keys)
            {
                string method = iconTechMap[color];
                try
                {
                    addIconTechnique(color, method);
                }
                catch (Exception e)
                {
                    SCREEN_MANAGER.debug1 += e.Message + "\n";
                }
            }
            // sectorArt is still null here when no Extensions folder was found and no earlier Load
            // created it.
            if (sectorArt == null)
            {
                sectorArt = new Dictionary<string, TextureBatch>();
            }
            foreach (string key in sectorArt.Keys)
            {
                sectorArt[key].onFirstLoad(new ModDataTextureFinder());
            }
        }
        /// <summary>
        /// Returns one point for each pixel of the PNG whose red, green or blue byte is nonzero,
        /// offset by topleft. Alpha is read but does not decide anything. Any exception ends the
        /// scan and returns the points collected so far, so a missing file gives an empty list.
        /// </summary>
        public static List<Point> getPointList(Point topleft, string imageName)
        {
            List<Point> raster = new List<Point>();
            try
            {
                using (var imageStreamSource = new FileStream(imageName, FileMode.Open, FileAccess.Read))
                {
                    var decoder = new PngBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    var bitmapSource = decoder.Frames[0];


                    int width = bitmapSource.PixelWidth;
                    int height = bitmapSource.PixelHeight;
                    int size = width * height;
                    // Stride is the number of bytes per row, from the pixel format's bits per
                    // pixel. CopyPixels needs it to fill bits row by row.
                    int stride = width * ((bitmapSource.Format.BitsPerPixel) / 8);
                    byte[] bits = new byte[height * stride];
                    bitmapSource.CopyPixels(bits, stride, 0);
                    // loop over the pixels, and update them in one step
                    for (int i = 0; i < size; i++)
                    {
                        // Indexing by i*4 reads each pixel as four bytes in blue, green, red,
                        // alpha order.
                        byte B = bits[i * 4];
                        byte G = bits[i * 4 + 1];
                        byte R = bits[i * 4 + 2];
                        byte A = bits[i * 4 + 3];
                        if (R != 0 || G != 0 || B != 0)
                        {
                            // The pixel index maps back to column and row. With width 3, i = 4
                            // gives column 1, row 1, so the point is (topleft.X + 1, topleft.Y +
                            // 1).
                            Point p = new Point(i % width + topleft.X, i / width + topleft.Y);
                            raster.Add(p);
                        }
                    }
                }
            }
            catch { }
            return raster;
        }
        #region threading


        /// <summary>
        /// Must run before loadNow or reportPosition, because it creates the queue they enqueue
        /// into. A new Thread is a foreground thread by default, so it keeps the process alive
        /// until alive is cleared.
        /// </summary>
        public static void init()
        {
            backdropsToLoad = new ConcurrentQueue<UniversalBackdrop>();
            thread1 = new Thread(threadProc);
            alive = true;
            thread1.Start();
        }

        /// <summary>
        /// Polls the queue. Each dequeued backdrop has init called on this worker thread, and an
        /// empty queue sleeps 100 ms before the next try. alive is checked once per pass.
        /// </summary>
        private static void threadProc()
        {
            while (alive)
            {
                UniversalBackdrop worker = null;
                if (backdropsToLoad.TryDequeue(out worker))
                {
                    worker.init();
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }
        #endregion threading

        /// <summary>
        /// Load backdrop, instantiate start position
        /// </summary>
        /// <param name="grid"></param>
        public static void loadNow(Point grid)
        {
            // Sets the reference cell and plays the center cell's audio. It then collects the
            // distinct backdrop colors of grid and its eight neighbours, so neighbours that share
            // a color add only one entry.
            current = grid;
            neededBackdrops.Clear();
            Point gridIndex;
            Color backdropIndex;
            gridIndex = grid;
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            SOUND.playTrack(getAudioSettings(backdropIndex));
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X - 1, grid.Y - 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X, grid.Y - 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X + 1, grid.Y - 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X - 1, grid.Y);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X + 1, grid.Y);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X - 1, grid.Y + 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X, grid.Y + 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            gridIndex = new Point(grid.X + 1, grid.Y + 1);
            backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
            if (!neededBackdrops.Contains(backdropIndex))
            {
                neededBackdrops.Add(backdropIndex);
            }
            // Colors not yet loaded are queued for the worker and marked as loaded at once, so
            // they are not queued twice while the worker is busy. A color with no registered
            // backdrop is marked too, so it is not looked up again.
            foreach (Color finding in neededBackdrops)
            {
                if (!loadedBackdrops.Contains(finding))
                {
                    UniversalBackdrop s = getBackdrop(finding);
                    if (s != null)
                    {
                        backdropsToLoad.Enqueue(s);
                    }
                    loadedBackdrops.Add(finding);

                }
            }
        }
        /// <summary>
        /// determine if the backdrops need updating, otherwise just instantiate and render offset corrections
        /// </summary>
        /// <param name="camera"></param>
        public static void reportPosition(Vector3 camera, Point grid)
        {
            // Reset on every call, so setRenderInfo records neededInstances only on the frame the
            // cell changed.
            gridchange = false;

            // Without a current world nothing is computed, and the slots keep their content from
            // the last frame.
            if (PLAYER.currentWorld != null)
            {
                // Same nine-cell collection and queueing as loadNow, run only when the player
                // enters a new cell.
                if (grid != current)
                {
                    gridchange = true;

                    current = grid;
                    neededBackdrops.Clear();
                    Point gridIndex;
                    Color backdropIndex;
                    gridIndex = grid;
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    SOUND.playTrack(getAudioSettings(backdropIndex));
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X - 1, grid.Y - 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X, grid.Y - 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X + 1, grid.Y - 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X - 1, grid.Y);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X + 1, grid.Y);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X - 1, grid.Y + 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X, grid.Y + 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    gridIndex = new Point(grid.X + 1, grid.Y + 1);
                    backdropIndex = PLAYER.currentWorld.getBackdropKey(gridIndex);
                    if (!neededBackdrops.Contains(backdropIndex))
                    {
                        neededBackdrops.Add(backdropIndex);
                    }
                    foreach (Color finding in neededBackdrops)
                    {
                        if (!loadedBackdrops.Contains(finding))
                        {
                            UniversalBackdrop s = getBackdrop(finding);
                            if (s != null)
                            {
                                backdropsToLoad.Enqueue(s);
                            }
                            loadedBackdrops.Add(finding);

                        }
                    }
                }
                // Handles at most one backdrop per call that has left the block. Removing from
                // loadedBackdrops while enumerating it would throw on the next step, so the loop
                // breaks right after the first stale entry. A stale backdrop that is still loading
                // stays listed and is retried on later calls. An entry with no backdrop is simply
                // removed.
                foreach (Color finding in loadedBackdrops)
                {
                    if (!neededBackdrops.Contains(finding))
                    {
                        UniversalBackdrop ssi = getBackdrop(finding);
                        if (ssi != null && ssi.isReady)
                        {
                            ssi.onShutdown();
                            loadedBackdrops.Remove(finding);
                        }
                        if (ssi == null)
                        {
                            loadedBackdrops.Remove(finding);
                        }
                        break;
                    }
                }


                #region same grid work
                //checks if the screen is between any two grids
                bool left = camera.X < -threshold;
                bool right = camera.X > threshold;
                bool bottom = camera.Y < -threshold;
                bool top = camera.Y > threshold;



                //nine grid spaces are required to compensate for the halfway overlaps:
                //  678
                //  345
                //  012

                //find settings:
                int first = 0;

                // first picks a position in the nine-cell layout from the axes that pass
                // threshold. Corners are checked before edges, so camera (-1500, -1500) gives 0
                // while (-1500, 200) gives 3.
                if (!bottom && !top && !left && !right)
                {
                    first = 4;
                }
                else if (bottom && left)
                {
                    first = 0;
                }
                else if (bottom && right)
                {
                    first = 2;
                }
                else if (top && left)
                {
                    first = 6;
                }
                else if (top && right)
                {
                    first = 8;
                }
                else if (bottom)
                {
                    first = 1;
                }
                else if (left)
                {
                    first = 3;
                }
                else if (right)
                {
                    first = 5;
                }
                else if (top)
                {
                    first = 7;
                }


                // On a new cell, neededInstances restarts, so afterwards it holds exactly the
                // cells used this frame.
                if (gridchange)
                {
                    //start fresh instances
                    neededInstances.Clear();
                }
                // Slot 0 is always the player's cell. The switch fills slots 1 to 3 with the three
                // cells next to the crossed edge or corner. For first = 3 these are the left
                // column: (X-1, Y+1), (X-1, Y) and (X-1, Y-1).
                setRenderInfo(0, grid, camera);
                switch (first)
                {
                    case 0:
                        setRenderInfo(1, new Point(grid.X - 1, grid.Y - 1), camera);
                        setRenderInfo(2, new Point(grid.X - 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X, grid.Y - 1), camera);
                        break;
                    case 1:
                        setRenderInfo(1, new Point(grid.X - 1, grid.Y - 1), camera);
                        setRenderInfo(2, new Point(grid.X, grid.Y - 1), camera);
                        setRenderInfo(3, new Point(grid.X + 1, grid.Y - 1), camera);
                        break;
                    case 2:
                        setRenderInfo(1, new Point(grid.X + 1, grid.Y - 1), camera);
                        setRenderInfo(2, new Point(grid.X + 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X, grid.Y - 1), camera);
                        break;
                    case 3:
                        setRenderInfo(1, new Point(grid.X - 1, grid.Y + 1), camera);
                        setRenderInfo(2, new Point(grid.X - 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X - 1, grid.Y - 1), camera);
                        break;
                    case 4:
                        //since we are in the center, other render entries are not needed at the moment, nullifying them
                        currentInstances[1] = null;
                        currentInstances[2] = null;
                        currentInstances[3] = null;
                        break;
                    case 5:
                        setRenderInfo(1, new Point(grid.X + 1, grid.Y - 1), camera);
                        setRenderInfo(2, new Point(grid.X + 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X + 1, grid.Y + 1), camera);
                        break;
                    case 6:
                        setRenderInfo(1, new Point(grid.X - 1, grid.Y + 1), camera);
                        setRenderInfo(2, new Point(grid.X - 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X, grid.Y + 1), camera);
                        break;
                    case 7:
                        setRenderInfo(1, new Point(grid.X - 1, grid.Y + 1), camera);
                        setRenderInfo(2, new Point(grid.X, grid.Y + 1), camera);
                        setRenderInfo(3, new Point(grid.X + 1, grid.Y + 1), camera);
                        break;
                    case 8:
                        setRenderInfo(1, new Point(grid.X + 1, grid.Y + 1), camera);
                        setRenderInfo(2, new Point(grid.X + 1, grid.Y), camera);
                        setRenderInfo(3, new Point(grid.X, grid.Y + 1), camera);
                        break;
                }

                #region "remove used setting cleanup"

                // After a cell change, cached instances for cells not used this frame are dropped.
                // gridInstances therefore keeps at most the four cells of the current slots.
                if (gridchange)
                {
                    //remove old instances
                    List<Point> removeentries = new List<Point>();
                    foreach (Point p in gridInstances.Keys)
                    {
                        if (!neededInstances.Contains(p))
                        {
                            removeentries.Add(p);
                        }
                    }
                    foreach (Point p in removeentries)
                    {
                        gridInstances.Remove(p);
                    }
                }

                #endregion

                #endregion
            }
        }
        /// <summary>
        /// Fills one slot with the instance for cell p, its shifted camera position, the cell
        /// itself and a blend weight. A cached instance is reused. Otherwise one is created when
        /// the cell's backdrop is ready, and when it is not, the slot is set to null and creation
        /// is retried on later calls.
        /// </summary>
        private static void setRenderInfo(int currentDex, Point p, Vector3 camera)
        {
            //update new size needed, so that destructions or additions to the map stay in check
            if (gridchange)
            {
                neededInstances.Add(p);
            }
            //if the backdrop now part of our viewing space is already loaded, add it to the current entry
            if (gridInstances.ContainsKey(p))
            {
                currentInstances[currentDex] = gridInstances[p];
                // The camera is moved by 200000 units for each cell of difference between p and
                // current on each axis. A neighbour at p.X = current.X + 1 therefore sees camera.X
                // - 200000.
                cameraPositions[currentDex] = new Vector3(camera.X - 200000 * (p.X - current.X), camera.Y - 200000 * (p.Y - current.Y), camera.Z);
                gridPositions[currentDex] = p;
                // The blend uses the larger absolute camera axis past threshold. With camera
                // (11000, 500) the offset is 10000 and fade = 1 - 0.5 * 10000 / 20000 = 0.75, so
                // slot 0 gets 0.75 and each neighbour 0.25. Fade is 1 at or inside threshold and 0
                // from doubleDynamicRange on.
                float offset = Math.Max(Math.Abs(camera.X), Math.Abs(camera.Y));
                offset -= threshold;
                float fade;
                if (offset >= doubleDynamicRange)
                {
                    fade = 0;
                }
                else if (offset > 0)
                {
                    fade = 1 - .5f * (offset / dynamicRange);
                }
                else
                {
                    fade = 1;
                }
                if (currentDex == 0)
                {
                    blendValues[currentDex] = fade;
                }
                else
                {
                    blendValues[currentDex] = 1 - fade;
                }
                return;
            }
            // Not cached yet: look up the cell's color and instantiate only from a backdrop the
            // worker has finished.
            Color backdropIndex = PLAYER.currentWorld.getBackdropKey(p);
            UniversalBackdrop holder = getBackdrop(backdropIndex);
            if (holder != null && holder.isReady)
            {
                //now instantiate the backdrop needed:
                holder.resize();
                // The color's alpha byte and the world's noise for this cell are passed to
                // getInstance. Nowhere else is the alpha part of the backdrop lookup.
                BackdropInstance i = holder.getInstance(backdropIndex.A, PLAYER.currentWorld.getNoise(p));
                gridInstances[p] = i;
                currentInstances[currentDex] = i;
                //method to calculate the camera position for parallaxPan (01 and 02 are offset using the 0 grid)
                cameraPositions[currentDex] = new Vector3(camera.X - 200000 * (p.X - current.X), camera.Y - 200000 * (p.Y - current.Y), camera.Z);
                gridPositions[currentDex] = p;




                //gradual blending of the normal blend overlap value
                float off = Math.Max(Math.Abs(camera.X), Math.Abs(camera.Y));
                // Same fade rule as the cached branch above, so a new instance gets the same
                // weight it would have after caching.
                off -= threshold;
                float fade2;
                if (off >= doubleDynamicRange)
                {
                    fade2 = 0;
                }
                else if (off > 0)
                {
                    fade2 = 1 - .5f * (off / dynamicRange);
                }
                else
                {
                    fade2 = 1;
                }
                if (currentDex == 0)
                {
                    blendValues[currentDex] = fade2;
                }
                else
                {
                    blendValues[currentDex] = 1 - fade2;
                }

            }
            else
            {
                // A null slot makes update and draw skip it. The cell is not cached, so the next
                // call tries again.
                currentInstances[currentDex] = null;
            }

        }
        /// <summary>
        /// Advances the override with zero offsets and the elapsed time, then advances each
        /// non-null slot instance with the game time. Instances that are cached but not in a slot
        /// are not updated.
        /// </summary>
        public static void update(float elapsed, GameTime time)
        {
            if (backdropOverride != null)
            {
                backdropOverride.Update(Vector2.Zero, Vector2.Zero, 1, elapsed, false);
            }
            //update all instances
            for (int i = 0; i < 4; i++)
            {
                BackdropInstance g = currentInstances[i];
                if (g != null)
                {
                    g.update(time);
                }
            }
        }
        /// <summary>
        /// Recreates the render targets for the current viewport, then resizes every backdrop ever
        /// added, whether loaded or not.
        /// </summary>
        public static void resize()
        {
            makeTarget(SCREEN_MANAGER.Device);
            foreach (UniversalBackdrop b in allBackdrops)
            {
                b.resize();
            }
        }
        /// <summary>
        /// Shuts down every loaded backdrop that finished loading and forgets all loaded colors.
        /// Colors whose backdrop is not ready are dropped from the list without onShutdown. The
        /// int.MaxValue cell makes the next reportPosition treat its cell as new and queue
        /// everything again.
        /// </summary>
        public static void flush()
        {
            foreach (Color entry in loadedBackdrops)
            {
                UniversalBackdrop b = getBackdrop(entry);
                if (b != null && b.isReady)
                {
                    b.onShutdown();
                }
            }
            loadedBackdrops.Clear();
            current = new Point(int.MaxValue, int.MaxValue);
        }
        /// <summary>
        /// Renders the backdrop slots into backdropTarget and returns it through backdrop. With an
        /// override set, only the override is drawn, into whatever target is bound, and backdrop
        /// still returns backdropTarget as the last slot draw left it.
        /// </summary>
        public static void draw(out RenderTarget2D backdrop, RenderTarget2D rtNebulaNormal, RenderTarget2D rtNebulaDepth, RenderTarget2D rtNebulaMeta, RenderTarget2D rtNebulaStars, SpriteBatch batch, Color lightColor,
                Color ambLightColor, float lightIntensity, Vector3 lightDirection, ref Vector4 cloudsColor)
        {
            if (backdropOverride != null)
            {
                backdropOverride.draw(batch, Vector2.Zero);
            }
            else
            {
                // Both targets are bound together so each layer pass writes color and occlusion at
                // once, and both are cleared to transparent black.
                SCREEN_MANAGER.Device.SetRenderTargets(backdropTarget, occlusionTarget);
                SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
                Vector2 lightPosition = new Vector2(0.5f, 0.5f);
                // Default shaft values, kept when no slot draws layer 0. Each drawn slot
                // overwrites them, so the result of the last drawn slot is the one kept.
                lightShaftSet = new Vector4(10, 1, 0, 0);
                // Every slot draws layer 0 before any slot draws layer 1, so every layer 1 is
                // drawn after every layer 0. Only slot 0 passes true.
                for (int i = 0; i < 4; i++)
                {
                    BackdropInstance g = currentInstances[i];
                    if (g != null)
                    {
                        // The backdrop is found again from the instance's key, and the slot is
                        // skipped unless that backdrop exists and is ready.
                        UniversalBackdrop b = getBackdrop(g.getKey());
                        if (b != null && b.isReady)
                        {
                            if (i == 0)
                            {
                                lightShaftSet = b.backdrop.drawLayer0(backdropTarget, rtNebulaNormal, rtNebulaDepth, rtNebulaMeta, rtNebulaStars, i, currentInstances, batch, true, blendValues, cameraPositions, gridPositions,
                                    lightColor, ambLightColor, lightIntensity, lightDirection, ref cloudsColor);
                            }
                            else
                            {
                                lightShaftSet = b.backdrop.drawLayer0(backdropTarget, rtNebulaNormal, rtNebulaDepth, rtNebulaMeta, rtNebulaStars, i, currentInstances, batch, false, blendValues, cameraPositions, gridPositions,
                                    lightColor, ambLightColor, lightIntensity, lightDirection, ref cloudsColor);
                            }
                        }
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    BackdropInstance g = currentInstances[i];
                    if (g != null)
                    {
                        UniversalBackdrop b = getBackdrop(g.getKey());
                        if (b != null && b.isReady)
                        {

                            b.backdrop.drawLayer1(backdropTarget, i, currentInstances, batch, i == 0, blendValues, cameraPositions, lightColor,
                                    ambLightColor, lightIntensity, lightDirection);
                        }
                    }
                }
                // The screen-space extraction from the depth target runs only when
                // worldSpaceVolumetry is false.
                if (!worldSpaceVolumetry)
                {
                    SCREEN_MANAGER.postProcessing.extractLightShafts2(backdropTarget, rtNebulaDepth, lightShaftSet);
                }
                // Restores the back buffer as the render target, so later drawing does not land in
                // the backdrop targets.
                SCREEN_MANAGER.Device.SetRenderTarget(null);
            }
            backdrop = backdropTarget;
        }
    }
}
