/*
 * Keeps a registry of ship modules keyed by the RGB of the colour that marks each module in a
 * design, and answers lookups, rotations, tile-type tests and resource costs from it. init fills
 * the registry: getModData reads five PNG layers per map set, buildMod turns every pixel of one
 * colour into a module's tiles, and addModule rotates the module, stores it, records its rotation
 * group and has AssignResources put its ore cost into moduleResources. designCost, designFloatCost
 * and scrapValue then add up those stored costs over the pixels of a design. The loaders must all
 * finish before setTipTiers, which rewrites the tooltip of every module registered at that point.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;


namespace CoOpSpRpG  
{  
    public static partial class TILEBAG  
    {  
        private const int multer = 1;
        /// <summary>
        /// Share of a module's ore that scrapValue gives back. For a module that costs 10 iron ore,
        /// one pixel returns 10 × 0.65 = 6.5 before rounding.
        /// </summary>
        private const float scrapRatio = 0.65f;
        /// <summary>
        /// Offsets that getx and gety add before scaling; both start at 0.
        /// </summary>
        static int artx = 0;
        static int arty = 0;
        const float tier1EngineOutputTechRatio = 0.8f;
        const float tier2EngineOutputTechRatio = 1f;
        const float tier2HalfEngineOutputTechRatio = 1.2f;
        const float tier3EngineOutputTechRatio = 1.4f;
        const float tier1EngineCostTechRatio = 1f;
        const float tier2EngineCostTechRatio = 1.1f;
        const float tier2HalfEngineCostTechRatio = 1.2f;
        const float tier3EngineCostTechRatio = 1.3f;
        const float engineOutputRatio = 80;
        const float engineCostRatio = 0.0625f;
        const float thrusterOutputRatio = 45;
        const float thrusterCostRatio = 0.08f;
        const int t1CostPerTile = 8;
        /// <summary>
        /// Credits per tile for the trade depot and the specialty shops in loadTilesImproved2, so a
        /// 4-tile shop costs 48.
        /// </summary>
        const int t2CostPerTile = 12;
        /// <summary>
        /// Also serves as the size of one grid step. buildMod multiplies tile offsets and art-sheet
        /// coordinates by it, and getx and gety scale by it, so changing it moves every module's
        /// tile layout and art lookup.
        /// </summary>
        const int t25CostPerTile = 16;
        const int t3CostPerTile = 20;
        /// <summary>
        /// AssignResources also uses heatDissipationRateT2 and heatDissipationRateT3 as the
        /// per-tile ore amounts of drone launchers (0.4 and 0.6), so editing them changes those
        /// costs too.
        /// </summary>
        const float heatDissipationRateT1 = 0.28f;
        const float heatDissipationRateT2 = 0.4f;
        const float heatDissipationRateT25 = 0.5f;
        const float heatDissipationRateT3 = 0.6f;
        /// <summary>
        /// Runs the loaders and tags tooltips with tiers. When giveFreeColors is positive, it also
        /// writes out that many RGB colours that no module uses.
        /// </summary>
        public static void init()
        {
            loadTiles();
            // Each improved loader gets its own map set, read from the TilesMap files with no
            // suffix, " - 1" and " - 2". addModule keeps the first module registered under a
            // colour, so an earlier loader wins any colour that a later one repeats.
            loadTilesImproved(getModData(""));
            loadTilesImproved2(getModData(" - 1"));
            loadTilesImproved3(getModData(" - 2"));
            // Must come after every loader: it walks the registry as it stands and reformats each
            // tooltip's cost, so a module added afterwards keeps the plain number its loader
            // wrote.
            setTipTiers();
            if (giveFreeColors > 0)
            {
                // debugDesign is turned on first so that allMods includes deprecated colours and
                // they are not reported as free; the flag stays on after init.
                CONFIG.debugDesign = true;
                List<Color> freeColors = new List<Color>();
                List<Color> notFreeColors = allMods();
                // Tries colours with blue changing fastest, then green, then red, each channel
                // from 1 to 254, so the first probe is (1, 1, 1) and channels 0 and 255 are never
                // offered. The loops stop as soon as enough colours are found.
                for (int r = 1; r < 255 && freeColors.Count< giveFreeColors; r++)
                {
                    for (int g = 1; g < 255 && freeColors.Count < giveFreeColors; g++)
                    {
                        for (int b = 1; b < 255&&freeColors.Count< giveFreeColors; b++)
                        {
                            Color probe = new Color(r, g, b);
                            // Color equality also compares alpha; the probe and the colours from
                            // allMods are both opaque, so only RGB decides.
                            if (!notFreeColors.Contains(probe))
                            {
                                freeColors.Add(probe);
                            }
                        }
                    }
                }
                if (freeColors.Count > 0)
                {
                    // The dump goes to a Dumps folder under the working directory, which is
                    // created if absent. FileMode.Create replaces an earlier dump, and each line
                    // holds one colour as written by Color.ToString.
                    string folderPath = Path.Combine(Directory.GetCurrentDirectory(), "Dumps", "free colors.txt");
                    if (!System.IO.Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Dumps")))
                    {
                        System.IO.Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Dumps"));
                    }
                    using (FileStream fileStream = new FileStream(folderPath, FileMode.Create))
                    {
                        using (TextWriter textWriter = new StreamWriter(fileStream))
                        {
                            foreach(Color freeColor in freeColors)
                            {
                                textWriter.WriteLine(freeColor.ToString());
                            }
                        }
                        fileStream.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Registers the tier-1 module tiles of the second map set (" - 1") in the same steps as
        /// loadTilesImproved3: pick the id, build the tiles from modsData, set stats, attach a
        /// tooltip, register. Of the set only the control console (146, 0, 22), the trade depot
        /// (146, 20, 22) and the specialty shops of the loot tables that phase 1 stocks (146, 21, 22
        /// and 146, 22, 22) are written; the colours the research table unlocks get placeholder
        /// modules, and the set's other colours stay unregistered. The depot and the shops are
        /// station modules, so they are deprecated like the taverns.
        /// </summary>
        public static void loadTilesImproved2(Color[][][] modsData)
        {
            ToolTip toolTip;

            // Every module registered here draws its art from sheet 1.
            int sheet = 1;
            // col is the id each module is registered under, fakeCol the id whose layout buildMod
            // reads.
            Color col = new Color(146, 000, 22);
            Color fakeCol;
            ModTile[] mod;

            //control console
            col.G = 0;
            fakeCol = col;
            // buildMod takes the tile layout from where fakeCol appears in layer 0 of modsData and
            // the art positions from layer 1.
            mod = buildMod(fakeCol, modsData);
            ConsoleAccess consoleAccess = new ConsoleAccess(mod);
            // A flat 50 credits whatever the tile count. The modules of the colour list at the end
            // copy this value.
            consoleAccess.cost = 50;
            consoleAccess.tileSheet = sheet;
            // Tech level 0, as the deprecated consoles': it takes no ore, so a new player can build it.
            consoleAccess.toolTip = "Control Console\nThis is how you control your ship.\nneeds to have a role designated by a\nselector tile";

            toolTip = new ToolTip();
            toolTip.tip = "Control Console";
            toolTip.description = "This is how you control your ship. It needs to have a role designated by a selector tile.";
            toolTip.cost = "" + consoleAccess.cost;
            consoleAccess.tip = toolTip;

            // Registered at rotation 0 with itself as the default, so the colour becomes slot 0 of
            // its own rotation group and no tiles move.
            addModule(col, fakeCol, consoleAccess, 0);

            //trade depot
            col.G = 20;
            fakeCol = col;
            mod = buildMod(fakeCol, modsData);
            TradeDepot tradeDepot = new TradeDepot(mod);
            // The cost scales with size: a depot of 6 tiles costs 12 × 6 = 72. setTipTiers later
            // reformats this number in the tooltip.
            tradeDepot.cost = t2CostPerTile * tradeDepot.tiles.Length;
            tradeDepot.tileSheet = sheet;
            tradeDepot.toolTip = "Trade depot";

            toolTip = new ToolTip();
            toolTip.tip = "Trade depot";
            toolTip.description = "The station's commodity exchange: buys and sells trade goods at prices set by its stock.";
            toolTip.cost = "" + tradeDepot.cost;
            tradeDepot.tip = toolTip;

            addModule(col, fakeCol, tradeDepot, 0);
            // deprecate runs after addModule, so the depot stays in the registry for lookups and
            // costs. allMods leaves it out unless debugDesign is on, and canUnlockModule refuses
            // it.
            deprecate(col);

            //item shop
            col.G = 21;
            fakeCol = col;
            mod = buildMod(fakeCol, modsData);
            SpecialtyShop shop = new SpecialtyShop(mod);
            shop.cost = t2CostPerTile * shop.tiles.Length;
            shop.tileSheet = sheet;
            shop.toolTip = "Item shop";
            shop.lootType = LootTableType.item_store;
            shop.quantity = 6;

            toolTip = new ToolTip();
            toolTip.tip = "Item shop";
            toolTip.description = "Sells crew weapons and armor.";
            toolTip.cost = "" + shop.cost;
            shop.tip = toolTip;

            addModule(col, fakeCol, shop, 0);
            deprecate(col);

            //research shop
            col.G = 22;
            fakeCol = col;
            mod = buildMod(fakeCol, modsData);
            shop = new SpecialtyShop(mod);
            shop.cost = t2CostPerTile * shop.tiles.Length;
            shop.tileSheet = sheet;
            shop.toolTip = "Research shop";
            shop.lootType = LootTableType.research_store;
            shop.quantity = 6;

            toolTip = new ToolTip();
            toolTip.tip = "Research shop";
            toolTip.description = "Sells ship blueprints and module research.";
            toolTip.cost = "" + shop.cost;
            shop.tip = toolTip;

            addModule(col, fakeCol, shop, 0);
            deprecate(col);

            //placeholder modules: the set's other colours that the research table unlocks (LOOTBAG's
            //module entries) and no loader registers, with the two others it names that no loader
            //registers. What each of them is isn't known, so as blank art stands in for missing art,
            //each is a plain module of one tile that doesn't block, at the console's cost and tech level.
            List<Color> placeholders = new List<Color>();
            foreach (byte g in new byte[] {
                0, 4, 17, 18, 19, 20, 24, 28, 29, 31, 33, 35, 39, 43, 44, 46, 48, 51, 55, 59, 67, 71, 79,
                83, 87, 88, 90, 92, 93, 94, 95, 96, 98, 100, 110, 112, 116, 120, 124, 128, 132, 136,
                140, 142, 146, 150, 154, 158, 162, 166, 170, 172, 174, 176, 178, 180, 182, 186, 190,
                194, 198, 202, 210, 211, 218, 223, 231, 235, 239, 240, 241, 242, 243, 244, 246, 250 })
                placeholders.Add(new Color(144, g, 22));
            foreach (byte g in new byte[] {
                0, 4, 8, 10, 12, 14, 16, 18, 19, 23, 27, 31, 35, 41, 55, 59, 63, 70, 72, 74, 75, 79,
                83, 87, 91, 95, 97, 103, 107, 110, 112, 114, 116, 120, 122, 124, 128, 132, 133, 135,
                136, 138, 140, 144, 152, 156, 164, 168, 176, 180, 181, 182, 192, 194, 196, 221, 226,
                230, 234, 242, 254 })
                placeholders.Add(new Color(145, g, 22));
            placeholders.Add(new Color(146, 4, 22));
            placeholders.Add(new Color(146, 44, 22));
            placeholders.Add(new Color(8, 127, 69));
            placeholders.Add(new Color(146, 6, 24));
            // Each listed colour is built from its own pixels. A colour with no pixel in layer 0
            // gets a zero-length tile array, for which AssignResources records no ore. If an
            // earlier loader already registered one of these colours, addModule keeps that module,
            // and only this new module's resources are computed.
            foreach (Color placeholder in placeholders)
            {
                col = placeholder;
                fakeCol = col;
                mod = buildMod(fakeCol, modsData);
                Module module = new Module(mod);
                // Takes consoleAccess's cost, so changing the console's price changes every module
                // in this list as well.
                module.cost = consoleAccess.cost;
                module.tileSheet = sheet;
                module.toolTip = "Tier-1 placeholder module\nA blank stand-in for a module of the tier-1 set.";

                toolTip = new ToolTip();
                toolTip.tip = "Tier-1 placeholder module";
                toolTip.description = "A blank stand-in for a module of the tier-1 set.";
                toolTip.cost = "" + module.cost;
                module.tip = toolTip;

                addModule(col, fakeCol, module, 0);
            }
        }
        /// <summary>
        /// Reads the layers TilesMap0 to TilesMap4, each with the suffix, from the Content folder
        /// into arrays indexed by layer, row and column. Layer 0 marks which pixels belong to which
        /// module and layer 1 places each tile's art. Layers 2 to 4 carry per-tile flags in their
        /// R, G and B channels, as buildMod reads them.
        /// </summary>
        private static Color[][][] getModData(string append)
        {
            Color[][][] append1 = new Color[5][][];
            int width;
            int height;
            // pngRead returns the pixels row by row in one flat array, so index walks it in step:
            // row y starts at y × width. Each layer keeps its own width and height.
            Color[] pngRead = SCREEN_MANAGER.pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", "TilesMap0" + append + ".png"), out width, out height);
            append1[0] = new Color[height][];
            int index = 0;
            for (int y = 0; y < height; ++y)
            {
                append1[0][y] = new Color[width];
                for (int x = 0; x < width; ++x)
                {
                    append1[0][y][x] = pngRead[index];
                    ++index;
                }
            }
            pngRead = SCREEN_MANAGER.pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", "TilesMap1" + append + ".png"), out width, out height);
            append1[1] = new Color[height][];
            index = 0;
            for (int y = 0; y < height; ++y)
            {
                append1[1][y] = new Color[width];
                for (int x = 0; x < width; ++x)
                {
                    append1[1][y][x] = pngRead[index];
                    ++index;
                }
            }
            pngRead = SCREEN_MANAGER.pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", "TilesMap2" + append + ".png"), out width, out height);
            append1[2] = new Color[height][];
            index = 0;
            for (int y = 0; y < height; ++y)
            {
                append1[2][y] = new Color[width];
                for (int x = 0; x < width; ++x)
                {
                    append1[2][y][x] = pngRead[index];
                    ++index;
                }
            }
            pngRead = SCREEN_MANAGER.pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", "TilesMap3" + append + ".png"), out width, out height);
            append1[3] = new Color[height][];
            index = 0;
            for (int y = 0; y < height; ++y)
            {
                append1[3][y] = new Color[width];
                for (int x = 0; x < width; ++x)
                {
                    append1[3][y][x] = pngRead[index];
                    ++index;
                }
            }
            pngRead = SCREEN_MANAGER.pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", "TilesMap4" + append + ".png"), out width, out height);
            append1[4] = new Color[height][];
            index = 0;
            for (int y = 0; y < height; ++y)
            {
                append1[4][y] = new Color[width];
                for (int x = 0; x < width; ++x)
                {
                    append1[4][y][x] = pngRead[index];
                    ++index;
                }
            }
            return append1;
        }
        /// <summary>
        /// Only blacklisted colours are protected from deletion; any other colour returns true,
        /// registered or not.
        /// </summary>
        public static bool canDeleteModule(Color color)
        {
            if (unlockableModsBlacklist.Contains(color))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deprecated and blacklisted colours can't be unlocked; any other colour can, even one
        /// with no module. Both lists compare whole colours, alpha included.
        /// </summary>
        public static bool canUnlockModule(Color color)
        {
            if (oldMods.Contains(color))
            {
                return false;
            }
            if (unlockableModsBlacklist.Contains(color))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lists every registered colour as an opaque Color and skips deprecated ones unless
        /// debugDesign is on. init uses the result as the set of colours already taken.
        /// </summary>
        public static List<Color> allMods()
        {
            List<Color> allmods = new List<Color>();
            foreach (byte r in modules.Keys)
            {
                foreach (byte g in modules[r].Keys)
                {
                    foreach (byte b in modules[r][g].Keys)
                    {
                        Color potentialNewMod = new Color(r,g,b);
                        // The rebuilt colour has alpha 255, so it matches a deprecated entry only
                        // if deprecate was given an opaque colour, as the loaders here do.
                        if (!oldMods.Contains(potentialNewMod) || CONFIG.debugDesign)
                        {
                            allmods.Add(potentialNewMod);
                        }
                    }
                }
            }
            return allmods;
        }
        /// <summary>
        /// Same walk as allMods without the deprecation filter, so deprecated station modules are
        /// included.
        /// </summary>
        public static List<Color> allAllMods()
        {
            List<Color> allmods = new List<Color>();
            foreach (byte r in modules.Keys)
            {
                foreach (byte g in modules[r].Keys)
                {
                    foreach (byte b in modules[r][g].Keys)
                    {
                        Color potentialNewMod = new Color(r,g,b);
                        allmods.Add(potentialNewMod);
                    }
                }
            }
            return allmods;
        }
        /// <summary>
        /// Adds up what scrapping a design returns. For each pixel with alpha above 20 that names a
        /// registered module, it adds that module's whole stored ore amounts times scrapRatio. Sums
        /// stay in floats and are rounded once per ore at the end, so two one-tile tech-1 pixels
        /// give 0.65 + 0.65 = 1.3, which rounds to 1 iron rather than 1 + 1 = 2.
        /// </summary>
        public static Dictionary<InventoryItemType, int> scrapValue(Color[] botd)
        {
            Dictionary<InventoryItemType, float> totalResources = new Dictionary<InventoryItemType, float>();
            Dictionary<InventoryItemType, int> toRet = new Dictionary<InventoryItemType, int>();
            foreach (var pixel in botd)
            {
                // Pixels with alpha of 20 or less are skipped; designCost makes no such check.
                if(pixel.A > 20)
                {
                    // getModule matches the exact colour, so a rotated variant counts through its
                    // own registered module and the resources AssignResources gave it.
                    Module pixelModuleType = getModule(pixel);
                    if (pixelModuleType != null)
                    {
                        Dictionary<InventoryItemType, float> resourcesForModule = GetResources(pixelModuleType);
                        foreach(InventoryItemType res in resourcesForModule.Keys)
                        {
                            if (totalResources.ContainsKey(res))
                            {
                                totalResources[res] += resourcesForModule[res]*scrapRatio;
                            }
                            else
                            {
                                totalResources.Add(res, resourcesForModule[res]*scrapRatio);
                            }
                        }
                    }
                }
            }
            foreach (KeyValuePair<InventoryItemType, float> entry in totalResources)
            {
                // Math.Round rounds halves to the even integer, so a total of 6.5 becomes 6 and
                // 7.5 becomes 8.
                toRet.Add(entry.Key, (int)Math.Round(entry.Value));
            }
            return toRet;
        }
        /// <summary>
        /// The same sum as scrapValue at full price, over every pixel whatever its alpha. Ore types
        /// that no pixel uses are absent, and an empty design gives an empty dictionary.
        /// </summary>
        public static Dictionary<InventoryItemType, int> designCost(Color[] botd)
        {
            Dictionary<InventoryItemType, float> totalResources = new Dictionary<InventoryItemType, float>();
            Dictionary<InventoryItemType, int> toRet = new Dictionary<InventoryItemType, int>();
            foreach (var pixel in botd)
            {
                Module pixelModuleType = getModule(pixel);
                if (pixelModuleType != null)
                {
                    Dictionary<InventoryItemType, float> resourcesForModule = GetResources(pixelModuleType);
                    foreach (InventoryItemType res in resourcesForModule.Keys)
                    {
                        if (totalResources.ContainsKey(res))
                        {
                            totalResources[res] += resourcesForModule[res];
                        }
                        else
                        {
                            totalResources.Add(res, resourcesForModule[res]);
                        }
                    }
                }
            }
            foreach (KeyValuePair<InventoryItemType, float> entry in totalResources)
            {
                toRet.Add(entry.Key, (int)Math.Round(entry.Value));
            }
            return toRet;
        }
        /// <summary>
        /// Unrounded design cost that looks up each pixel by its base rotation colour, so a rotated
        /// variant is priced as its base module.
        /// </summary>
        public static Dictionary<InventoryItemType, float> designFloatCost(Color[] botd)
        {
            Dictionary<InventoryItemType, float> totalResources = new Dictionary<InventoryItemType, float>();
            foreach (var pixel in botd)
            {
                // Empty and grey tiles return null here and add nothing.
                Module pixelModuleType = getBaseRotationModule(pixel);
                if (pixelModuleType != null)
                {
                    Dictionary<InventoryItemType, float> resourcesForModule = GetResources(pixelModuleType);
                    foreach (InventoryItemType res in resourcesForModule.Keys)
                    {
                        if (totalResources.ContainsKey(res))
                        {
                            totalResources[res] += resourcesForModule[res];
                        }
                        else
                        {
                            totalResources.Add(res, resourcesForModule[res]);
                        }
                    }
                }
            }
            // Returned without rounding, so a fractional share such as 0.2 rhodium per tile
            // survives; designCost rounds instead.
            return totalResources;
        }
        private static void deprecate(Color c)
        {
            // Keeps the alpha along with RGB. allMods and canUnlockModule compare whole colours,
            // so only an opaque entry hides an opaque lookup.
            oldMods.Add(new Color(c.R,c.G,c.B,c.A));
        }
        /// <summary>
        /// Fixed colours of special tiles. The is… tests below check the same RGB values and ignore
        /// alpha.
        /// </summary>
        public static Color getGreyTileColor()
        {
            return new Color(100, 100, 100);
        }
        public static Color getEmptyTileColor()
        {
            return new Color(35, 100, 69);
        }
        public static Color getShieldTileColor()
        {
            return new Color(10, 116, 255);
        }
        public static Color getT1ArmorTileColor()
        {
            return new Color(51, 51, 51);
        }
        public static Color getT2ArmorTileColor()
        {
            return new Color(52, 52, 52);
        }
        /// <summary>
        /// The lowest green of the band that isSimpleT1ConduitTileColor accepts (4 to 14). The T3
        /// colour below is likewise the lowest of its band (0 to 10, with blue 25).
        /// </summary>
        public static Color getSimpleT1ConduitTileColor()
        {
            return new Color(144, 4, 22);
        }
        public static Color getSimpleT3ConduitTileColor()
        {
            return new Color(145, 0, 25);
        }
        public static bool isGreyTileColor(ref Color color)
        {
            return color.R == 100 && color.G == 100 && color.B == 100;
        }
        public static bool isEmptyTileColor(ref Color color)
        {
            return color.R == 35 && color.G == 100 && color.B == 69;
        }
        /// <summary>
        /// Overload for values that can't be passed by ref, such as properties; the parameter is a
        /// local copy that is forwarded by ref.
        /// </summary>
        public static bool isShieldTileColor(Color color)
        {
            return isShieldTileColor(ref color);
        }
        public static bool isShieldTileColor(ref Color color)
        {
            return color.R == 10 && color.G == 116 && color.B == 255;
        }
        public static bool isAnyArmorTileColor(ref Color color)
        {
            return isT1ArmorTileColor(ref color) || isT2ArmorTileColor(ref color);
        }
        public static bool isT1ArmorTileColor(ref Color color)
        {
            return color.R == 51 && color.G == 51 && color.B == 51;
        }
        public static bool isT2ArmorTileColor(ref Color color)
        {
            return color.R == 52 && color.G == 52 && color.B == 52;
        }
        public static bool isSimpleT1ConduitTileColor(ref Color color)
        {
            // Simple conduits span a band of greens rather than one colour: (144, 9, 22) passes,
            // and (144, 15, 22) doesn't.
            return color.R == 144 && color.B == 22 && color.G >=4 && color.G<=14;
        }
        public static bool isSimpleT3ConduitTileColor(ref Color color)
        {
            return color.R == 145 && color.B == 25 && color.G >= 0 && color.G <= 10;
        }
        public static bool isSimpleConduitTileColor(ref Color color)
        {
            return isSimpleT1ConduitTileColor(ref color) || isSimpleT3ConduitTileColor(ref color);
        }
        /// <summary>
        /// Sets only R, G and B; alpha keeps whatever value it had.
        /// </summary>
        public static void setEmptyTileColor(ref Color color)
        {
            color.R = 35;
            color.G = 100;
            color.B = 69;
        }
        /// <summary>
        /// Looks up the three nested levels by R, G and B, ignoring alpha, and returns null as soon
        /// as any level lacks the key instead of throwing.
        /// </summary>
        public static Module getModule(Color index)
        {
            byte r = index.R;
            byte g = index.G;
            byte b = index.B;
            if ((modules.ContainsKey(r) && modules[r].ContainsKey(g) && modules[r][g].ContainsKey(b)))
            {
                return modules[r][g][b];
            }
            return null;
        }
        /// <summary>
        /// Maps a rotated colour to its base module. color is a copy, so the reassignment below
        /// doesn't reach the caller.
        /// </summary>
        public static Module getBaseRotationModule(Color color)
        {
            // Empty and grey tiles never count as modules here, even if such a colour were
            // registered.
            if (isEmptyTileColor(ref color)) return null;
            if (isGreyTileColor(ref color)) return null;
            color = getBaseRotationColor(color);
            return getModule(color);
        }
        /// <summary>
        /// Scans every rotation group for the colour and returns that group's slot-0 base. A base
        /// colour, or one in no group, comes back unchanged.
        /// </summary>
        public static Color getBaseRotationColor(Color color)
        {
            // Group arrays have 8 slots, and unset ones hold the default Color, which equals
            // Transparent. Without this check a transparent pixel would match the first group with
            // an empty slot and return that group's base.
            if(color == Color.Transparent)
            {
                return Color.Transparent;
            }
            foreach(Color c in rotationGroups.Keys)
            {
                foreach(Color c1 in rotationGroups[c])
                {
                    if(color == c1)
                    {
                        return c;
                    }
                }
            }
            return color;
        }
        /// <summary>
        /// Builds a module's tiles from every pixel of modIndex in layer 0. The first match in
        /// row-major order (topmost row, then leftmost) becomes tile 0 at (0, 0), and each tile's X
        /// and Y are its pixel offset from it times 16; pixels (5,3), (6,3) and (5,4) give (0,0),
        /// (16,0) and (0,16). Flags come from the same pixel in layers 2 to 4, and U and V end up
        /// as art coordinates from layer 1. A colour absent from layer 0 yields an empty array.
        /// </summary>
        public static ModTile[] buildMod(Color modIndex, Color[][][] modsData)
        {
            uint i = 0;
            bool startingPointFound = false;
            int modStartingPoint = 0;
            int modStartingPointV = 0;
            for (int V = 0; V < modsData[0].Length; ++V)
            {
                for (int U = 0; U < modsData[0][V].Length; ++U)
                {
                    // == on Color also compares alpha, so a layer pixel with another alpha is not
                    // part of the module.
                    if (modsData[0][V][U] == modIndex)
                    {
                        if(!startingPointFound)
                        {
                            modStartingPoint = U;
                            modStartingPointV = V;
                            startingPointFound = true;
                        }
                        ++i;
                    }
                }
            }
            // Sized by the first pass's count. The second pass starts at the first matching row,
            // so it fills the array exactly.
            ModTile[] mod = new ModTile[i];
            i = 0;
            for (int V = modStartingPointV; V < modsData[0].Length; ++V)
            {
                for (int U = 0; U < modsData[0][V].Length; ++U)
                {
                    if (modsData[0][V][U] == modIndex)
                    {
                        mod[i] = new ModTile();
                        mod[i].X = ((U - modStartingPoint) * t25CostPerTile);
                        mod[i].Y = ((V - modStartingPointV) * t25CostPerTile);
                        // For now U and V hold the map position, only so that the flag loops below
                        // can read layers 2 to 4 at the same pixel; they are overwritten with art
                        // coordinates at the end.
                        mod[i].U = U;
                        mod[i].V = V;
                        ++i;
                    }
                }
            }
            foreach (ModTile tile in mod)
            {
                // Layer 2: R sets inside, G sets preferOutside and B sets blocking; any non-zero
                // channel value counts as true.
                tile.inside = modsData[2][tile.V][tile.U].R > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.preferOutside = modsData[2][tile.V][tile.U].G > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.blocking = modsData[2][tile.V][tile.U].B > 0;
            }
            foreach (ModTile tile in mod)
            {
                // Layer 3 holds R airBlocking, G connectUp and B connectDown; layer 4 then holds R
                // connectLeft, G connectRight and B repairable.
                tile.airBlocking = modsData[3][tile.V][tile.U].R > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.connectUp = modsData[3][tile.V][tile.U].G > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.connectDown = modsData[3][tile.V][tile.U].B > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.connectLeft = modsData[4][tile.V][tile.U].R > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.connectRight = modsData[4][tile.V][tile.U].G > 0;
            }
            foreach (ModTile tile in mod)
            {
                tile.repairable = modsData[4][tile.V][tile.U].B > 0;
            }
            // Pairs the n-th occurrence of modIndex in layer 1, in row-major order, with the n-th
            // tile, and stores that position times 16 as the tile's art source. Layer 1 is
            // expected to hold the colour as many times as layer 0, since the inner loops don't
            // stop at mod.Length.
            i = 0;
            while(i<mod.Length)
            {
                for (int V = 0; V < modsData[1].Length; ++V)
                {
                    for (int U = 0; U < modsData[1][V].Length; ++U)
                    {
                        if (modsData[1][V][U] == modIndex)
                        {
                            mod[i].U = (U * t25CostPerTile);
                            mod[i].V = (V * t25CostPerTile);
                            ++i;
                        }
                    }
                }
            }
            return mod;
        }
        /// <summary>
        /// Labels each registered tooltip by techLevel: 1 is Tier 1, 2 is Tier 2, 3 is Tier 2.5 and
        /// 4 is Tier 3, and other levels get no label. Every tooltip's cost is then rewritten
        /// through formatCreditString. Variants that borrowed a base module's tooltip share that
        /// object, so it is set more than once to the same values.
        /// </summary>
        public static void setTipTiers()
        {
            foreach (byte r in modules.Keys)
            {
                foreach (byte g in modules[r].Keys)
                {
                    foreach (Module b in modules[r][g].Values)
                    {
                        if (b.tip != null)
                        {
                            switch (b.techLevel)
                            {
                                case 1:
                                    b.tip.botRightText = "Tier 1";
                                    b.tip.tierIcontype = TierIcon.tier1;
                                    break;
                                case 2:
                                    b.tip.botRightText = "Tier 2";
                                    b.tip.tierIcontype = TierIcon.tier2;
                                    break;
                                case 3:
                                    b.tip.botRightText = "Tier 2.5";
                                    b.tip.tierIcontype = TierIcon.tier25;
                                    break;
                                case 4:
                                    b.tip.botRightText = "Tier 3";
                                    b.tip.tierIcontype = TierIcon.tier3;
                                    break;
                            }
                            b.tip.cost = SCREEN_MANAGER.formatCreditString(b.cost);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores mod under R, G and B, creating the inner dictionaries as needed. A colour already
        /// present keeps its first module and the new one stays out of the registry, though
        /// AssignResources still runs for it.
        /// </summary>
        public static void addModule(Color index, Module mod)
        {
            byte r = index.R;
            byte g = index.G;
            byte b = index.B;
            if (!modules.ContainsKey(r))
            {
                modules.Add(r, new Dictionary<byte, Dictionary<byte, Module>>());
                modules[r].Add(g, new Dictionary<byte, Module>());
                modules[r][g].Add(b, mod);
            }
            else if (!modules[r].ContainsKey(g))
            {
                modules[r].Add(g, new Dictionary<byte, Module>());
                modules[r][g].Add(b, mod);
            }
            else if (!modules[r][g].ContainsKey(b))
            {
                modules[r][g].Add(b, mod);
            }
            // AssignResources adds mod to moduleResources with Dictionary.Add, so registering the
            // same Module object twice throws.
            AssignResources(mod);
        }
        /// <summary>
        /// Returns the registry's own dictionary, not a copy, so editing the result changes the
        /// module's recorded cost. Null or unregistered modules get a fresh empty dictionary.
        /// </summary>
        public static Dictionary<InventoryItemType, float> GetResources(Module mod)
        {
            if(mod!=null&&moduleResources.ContainsKey(mod))
            {
                return moduleResources[mod];
            }
            else
            {
                return new Dictionary<InventoryItemType, float>();
            }
        }
        /// <summary>
        /// Works out a module's ore cost per tile from techLevel, stores it in moduleResources and
        /// lists it on the tooltip. Tech 1 charges iron and gold ore, tech 2 titanium and rhodium,
        /// and tech 3 titanium, rhodium and mitraxit; any other tech level gets no ore, only extra
        /// resources. moduleExtraResources must already hold a module's extras when addModule runs,
        /// because they are read here at registration.
        /// </summary>
        public static void AssignResources(Module mod)
        {
            Dictionary<InventoryItemType, float> res = new Dictionary<InventoryItemType, float>();

            float tilesCount = mod.tiles.Count();
            float tier1Cost = 1.0f;
            float tier2Cost = 0.0f;
            float tier25Cost = 0.0f;

            // Per-tile multipliers: by default 1 of the first ore and none of the second. Drone
            // launchers at tech 1 or 2 take 0.6 and 0.4, and tech 3 takes 1, 0.2 and 0.05.
            switch (mod.techLevel)
            {
                case 1:
                    tier1Cost = 1;
                    tier2Cost = 0;
                    switch (mod.type)
                    {
                        case ModuleType.conduit:
                        case ModuleType.thruster:
                        case ModuleType.Turret_Track:
                        case ModuleType.Engine:
                            tier1Cost = 1;
                            tier2Cost = 0;
                            break;
                        case ModuleType.drone_launcher:
                            tier1Cost = heatDissipationRateT3;
                            tier2Cost = heatDissipationRateT2;
                            break;
                    }
                    break;
                case 2:
                    tier1Cost = 1;
                    tier2Cost = 0;
                    switch (mod.type)
                    {
                        case ModuleType.conduit:
                        case ModuleType.thruster:
                        case ModuleType.Turret_Track:
                        case ModuleType.Engine:
                            tier1Cost = 1;
                            tier2Cost = 0;
                            break;
                        case ModuleType.drone_launcher:
                            tier1Cost = heatDissipationRateT3;
                            tier2Cost = heatDissipationRateT2;
                            break;
                    }
                    break;
                // For example, a 20-tile tech-3 module costs 20 titanium, 4 rhodium and 1 mitraxit
                // ore.
                case 3:
                    tier1Cost = 1;
                    tier2Cost = 0.2f;
                    tier25Cost = 0.05f;
                    break;
            }
            float actTotal;
            switch (mod.techLevel)
            {
                case 1:
                    actTotal = tilesCount * tier1Cost;
                    // Zero totals are left out, so a module with no tiles gets no ore entries at
                    // all.
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.iron_ore, actTotal);
                    }
                    actTotal = tilesCount * tier2Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.gold_ore, actTotal);
                    }
                    break;
                case 2:
                    actTotal = tilesCount * tier1Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.titanium_ore, actTotal);
                    }
                    actTotal = tilesCount * tier2Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.rhodium_ore, actTotal);
                    }
                    break;
                case 3:
                    actTotal = tilesCount * tier1Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.titanium_ore, actTotal);
                    }
                    actTotal = tilesCount * tier2Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.rhodium_ore, actTotal);
                    }
                    actTotal = tilesCount * tier25Cost;
                    if (actTotal != 0)
                    {
                        res.Add(InventoryItemType.mitraxit_ore, actTotal);
                    }
                    break;
            }

            if (moduleExtraResources.ContainsKey(mod))
            {
                foreach (var keyval in moduleExtraResources[mod])
                {
                    // Add throws if an extra resource repeats an item type already added by the
                    // ore step, so extras must use other types.
                    res.Add(keyval.Key, keyval.Value);
                }
            }

            // The tooltip receives the list only when it is non-empty.
            if (mod.tip!=null&&res.Count>0)
            {
                mod.tip.addResources(res);
            }
            moduleResources.Add(mod, res);
        }
        /// <summary>
        /// Registers one orientation of a module. It rotates the tiles by rotation (0 to 7), stores
        /// the module under index, and records index in defaultRotation's group at slot rotation.
        /// The base should be registered first, because a variant with no tooltip borrows the base
        /// module's tooltip only if that module already exists.
        /// </summary>
        public static void addModule(Color index, Color defaultRotation, Module mod, byte rotation = 0)
        {
            // Rotation happens before storing, so the registry and AssignResources see the rotated
            // layout; the tile count, and with it the cost, stays the same.
            rotateMod(ref mod, rotation);
            addModule(index, mod);
            if (!rotationGroups.ContainsKey(defaultRotation))
            {
                // The group is created even if defaultRotation has no module yet. Slot 0 is the
                // base, and the other seven hold Transparent until variants fill them.
                rotationGroups[defaultRotation] = new Color[8];
                rotationGroups[defaultRotation][0] = defaultRotation;
            }
            // At rotation 0 the group isn't touched further, so a colour other than the default
            // registered at rotation 0 never joins it.
            if (rotation != 0)
            {
                rotationGroups[defaultRotation][rotation] = index;
            }
            if(mod.tip == null)
            {
                Module m = getModule(defaultRotation);
                if (m != null)
                {
                    mod.tip =  m.tip;
                }
            }
        }
        /// <summary>
        /// Stores mirrorIndex as the horizontally mirrored partner of index within index's rotation
        /// group. The slot pairs follow rotateMod's codes: 4 mirrors X, 2 then a mirror of X equals
        /// 5, 1 then 4 is 6, and 3 then 4 equals 7. So 0 pairs with 4, 2 with 5, 1 with 6 and 3
        /// with 7, and only the partner slot is written. Does nothing if index has no group or
        /// isn't found in it.
        /// </summary>
        public static void setMirrorColor(Color index, Color mirrorIndex)
        {
            Color baseCol = getBaseRotationColor(index);
            if(rotationGroups.ContainsKey(baseCol))
            {
                int i = -1;
                Color[] get = rotationGroups[baseCol];
                for(int v=0;v< get.Length;v++)
                {
                    if(get[v] == index)
                    {
                        i = v;
                        break;
                    }
                }
                if(i==-1)
                {
                    return;
                }
                switch(i)
                {
                    case 0:
                        get[4] = mirrorIndex;
                        break;
                    case 1:
                        get[6] = mirrorIndex;
                        break;
                    case 2:
                        get[5] = mirrorIndex;
                        break;
                    case 3:
                        get[7] = mirrorIndex;
                        break;
                    case 4:
                        get[0] = mirrorIndex;
                        break;
                    case 5:
                        get[2] = mirrorIndex;
                        break;
                    case 6:
                        get[1] = mirrorIndex;
                        break;
                    case 7:
                        get[3] = mirrorIndex;
                        break;
                }
            }
        }
        /// <summary>
        /// Rotates or mirrors a module's tile offsets in place and moves its connection flags to
        /// match. Code 1 turns (x, y) into (−y, x), a clockwise quarter turn with Y growing
        /// downward; 2 is a half turn and 3 a counterclockwise quarter turn. Code 4 mirrors X, 5
        /// mirrors Y, and 6 and 7 are 1 followed by 4 or by 5. Only X, Y and the four connect flags
        /// change; art coordinates and the other flags stay as they were.
        /// </summary>
        public static void rotateMod(ref Module mod, byte rotation)
        {
            mod.rotation = rotation;
            // Multi-tile modules have their tiles moved. A single tile, or none, sits at (0, 0),
            // so only its flags change.
            if (mod.tiles.Length > 1)
            {
                // After the loop, X holds the largest tile X and bigX the smallest, Y the largest
                // Y and bigY the smallest; the anchor searches below use these bounds.
                int anchor = 0;
                int X = mod.tiles[0].X;
                int bigX = mod.tiles[0].X;
                int Y = mod.tiles[0].Y;
                int bigY = mod.tiles[0].Y;
                foreach (ModTile tile in mod.tiles)
                {
                    if (tile.X > X)
                    {
                        X = tile.X;
                    }
                    if (tile.Y > Y)
                    {
                        Y = tile.Y;
                    }
                    if (tile.X < bigX)
                    {
                        bigX = tile.X;
                    }
                    if (tile.Y < bigY)
                    {
                        bigY = tile.Y;
                    }
                }
                // Each case picks as anchor the tile that lands leftmost in the top row after the
                // transform, shifts all tiles so the anchor is at (0, 0), then transforms. With
                // the swap at the end, this keeps buildMod's rule that tiles[0] sits at (0, 0) as
                // the first tile in row-major order. A code outside 1 to 7 leaves the tiles as
                // they are.
                switch (rotation)
                {
                    case 1:
                        // The anchor is the lowest tile of the leftmost column, which a clockwise
                        // quarter turn makes top-left. An L of (0,0), (16,0) and (0,16) anchors on
                        // (0,16) and becomes (16,0), (16,16) and (0,0).
                        bool firstFound = true;
                        for (int i = 0; i < mod.tiles.Length; i++)
                        {
                            if (mod.tiles[i].X == bigX)
                            {
                                if (firstFound || mod.tiles[i].Y > mod.tiles[anchor].Y)
                                {
                                    anchor = i;
                                    firstFound = false;
                                }
                            }
                        }
                        int actanchorX = mod.tiles[anchor].X;
                        int actanchorY = mod.tiles[anchor].Y;
                        foreach (ModTile tile in mod.tiles)
                        {
                            tile.X -= actanchorX;
                            tile.Y -= actanchorY;
                            int iB = tile.Y;
                            tile.Y = tile.X;
                            tile.X = -1 * iB;
                            // A tile's right side now faces down, up faces right, left faces up
                            // and down faces left, so each flag moves one side clockwise.
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectRight;
                            tile.connectRight = tile.connectUp;
                            tile.connectUp = tile.connectLeft;
                            tile.connectLeft = b;
                        }
                        break;
                    // The anchor is the rightmost tile of the bottom row, which a half turn makes
                    // top-left; opposite flags swap.
                    case 2:
                        firstFound = true;
                        for (int i = 0; i < mod.tiles.Length; i++)
                        {
                            if (mod.tiles[i].Y == Y)
                            {
                                if (firstFound || mod.tiles[i].X > mod.tiles[anchor].X)
                                {
                                    anchor = i;
                                    firstFound = false;
                                }
                            }
                        }
                        actanchorX = mod.tiles[anchor].X;
                        actanchorY = mod.tiles[anchor].Y;
                        foreach (ModTile tile in mod.tiles)
                        {
                            tile.X -= actanchorX;
                            tile.Y -= actanchorY;
                            tile.X = -1 * tile.X;
                            tile.Y = -1 * tile.Y;
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectUp;
                            tile.connectUp = b;
                            b = tile.connectLeft;
                            tile.connectLeft = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    // The anchor is the topmost tile of the rightmost column, which a
                    // counterclockwise quarter turn makes top-left; each flag moves one side
                    // counterclockwise.
                    case 3:
                        firstFound = true;
                        for (int i = 0; i < mod.tiles.Length; i++)
                        {
                            if (mod.tiles[i].X == X)
                            {
                                if (firstFound || mod.tiles[i].Y < mod.tiles[anchor].Y)
                                {
                                    anchor = i;
                                    firstFound = false;
                                }
                            }
                        }
                        actanchorX = mod.tiles[anchor].X;
                        actanchorY = mod.tiles[anchor].Y;
                        foreach (ModTile tile in mod.tiles)
                        {
                            tile.X -= actanchorX;
                            tile.Y -= actanchorY;
                            int iB = tile.Y;
                            tile.Y = -1 * tile.X;
                            tile.X = iB;
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectLeft;
                            tile.connectLeft = tile.connectUp;
                            tile.connectUp = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    // The anchor is the rightmost tile of the top row, which becomes top-left
                    // after mirroring X; only the left and right flags swap.
                    case 4:
                        firstFound = true;
                        for (int i = 0; i < mod.tiles.Length; i++)
                        {
                            if (mod.tiles[i].Y == bigY)
                            {
                                if (firstFound || mod.tiles[i].X > mod.tiles[anchor].X)
                                {
                                    anchor = i;
                                    firstFound = false;
                                }
                            }
                        }
                        actanchorX = mod.tiles[anchor].X;
                        actanchorY = mod.tiles[anchor].Y;
                        foreach (ModTile tile in mod.tiles)
                        {
                            tile.X -= actanchorX;
                            tile.Y -= actanchorY;
                            tile.X = -1 * tile.X;
                            bool b = tile.connectLeft;
                            tile.connectLeft = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    // The anchor is the leftmost tile of the bottom row, which becomes top-left
                    // after mirroring Y; only the up and down flags swap.
                    case 5:
                        firstFound = true;
                        for (int i = 0; i < mod.tiles.Length; i++)
                        {
                            if (mod.tiles[i].Y == Y)
                            {
                                if (firstFound || mod.tiles[i].X < mod.tiles[anchor].X)
                                {
                                    anchor = i;
                                    firstFound = false;
                                }
                            }
                        }
                        actanchorX = mod.tiles[anchor].X;
                        actanchorY = mod.tiles[anchor].Y;
                        foreach (ModTile tile in mod.tiles)
                        {
                            tile.X -= actanchorX;
                            tile.Y -= actanchorY;
                            tile.Y = -1 * tile.Y;
                            bool b = tile.connectUp;
                            tile.connectUp = tile.connectDown;
                            tile.connectDown = b;
                        }
                        break;
                    // Built from two calls, each of which re-anchors and moves its own anchor to
                    // index 0. anchor stays 0 here, so the swap below does nothing, and rotation
                    // is set last because the inner calls overwrite it.
                    case 6:
                        rotateMod(ref mod, 1);
                        rotateMod(ref mod, 4);
                        mod.rotation = rotation;
                        break;
                    case 7:
                        rotateMod(ref mod, 1);
                        rotateMod(ref mod, 5);
                        mod.rotation = rotation;
                        break;
                }
                // Moves the anchor, which is now at (0, 0), to index 0.
                ModTile anchorFirst = mod.tiles[anchor];
                mod.tiles[anchor] = mod.tiles[0];
                mod.tiles[0] = anchorFirst;
            }
            else
            {
                // Same flag moves as the multi-tile cases; rotation 0 or an unknown code leaves
                // the flags unchanged.
                switch (rotation)
                {
                    case 1:
                        foreach (ModTile tile in mod.tiles)
                        {
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectRight;
                            tile.connectRight = tile.connectUp;
                            tile.connectUp = tile.connectLeft;
                            tile.connectLeft = b;
                        }
                        break;
                    case 2:
                        foreach (ModTile tile in mod.tiles)
                        {
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectUp;
                            tile.connectUp = b;
                            b = tile.connectLeft;
                            tile.connectLeft = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    case 3:
                        foreach (ModTile tile in mod.tiles)
                        {
                            bool b = tile.connectDown;
                            tile.connectDown = tile.connectLeft;
                            tile.connectLeft = tile.connectUp;
                            tile.connectUp = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    case 4:
                        foreach (ModTile tile in mod.tiles)
                        {
                            bool b = tile.connectLeft;
                            tile.connectLeft = tile.connectRight;
                            tile.connectRight = b;
                        }
                        break;
                    case 5:
                        foreach (ModTile tile in mod.tiles)
                        {
                            bool b = tile.connectUp;
                            tile.connectUp = tile.connectDown;
                            tile.connectDown = b;
                        }
                        break;
                    case 6:
                        rotateMod(ref mod, 1);
                        rotateMod(ref mod, 4);
                        mod.rotation = rotation;
                        break;
                    case 7:
                        rotateMod(ref mod, 1);
                        rotateMod(ref mod, 5);
                        mod.rotation = rotation;
                        break;

                }
            }
        }
        /// <summary>
        /// Grid position times 16: with artx at 0, getx(3) is 48.
        /// </summary>
        public static int getx(int offset)
        {
            return (artx + offset) * t25CostPerTile;
        }
        /// <summary>
        /// Same for Y using arty: gety(-1) is −16.
        /// </summary>
        public static int gety(int offset)
        {
            return (arty + offset) * t25CostPerTile;
        }
    }
}
