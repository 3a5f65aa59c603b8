/*
 * Builds in-memory tables of ore data and of ore-node images, then creates ore rocks from them.
 * init fills colour-keyed tables of yield, threshold, name and rarity, loads the PNG layers for
 * each named node through loadNodeContents, and lists the names in allOre and orangeOre while
 * mapping each OreNodeType to one of them. The three factory methods pick a name, either at random
 * or by OreNodeType, copy its cached layers into new arrays, and hand them with the stored size to
 * a new OreRock. init must run once before any factory call, because every lookup indexes these
 * static tables directly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public static partial class ORE_BAG
    {
        /// <summary>
        /// Per-ore yield keyed by the ore's marker colour. Keys differ only in the green channel,
        /// 200 to 207, so Color equality on all four channels keeps them apart. Values run from
        /// -0.15 to 0.4 as set in init.
        /// </summary>
        public static Dictionary<Color, float> oreYeild = new Dictionary<Color, float>();

        /// <summary>
        /// Per-ore threshold keyed by the same marker colours as oreYeild. init sets values from 0
        /// up to 1.5, and they never decrease as the green channel rises.
        /// </summary>
        public static Dictionary<Color, float> oreThreshold = new Dictionary<Color, float>();

        /// <summary>
        /// Display name for each marker colour. Two colours can carry the same name, because the
        /// key is the colour and not the name.
        /// </summary>
        public static Dictionary<Color, string> oreName = new Dictionary<Color, string>();

        /// <summary>
        /// Rarity for each marker colour, stored as plain casts of 0, 1 and 2 into the Rarity enum.
        /// </summary>
        public static Dictionary<Color, Rarity> oreRarity = new Dictionary<Color, Rarity>();

        /// <summary>
        /// Maps each OreNodeType to the node name used as the key into the layer and size tables.
        /// It is filled with Add, so a second init call throws on the first repeated key.
        /// </summary>
        public static Dictionary<OreNodeType, string> oreNodeType = new Dictionary<OreNodeType, string>();

        /// <summary>
        /// Top-layer pixels for each node name. Every call to loadNodeContents writes this entry,
        /// so every registered name has one.
        /// </summary>
        public static Dictionary<string, Color[]> topLayers = new Dictionary<string, Color[]>();

        /// <summary>
        /// Bottom-layer pixels for each node name. Like topLayers, every loaded node has an entry
        /// here.
        /// </summary>
        public static Dictionary<string, Color[]> botLayers = new Dictionary<string, Color[]>();

        /// <summary>
        /// Spec-layer pixels for a node name. An entry exists only when a spec image name was
        /// passed, so readers must check ContainsKey or be sure the node has one.
        /// </summary>
        public static Dictionary<string, Color[]> specLayers = new Dictionary<string, Color[]>();

        /// <summary>
        /// Bump-layer pixels for a node name. An entry exists only when a bump image name was
        /// passed to loadNodeContents.
        /// </summary>
        public static Dictionary<string, Color[]> bumpLayers = new Dictionary<string, Color[]>();

        /// <summary>
        /// Emission-layer pixels. Only the ithacit and mitraxit nodes get an entry, since only they
        /// go through the six-argument overload.
        /// </summary>
        public static Dictionary<string, Color[]> emitLayers = new Dictionary<string, Color[]>();

        /// <summary>
        /// Width and height for each node name, taken from the top image only. The other layers are
        /// assumed to share this size when a rock is built.
        /// </summary>
        public static Dictionary<string, Point> measurements = new Dictionary<string, Point>();

        /// <summary>
        /// Links inventory item types to the ore marker colour, so an item can reach the
        /// colour-keyed tables. Not every colour has an item: green 203 and 205 are never added.
        /// </summary>
        public static Dictionary<InventoryItemType, Color> ItemOre = new Dictionary<InventoryItemType, Color>();

        /// <summary>
        /// Every registered node name, in load order. A name can appear more than once, and each
        /// copy counts as one slot when getRandomAnyOre draws.
        /// </summary>
        public static List<string> allOre = new List<string>();

        /// <summary>
        /// Receives the same names in the same order as allOre during init, so the two lists always
        /// have equal counts after init.
        /// </summary>
        public static List<string> orangeOre = new List<string>();

        /// <summary>
        /// Loads the top, bottom and any given bump, spec and emission PNGs for one node, all from
        /// the Content folder. A null layer name skips that layer and leaves no dictionary entry.
        /// The three shorter overloads repeat this body with fewer optional layers.
        /// </summary>
        private static void loadNodeContents(string name, string top, string bot, string bump, string spec, string emit)
        {
            // The base path depends on the current working directory at call time, not on where
            // the executable sits. File names are completed by appending ".png".
            string text = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Content") + System.IO.Path.DirectorySeparatorChar;
            string filename = text + top + ".png";
            int width;
            int height;
            // The top image is read first through the overload that reports its width and height.
            // Only this read sets the size stored in measurements.
            ORE_BAG.topLayers[name] = SCREEN_MANAGER.pngRead(filename, out width, out height);
            Point value = new Point(width, height);
            // Indexer writes overwrite, so loading the same name again replaces its entries
            // instead of throwing.
            ORE_BAG.measurements[name] = value;
            filename = text + bot + ".png";
            // The bottom layer is always required; a missing file fails here, after the top layer
            // and size have already been stored.
            ORE_BAG.botLayers[name] = SCREEN_MANAGER.pngRead(filename);
            if (bump != null)
            {
                filename = text + bump + ".png";
                ORE_BAG.bumpLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
            if (spec != null)
            {
                filename = text + spec + ".png";
                ORE_BAG.specLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
            if (emit != null)
            {
                filename = text + emit + ".png";
                ORE_BAG.emitLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
        }

        /// <summary>
        /// Same as the six-argument loader but with no emission layer. Nodes loaded here never get
        /// an emitLayers entry.
        /// </summary>
        private static void loadNodeContents(string name, string top, string bot, string bump, string spec)
        {
            string text = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Content") + System.IO.Path.DirectorySeparatorChar;
            string filename = text + top + ".png";
            int width;
            int height;
            ORE_BAG.topLayers[name] = SCREEN_MANAGER.pngRead(filename, out width, out height);
            Point value = new Point(width, height);
            ORE_BAG.measurements[name] = value;
            filename = text + bot + ".png";
            ORE_BAG.botLayers[name] = SCREEN_MANAGER.pngRead(filename);
            if (bump != null)
            {
                filename = text + bump + ".png";
                ORE_BAG.bumpLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
            if (spec != null)
            {
                filename = text + spec + ".png";
                ORE_BAG.specLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
        }

        /// <summary>
        /// Loads top, bottom and an optional bump layer. No spec entry is written, so GetOreRock
        /// cannot be used for a node loaded this way.
        /// </summary>
        private static void loadNodeContents(string name, string top, string bot, string bump)
        {
            string text = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Content") + System.IO.Path.DirectorySeparatorChar;
            string filename = text + top + ".png";
            int width;
            int height;
            ORE_BAG.topLayers[name] = SCREEN_MANAGER.pngRead(filename, out width, out height);
            Point value = new Point(width, height);
            ORE_BAG.measurements[name] = value;
            filename = text + bot + ".png";
            ORE_BAG.botLayers[name] = SCREEN_MANAGER.pngRead(filename);
            if (bump != null)
            {
                filename = text + bump + ".png";
                ORE_BAG.bumpLayers[name] = SCREEN_MANAGER.pngRead(filename);
            }
        }

        /// <summary>
        /// Loads only the required top and bottom layers and the size.
        /// </summary>
        private static void loadNodeContents(string name, string top, string bot)
        {
            string text = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Content") + System.IO.Path.DirectorySeparatorChar;
            string filename = text + top + ".png";
            int width;
            int height;
            ORE_BAG.topLayers[name] = SCREEN_MANAGER.pngRead(filename, out width, out height);
            Point value = new Point(width, height);
            ORE_BAG.measurements[name] = value;
            filename = text + bot + ".png";
            ORE_BAG.botLayers[name] = SCREEN_MANAGER.pngRead(filename);
        }

        /// <summary>
        /// Registers every ore colour and every node. It must run once: the Add calls on ItemOre
        /// and oreNodeType throw on a second run.
        /// </summary>
        public static void init()
        {
            // default(Color) starts with all channels at zero. Alpha is set to 255 once and never
            // changed, so every key below has alpha 255.
            Color color = default(Color);
            color.A = 255;
            color.R = 255;
            color.G = 200;
            color.B = 0;
            // Color is a value type, so each dictionary stores its own copy of the key. Changing
            // color's channels afterwards does not alter keys that are already stored.
            ORE_BAG.oreYeild[color] = 0.4f;
            ORE_BAG.oreThreshold[color] = 0f;
            ORE_BAG.oreName[color] = "Iron";
            ORE_BAG.oreRarity[color] = (Rarity)0;
            // Add throws if iron_ore already has an entry, while the colour tables above use
            // indexer writes and would overwrite silently.
            ORE_BAG.ItemOre.Add(InventoryItemType.iron_ore, color);
            // Only the green channel changes from ore to ore. For example, gold is (255, 201, 0,
            // 255), and it is distinct from iron's (255, 200, 0, 255).
            color.R = 255;
            color.G = 201;
            color.B = 0;
            ORE_BAG.oreYeild[color] = 0.25f;
            ORE_BAG.oreThreshold[color] = 0.5f;
            ORE_BAG.oreName[color] = "Gold";
            ORE_BAG.oreRarity[color] = (Rarity)1;
            ORE_BAG.ItemOre.Add(InventoryItemType.gold_ore, color);
            color.R = 255;
            color.G = 202;
            color.B = 0;
            ORE_BAG.oreYeild[color] = 0.2f;
            ORE_BAG.oreThreshold[color] = 0.8f;
            ORE_BAG.oreName[color] = "Titanium";
            ORE_BAG.oreRarity[color] = (Rarity)0;
            ORE_BAG.ItemOre.Add(InventoryItemType.titanium_ore, color);
            color.R = 255;
            color.G = 203;
            color.B = 0;
            // This colour gets yield, threshold, name and rarity but no ItemOre line, so no
            // inventory item resolves to it.
            ORE_BAG.oreYeild[color] = 0.1f;
            ORE_BAG.oreThreshold[color] = 1f;
            ORE_BAG.oreName[color] = "Iron";
            ORE_BAG.oreRarity[color] = (Rarity)0;
            color.R = 255;
            color.G = 204;
            color.B = 0;
            ORE_BAG.oreYeild[color] = 0.1f;
            ORE_BAG.oreThreshold[color] = 1.2f;
            ORE_BAG.oreName[color] = "Rhodium";
            ORE_BAG.oreRarity[color] = (Rarity)1;
            ORE_BAG.ItemOre.Add(InventoryItemType.rhodium_ore, color);
            // Rhodium is the only entry at green 204 and the only ore here with ItemOre set at
            // threshold 1.2.
            color.R = 255;
            color.G = 205;
            color.B = 0;
            ORE_BAG.oreYeild[color] = 0.1f;
            ORE_BAG.oreThreshold[color] = 1.5f;
            ORE_BAG.oreName[color] = "Iridium";
            ORE_BAG.oreRarity[color] = (Rarity)0;
            // Iridium's colour, green 205, has no ItemOre entry, the same as green 203.
            color.R = 255;
            color.G = 206;
            color.B = 0;
            ORE_BAG.oreYeild[color] = 0.1f;
            ORE_BAG.oreThreshold[color] = 1.5f;
            ORE_BAG.oreName[color] = "Ithacit";
            ORE_BAG.oreRarity[color] = (Rarity)2;
            ORE_BAG.ItemOre.Add(InventoryItemType.ithacit_ore, color);
            color.R = 255;
            color.G = 207;
            color.B = 0;
            // The only negative yield. GetYieldColor returns its red colour for any yield below
            // zero.
            ORE_BAG.oreYeild[color] = -0.15f;
            ORE_BAG.oreThreshold[color] = 1.5f;
            ORE_BAG.oreName[color] = "Mitraxit";
            ORE_BAG.oreRarity[color] = (Rarity)2;
            ORE_BAG.ItemOre.Add(InventoryItemType.mitraxit_ore, color);
            // iron
            {
                // Each node needs a lookup name plus the image names for the top, bottom, normal
                // (bump) and rough (spec) layers. The lookup name is the key in every layer table.
                string text = "NodeA Iron";
                string top = "NodeA_Iron_dif";
                string bot = "NodeA_Iron_bot";
                string bump = "NodeA_norm";
                string spec = "NodeA_Iron_rough";
                // The five-argument overload loads bump and spec but no emission layer.
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                // Every node is added to both lists, which keeps orangeOre.Count equal to
                // allOre.Count.
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                // oreNodeType.Add ties one enum value to this name; GetOreRock later reads back
                // the name and then the layers.
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_large_A, text);
                text = "NodeB Iron";
                top = "NodeB_Iron_dif";
                bot = "NodeB_Iron_bot";
                bump = "NodeB_norm";
                spec = "NodeB_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_medium_A, text);
                text = "NodeC Iron";
                top = "NodeC_Iron_dif";
                bot = "NodeC_Iron_bot";
                bump = "NodeC_norm";
                spec = "NodeC_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_large_B, text);
                text = "NodeD Iron";
                top = "NodeD_Iron_dif";
                bot = "NodeD_Iron_bot";
                bump = "NodeD_norm";
                spec = "NodeD_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_medium_B, text);
                text = "NodeE Iron";
                top = "NodeE_Iron_dif";
                bot = "NodeE_Iron_bot";
                bump = "NodeE_norm";
                spec = "NodeE_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_small_A, text);
                text = "NodeF Iron";
                top = "NodeF_Iron_dif";
                bot = "NodeF_Iron_bot";
                bump = "NodeF_norm";
                spec = "NodeF_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_small_B, text);
                text = "NodeG Iron";
                top = "NodeG_Iron_dif";
                bot = "NodeG_Iron_bot";
                bump = "NodeG_norm";
                spec = "NodeG_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_small_C, text);
                text = "NodeH Iron";
                top = "NodeH_Iron_dif";
                bot = "NodeH_Iron_bot";
                bump = "NodeH_Iron_norm";
                spec = "NodeH_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_micro_A, text);
                text = "NodeI Iron";
                top = "NodeI_Iron_dif";
                bot = "NodeI_Iron_bot";
                bump = "NodeI_Iron_norm";
                spec = "NodeI_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_micro_B, text);
                text = "NodeJ Iron";
                top = "NodeJ_Iron_dif";
                bot = "NodeJ_Iron_bot";
                bump = "NodeJ_Iron_norm";
                spec = "NodeJ_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_micro_C, text);
                // "NodeH Iron" was already loaded above. The indexer writes replace the same layer
                // entries, both lists gain a second copy of the name, and iron_micro_D maps to the
                // same name as iron_micro_A.
                text = "NodeH Iron";
                top = "NodeH_Iron_dif";
                bot = "NodeH_Iron_bot";
                bump = "NodeH_Iron_norm";
                spec = "NodeH_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.iron_micro_D, text);
            }
            // gold
            {
                // The gold nodes reuse the NodeX normal map and the Iron roughness image of the
                // iron node with the same letter. Only their top and bottom images differ.
                string text = "NodeA Gold";
                string top = "NodeA_Gold";
                string bot = "NodeA_Gold_bot";
                string bump = "NodeA_norm";
                string spec = "NodeA_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_large_A, text);
                text = "NodeB Gold";
                top = "NodeB_Gold";
                bot = "NodeB_Gold_bot";
                bump = "NodeB_norm";
                spec = "NodeB_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_medium_A, text);
                text = "NodeC Gold";
                top = "NodeC_Gold";
                bot = "NodeC_Gold_bot";
                bump = "NodeC_norm";
                spec = "NodeC_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_large_B, text);
                text = "NodeD Gold";
                top = "NodeD_Gold";
                bot = "NodeD_Gold_bot";
                bump = "NodeD_norm";
                spec = "NodeD_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_medium_B, text);
                text = "NodeE Gold";
                top = "NodeE_Gold";
                bot = "NodeE_Gold_bot";
                bump = "NodeE_norm";
                spec = "NodeE_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_small_A, text);
                text = "NodeF Gold";
                top = "NodeF_Gold";
                bot = "NodeF_Gold_bot";
                bump = "NodeF_norm";
                spec = "NodeF_Iron_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.gold_small_B, text);
            }
            // ithacit
            {
                // The ithacit nodes pass an emission image, so they use the six-argument loader
                // and get emitLayers entries. Their names put the ore first, unlike the iron and
                // gold names.
                string text = "Ithacit NodeA";
                string top = "Ithacit_NodeA";
                string bot = "Ithacit_NodeA_bot";
                string bump = "Ithacit_NodeA_norm";
                string spec = "Ithacit_NodeA_rough";
                string emissionLoc = "Ithacit_NodeA_emis";
                // All six layer names are non-null, so all five layer tables receive this name.
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.ithacit_small_A, text);
                text = "Ithacit NodeB";
                top = "Ithacit_NodeB";
                bot = "Ithacit_NodeB_bot";
                bump = "Ithacit_NodeB_norm";
                spec = "Ithacit_NodeB_rough";
                emissionLoc = "Ithacit_NodeB_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.ithacit_small_B, text);
                text = "Ithacit NodeC";
                top = "Ithacit_NodeC";
                bot = "Ithacit_NodeC_bot";
                bump = "Ithacit_NodeC_norm";
                spec = "Ithacit_NodeC_rough";
                emissionLoc = "Ithacit_NodeC_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.ithacit_small_C, text);
                text = "Ithacit NodeD";
                top = "Ithacit_NodeD";
                bot = "Ithacit_NodeD_bot";
                bump = "Ithacit_NodeD_norm";
                spec = "Ithacit_NodeD_rough";
                emissionLoc = "Ithacit_NodeD_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.ithacit_small_D, text);
                text = "Ithacit NodeF";
                top = "Ithacit_NodeF";
                bot = "Ithacit_NodeF_bot";
                bump = "Ithacit_NodeF_norm";
                spec = "Ithacit_NodeF_rough";
                emissionLoc = "Ithacit_NodeF_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.ithacit_small_F, text);
            }
            // rhodium
            {
                // The size class comes from the enum passed to Add, not from the node letter. For
                // example, NodeF maps to rhodium_medium_A and NodeE maps to rhodium_large_A.
                string text = "Rhodium NodeA";
                string top = "Rhodium_NodeA";
                string bot = "Rhodium_NodeA_bot";
                string bump = "Rhodium_NodeA_norm";
                string spec = "Rhodium_NodeA_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_small_A, text);
                text = "Rhodium NodeB";
                top = "Rhodium_NodeB";
                bot = "Rhodium_NodeB_bot";
                bump = "Rhodium_NodeB_norm";
                spec = "Rhodium_NodeB_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_small_B, text);
                text = "Rhodium NodeF";
                top = "Rhodium_NodeF";
                bot = "Rhodium_NodeF_bot";
                bump = "Rhodium_NodeF_norm";
                spec = "Rhodium_NodeF_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_medium_A, text);
                text = "Rhodium NodeC";
                top = "Rhodium_NodeC";
                bot = "Rhodium_NodeC_bot";
                bump = "Rhodium_NodeC_norm";
                spec = "Rhodium_NodeC_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_medium_B, text);
                text = "Rhodium NodeE";
                top = "Rhodium_NodeE";
                bot = "Rhodium_NodeE_bot";
                bump = "Rhodium_NodeE_norm";
                spec = "Rhodium_NodeE_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_large_A, text);
                text = "Rhodium NodeD";
                top = "Rhodium_NodeD";
                bot = "Rhodium_NodeD_bot";
                bump = "Rhodium_NodeD_norm";
                spec = "Rhodium_NodeD_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_large_B, text);
                text = "Rhodium NodeG";
                top = "Rhodium_NodeG";
                bot = "Rhodium_NodeG_bot";
                bump = "Rhodium_NodeG_norm";
                spec = "Rhodium_NodeG_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.rhodium_large_C, text);
            }
            // titanium
            {
                // The lookup names start with lowercase "titanium", while the file names start
                // with "Titanium". Dictionary keys are case-sensitive, so lookups must use the
                // lowercase form.
                string text = "titanium NodeA";
                string top = "Titanium_NodeA";
                string bot = "Titanium_NodeA_bot";
                string bump = "Titanium_NodeA_norm";
                string spec = "Titanium_NodeA_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_small_A, text);
                text = "titanium NodeB";
                top = "Titanium_NodeB";
                bot = "Titanium_NodeB_bot";
                bump = "Titanium_NodeB_norm";
                spec = "Titanium_NodeB_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_small_B, text);
                text = "titanium NodeF";
                top = "Titanium_NodeF";
                bot = "Titanium_NodeF_bot";
                bump = "Titanium_NodeF_norm";
                spec = "Titanium_NodeF_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_medium_A, text);
                text = "titanium NodeC";
                top = "Titanium_NodeC";
                bot = "Titanium_NodeC_bot";
                bump = "Titanium_NodeC_norm";
                spec = "Titanium_NodeC_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_medium_B, text);
                text = "titanium NodeE";
                top = "Titanium_NodeE";
                bot = "Titanium_NodeE_bot";
                bump = "Titanium_NodeE_norm";
                spec = "Titanium_NodeE_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_large_A, text);
                text = "titanium NodeD";
                top = "Titanium_NodeD";
                bot = "Titanium_NodeD_bot";
                bump = "Titanium_NodeD_norm";
                spec = "Titanium_NodeD_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_large_B, text);
                text = "titanium NodeG";
                top = "Titanium_NodeG";
                bot = "Titanium_NodeG_bot";
                bump = "Titanium_NodeG_norm";
                spec = "Titanium_NodeG_rough";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.titanium_large_C, text);
            }
            // mitraxit
            {
                // The mitraxit nodes also carry emission layers, and their lookup names use
                // lowercase "mitraxit".
                string text = "mitraxit NodeA";
                string top = "Mitraxit_NodeA";
                string bot = "Mitraxit_NodeA_bot";
                string bump = "Mitraxit_NodeA_norm";
                string spec = "Mitraxit_NodeA_rough";
                string emissionLoc = "Mitraxit_NodeA_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_small_A, text);
                text = "mitraxit NodeB";
                top = "Mitraxit_NodeB";
                bot = "Mitraxit_NodeB_bot";
                bump = "Mitraxit_NodeB_norm";
                spec = "Mitraxit_NodeB_rough";
                emissionLoc = "Mitraxit_NodeB_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_small_B, text);
                text = "mitraxit NodeC";
                top = "Mitraxit_NodeC";
                bot = "Mitraxit_NodeC_bot";
                bump = "Mitraxit_NodeC_norm";
                spec = "Mitraxit_NodeC_rough";
                emissionLoc = "Mitraxit_NodeC_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_small_C, text);
                text = "mitraxit NodeE";
                top = "Mitraxit_NodeE";
                bot = "Mitraxit_NodeE_bot";
                bump = "Mitraxit_NodeE_norm";
                spec = "Mitraxit_NodeE_rough";
                emissionLoc = "Mitraxit_NodeE_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_medium_A, text);
                text = "mitraxit NodeD";
                top = "Mitraxit_NodeD";
                bot = "Mitraxit_NodeD_bot";
                bump = "Mitraxit_NodeD_norm";
                spec = "Mitraxit_NodeD_rough";
                emissionLoc = "Mitraxit_NodeD_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_medium_B, text);
                text = "mitraxit NodeF";
                top = "Mitraxit_NodeF";
                bot = "Mitraxit_NodeF_bot";
                bump = "Mitraxit_NodeF_norm";
                spec = "Mitraxit_NodeF_rough";
                emissionLoc = "Mitraxit_NodeF_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_large_A, text);
                text = "mitraxit NodeG";
                top = "Mitraxit_NodeG";
                bot = "Mitraxit_NodeG_bot";
                bump = "Mitraxit_NodeG_norm";
                spec = "Mitraxit_NodeG_rough";
                emissionLoc = "Mitraxit_NodeG_emis";
                ORE_BAG.loadNodeContents(text, top, bot, bump, spec, emissionLoc);
                ORE_BAG.allOre.Add(text);
                ORE_BAG.orangeOre.Add(text);
                ORE_BAG.oreNodeType.Add(OreNodeType.mitraxit_large_B, text);
            }
        }

        /// <summary>
        /// Builds a rock from a randomly chosen node, giving it fresh copies of every cached layer
        /// so the rock never shares arrays with the tables. Neither branch calls countOre.
        /// </summary>
        public static OreRock getRandomOrangeOre(bool noArt)
        {
            // The index is drawn below orangeOre.Count but used on allOre. This stays in range
            // because init adds to both lists together. Next is given only an upper bound, so with
            // 48 entries the index falls between 0 and 47.
            string text = ORE_BAG.allOre[RANDOM.Next(ORE_BAG.orangeOre.Count)];
            Point point = ORE_BAG.measurements[text];
            Color[] topLayer = ORE_BAG.topLayers[text];
            Color[] botLayer = ORE_BAG.botLayers[text];
            Color[] sourceBump = null;
            Color[] sourceSpec = null;
            Color[] sourceEmit = null;
            // New arrays are made so that the rock's pixels and the cached templates are separate
            // objects.
            Color[] collData = new Color[topLayer.Length];
            Color[] collData2 = new Color[botLayer.Length];
            Color[] bumpLayer = null;
            Color[] specLayer = null;
            Color[] emitLayer = null;
            // One loop copies both top and bottom by the top's length. This requires the bottom
            // image to have at least as many pixels as the top, or the copy throws.
            for (int i = 0; i < collData.Length; i++)
            {
                collData[i] = topLayer[i];
                collData2[i] = botLayer[i];
            }
            // The optional layers are copied only if present and are otherwise left null. OreRock
            // receives null for any layer the node lacks.
            if (ORE_BAG.bumpLayers.ContainsKey(text))
            {
                sourceBump = ORE_BAG.bumpLayers[text];
                bumpLayer = new Color[sourceBump.Length];
                for (int j = 0; j < bumpLayer.Length; j++)
                {
                    bumpLayer[j] = sourceBump[j];
                }
            }
            if (ORE_BAG.specLayers.ContainsKey(text))
            {
                sourceSpec = ORE_BAG.specLayers[text];
                specLayer = new Color[sourceSpec.Length];
                for (int k = 0; k < specLayer.Length; k++)
                {
                    specLayer[k] = sourceSpec[k];
                }
            }
            // In the shown data, only ithacit and mitraxit names pass this check.
            if (ORE_BAG.emitLayers.ContainsKey(text))
            {
                sourceEmit = ORE_BAG.emitLayers[text];
                emitLayer = new Color[sourceEmit.Length];
                for (int l = 0; l < emitLayer.Length; l++)
                {
                    emitLayer[l] = sourceEmit[l];
                }
            }
            OreRock oreRock;
            // noArt selects the constructor overload with a trailing true. The rest of the setup
            // is the same in both branches.
            if (noArt)
            {
                oreRock = new OreRock(collData, collData2, emitLayer, specLayer, bumpLayer, point.X, point.Y, true);
                oreRock.id = IDBAG.getUID();
                // The MicroCosm is built from the finished rock, and artOrigin is then read from
                // its center of mass, so this order must hold.
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
            }
            else
            {
                oreRock = new OreRock(collData, collData2, emitLayer, specLayer, bumpLayer, point.X, point.Y);
                oreRock.id = IDBAG.getUID();
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
            }
            return oreRock;
        }

        /// <summary>
        /// Builds a rock for a specific node type. The type must be registered in init, or the
        /// first lookup throws KeyNotFoundException.
        /// </summary>
        public static OreRock GetOreRock(OreNodeType type, bool noArt)
        {
            // This resolves enum to name to layers. For iron_micro_D, the name is "NodeH Iron",
            // the same as for iron_micro_A.
            string text = ORE_BAG.oreNodeType[type];
            Point point = ORE_BAG.measurements[text];
            // Array.CopyTo into a same-length array gives the rock its own copy of each layer.
            Color[] top = new Color[ORE_BAG.topLayers[text].Length];
            ORE_BAG.topLayers[text].CopyTo(top, 0);
            // Bump and spec are indexed without a ContainsKey check, so this method works only for
            // nodes loaded with both layers. Every node in init has both.
            Color[] bump = new Color[ORE_BAG.bumpLayers[text].Length];
            ORE_BAG.bumpLayers[text].CopyTo(bump, 0);
            Color[] bot = new Color[ORE_BAG.botLayers[text].Length];
            ORE_BAG.botLayers[text].CopyTo(bot, 0);
            Color[] spec = new Color[ORE_BAG.specLayers[text].Length];
            ORE_BAG.specLayers[text].CopyTo(spec, 0);
            // Emission stays optional and is passed as null when the node has none.
            Color[] emit = null;
            if (ORE_BAG.emitLayers.ContainsKey(text))
            {
                emit = new Color[ORE_BAG.emitLayers[text].Length];
                ORE_BAG.emitLayers[text].CopyTo(emit, 0);
            }
            OreRock oreRock;
            // As in the random builders, noArt picks the overload with a trailing true.
            if (noArt)
            {
                oreRock = new OreRock(top, bot, emit, spec, bump, point.X, point.Y, true);
                oreRock.id = IDBAG.getUID();
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
            }
            else
            {
                oreRock = new OreRock(top, bot, emit, spec, bump, point.X, point.Y);
                oreRock.id = IDBAG.getUID();
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
                // Only the non-noArt branch calls countOre, after the cosm and artOrigin are set.
                oreRock.countOre();
            }
            return oreRock;
        }

        /// <summary>
        /// Builds a rock from a random entry in allOre. Names listed twice are twice as likely to
        /// be picked.
        /// </summary>
        public static OreRock getRandomAnyOre(bool noArt)
        {
            // Unlike getRandomOrangeOre, both the count and the indexing use allOre.
            string text = ORE_BAG.allOre[RANDOM.Next(ORE_BAG.allOre.Count)];
            Point point = ORE_BAG.measurements[text];
            Color[] topLayer = ORE_BAG.topLayers[text];
            Color[] botLayer = ORE_BAG.botLayers[text];
            Color[] sourceBump = null;
            Color[] sourceSpec = null;
            Color[] sourceEmit = null;
            Color[] collData = new Color[topLayer.Length];
            Color[] collData2 = new Color[botLayer.Length];
            Color[] bumpLayer = null;
            Color[] specLayer = null;
            Color[] emitLayer = null;
            // The same top and bottom copy as in getRandomOrangeOre, with the same need for the
            // bottom to be at least as long as the top.
            for (int i = 0; i < collData.Length; i++)
            {
                collData[i] = topLayer[i];
                collData2[i] = botLayer[i];
            }
            // Each optional layer is copied into a new array when its table has the name, and is
            // left null otherwise.
            if (ORE_BAG.bumpLayers.ContainsKey(text))
            {
                sourceBump = ORE_BAG.bumpLayers[text];
                bumpLayer = new Color[sourceBump.Length];
                for (int j = 0; j < bumpLayer.Length; j++)
                {
                    bumpLayer[j] = sourceBump[j];
                }
            }
            if (ORE_BAG.specLayers.ContainsKey(text))
            {
                sourceSpec = ORE_BAG.specLayers[text];
                specLayer = new Color[sourceSpec.Length];
                for (int k = 0; k < specLayer.Length; k++)
                {
                    specLayer[k] = sourceSpec[k];
                }
            }
            if (ORE_BAG.emitLayers.ContainsKey(text))
            {
                sourceEmit = ORE_BAG.emitLayers[text];
                emitLayer = new Color[sourceEmit.Length];
                for (int l = 0; l < emitLayer.Length; l++)
                {
                    emitLayer[l] = sourceEmit[l];
                }
            }
            // Rock setup follows the same order as the other builders: construct, assign id, build
            // cosm, then set artOrigin from its center of mass.
            OreRock oreRock;
            if (noArt)
            {
                oreRock = new OreRock(collData, collData2, emitLayer, specLayer, bumpLayer, point.X, point.Y, true);
                oreRock.id = IDBAG.getUID();
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
            }
            else
            {
                oreRock = new OreRock(collData, collData2, emitLayer, specLayer, bumpLayer, point.X, point.Y);
                oreRock.id = IDBAG.getUID();
                oreRock.cosm = new MicroCosm(oreRock);
                oreRock.artOrigin = oreRock.cosm.centerOfMass;
                // Here, as in GetOreRock, countOre runs only when art is wanted.
                oreRock.countOre();
            }
            return oreRock;
        }

        /// <summary>
        /// Maps a yield to a display colour. Values below 0 or above 20 get red (210, 0, 0), and
        /// everything from 0 to 20 inclusive gets (50, 200, 240).
        /// </summary>
        public static Color GetYieldColor(float yield)
        {
            // For example, Mitraxit's yield of -0.15 takes this branch.
            if (yield < 0f)
            {
                return new Color(210, 0, 0);
            }
            // A yield of exactly 20 does not pass this test and falls through to the blue colour.
            if (yield > 20f)
            {
                return new Color(210, 0, 0);
            }
            // For example, iron's 0.4 and gold's 0.25 both land here. The three-int Color
            // constructor sets alpha to 255.
            return new Color(50, 200, 240);
        }
    }
}
