/*
 * Serves as the static turret catalogue. It keeps lookup tables for display names, prices, tiers,
 * sizes, categories and flak membership, and has a factory that turns a TurretType into a
 * configured Turret. setupTurrets fills the tables and derives size and category from each enum
 * name, so it must run before getIcon or GetDropChance can return anything but their fallbacks.
 * makeTurret creates a Turret and passes it to configTurret, whose switch sets per-type stats and
 * whose shared post-pass asks BULLETBAG for the matching bullet or beam to derive range. getTip
 * builds a tooltip from a fresh turret and its bullet data and caches it, so it reads the tables
 * and AmROFmulti only on the first request for each type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG {
    /// <summary>
    /// Every member is static, so all callers read and write the same tables. Nothing here resets a
    /// table before setupTurrets fills it, so lookups made before that call find empty
    /// dictionaries.
    /// </summary>
    public static class TURRET_BAG {
        /// <summary>
        /// Display names keyed by turret type. getTip reads this for the tooltip title and uses
        /// "Missing tip" for any type that has no entry here.
        /// </summary>
        public static Dictionary<TurretType, String> turNames = new Dictionary<TurretType, string>();
        public static Dictionary<TurretType, String> turDescriptions = new Dictionary<TurretType, string>();
        /// <summary>
        /// Prices are uint, so they cannot be negative. The largest is 2,000,000.
        /// </summary>
        public static Dictionary<TurretType, uint> turPrices = new Dictionary<TurretType, uint>();
        /// <summary>
        /// Tiers run from 1 to 4. getIcon, getTip and GetDropChance all switch on these exact
        /// values.
        /// </summary>
        public static Dictionary<TurretType, uint> turTiers = new Dictionary<TurretType, uint>();
        /// <summary>
        /// Filled by the name-parsing loop at the end of setupTurrets, not by hand, so every enum
        /// value gets an entry, even none and BLANK. getIcon and GetDropChance both need an entry
        /// here before they look at the tier.
        /// </summary>
        public static Dictionary<TurretType, TurretSize> turSize = new Dictionary<TurretType, TurretSize>();
        /// <summary>
        /// Filled by the same loop, but only for names that contain an underscore, so none and
        /// BLANK never get an entry. That missing entry is what keeps them out of getIcon's sheet
        /// lookup and gives them a drop chance of 0.
        /// </summary>
        public static Dictionary<TurretType, TurretCategory> turCategory = new Dictionary<TurretType, TurretCategory>();
        /// <summary>
        /// Only FireType.beam gets an energy-use entry.
        /// </summary>
        public static Dictionary<FireType, float> beamEnergyUse = new Dictionary<FireType, float>();
        /// <summary>
        /// Holds built tooltips per type. getTip adds to it, and no method in this class removes an
        /// entry, so a cached tip lasts as long as the process does.
        /// </summary>
        public static Dictionary<TurretType, ToolTip> turTips = new Dictionary<TurretType, ToolTip>();
        /// <summary>
        /// Flak membership is kept separately from category and size. Repeated setup calls leave a
        /// single entry per type, because a HashSet ignores duplicates.
        /// </summary>
        public static HashSet<TurretType> isFlak = new HashSet<TurretType>();
        public static Dictionary<TurretAffix, string> affixDescriptions = new Dictionary<TurretAffix, string>();

        //MOD variables
        public static float AmROFmulti = 1f;
        /// <summary>
        /// Fills the lookup tables. Each assignment uses the indexer, so a repeated call overwrites
        /// entries instead of throwing.
        /// </summary>
        public static void setupTurrets() {
            // none and BLANK get names too, so a name lookup for either succeeds. makeTurret still
            // returns null for none, so none never reaches the tooltip that would show its name.
            turNames[TurretType.none] = "none"; 
            turNames[TurretType.BLANK] = "not implimented";
            turNames[TurretType.t_e_peashooter] = "small rail gun";
            turNames[TurretType.t_e_pulser] = "micro pulse repeater";
            turNames[TurretType.s_b_toygun] = "wussy gun for weak ai";
            turNames[TurretType.s_e_oprailgun] = "unreasonable railgun";
            turNames[TurretType.t_e_blaster] = "tiny blaster";
            turNames[TurretType.s_e_fastblaster] = "Large Plasma Cannon";
            turNames[TurretType.s_e_basicblaster] = "Plasma Cannon";
            turNames[TurretType.s_e_advancedblaster] = "Heavy Plasma Cannon";
            turNames[TurretType.s_e_superheavyplasma] = "Super Heavy Plasma Cannon";
            turNames[TurretType.l_b_620mmautocannon] = "620mm single Cannon";
            turNames[TurretType.h_b_620mmautocannonx2] = "620mm double Cannon";
            turNames[TurretType.h_b_620mmautocannonx3] = "620mm triple Cannon";
            turNames[TurretType.s_b_sillynuke] = "An unreasonably large gun";
            turNames[TurretType.s_e_smallpulsebeam] = "Small pulse beam red";
            turNames[TurretType.m_e_medpulsebeam] = "Medium pulse beam red";
            turNames[TurretType.l_e_lrgpulsebeam] = "Large pulse beam red";
            turNames[TurretType.h_e_heavypulsebeam] = "Heavy pulse beam red";
            turNames[TurretType.sh_e_superheavypulsebeam] = "Superheavy pulse beam red";
            turNames[TurretType.s_b_rocket] = "Small rocket";
            turNames[TurretType.m_b_rocket] = "Medium rocket";
            turNames[TurretType.s_b_antimatter] = "Small antimatter rocket";
            turNames[TurretType.m_b_antimatter] = "Medium antimatter rocket";
            turNames[TurretType.h_b_antimatter] = "Heavy antimatter rocket pod";
            turNames[TurretType.m_b_graviton] = "Medium graviton";
            turNames[TurretType.l_b_graviton] = "Large graviton";
            turNames[TurretType.h_b_graviton] = "Heavy graviton";
            turNames[TurretType.sh_b_graviton] = "Superheavy graviton";
            turNames[TurretType.s_b_cluster] = "Small cluster";
            turNames[TurretType.m_b_cluster] = "Medium cluster";
            turNames[TurretType.l_b_cluster] = "Large cluster";
            turNames[TurretType.l_b_vortex] = "Vortex coil";
            turNames[TurretType.h_b_vortex2] = "Dual vortex coil";
            turNames[TurretType.h_b_vortex] = "Heavy Vortex coil";
            // The escaped quotes put literal quotation marks around the name, so the tooltip title
            // reads "Wrath" with the quotes included. The same form is used for Bola, Cutthroat,
            // Hellhammer, Metalstorm and Aegis.
            turNames[TurretType.sh_b_wrath] = "\"Wrath\"";
            turNames[TurretType.l_b_bola] = "\"Bola\" Graviton";
            turNames[TurretType.f_b_machinegun1] = "Fixed machine gun";
            turNames[TurretType.t_b_shotgun1] = "Tiny Hail cannon";
            turNames[TurretType.s_b_shotgun1] = "Small Hail cannon";
            turNames[TurretType.l_b_shotgun1] = "Large Hail cannon";
            turNames[TurretType.t_b_machinegun1] = "Machine gun";
            turNames[TurretType.s_b_vulcan1] = "Small vulcan";
            turNames[TurretType.s_b_machinegun1] = "Double barrel machine gun";
            turNames[TurretType.m_b_machinegun1] = "Triple barrel machine gun";
            turNames[TurretType.t_b_150mmautocannon] = "150mm Auto Cannon";
            turNames[TurretType.s_b_220mmautocannon] = "220mm Auto Cannon";
            turNames[TurretType.m_b_380mmautocannon] = "380mm Auto Cannon";
            turNames[TurretType.s_b_150mmrepeater1] = "150mm repeater";
            turNames[TurretType.s_b_flak] = "Small flak";
            turNames[TurretType.m_b_flak] = "Medium flak";
            turNames[TurretType.s_b_cryo] = "Small cryo canon";
            turNames[TurretType.m_b_cryo] = "Medium cryo canon";
            turNames[TurretType.l_b_cryo] = "Large cryo array";
            turNames[TurretType.h_b_cryo] = "Heavy cryo array";
            turNames[TurretType.l_b_lance] = "Large micro-warp lance";
            turNames[TurretType.h_b_lance] = "Heavy micro-warp lance";
            turNames[TurretType.sh_b_lance] = "Superheavy micro-warp lance";
            turNames[TurretType.l_b_vulcancutthroat] = "Vulcan \"Cutthroat\"";
            turNames[TurretType.t_b_railrepeater] = "Tiny rail repeater";
            turNames[TurretType.s_b_railrepeater] = "Small rail repeater";
            turNames[TurretType.s_b_railarray] = "Small rail array";
            turNames[TurretType.m_b_railarray] = "Medium rail array";
            turNames[TurretType.s_b_railgun] = "Small rail gun";
            turNames[TurretType.m_b_railgun] = "Medium rail gun";
            turNames[TurretType.l_b_railgun] = "Large rail gun";
            turNames[TurretType.h_b_railgunx2] = "Large double rail gun";
            turNames[TurretType.h_b_railgun] = "Heavy rail gun";
            turNames[TurretType.h_b_railgunsuper] = "Superheavy rail gun";
            turNames[TurretType.s_b_65mmmassdriver] = "64mm Mass Driver";
            turNames[TurretType.m_b_95mmmassdriver] = "95mm Mass Driver";
            turNames[TurretType.l_b_130mmmassdriver] = "130mm Mass Driver";
            turNames[TurretType.l_b_hellbore] = "Large Hellbore";
            turNames[TurretType.h_b_hellbore] = "Heavy Hellbore";
            turNames[TurretType.h_b_hellhammer] = "\"Hellhammer\" Hellbore";
            turNames[TurretType.s_e_t2pulsebeam] = "Small pulse beam";
            turNames[TurretType.m_e_t2pulsebeam] = "Medium pulse beam";
            turNames[TurretType.l_e_t2pulsebeam] = "Large pulse beam";
            turNames[TurretType.s_e_t2pulse] = "Small pulse";
            turNames[TurretType.m_e_t2pulse] = "Medium pulse";
            turNames[TurretType.l_e_t2pulse] = "Large pulse";
            turNames[TurretType.h_e_chaoswave] = "Large ion canon";
            turNames[TurretType.l_e_desintegrator] = "Large desintegrator";
            turNames[TurretType.h_e_desintegrator] = "Heavy desintegrator";
            turNames[TurretType.sh_e_desintegrator] = "Superheavy desintegrator";
            turNames[TurretType.h_b_quarkrocket] = "Heavy chaoswave";
            turNames[TurretType.sh_e_chaoswave] = "Superheavy chaoswave";
            turNames[TurretType.l_b_railgun_charged] = "Large charged rail";
            turNames[TurretType.h_b_railgun_charged] = "Heavy charged rail";
            turNames[TurretType.sh_b_railgun_charged] = "Super Heavy charged rail";
            turNames[TurretType.s_b_seismic] = "Small mining charge";
            turNames[TurretType.m_b_seismic] = "Medium mining charge";
            turNames[TurretType.l_b_seismic] = "Large mining charge";
            turNames[TurretType.l_b_stripminer] = "Stripminer";
            turNames[TurretType.s_e_mininglaser] = "Small mining laser";
            turNames[TurretType.m_e_mininglaser] = "Medium mining laser";
            turNames[TurretType.l_e_mininglaser] = "Large mining laser";
            turNames[TurretType.l_e_striplaser] = "Core mining laser";
            turNames[TurretType.h_b_am_artillery] = "AM Artillery";
            turNames[TurretType.h_b_metalstorm] = "\"Metalstorm\"";
            turNames[TurretType.h_b_3x_am_canon] = "Heavy AM 3x canon";
            turNames[TurretType.l_b_2x_am_canon] = "Large AM 2x canon";
            turNames[TurretType.l_b_am_canon] = "Large AM canon";
            turNames[TurretType.m_b_am_canon] = "Medium AM canon";
            turNames[TurretType.l_b_am_rifle] = "AM precision rifle";
            turNames[TurretType.m_b_am_machinegun] = "Medium AM carabine";
            turNames[TurretType.s_b_am_machinegun] = "Small AM carabine";
            turNames[TurretType.t_b_am_machinegun] = "Tiny AM carabine";
            turNames[TurretType.l_b_WDrocket] = "WDR pod";
            turNames[TurretType.h_b_WDrocket] = "WDR Heavy pod";
            turNames[TurretType.h_b_aegis] = "\"Aegis\" Point defense";
            turNames[TurretType.sh_b_quarkArtillery] = "Quark Artillery";
            turNames[TurretType.l_b_1320mmartillary] = "Boom Cannon";
            // Flak membership is listed by hand and does not follow from the name or category.
            // Energy pulse types (the s_e, m_e and l_e t2pulse turrets) are listed beside
            // ballistic ones, while f_b_machinegun1 and s_b_vulcan1 are left out.
            isFlak.Add(TurretType.s_b_cluster);
            isFlak.Add(TurretType.m_b_cluster);
            isFlak.Add(TurretType.l_b_cluster);
            isFlak.Add(TurretType.s_b_flak);
            isFlak.Add(TurretType.m_b_flak);
            isFlak.Add(TurretType.t_b_shotgun1);
            isFlak.Add(TurretType.s_b_shotgun1);
            isFlak.Add(TurretType.l_b_shotgun1);
            isFlak.Add(TurretType.t_b_machinegun1);
            isFlak.Add(TurretType.s_b_machinegun1);
            isFlak.Add(TurretType.m_b_machinegun1);
            isFlak.Add(TurretType.t_b_am_machinegun);
            isFlak.Add(TurretType.s_b_am_machinegun);
            isFlak.Add(TurretType.m_b_am_machinegun);
            isFlak.Add(TurretType.h_b_aegis);
            isFlak.Add(TurretType.s_e_t2pulse);
            isFlak.Add(TurretType.m_e_t2pulse);
            isFlak.Add(TurretType.l_e_t2pulse);
            // Each type is priced on its own line. A type left out here has no key, so reading it
            // with the plain indexer throws KeyNotFoundException. Code that prices an arbitrary
            // type needs ContainsKey or TryGetValue.
            turPrices[TurretType.none            ] =          0;
            // The spaces before the numbers only line the values up. Every value is a uint
            // literal, so for example 100 and 1000000 are stored exactly.
            turPrices[TurretType.t_e_blaster     ] =        100;
            turPrices[TurretType.s_e_superheavyplasma] =       1400;
            turPrices[TurretType.s_e_fastblaster      ] =       1000;
            turPrices[TurretType.s_e_basicblaster] =        300;
            turPrices[TurretType.s_e_advancedblaster] =        600;
            // BLANK gets 1,000,000, the second largest price in the table after
            // sh_b_quarkArtillery.
            turPrices[TurretType.BLANK] =    1000000;
            turPrices[TurretType.t_e_peashooter] =       1200;
            turPrices[TurretType.t_e_pulser] =        220;
            turPrices[TurretType.s_b_toygun] =         50;
            turPrices[TurretType.s_e_oprailgun] =       3200;
            turPrices[TurretType.l_b_620mmautocannon] =        600;
            turPrices[TurretType.h_b_620mmautocannonx2] =        800;
            turPrices[TurretType.h_b_620mmautocannonx3] =       1000;
            turPrices[TurretType.s_b_sillynuke] =       3000;
            turPrices[TurretType.s_e_smallpulsebeam] =        600;
            turPrices[TurretType.m_e_medpulsebeam] =        700;
            turPrices[TurretType.l_e_lrgpulsebeam] =        800;
            turPrices[TurretType.h_e_heavypulsebeam] =        900;
            turPrices[TurretType.sh_e_superheavypulsebeam] =       1000;
            turPrices[TurretType.s_b_rocket] =        600;
            turPrices[TurretType.m_b_rocket] =        800;
            turPrices[TurretType.s_b_antimatter] =       1150;
            turPrices[TurretType.m_b_antimatter] =       1550;
            turPrices[TurretType.h_b_antimatter] =       2500;
            turPrices[TurretType.s_b_cryo] =       1800;
            turPrices[TurretType.m_b_cryo] =       2800;
            turPrices[TurretType.l_b_cryo] =       4500;
            turPrices[TurretType.h_b_cryo] =       8500;
            turPrices[TurretType.l_b_lance] =       6000;
            turPrices[TurretType.h_b_lance] =      10000;
            turPrices[TurretType.sh_b_lance] =      14000;
            turPrices[TurretType.m_b_graviton] =       1600;
            turPrices[TurretType.l_b_graviton] =       2050;
            turPrices[TurretType.h_b_graviton] =       2800;
            turPrices[TurretType.sh_b_graviton] =       4800;
            turPrices[TurretType.s_b_cluster] =       1200;
            turPrices[TurretType.m_b_cluster] =       1420;
            turPrices[TurretType.l_b_cluster] =       1800;
            turPrices[TurretType.l_b_vortex] =       2600;
            turPrices[TurretType.h_b_vortex2] =       3500;
            turPrices[TurretType.h_b_vortex] =       3500;
            turPrices[TurretType.sh_b_wrath] =       8500;
            turPrices[TurretType.l_b_bola] =       4500;
            turPrices[TurretType.s_b_220mmautocannon] =        400;
            turPrices[TurretType.m_b_380mmautocannon] =        450;
            turPrices[TurretType.t_b_150mmautocannon] =        350;
            turPrices[TurretType.f_b_machinegun1] =        250;
            turPrices[TurretType.t_b_shotgun1] =        300;
            turPrices[TurretType.s_b_shotgun1] =        600;
            turPrices[TurretType.l_b_shotgun1] =        900;
            turPrices[TurretType.t_b_machinegun1] =        300;
            turPrices[TurretType.s_b_vulcan1] =        900;
            turPrices[TurretType.s_b_machinegun1] =        350;
            turPrices[TurretType.m_b_machinegun1] =        400;
            turPrices[TurretType.s_b_150mmrepeater1] =        500;
            turPrices[TurretType.s_b_flak] =        400;
            turPrices[TurretType.m_b_flak] =        600;
            turPrices[TurretType.l_b_vulcancutthroat] =      10000;
            turPrices[TurretType.t_b_railrepeater] =        600;
            turPrices[TurretType.s_b_railrepeater] =        600;
            turPrices[TurretType.s_b_railarray] =        600;
            turPrices[TurretType.m_b_railarray] =        600;
            // All ten rail repeater, rail array and rail gun types share the price 600 whatever
            // their size, so price does not rise from t_b_railrepeater to h_b_railgunsuper.
            turPrices[TurretType.s_b_railgun] =        600;
            turPrices[TurretType.m_b_railgun] =        600;
            turPrices[TurretType.l_b_railgun] =        600;
            turPrices[TurretType.h_b_railgunx2] =        600;
            turPrices[TurretType.h_b_railgun] =        600;
            turPrices[TurretType.h_b_railgunsuper] =        600;
            turPrices[TurretType.m_b_95mmmassdriver] =        500;
            turPrices[TurretType.l_b_130mmmassdriver] =        550;
            turPrices[TurretType.s_b_65mmmassdriver] =        450;
            turPrices[TurretType.l_b_hellbore] =       1400;
            turPrices[TurretType.h_b_hellbore] =       2660;
            turPrices[TurretType.h_b_hellhammer] =       6800;
            turPrices[TurretType.s_e_t2pulsebeam] =        500;
            turPrices[TurretType.m_e_t2pulsebeam] =       2500;
            turPrices[TurretType.l_e_t2pulsebeam] =       4500;
            turPrices[TurretType.s_e_t2pulse] =        400;
            turPrices[TurretType.m_e_t2pulse] =       2000;
            turPrices[TurretType.l_e_t2pulse] =       4000;
            turPrices[TurretType.h_e_chaoswave] =       6500;
            // The desintegrators, chaoswaves, charged rails and AM cannons cost tens of thousands,
            // far above the low-tier guns at a few hundred. Shops that sort by price will group
            // them at the top.
            turPrices[TurretType.l_e_desintegrator] =      45000;
            turPrices[TurretType.h_e_desintegrator] =      60000;
            turPrices[TurretType.sh_e_desintegrator] =      80000;
            turPrices[TurretType.h_b_quarkrocket] =      65000;
            turPrices[TurretType.sh_e_chaoswave] =      125000;
            turPrices[TurretType.l_b_railgun_charged] =      20000;
            turPrices[TurretType.h_b_railgun_charged] =      30000;
            turPrices[TurretType.sh_b_railgun_charged] =      45000;
            turPrices[TurretType.h_b_am_artillery] =      28000;
            turPrices[TurretType.l_b_1320mmartillary] =      10000;
            turPrices[TurretType.s_b_seismic] =        400;
            turPrices[TurretType.m_b_seismic] =       1500;
            turPrices[TurretType.l_b_seismic] =       3000;
            turPrices[TurretType.l_b_stripminer] =      10500;
            turPrices[TurretType.s_e_mininglaser] =        450;
            turPrices[TurretType.m_e_mininglaser] =       1750;
            turPrices[TurretType.l_e_mininglaser] =       3800;
            turPrices[TurretType.l_e_striplaser] =      12500;
            turPrices[TurretType.h_b_metalstorm] =      50000;
            turPrices[TurretType.h_b_3x_am_canon] =      31000;
            turPrices[TurretType.l_b_2x_am_canon] =      22000;
            turPrices[TurretType.l_b_am_canon] =      20000;
            turPrices[TurretType.m_b_am_canon] =       6000;
            turPrices[TurretType.l_b_am_rifle] =      24000;
            turPrices[TurretType.m_b_am_machinegun] =       5000;
            turPrices[TurretType.s_b_am_machinegun] =        500;
            turPrices[TurretType.t_b_am_machinegun] =        100;
            turPrices[TurretType.l_b_WDrocket] =      80000;
            turPrices[TurretType.h_b_WDrocket] =     200000;
            turPrices[TurretType.h_b_aegis] =     125000;
            turPrices[TurretType.sh_b_quarkArtillery] =    2000000;
            // Tiers feed three places: the tooltip tier icon, the column of the icon sheet and the
            // drop table. none and BLANK get tier 4 here but never reach getIcon's or
            // GetDropChance's tier switch, because they have no category entry.
            turTiers[TurretType.none] = 4;
            turTiers[TurretType.BLANK] = 4;
            turTiers[TurretType.t_e_peashooter] = 4;
            turTiers[TurretType.t_e_pulser] = 4;
            turTiers[TurretType.s_b_toygun] = 4;
            turTiers[TurretType.s_e_oprailgun] = 4;
            turTiers[TurretType.t_e_blaster] = 4;
            turTiers[TurretType.s_e_fastblaster] = 4;
            turTiers[TurretType.s_e_basicblaster] = 4;
            turTiers[TurretType.s_e_advancedblaster] = 4;
            turTiers[TurretType.s_e_superheavyplasma] = 4;
            // The 620mm cannons are tier 1 despite their large and heavy sizes. GetDropChance
            // therefore gives l_b_620mmautocannon 0.12 and the two heavy variants 0.1, from the
            // tier 1 table.
            turTiers[TurretType.l_b_620mmautocannon] = 1;
            turTiers[TurretType.h_b_620mmautocannonx2] = 1;
            turTiers[TurretType.h_b_620mmautocannonx3] = 1;
            turTiers[TurretType.s_b_sillynuke] = 1;
            // The red pulse beams are all tier 4, while the t2 pulse beams further down are tier
            // 2. The two families therefore land in different drop tables and different icon
            // columns.
            turTiers[TurretType.s_e_smallpulsebeam] = 4;
            turTiers[TurretType.m_e_medpulsebeam] = 4;
            turTiers[TurretType.l_e_lrgpulsebeam] = 4;
            turTiers[TurretType.h_e_heavypulsebeam] = 4;
            turTiers[TurretType.sh_e_superheavypulsebeam] = 4;
            turTiers[TurretType.s_b_rocket] = 1;
            turTiers[TurretType.m_b_rocket] = 1;
            turTiers[TurretType.s_b_antimatter] = 2;
            turTiers[TurretType.m_b_antimatter] = 2;
            turTiers[TurretType.h_b_antimatter] = 2;
            turTiers[TurretType.m_b_graviton] = 2;
            turTiers[TurretType.l_b_graviton] = 2;
            turTiers[TurretType.h_b_graviton] = 2;
            turTiers[TurretType.sh_b_graviton] = 2;
            turTiers[TurretType.s_b_cluster] = 2;
            turTiers[TurretType.m_b_cluster] = 2;
            turTiers[TurretType.l_b_cluster] = 2;
            // Vortex coils and wrath are tier 3. getTip shows tier 3 as the tier25 icon, and
            // getIcon places it in the same column as tier 2.
            turTiers[TurretType.l_b_vortex] = 3;
            turTiers[TurretType.h_b_vortex2] = 3;
            turTiers[TurretType.h_b_vortex] = 3;
            turTiers[TurretType.sh_b_wrath] = 3;
            turTiers[TurretType.l_b_bola] = 2;
            turTiers[TurretType.f_b_machinegun1] = 1;
            turTiers[TurretType.t_b_shotgun1] = 1;
            turTiers[TurretType.s_b_shotgun1] = 1;
            turTiers[TurretType.l_b_shotgun1] = 1;
            turTiers[TurretType.t_b_machinegun1] = 1;
            turTiers[TurretType.s_b_vulcan1] = 1;
            turTiers[TurretType.s_b_machinegun1] = 1;
            turTiers[TurretType.m_b_machinegun1] = 1;
            turTiers[TurretType.t_b_150mmautocannon] = 1;
            turTiers[TurretType.s_b_220mmautocannon] = 1;
            turTiers[TurretType.m_b_380mmautocannon] = 1;
            turTiers[TurretType.s_b_150mmrepeater1] = 1;
            turTiers[TurretType.s_b_flak] = 1;
            turTiers[TurretType.m_b_flak] = 1;
            // Cryo and lance turrets are tier 4, so they drop at the flat tier 4 rate of 0.05 and
            // use the X = 1728 icon column, whatever their size.
            turTiers[TurretType.s_b_cryo] = 4;
            turTiers[TurretType.m_b_cryo] = 4;
            turTiers[TurretType.l_b_cryo] = 4;
            turTiers[TurretType.h_b_cryo] = 4;
            turTiers[TurretType.l_b_lance] = 4;
            turTiers[TurretType.h_b_lance] = 4;
            turTiers[TurretType.sh_b_lance] = 4;
            turTiers[TurretType.l_b_vulcancutthroat] = 1;
            // Every rail repeater, rail array and plain rail gun is tier 2, so all of them use the
            // tier 2 and 3 drop table and the X = 1664 ballistic icon column.
            turTiers[TurretType.t_b_railrepeater] = 2;
            turTiers[TurretType.s_b_railrepeater] = 2;
            turTiers[TurretType.s_b_railarray] = 2;
            turTiers[TurretType.m_b_railarray] = 2;
            turTiers[TurretType.s_b_railgun] = 2;
            turTiers[TurretType.m_b_railgun] = 2;
            turTiers[TurretType.l_b_railgun] = 2;
            turTiers[TurretType.h_b_railgunx2] = 2;
            turTiers[TurretType.h_b_railgun] = 2;
            turTiers[TurretType.h_b_railgunsuper] = 2;
            turTiers[TurretType.s_b_65mmmassdriver] = 1;
            turTiers[TurretType.m_b_95mmmassdriver] = 1;
            turTiers[TurretType.l_b_130mmmassdriver] = 1;
            turTiers[TurretType.l_b_hellbore] = 2;
            turTiers[TurretType.h_b_hellbore] = 2;
            turTiers[TurretType.h_b_hellhammer] = 2;
            turTiers[TurretType.s_e_t2pulsebeam] = 2;
            turTiers[TurretType.m_e_t2pulsebeam] = 2;
            turTiers[TurretType.l_e_t2pulsebeam] = 2;
            turTiers[TurretType.s_e_t2pulse] = 2;
            turTiers[TurretType.m_e_t2pulse] = 2;
            turTiers[TurretType.l_e_t2pulse] = 2;
            turTiers[TurretType.h_e_chaoswave] = 3;
            // The desintegrators are tier 4, and because their category is energy they also use X
            // = 1728, the column that tier 4 ballistic and energy icons share.
            turTiers[TurretType.l_e_desintegrator] = 4;
            turTiers[TurretType.h_e_desintegrator] = 4;
            turTiers[TurretType.sh_e_desintegrator] = 4;
            turTiers[TurretType.h_b_quarkrocket] = 4;
            turTiers[TurretType.sh_e_chaoswave] = 4;
            turTiers[TurretType.l_b_railgun_charged] = 2;
            turTiers[TurretType.h_b_railgun_charged] = 2;
            turTiers[TurretType.sh_b_railgun_charged] = 2;
            turTiers[TurretType.l_b_1320mmartillary] = 1;
            turTiers[TurretType.h_b_am_artillery] = 2;
            turTiers[TurretType.s_b_seismic] = 2;
            turTiers[TurretType.m_b_seismic] = 2;
            turTiers[TurretType.l_b_seismic] = 2;
            turTiers[TurretType.l_b_stripminer] = 2;
            turTiers[TurretType.s_e_mininglaser] = 2;
            turTiers[TurretType.m_e_mininglaser] = 2;
            turTiers[TurretType.l_e_mininglaser] = 2;
            turTiers[TurretType.l_e_striplaser] = 2;
            turTiers[TurretType.h_b_metalstorm] = 2;
            turTiers[TurretType.h_b_3x_am_canon] = 2;
            turTiers[TurretType.l_b_2x_am_canon] = 2;
            turTiers[TurretType.l_b_am_canon] = 2;
            turTiers[TurretType.m_b_am_canon] = 2;
            turTiers[TurretType.l_b_am_rifle] = 2;
            turTiers[TurretType.m_b_am_machinegun] = 2;
            turTiers[TurretType.s_b_am_machinegun] = 2;
            turTiers[TurretType.t_b_am_machinegun] = 2;
            turTiers[TurretType.l_b_WDrocket] = 4;
            turTiers[TurretType.h_b_WDrocket] = 4;
            turTiers[TurretType.h_b_aegis] = 3;
            turTiers[TurretType.sh_b_quarkArtillery] = 4;
            turNames[TurretType.l_b_1320mmartillary] = "Boom Cannon";

            beamEnergyUse[FireType.beam] = 0.1f;
            // Derives size and category from each enum name, so setupTurrets must run before
            // getIcon or GetDropChance, or both fall back to their defaults. The cast
            // (TurretType)i assumes the enum values run 0..Count-1 with no gaps.
            for (int i = 0; i < Enum.GetNames(typeof(TurretType)).Length; i++){
                // An enum value's ToString gives its declared name, for example "s_b_flak". A
                // number with no named member would give its digits, such as "57". Those split
                // into a single part, so the value would get the superHeavy size and no category.
                String s = ((TurretType)i).ToString();
                // The prefix before the first underscore gives the size and the second part gives
                // the category. For example, "h_b_railgun" splits into "h", "b" and "railgun":
                // heavy and ballistic.
                String[] split = s.Split('_');
                // Matching is exact and case-sensitive, so "sh" is its own case and never matches
                // "s". An upper-case prefix would fall to the default.
                switch (split[0]) {
                    case "f":
                        // The f prefix maps to TurretSize.fixe. Among the names used here only
                        // f_b_machinegun1 carries it, so only that type reaches the fixe rows of
                        // GetDropChance.
                        turSize[((TurretType)i)] = TurretSize.fixe;
                        break;
                    case "t":
                        turSize[((TurretType)i)] = TurretSize.tiny;
                        break;
                    case "s":
                        turSize[((TurretType)i)] = TurretSize.small;
                        break;
                    case "m":
                        turSize[((TurretType)i)] = TurretSize.medium;
                        break;
                    case "l":
                        turSize[((TurretType)i)] = TurretSize.large;
                        break;
                    case "h":
                        turSize[((TurretType)i)] = TurretSize.heavy;
                        break;
                    case "sh":
                        turSize[((TurretType)i)] = TurretSize.superHeavy;
                        break;
                    // A name with no size prefix lands here as superHeavy. Names without an
                    // underscore, such as "none" or "BLANK", are a single part, so
                    // the whole name is tested as the prefix.
                    default:
                        turSize[((TurretType)i)] = TurretSize.superHeavy;
                        break;
                }
                // Names without an underscore get no category entry at all. getIcon and
                // GetDropChance need one, so such types keep the default icon and a drop chance of
                // 0.
                if(split.Length>1) {
                    // Only the second part is read. "l_b_am_canon" splits into four parts, "l",
                    // "b", "am" and "canon", and everything after "b" is ignored.
                    switch (split[1]) {
                        case "b":
                            turCategory[((TurretType)i)] = TurretCategory.ballistic;
                            break;
                        case "e":
                            turCategory[((TurretType)i)] = TurretCategory.energy;
                            break;
                        // Any second part other than "e" counts as ballistic.
                        default:
                            turCategory[((TurretType)i)] = TurretCategory.ballistic;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Tooltips are built once per type and cached in turTips. Later changes, such as to
        /// AmROFmulti, do not reach a tip that is already cached. TurretType.none returns null and
        /// is never cached.
        /// </summary>
        public static ToolTip getTip(TurretType type) {
            // The cache is checked first, so a repeat call for the same type skips makeTurret and
            // every BULLETBAG lookup and returns the same ToolTip instance. Any change a caller
            // makes to that object is seen by every later caller.
            if(turTips.ContainsKey(type)) {
                return turTips[type];
            } else {
                // The turret is built through the full configTurret path, including the
                // bullet-based range post-pass. Building a tip therefore has the same BULLETBAG
                // dependencies as building a real turret.
                Turret t = makeTurret(type);
                if(t==null) {
                    return null;
                } else {
                    ToolTip tip = new ToolTip();
                    // ContainsKey keeps a missing name from throwing. A type that has a
                    // configTurret case but no entry in turNames, such as s_e_laser or
                    // s_e_railgun, gets the "Missing tip" title.
                    if(turNames.ContainsKey(type)) {
                        tip.tip = turNames[type];
                    } else {
                        tip.tip = "Missing tip";
                    }
                    // The image is copied only when the turret has art. Otherwise tip.image keeps
                    // whatever value a new ToolTip starts with.
                    if(t.art!=null) {
                        tip.image = t.art;
                    }
                    // Both checks test substrings anywhere in the name. If a name contains both
                    // "b_" and "e_", the energy text overwrites the ballistic text. If it contains
                    // neither, the description stays unset.
                    if(type.ToString().Contains("b_")) {
                        tip.description = "A ballistic turret. This weapon requires ammunition and will need to be reloaded once its internal storage is depleted";
                    }
                    if(type.ToString().Contains("e_")) {
                        tip.description = "An energy turret. This weapon draws energy directly from the ship's power grid in order to fire each shot.";
                    }
                    // totalDamage starts at 0. It stays 0 for a beam or explosive bullet whose
                    // damage map is null, and in that case no energy stat is added at all.
                    uint totalDamage = 0;
                    // range is set on every branch below before the Range stat reads it. It is
                    // worked out here from the bullet, not read from t.range, with the same
                    // formula the configTurret post-pass uses for projectiles.
                    float range;
                    // Beam damage is the sum of every cell in a width×width damage map. A map of
                    // width 3 with 5 in each cell shows 45. The total is a uint, so a large map
                    // can wrap around.
                    if (t.isBeam) {
                        // A second beam is built just for the tooltip. Its collisionMap is the
                        // index into BULLETBAG.damageMaps, and a null map skips the thermal stat
                        // but still leaves the beam's range for the Range stat.
                        BulletBeam b = BULLETBAG.makeBulletBeam(type);
                        ProceduralDamageMap p = BULLETBAG.damageMaps[b.collisionMap];
                        range = b.range;
                        if (p != null) {
                            // With width 0 neither loop runs, so the stat reads 0.
                            for(int i = 0; i<p.width; i++) {
                                for(int j = 0; j<p.width; j++) {
                                    totalDamage += p.getDamage(i, j);
                                }
                            }
                            // The energy stats are added with the extra flag true. The plain stats
                            // further down, such as Range and Fire rate, leave it off.
                            tip.addStat("Thermal energy", totalDamage.ToString(),true);
                        }
                    } else {
                        // This is the second makeBullet call for this type. The first ran in
                        // configTurret's post-pass while makeTurret was building t.
                        Bullet b = BULLETBAG.makeBullet(type);
                        // Kinetic bullets show only their kinetic energy. The armor and shield
                        // multipliers and the damage graph appear only for explosive bullets.
                        if(b.kinetic) {
                            // kineticEnergy goes straight into the uint total without a cast, so
                            // it is shown as a whole number.
                            totalDamage = b.kineticEnergy;
                            tip.addStat("Kinetic energy", totalDamage.ToString(),true);
                        } else {
                            // addGraph is called before the null check, so it can receive a null
                            // map.
                            ProceduralDamageMap p = BULLETBAG.damageMaps[b.collisionMap];
                            tip.addGraph(p);
                            if (p != null) {
                                for (int i = 0; i < p.width; i++) {
                                    for (int j = 0; j < p.width; j++) {
                                        totalDamage += p.getDamage(i, j);
                                    }
                                }
                                tip.addStat("Explosive energy", totalDamage.ToString(),true);
                            }
                            // A multiplier is listed only when it differs from 1, so neutral
                            // values stay out of the tip.
                            if(b.armorDamageMulti!=1) {
                                // The multiplier gets a trailing "x", so a value of 2 reads "2x".
                                tip.addStat("Armor multiplier", b.armorDamageMulti.ToString()+"x");
                            }
                            if (b.shieldDamageMulti != 1) {
                                tip.addStat("Shield multiplier", b.shieldDamageMulti.ToString()+"x");
                            }
                        }
                        // Only projectile turrets reach this check, because it sits inside the
                        // non-beam branch.
                        if(t.isSiege) {
                            tip.addStat("Requires Siege", "True",false,true);
                        }
                        if (b.anim != null) {
                            if (b.anim is ParameterBulletAnim) {
                                ParameterBulletAnim param = b.anim as ParameterBulletAnim;
                                // This is the same kinematic formula as the configTurret
                                // post-pass. For speed 8, lifespan 3 and accelRate 2 it gives 24 +
                                // 9 = 33.
                                range = b.speed * b.lifespan + 0.5f * (param.accelRate * b.lifespan * b.lifespan);
                            } else {
                                // Without an accelerating animation the bullet is taken to cover
                                // speed × lifespan, for example 12 × 2.5 = 30.
                                range = b.speed * b.lifespan;
                            }
                        } else {
                            // A bullet with no animation at all is treated as constant speed, the
                            // same as a non-parameter animation.
                            range = b.speed * b.lifespan;
                        }
                    }
                    // Volley count appears only when more than one bullet is fired per shot.
                    // t_b_shotgun1 shows 8, while sh_b_wrath sets bulletCount to 1 and shows
                    // nothing, even with four barrels.
                    if(t.bulletCount>1) {
                        tip.addStat("Volley count", t.bulletCount.ToString());
                    }

                    // A float range goes to the double overload of Math.Round, which rounds to two
                    // decimals: 26.456 shows as 26.46. ToString uses the current culture's decimal
                    // separator.
                    tip.addStat("Range", Math.Round(range,2).ToString());
                    // shotCost and maxEnergy are shown as configTurret set them. f_b_machinegun1
                    // shows a shot cost of 1.25 and storage of 12.5.
                    tip.addStat("Shot cost", Math.Round(t.shotCost,2).ToString());
                    tip.addStat("Storage", Math.Round(t.maxEnergy,2).ToString());

                    // maxRate holds the seconds between shots, and the tip shows its inverse. For
                    // example, 0.25 s shows as 4/s. A maxRate of 0 would show as infinity.
                    tip.addStat("Fire rate", Math.Round(1 / t.maxRate, 2).ToString()+"/s");
                    // This is the rotation speed after configTurret's post-pass, so a projectile
                    // turret shows 0.8 of its case value: t_e_blaster's 2.8 shows as 2.24 rad/s.
                    // Beam turrets show their case value.
                    tip.addStat("Rotation rate", Math.Round(t.rotationSpeed, 2).ToString() + "rad/s");
                    // A type with no tier entry, such as s_e_laser, shows no tier icon.
                    if(turTiers.ContainsKey(type)) {
                        // Tier 3 maps to the tier25 icon and tier 4 to tier3, so the icon names
                        // sit one step off the stored tier numbers. A missing or unknown tier
                        // shows no icon.
                        switch(turTiers[type]) {
                            case (1):
                                tip.tierIcontype = TierIcon.tier1;
                                break;
                            case (2):
                                tip.tierIcontype = TierIcon.tier2;
                                break;
                            case (3):
                                tip.tierIcontype = TierIcon.tier25;
                                break;
                            case (4):
                                tip.tierIcontype = TierIcon.tier3;
                                break;
                            default:
                                tip.tierIcontype = TierIcon.none;
                                break;
                        }
                    } else {
                        tip.tierIcontype = TierIcon.none;
                    }
                    // The tip is cached only after every stat has been added. If BULLETBAG throws
                    // earlier in the method, nothing is stored and the next call tries again.
                    turTips[type] = tip;
                    return tip;
                }
            }
        }
        /// <summary>
        /// Returns a 64×64 cell of the icon sheet. The origin cell (0,0) is the fallback whenever
        /// the size, category or tier is missing.
        /// </summary>
        public static Rectangle getIcon(TurretType type) {
            // Only X and Y move below. The 64×64 size stays fixed for every type.
            Rectangle r = new Rectangle(0, 0, 64, 64);
            // All three tables must hold the type. none and BLANK fail the category check, and a
            // type with no tier, such as s_e_railgun, fails the tier check.
            if(turSize.ContainsKey(type) && turCategory.ContainsKey(type) && turTiers.ContainsKey(type)) {
                // Worked example: s_b_flak is small, ballistic and tier 1, so it ends at X 1536, Y
                // 256. l_e_t2pulse is large, energy and tier 2, so it ends at X 1600, Y 192.
                TurretSize f = turSize[type];
                // Tiny has no case here, so a tiny turret keeps Y = 0.
                switch(f) {
                    case TurretSize.fixe:
                    case TurretSize.small:
                    case TurretSize.medium:
                        r.Y = 256;
                        break;
                    case TurretSize.large:
                    case TurretSize.heavy:
                    case TurretSize.superHeavy:
                        r.Y = 192;
                        break;
                }
                TurretCategory c = turCategory[type];
                // The setupTurrets loop assigns only ballistic or energy, and both have a case
                // here, so X always comes from one of the two tier switches.
                switch(c) {
                    case TurretCategory.ballistic:
                        // Ballistic and energy icons share a column for tiers 1 and 4. For tiers 2
                        // and 3, ballistic uses X 1664 and energy uses X 1600.
                        switch(turTiers[type]) {
                            case 1:
                                r.X = 1536;
                                break;
                            case 2:
                            case 3:
                                r.X = 1664;
                                break;
                            case 4:
                                r.X = 1728;
                                break;
                        }
                        break;
                    case TurretCategory.energy:
                        // A tier outside 1 to 4 would leave X at 0 while Y has already moved,
                        // which gives a cell in the first column of the size row.
                        switch (turTiers[type]) {
                            case 1:
                                r.X = 1536;
                                break;
                            case 2:
                            case 3:
                                r.X = 1600;
                                break;
                            case 4:
                                r.X = 1728;
                                break;
                        }
                        break;
                }
            }
            return r;
        }
        /// <summary>
        /// Every type except none gets a fresh Turret, including types with no case in
        /// configTurret. Those keep the Turret defaults apart from the range post-pass.
        /// </summary>
        public static Turret makeTurret(TurretType type) {
            // Only none returns early. BLANK and every other value go through configTurret and its
            // BULLETBAG post-pass, whether or not the switch has a case for them.
            if (type != TurretType.none) {
                Turret toReturn = new Turret();
                // configTurret fills the new object in place and returns nothing, so the instance
                // created here is the one returned.
                configTurret(type, toReturn);
                return toReturn;
            }
            return null;
        }
        /// <summary>
        /// Fills an existing turret from its type. The switch sets per-type stats, then a shared
        /// pass derives range and bullet speed.
        /// </summary>
        public static void configTurret(TurretType type, Turret t) {
            // Each case sets the stats of one type. configTurret itself resets nothing first, so a
            // Turret passed in directly keeps its earlier values in any field the new case leaves
            // out. A turret from makeTurret starts from the Turret defaults.
            switch (type) {
                case (TurretType.t_e_peashooter):
                    t.setArt(3);
                    // Each case writes type explicitly. The post-pass builds its bullet from
                    // t.type, not from the type parameter, so the value written here decides which
                    // bullet sets the range and bullet speed.
                    t.type = TurretType.t_e_peashooter;
                    t.isBeam = false;
                    // Here shotCost equals maxEnergy, so storage holds exactly one shot: 6 of 6.
                    t.shotCost = 6f;
                    t.maxEnergy = 6f;
                    // An interval of 0.3 s between shots shows in the tooltip as 3.33/s.
                    t.maxRate = 0.3f;
                    t.rotationSpeed = 2.2f;
                    t.outSoundIndex = 0;
                    t.inSoundIndex = 13;
                    t.barrelLength = 3;
                    break;
                case (TurretType.t_e_pulser):
                    t.setArt(0);
                    t.type = TurretType.t_e_pulser;
                    t.isBeam = false;
                    // Storage of 6 over a cost of 1.5 gives four shots before the store is empty.
                    t.shotCost = 1.5f;
                    t.maxEnergy = 6;
                    // An interval of 0.1 s shows as 10/s.
                    t.maxRate = 0.1f;
                    t.rotationSpeed = 2.9f;
                    t.outSoundIndex = 0;
                    t.inSoundIndex = 13;
                    t.barrelLength = 3;
                    break;
                case (TurretType.t_e_blaster):
                    t.setArt(1);
                    t.type = TurretType.t_e_blaster;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    t.maxEnergy = 6f;
                    t.maxRate = 0.2f;
                    t.rotationSpeed = 2.8f;
                    t.outSoundIndex = 0;
                    t.inSoundIndex = 13;
                    t.muzzleFlash = 1;
                    t.barrelLength = 2;
                    break;
                //s_super_heavy_plasma
                case (TurretType.s_e_superheavyplasma):
                    // This art index, 14, is shared with both s_e rail gun cases further down.
                    t.setArt(14);
                    t.type = TurretType.s_e_superheavyplasma;
                    t.isBeam = false;
                    // Each s_e plasma cannon sets maxEnergy equal to shotCost: 55, 35, 20 and 16.
                    // Each holds one shot of storage.
                    t.shotCost = 55f;
                    t.maxEnergy = 55f;
                    t.maxRate = 1.0f;
                    t.rotationSpeed = 1.2f;
                    t.outSoundIndex = 75;
                    t.inSoundIndex = 75;
                    t.barrelLength = 12;
                    t.muzzleFlash = 18;
                    break;
                //s_fast_blaster
                case (TurretType.s_e_fastblaster):
                    t.setArt(13);
                    t.type = TurretType.s_e_fastblaster;
                    t.isBeam = false;
                    t.shotCost = 35f;
                    t.maxEnergy = 35f;
                    // An interval of 0.8 s shows as 1.25/s, faster than the 1.0 s of the super
                    // heavy plasma above it.
                    t.maxRate = 0.8f;
                    t.rotationSpeed = 1.4f;
                    t.outSoundIndex = 74;
                    t.inSoundIndex = 74;
                    t.barrelLength = 10;
                    t.muzzleFlash = 18;
                    break;
                //s_advanced_blaster
                case (TurretType.s_e_advancedblaster):
                    t.setArt(12);
                    t.type = TurretType.s_e_advancedblaster;
                    t.isBeam = false;
                    t.shotCost = 20f;
                    t.maxEnergy = 20f;
                    t.maxRate = 0.6f;
                    t.rotationSpeed = 1.6f;
                    t.outSoundIndex = 73;
                    t.inSoundIndex = 73;
                    t.barrelLength = 10;
                    t.muzzleFlash = 17;
                    break;
                //s_basic_blaster
                case (TurretType.s_e_basicblaster):
                    t.setArt(11);
                    t.type = TurretType.s_e_basicblaster;
                    t.isBeam = false;
                    t.shotCost = 16f;
                    t.maxEnergy = 16f;
                    t.maxRate = 0.4f;
                    t.rotationSpeed = 1.8f;
                    t.outSoundIndex = 72;
                    t.inSoundIndex = 72;
                    t.barrelLength = 8;
                    t.muzzleFlash = 16;
                    break;
                //FIXED__machinegun1
                case (TurretType.f_b_machinegun1):
                    // The art index here is -1, the only negative index among the cases.
                    t.setArt(-1);
                    t.type = TurretType.f_b_machinegun1;
                    t.isBeam = false;
                    t.shotCost = 1.25f;
                    // Writing storage as shotCost × N means the turret holds N shots before it
                    // reloads: 1.25 × 10 = 12.5.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 0.4f;
                    // Projectile cases set inaccuracy. The t_e energy cases above leave it at
                    // whatever the Turret already held.
                    t.inaccuracy = 0.07f;
                    t.rotationSpeed = 2.4f;
                    t.outSoundIndex = 79;
                    t.inSoundIndex = 14;
                    t.barrelLength = 3;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //t_shotgun
                case (TurretType.t_b_shotgun1):
                    t.setArt(0);
                    t.type = TurretType.t_b_shotgun1;
                    t.isBeam = false;
                    t.shotCost = 11.5f;
                    // Four shots of storage: 11.5 × 4 = 46.
                    t.maxEnergy = t.shotCost * 4f;
                    t.maxRate = 1f;
                    t.inaccuracy = 0.18f;
                    t.rotationSpeed = 2.9f;
                    t.outSoundIndex = 76;
                    t.inSoundIndex = 14;
                    t.barrelLength = 3;
                    t.muzzleFlash = 4;
                    // A bulletCount of 8 is what getTip lists as Volley count.
                    t.bulletCount = 8;
                    break;
                //s_shotgun
                case (TurretType.s_b_shotgun1):
                    t.setArt(33);
                    t.type = TurretType.s_b_shotgun1;
                    t.isBeam = false;
                    t.shotCost = 18.5f;
                    t.maxEnergy = t.shotCost * 4f;
                    t.maxRate = 1f;
                    t.inaccuracy = 0.17f;
                    t.rotationSpeed = 2.4f;
                    t.outSoundIndex = 77;
                    t.inSoundIndex = 14;
                    t.barrelLength = 3;
                    t.muzzleFlash = 4;
                    // Sixteen bullets per shot, double the tiny version. The large hail cannon
                    // sets 48.
                    t.bulletCount = 16;
                    break;
                //l_shotgun
                case (TurretType.l_b_shotgun1):
                    t.setArt(34);
                    t.type = TurretType.l_b_shotgun1;
                    t.isBeam = false;
                    t.shotCost = 70f;
                    t.maxEnergy = t.shotCost * 4f;
                    // An interval of 1.05 s shows as 0.95/s, since 1/1.05 ≈ 0.952.
                    t.maxRate = 1.05f;
                    t.inaccuracy = 0.16f;
                    t.rotationSpeed = 1.9f;
                    t.outSoundIndex = 78;
                    t.inSoundIndex = 14;
                    t.barrelLength = 3;
                    t.muzzleFlash = 4;
                    t.bulletCount = 48;
                    break;
                //TINY__machinegun1
                case (TurretType.t_b_machinegun1):
                    t.setArt(0);
                    t.type = TurretType.t_b_machinegun1;
                    t.isBeam = false;
                    t.shotCost = 3.5f;
                    // Thirty shots of storage: 3.5 × 30 = 105.
                    t.maxEnergy = t.shotCost * 30f;
                    t.maxRate = 0.33f;
                    t.inaccuracy = 0.09f;
                    t.rotationSpeed = 2.4f;
                    t.outSoundIndex = 21;
                    t.inSoundIndex = 14;
                    t.barrelLength = 3;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //s_toygun
                case (TurretType.s_b_toygun):
                    t.setArt(1);
                    t.type = TurretType.s_b_toygun;
                    t.isBeam = false;
                    t.shotCost = 0.4f;
                    // 0.4 × 80 = 32 of storage.
                    t.maxEnergy = t.shotCost * 80f;
                    t.maxRate = 0.25f;
                    t.inaccuracy = 0.095f;
                    t.rotationSpeed = 2.2f;
                    t.outSoundIndex = 21;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //s_machinegun1
                case (TurretType.s_b_machinegun1):
                    t.setArt(1);
                    t.type = TurretType.s_b_machinegun1;
                    t.isBeam = false;
                    t.shotCost = 3.4f;
                    // 3.4 × 60 = 204 of storage. An interval of 0.15 s shows as 6.67/s.
                    t.maxEnergy = t.shotCost * 60f;
                    t.maxRate = 0.15f;
                    t.inaccuracy = 0.095f;
                    t.rotationSpeed = 2.2f;
                    t.outSoundIndex = 21;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //s_vulcan1
                case (TurretType.s_b_vulcan1):
                    t.setArt(4);
                    t.type = TurretType.s_b_vulcan1;
                    t.isBeam = false;
                    t.shotCost = 5f;
                    // 5 × 55 = 275. The 0.018 inaccuracy is far tighter than the 0.09 to 0.1 of
                    // the machine guns around it.
                    t.maxEnergy = t.shotCost * 55f;
                    t.maxRate = 0.18f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 2.6f;
                    t.outSoundIndex = 80;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //m_machinegun1
                case (TurretType.m_b_machinegun1):
                    t.setArt(2);
                    t.type = TurretType.m_b_machinegun1;
                    t.isBeam = false;
                    t.shotCost = 3.2f;
                    // 3.2 × 70 = 224, with an interval of 0.1 s shown as 10/s.
                    t.maxEnergy = t.shotCost * 70f;
                    t.maxRate = 0.1f;
                    t.inaccuracy = 0.1f;
                    t.rotationSpeed = 2f;
                    t.outSoundIndex = 21;
                    t.inSoundIndex = 14;
                    t.barrelLength = 5;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //t_small_autocannon
                case (TurretType.t_b_150mmautocannon):
                    t.setArt(3);
                    t.type = TurretType.t_b_150mmautocannon;
                    t.isBeam = false;
                    t.shotCost = 10.7f;
                    // 10.7 × 16 = 171.2 of storage.
                    t.maxEnergy = t.shotCost * 16f;
                    t.maxRate = 0.87f;
                    t.inaccuracy = 0.06f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 20;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 1;
                    t.shellCasing = 6;
                    break;
                //s_220mmautocannon
                case (TurretType.s_b_220mmautocannon):
                    t.setArt(4);
                    t.type = TurretType.s_b_220mmautocannon;
                    t.isBeam = false;
                    t.shotCost = 17.5f;
                    // 17.5 × 16 = 280.
                    t.maxEnergy = t.shotCost * 16f;
                    t.maxRate = 0.91f;
                    t.inaccuracy = 0.05f;
                    t.rotationSpeed = 0.7f;
                    t.outSoundIndex = 19;
                    t.inSoundIndex = 14;
                    t.barrelLength = 5;
                    t.muzzleFlash = 2;
                    t.shellCasing = 7;
                    break;
                //s_150mmrepeater1
                case (TurretType.s_b_150mmrepeater1):
                    t.setArt(4);
                    t.type = TurretType.s_b_150mmrepeater1;
                    t.isBeam = false;
                    t.shotCost = 9f;
                    // 9 × 18 = 162, with an interval of 0.46 s shown as 2.17/s.
                    t.maxEnergy = t.shotCost * 18f;
                    t.maxRate = 0.46f;
                    t.inaccuracy = 0.06f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 20;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 1;
                    t.shellCasing = 6;
                    break;
                //m_380mmautocannon
                case (TurretType.m_b_380mmautocannon):
                    t.setArt(5);
                    t.type = TurretType.m_b_380mmautocannon;
                    t.isBeam = false;
                    t.shotCost = 34f;
                    // 34 × 14 = 476.
                    t.maxEnergy = t.shotCost * 14f;
                    t.maxRate = 0.95f;
                    t.inaccuracy = 0.04f;
                    t.rotationSpeed = 0.55f;
                    t.outSoundIndex = 18;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 3;
                    t.shellCasing = 8;
                    break;
                //l_620mmautocannon
                case (TurretType.l_b_620mmautocannon):
                    t.setArt(6);
                    t.type = TurretType.l_b_620mmautocannon;
                    t.isBeam = false;
                    t.shotCost = 60f;
                    // 60 × 8 = 480.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 0.95f;
                    t.inaccuracy = 0.022f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 81;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 22;
                    t.shellCasing = 21;
                    break;
                //h_620mmautocannonx2
                case (TurretType.h_b_620mmautocannonx2):
                    t.setArt(7);
                    t.type = TurretType.h_b_620mmautocannonx2;
                    t.isBeam = false;
                    t.shotCost = 100f;
                    // 100 × 12 = 1200 of storage. Together with bulletCount 2 and the two barrels
                    // below, the tooltip shows Volley count 2.
                    t.maxEnergy = t.shotCost * 12f;
                    t.maxRate = 1.2f;
                    t.bulletCount = 2;
                    t.inaccuracy = 0.025f;
                    t.rotationSpeed = 0.45f;
                    t.outSoundIndex = 81;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 22;
                    t.shellCasing = 21;
                    // Barrel offsets are in turret-local units, with negative Y ahead of the
                    // pivot. Each addBarrel adds one muzzle point.
                    t.addBarrel(new Vector2(-4, -14));
                    t.addBarrel(new Vector2(4, -14));
                    break;
                //h_620mmautocannonx3
                case (TurretType.h_b_620mmautocannonx3):
                    t.setArt(8);
                    t.type = TurretType.h_b_620mmautocannonx3;
                    t.isBeam = false;
                    t.shotCost = 90f;
                    // Only three shots of storage, 90 × 3 = 270, against a short 0.2 s interval
                    // that shows as 5/s.
                    t.maxEnergy = t.shotCost * 3f;
                    t.maxRate = 0.2f;
                    t.inaccuracy = 0.028f;
                    t.rotationSpeed = 0.4f;
                    t.outSoundIndex = 81;
                    t.inSoundIndex = 14;
                    t.barrelLength = 8;
                    t.muzzleFlash = 22;
                    t.shellCasing = 21;
                    // Three barrels 8 apart, centred on X = 0 at Y = -16.
                    t.addBarrel(new Vector2(-8, -16));
                    t.addBarrel(new Vector2(0, -16));
                    t.addBarrel(new Vector2(8, -16));
                    break;
                //l_1320mm_artillary
                case (TurretType.l_b_1320mmartillary):
                    t.setArt(9);
                    t.type = TurretType.l_b_1320mmartillary;
                    t.isBeam = false;
                    t.shotCost = 500f;
                    // Storage equals one shot. An interval of 8.4 s shows as 0.12/s, since 1/8.4 ≈
                    // 0.119.
                    t.maxEnergy = t.shotCost * 1f;
                    t.maxRate = 8.4f;
                    t.inaccuracy = 0.02f;
                    t.rotationSpeed = 0.1f;
                    t.outSoundIndex = 18;
                    t.inSoundIndex = 14;
                    t.barrelLength = 20;
                    t.muzzleFlash = 13;
                    t.shellCasing = 8;
                    break;
                case (TurretType.s_b_sillynuke):
                    // Uses the same rate, rotation, sounds and barrel length as the 1320mm
                    // artillery, but art index 4 and double the shot cost.
                    t.setArt(4);
                    t.type = TurretType.s_b_sillynuke;
                    t.isBeam = false;
                    t.shotCost = 1000f;
                    t.maxEnergy = t.shotCost * 1f;
                    t.maxRate = 8.4f;
                    t.inaccuracy = 0.002f;
                    t.rotationSpeed = 0.1f;
                    t.outSoundIndex = 18;
                    t.inSoundIndex = 14;
                    t.barrelLength = 20;
                    t.muzzleFlash = 13;
                    t.shellCasing = 8;
                    break;
                //s_small_laser
                case (TurretType.s_e_laser):
                    // This case sets only art, type and isBeam. Cost, storage, rate and rotation
                    // keep the Turret's current values, which for makeTurret are the defaults.
                    t.setArt(6);
                    t.type = TurretType.s_e_laser;
                    t.isBeam = false;
                    break;
                //s_railgun
                case (TurretType.s_e_railgun):
                    // s_e_railgun has a case here but no name, price or tier in setupTurrets. Its
                    // tooltip gets the placeholder title and no tier icon, getIcon returns the
                    // (0,0) cell, and its drop chance is 0.
                    t.setArt(14);
                    t.type = TurretType.s_e_railgun;
                    t.isBeam = false;
                    t.shotCost = 30f;
                    t.maxEnergy = 30f;
                    t.maxRate = 0.2f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 15;
                    t.inSoundIndex = 14;
                    t.barrelLength = 8;
                    t.muzzleFlash = 1;
                    break;
                //s_railgun_Op
                case (TurretType.s_e_oprailgun):
                    t.setArt(14);
                    t.type = TurretType.s_e_oprailgun;
                    t.isBeam = false;
                    // Storage equals one 45-point shot.
                    t.shotCost = 45f;
                    t.maxEnergy = 45f;
                    t.maxRate = 0.3f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 15;
                    t.inSoundIndex = 14;
                    t.barrelLength = 8;
                    t.muzzleFlash = 1;
                    break;
                //s_smallpulsebeam
                case (TurretType.s_e_smallpulsebeam):
                    t.setArt(15);
                    t.type = TurretType.s_e_smallpulsebeam;
                    t.isBeam = true;
                    // As a beam, this turret's tooltip shows Thermal energy from the beam's damage
                    // map instead of kinetic or explosive energy.
                    t.shotCost = 65f;
                    t.maxEnergy = 10f;
                    t.maxRate = 1f;
                    t.inaccuracy = 0.04f;
                    t.rotationSpeed = 1.8f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 7;
                    break;
                //m_pulsebeam
                case (TurretType.m_e_medpulsebeam):
                    t.setArt(16);
                    t.type = TurretType.m_e_medpulsebeam;
                    t.isBeam = true;
                    t.shotCost = 80f;
                    // 80 × 10 = 800 of storage. An interval of 1.4 s shows as 0.71/s.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 1.4f;
                    t.inaccuracy = 0.035f;
                    t.rotationSpeed = 1.6f;
                    t.outSoundIndex = 58;
                    t.inSoundIndex = 14;
                    t.barrelLength = 10;
                    break;
                //l_lrgpulsebeam
                case (TurretType.l_e_lrgpulsebeam):
                    t.setArt(17);
                    t.type = TurretType.l_e_lrgpulsebeam;
                    t.isBeam = true;
                    t.shotCost = 360f;
                    t.maxEnergy = 40f;
                    t.maxRate = 1.8f;
                    t.inaccuracy = 0.03f;
                    t.rotationSpeed = 1.4f;
                    t.outSoundIndex = 59;
                    t.inSoundIndex = 14;
                    t.barrelLength = -1;
                    break;
                //h_heavypulsebeam
                case (TurretType.h_e_heavypulsebeam):
                    t.setArt(18);
                    t.type = TurretType.h_e_heavypulsebeam;
                    t.isBeam = true;
                    t.shotCost = 100f;
                    t.maxEnergy = 100f;
                    // An interval of 2.4 s shows as 0.42/s.
                    t.maxRate = 2.4f;
                    t.inaccuracy = 0.025f;
                    t.rotationSpeed = 1.2f;
                    t.outSoundIndex = 60;
                    t.inSoundIndex = 14;
                    t.barrelLength = 0;
                    break;
                //sh_superheavypulsebeam
                case (TurretType.sh_e_superheavypulsebeam):
                    t.setArt(19);
                    t.type = TurretType.sh_e_superheavypulsebeam;
                    t.isBeam = true;
                    t.shotCost = 300f;
                    t.maxEnergy = 300f;
                    // An interval of 3.6 s shows as 0.28/s.
                    t.maxRate = 3.6f;
                    t.inaccuracy = 0.02f;
                    t.rotationSpeed = 1.0f;
                    t.outSoundIndex = 61;
                    t.inSoundIndex = 14;
                    t.barrelLength = -4;
                    break;
                //s_rocket
                case (TurretType.s_b_rocket):
                    t.setArt(30);
                    t.type = TurretType.s_b_rocket;
                    t.isBeam = false;
                    t.shotCost = 18f;
                    // 18 × 5 = 90, five rockets of storage.
                    t.maxEnergy = t.shotCost * 5f;
                    t.maxRate = 0.93f;
                    t.inaccuracy = 0.06f;
                    t.rotationSpeed = 1.2f;
                    t.outSoundIndex = 32;
                    t.inSoundIndex = 0;
                    t.barrelLength = 0;
                    break;
                //m_rocket
                case (TurretType.m_b_rocket):
                    t.setArt(31);
                    t.type = TurretType.m_b_rocket;
                    t.isBeam = false;
                    t.shotCost = 39f;
                    // 39 × 8 = 312.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 1.075f;
                    t.inaccuracy = 0.08f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 32;
                    t.inSoundIndex = 0;
                    t.barrelLength = 0;
                    break;
                //virginityguard
                case (TurretType.l_b_vulcancutthroat):
                    t.setArt(32);
                    t.type = TurretType.l_b_vulcancutthroat;
                    t.isBeam = false;
                    t.shotCost = 9f;
                    // 9 × 100 = 900, which is 100 shots, the deepest store among the machine gun
                    // and vulcan cases.
                    t.maxEnergy = t.shotCost * 100f;
                    // An interval of 0.09 s shows as 11.11/s.
                    t.maxRate = 0.09f;
                    // The spread settings keep inaccuracy between minSpread and maxSpread, with
                    // spreadGain and spreadLose as the two rates.
                    t.minSpread = 0.0666f;
                    // inaccuracy starts equal to minSpread, the low end of the spread range.
                    t.inaccuracy = 0.0666f;
                    t.spreadGain = 0.01f;
                    t.spreadLose = 0.05f;
                    t.maxSpread = 0.18f;
                    t.rotationSpeed = 0.666f;
                    t.outSoundIndex = 39;
                    t.inSoundIndex = 14;
                    t.barrelLength = 16;
                    t.muzzleFlash = 3;
                    t.shellCasing = 8;
                    break;
                //ttiny_peashooter
                case (TurretType.t_b_railrepeater):
                    t.setArt(23);
                    t.type = TurretType.t_b_railrepeater;
                    t.isBeam = false;
                    t.shotCost = 11.2f;
                    // 11.2 × 10 = 112.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 0.59f;
                    t.inaccuracy = 0.025f;
                    // 3.9 rad/s here becomes 3.12 rad/s after the post-pass scaling, and the
                    // tooltip shows 3.12.
                    t.rotationSpeed = 3.9f;
                    t.outSoundIndex = 48;
                    t.inSoundIndex = 13;
                    t.barrelLength = 3;
                    t.muzzleFlash = 23;
                    break;
                //s_peashooter
                case (TurretType.s_b_railrepeater):
                    t.setArt(22);
                    t.type = TurretType.s_b_railrepeater;
                    t.isBeam = false;
                    t.shotCost = 17.7f;
                    t.maxEnergy = t.shotCost * 12f;
                    t.maxRate = 0.59f;
                    t.inaccuracy = 0.025f;
                    t.rotationSpeed = 3.6f;
                    t.outSoundIndex = 56;
                    t.inSoundIndex = 13;
                    t.barrelLength = 4;
                    t.muzzleFlash = 23;
                    break;
                //s_railarray
                case (TurretType.s_b_railarray):
                    t.setArt(20);
                    t.type = TurretType.s_b_railarray;
                    t.isBeam = false;
                    t.shotCost = 8.8f;
                    // 8.8 × 25 = 220.
                    t.maxEnergy = t.shotCost * 25f;
                    t.maxRate = 0.40f;
                    t.inaccuracy = 0.035f;
                    t.rotationSpeed = 2.3f;
                    t.outSoundIndex = 49;
                    t.inSoundIndex = 13;
                    t.barrelLength = 3;
                    t.muzzleFlash = 23;
                    // Four barrels at X -3, 1, -1 and 3, all at Y -4, added in that order.
                    t.addBarrel(new Vector2(-3, -4));
                    t.addBarrel(new Vector2(1, -4));
                    t.addBarrel(new Vector2(-1, -4));
                    t.addBarrel(new Vector2(3, -4));
                    break;
                //m_rail_array
                case (TurretType.m_b_railarray):
                    t.setArt(21);
                    t.type = TurretType.m_b_railarray;
                    t.isBeam = false;
                    t.shotCost = 7.9f;
                    // 7.9 × 35 = 276.5. An interval of 0.2 s shows as 5/s.
                    t.maxEnergy = t.shotCost * 35f;
                    t.maxRate = 0.20f;
                    t.inaccuracy = 0.035f;
                    t.rotationSpeed = 2.0f;
                    t.outSoundIndex = 50;
                    t.inSoundIndex = 13;
                    t.barrelLength = 4;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-4, -5));
                    t.addBarrel(new Vector2(2, -5));
                    t.addBarrel(new Vector2(-2, -5));
                    t.addBarrel(new Vector2(4, -5));
                    break;
                //s_railgun
                case (TurretType.s_b_railgun):
                    t.setArt(28);
                    t.type = TurretType.s_b_railgun;
                    t.isBeam = false;
                    t.shotCost = 30f;
                    // 30 × 5 = 150.
                    t.maxEnergy = t.shotCost * 5f;
                    t.maxRate = 1.075f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 51;
                    t.inSoundIndex = 13;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    break;
                //m_railgun
                case (TurretType.m_b_railgun):
                    t.setArt(27);
                    t.type = TurretType.m_b_railgun;
                    t.isBeam = false;
                    t.shotCost = 62.5f;
                    // 62.5 × 6 = 375.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.2f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.7f;
                    t.outSoundIndex = 52;
                    t.inSoundIndex = 13;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    break;
                //l_railgun
                case (TurretType.l_b_railgun):
                    t.setArt(26);
                    t.type = TurretType.l_b_railgun;
                    t.isBeam = false;
                    t.shotCost = 140f;
                    // 140 × 6 = 840. l_b_hellbore and h_b_hellbore below use the same cost,
                    // storage, rate and barrel length.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    break;
                //h_railgunx2
                case (TurretType.h_b_railgunx2):
                    t.setArt(24);
                    t.type = TurretType.h_b_railgunx2;
                    t.isBeam = false;
                    t.shotCost = 120f;
                    // 120 × 14 = 1680 of storage, for two barrels added below.
                    t.maxEnergy = t.shotCost * 14f;
                    t.maxRate = 0.64f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-3, -16));
                    t.addBarrel(new Vector2(3, -16));
                    break;
                //h_beefyrailgun
                case (TurretType.h_b_railgun):
                    t.setArt(25);
                    t.type = TurretType.h_b_railgun;
                    t.isBeam = false;
                    t.shotCost = 220f;
                    // 220 × 6 = 1320. An interval of 2.2 s shows as 0.45/s.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //h_railgunsuper
                case (TurretType.h_b_railgunsuper):
                    t.setArt(29);
                    t.type = TurretType.h_b_railgunsuper;
                    t.isBeam = false;
                    t.shotCost = 310f;
                    // Storage is a flat 880 rather than a multiple of cost. That gives two full
                    // 310-point shots with 260 left over.
                    t.maxEnergy = 880f;
                    t.maxRate = 1.08f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.48f;
                    t.outSoundIndex = 55;
                    t.inSoundIndex = 13;
                    t.barrelLength = 23;
                    t.muzzleFlash = 23;
                    break;
                //flak_small
                case (TurretType.s_b_flak):
                    t.setArt(35);
                    t.type = TurretType.s_b_flak;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    // 4 × 45 = 180.
                    t.maxEnergy = t.shotCost * 45f;
                    t.maxRate = 0.18f;
                    t.inaccuracy = 0.245f;
                    t.rotationSpeed = 2.8f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //flak
                case (TurretType.m_b_flak):
                    t.setArt(36);
                    t.type = TurretType.m_b_flak;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    // 4 × 105 = 420. An interval of 0.14 s shows as 7.14/s.
                    t.maxEnergy = t.shotCost * 105f;
                    t.maxRate = 0.14f;
                    t.inaccuracy = 0.27f;
                    t.rotationSpeed = 2.8f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //65mmmassdriver
                case (TurretType.s_b_65mmmassdriver):
                    t.setArt(37);
                    t.type = TurretType.s_b_65mmmassdriver;
                    t.isBeam = false;
                    t.shotCost = 28.5f;
                    // 28.5 × 10 = 285. An interval of 1.74 s shows as 0.57/s.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 1.74f;
                    t.inaccuracy = 0.025f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 44;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 26;
                    break;
                //95mmmassdriver
                case (TurretType.m_b_95mmmassdriver):
                    t.setArt(38);
                    t.type = TurretType.m_b_95mmmassdriver;
                    t.isBeam = false;
                    t.shotCost = 35f;
                    // 35 × 8 = 280.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 1.68f;
                    t.inaccuracy = 0.02f;
                    t.rotationSpeed = 0.7f;
                    t.outSoundIndex = 45;
                    t.inSoundIndex = 14;
                    t.barrelLength = 5;
                    t.muzzleFlash = 26;
                    break;
                //130mmmassdriver
                case (TurretType.l_b_130mmmassdriver):
                    t.setArt(39);
                    t.type = TurretType.l_b_130mmmassdriver;
                    t.isBeam = false;
                    t.shotCost = 42f;
                    // 42 × 6 = 252.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.4f;
                    t.inaccuracy = 0.015f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 46;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 26;
                    break;
                //antimattereffect
                case (TurretType.s_b_antimatter):
                    t.setArt(40);
                    t.type = TurretType.s_b_antimatter;
                    t.isBeam = false;
                    t.shotCost = 32f;
                    // 32 × 6 = 192.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.38f;
                    t.inaccuracy = 0.05f;
                    t.rotationSpeed = 1.2f;
                    t.outSoundIndex = 32;
                    t.inSoundIndex = 0;
                    t.barrelLength = 0;
                    break;
                //am_medium
                case (TurretType.m_b_antimatter):
                    t.setArt(41);
                    t.type = TurretType.m_b_antimatter;
                    t.isBeam = false;
                    t.shotCost = 68f;
                    // 68 × 8 = 544.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 1.63f;
                    t.inaccuracy = 0.05f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 32;
                    t.inSoundIndex = 0;
                    t.barrelLength = 0;
                    break;
                //am
                case (TurretType.h_b_antimatter):
                    t.setArt(42);
                    t.type = TurretType.h_b_antimatter;
                    t.isBeam = false;
                    t.shotCost = 90f;
                    // 90 × 12 = 1080. An interval of 0.36 s shows as 2.78/s.
                    t.maxEnergy = t.shotCost * 12f;
                    t.maxRate = 0.36f;
                    t.inaccuracy = 0.05f;
                    t.rotationSpeed = 1.2f;
                    t.outSoundIndex = 32;
                    t.inSoundIndex = 0;
                    t.barrelLength = 0;
                    // Four barrels at X -2, 2, -4 and 4, all at Y 8, added in that order.
                    t.addBarrel(new Vector2(-2, 8));
                    t.addBarrel(new Vector2(2, 8));
                    t.addBarrel(new Vector2(-4, 8));
                    t.addBarrel(new Vector2(4, 8));
                    break;
                //graviton_medium
                case (TurretType.m_b_graviton):
                    t.setArt(46);
                    t.type = TurretType.m_b_graviton;
                    t.isBeam = false;
                    t.shotCost = 104f;
                    // 104 × 6 = 624.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.7f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //graviton_large
                case (TurretType.l_b_graviton):
                    t.setArt(47);
                    t.type = TurretType.l_b_graviton;
                    t.isBeam = false;
                    t.shotCost = 220f;
                    // 220 × 6 = 1320.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //graviton_heavy
                case (TurretType.h_b_graviton):
                    t.setArt(48);
                    t.type = TurretType.h_b_graviton;
                    t.isBeam = false;
                    t.shotCost = 420f;
                    // 420 × 5 = 2100.
                    t.maxEnergy = t.shotCost * 5f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.017f;
                    t.rotationSpeed = 0.4f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //graviton_superheavy
                case (TurretType.sh_b_graviton):
                    t.setArt(49);
                    t.type = TurretType.sh_b_graviton;
                    t.isBeam = false;
                    t.shotCost = 200f;
                    // 200 × 5 = 1000.
                    t.maxEnergy = t.shotCost * 5f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.016f;
                    t.rotationSpeed = 0.3f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //cluster_small
                case (TurretType.s_b_cluster):
                    t.setArt(43);
                    t.type = TurretType.s_b_cluster;
                    t.isBeam = false;
                    t.shotCost = 6f;
                    // 6 × 40 = 240.
                    t.maxEnergy = t.shotCost * 40f;
                    t.maxRate = 0.18f;
                    t.inaccuracy = 0.27f;
                    t.rotationSpeed = 2.9f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //cluster
                case (TurretType.m_b_cluster):
                    t.setArt(44);
                    t.type = TurretType.m_b_cluster;
                    t.isBeam = false;
                    t.shotCost = 5f;
                    // A flat 540 at a cost of 5 gives 108 shots.
                    t.maxEnergy = 540f;
                    t.maxRate = 0.14f;
                    t.inaccuracy = 0.27f;
                    t.rotationSpeed = 2.9f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //cluster_large
                case (TurretType.l_b_cluster):
                    t.setArt(45);
                    t.type = TurretType.l_b_cluster;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    // A flat 880 at a cost of 4 gives 220 shots. An interval of 0.12 s shows as
                    // 8.33/s.
                    t.maxEnergy = 880f;
                    t.maxRate = 0.12f;
                    t.inaccuracy = 0.27f;
                    t.rotationSpeed = 2.9f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 4;
                    t.shellCasing = 5;
                    break;
                //vorpal_coil
                case (TurretType.l_b_vortex):
                    t.setArt(50);
                    t.type = TurretType.l_b_vortex;
                    t.isBeam = false;
                    t.shotCost = 125f;
                    // 125 × 8 = 1000. An interval of 1.01 s shows as 0.99/s.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 1.01f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 83;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 29;
                    break;
                //vorpal_coil_2
                case (TurretType.h_b_vortex2):
                    t.setArt(51);
                    t.type = TurretType.h_b_vortex2;
                    t.isBeam = false;
                    t.shotCost = 300f;
                    // 300 × 10 = 3000. bulletCount 2 matches the two barrels added below and shows
                    // as Volley count 2.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 0.64f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 83;
                    t.inSoundIndex = 13;
                    t.barrelLength = 6;
                    t.muzzleFlash = 29;
                    t.bulletCount = 2;
                    t.addBarrel(new Vector2(-3, -13));
                    t.addBarrel(new Vector2(3, -13));
                    break;
                //vorpal_coil_3
                case (TurretType.h_b_vortex):
                    t.setArt(52);
                    t.type = TurretType.h_b_vortex;
                    t.isBeam = false;
                    t.shotCost = 355f;
                    // 355 × 7 = 2485. An interval of 1.51 s shows as 0.66/s.
                    t.maxEnergy = t.shotCost * 7f;
                    t.maxRate = 1.51f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 83;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 29;
                    break;
                //wrath
                case (TurretType.sh_b_wrath):
                    t.setArt(53);
                    t.type = TurretType.sh_b_wrath;
                    t.isBeam = false;
                    t.shotCost = 80f;
                    // 80 × 80 = 6400 of storage.
                    t.maxEnergy = t.shotCost * 80f;
                    t.maxRate = 0.2f;
                    t.inaccuracy = 0.006f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 83;
                    t.inSoundIndex = 13;
                    t.barrelLength = 6;
                    t.muzzleFlash = 29;
                    // bulletCount 1 keeps Volley count out of the tooltip, even though four
                    // barrels are added below.
                    t.bulletCount = 1;
                    t.addBarrel(new Vector2(-4, -17));
                    t.addBarrel(new Vector2(4, -17));
                    t.addBarrel(new Vector2(-10, -14));
                    t.addBarrel(new Vector2(10, -14));
                    break;
                //graviton_bola
                case (TurretType.l_b_bola):
                    t.setArt(54);
                    t.type = TurretType.l_b_bola;
                    t.isBeam = false;
                    t.shotCost = 230f;
                    // 230 × 7 = 1610.
                    t.maxEnergy = t.shotCost * 7f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //cryo_small
                case (TurretType.s_b_cryo):
                    t.setArt(55);
                    t.type = TurretType.s_b_cryo;
                    t.isBeam = false;
                    t.shotCost = 15f;
                    // 15 × 20 = 300. m_b_cryo below uses the same cost, storage and rate.
                    t.maxEnergy = t.shotCost * 20f;
                    t.maxRate = 0.4f;
                    t.inaccuracy = 0.03f;
                    t.rotationSpeed = 1.1f;
                    t.outSoundIndex = 44;
                    t.inSoundIndex = 14;
                    t.barrelLength = 4;
                    t.muzzleFlash = 26;
                    break;
                //m_cryo
                case (TurretType.m_b_cryo):
                    t.setArt(56);
                    t.type = TurretType.m_b_cryo;
                    t.isBeam = false;
                    t.shotCost = 15f;
                    t.maxEnergy = t.shotCost * 20f;
                    t.maxRate = 0.4f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //l_cryo
                case (TurretType.l_b_cryo):
                    t.setArt(57);
                    t.type = TurretType.l_b_cryo;
                    t.isBeam = false;
                    t.shotCost = 12f;
                    // 12 × 60 = 720. An interval of 0.1 s shows as 10/s.
                    t.maxEnergy = t.shotCost * 60f;
                    t.maxRate = 0.1f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-6, -8));
                    t.addBarrel(new Vector2(0, -8));
                    t.addBarrel(new Vector2(6, -8));
                    break;
                //h_cryo
                case (TurretType.h_b_cryo):
                    t.setArt(58);
                    t.type = TurretType.h_b_cryo;
                    t.isBeam = false;
                    t.shotCost = 10f;
                    // 10 × 150 = 1500. An interval of 0.06 s shows as 16.67/s.
                    t.maxEnergy = t.shotCost * 150f;
                    t.maxRate = 0.06f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-10, -8));
                    t.addBarrel(new Vector2(-6, -8));
                    t.addBarrel(new Vector2(0, -8));
                    t.addBarrel(new Vector2(6, -8));
                    t.addBarrel(new Vector2(10, -8));
                    break;
                //l_lance
                case (TurretType.l_b_lance):
                    t.setArt(59);
                    t.type = TurretType.l_b_lance;
                    t.isBeam = false;
                    t.shotCost = 180f;
                    // 180 × 8 = 1440. The three lance cases share cost, storage and rate, differ
                    // in art index, and only the heavy one adds a barrel.
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //h_lance
                case (TurretType.h_b_lance):
                    t.setArt(60);
                    t.type = TurretType.h_b_lance;
                    t.isBeam = false;
                    t.shotCost = 180f;
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(0, 5));
                    break;
                //sh_lance
                case (TurretType.sh_b_lance):
                    t.setArt(61);
                    t.type = TurretType.sh_b_lance;
                    t.isBeam = false;
                    t.shotCost = 180f;
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 2.2f;
                    t.inaccuracy = 0.018f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 54;
                    t.inSoundIndex = 13;
                    t.barrelLength = 16;
                    t.muzzleFlash = 23;
                    break;
                //l_hellbore
                case (TurretType.l_b_hellbore):
                    t.setArt(62);
                    t.type = TurretType.l_b_hellbore;
                    t.isBeam = false;
                    t.shotCost = 140f;
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 88;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    break;
                //h_hellbore
                case (TurretType.h_b_hellbore):
                    t.setArt(63);
                    t.type = TurretType.h_b_hellbore;
                    t.isBeam = false;
                    t.shotCost = 140f;
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 88;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    break;
                //h_hellhammer
                case (TurretType.h_b_hellhammer):
                    t.setArt(64);
                    t.type = TurretType.h_b_hellhammer;
                    t.isBeam = false;
                    t.shotCost = 140f;
                    // 140 × 10 = 1400. An interval of 0.62 s shows as 1.61/s.
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 0.62f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 88;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-3, -10));
                    t.addBarrel(new Vector2(3, -10));
                    break;
                //s_smallpulsebeam_t2
                case (TurretType.s_e_t2pulsebeam):
                    t.setArt(65);
                    t.type = TurretType.s_e_t2pulsebeam;
                    t.isBeam = true;
                    t.shotCost = 65f;
                    // 65 × 4 = 260. Inaccuracy 0.004 is shared by the t2 pulse beams and the
                    // desintegrators.
                    t.maxEnergy = t.shotCost * 4f;
                    t.maxRate = 1f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    break;
                //m_pulsebeam_t2
                case (TurretType.m_e_t2pulsebeam):
                    t.setArt(66);
                    t.type = TurretType.m_e_t2pulsebeam;
                    t.isBeam = true;
                    t.shotCost = 160f;
                    // 160 × 3 = 480.
                    t.maxEnergy = t.shotCost * 3f;
                    t.maxRate = 1.25f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 0.75f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 7;
                    t.muzzleFlash = 23;
                    break;
                //l_pulsebeam_t2
                case (TurretType.l_e_t2pulsebeam):
                    t.setArt(67);
                    t.type = TurretType.l_e_t2pulsebeam;
                    t.isBeam = true;
                    t.shotCost = 360f;
                    // 360 × 3 = 1080.
                    t.maxEnergy = t.shotCost * 3f;
                    t.maxRate = 1.25f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    break;
                //s_laser_t2
                case (TurretType.s_e_t2pulse):
                    t.setArt(68);
                    t.type = TurretType.s_e_t2pulse;
                    t.isBeam = false;
                    t.shotCost = 26f;
                    // 26 × 20 = 520.
                    t.maxEnergy = t.shotCost * 20f;
                    // An interval of 1/2.4 s gives 2.4 shots per second in the tooltip.
                    t.maxRate = 1f / 2.4f;
                    t.inaccuracy = 0.017f;
                    t.rotationSpeed = 1f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    break;
                //m_laser_t2
                case (TurretType.m_e_t2pulse):
                    t.setArt(69);
                    t.type = TurretType.m_e_t2pulse;
                    t.isBeam = false;
                    t.shotCost = 52f;
                    // 52 × 16 = 832.
                    t.maxEnergy = t.shotCost * 16f;
                    t.maxRate = 1f / 2.4f;
                    t.inaccuracy = 0.015f;
                    t.rotationSpeed = 0.75f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 7;
                    t.muzzleFlash = 23;
                    break;
                //l_laser_t2
                case (TurretType.l_e_t2pulse):
                    t.setArt(70);
                    t.type = TurretType.l_e_t2pulse;
                    t.isBeam = false;
                    t.shotCost = 92f;
                    // 92 × 14 = 1288. An interval of 1/3 s shows as 3/s.
                    t.maxEnergy = t.shotCost * 14f;
                    t.maxRate = 1f / 3f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    break;
                //chaoswave
                case (TurretType.h_e_chaoswave):
                    t.setArt(75);
                    t.type = TurretType.h_e_chaoswave;
                    t.isBeam = false;
                    t.shotCost = 20f;
                    t.maxEnergy = t.shotCost * 25f;
                    // The chaoswave turrets carry their own interval range, from fireRateMin down
                    // to fireRateMax, with fireRateGain as the step. maxRate starts at the
                    // minimum, so the tooltip shows the starting rate: 1/1.5 s shows as 1.5/s.
                    t.fireRateMin = 1f / 1.5f;
                    t.maxRate = 1f / 1.5f;
                    // fireRateMax, 1/2.75 s or about 0.364 s, is the shortest interval in the
                    // range, about 2.75 shots per second.
                    t.fireRateMax = 1f / 2.75f;
                    t.fireRateGain = 0.375f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.65f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-2, -18));
                    t.addBarrel(new Vector2(3, -18));
                    break;
                //chaoswave_Op
                case (TurretType.sh_e_chaoswave):
                    t.setArt(76);
                    t.type = TurretType.sh_e_chaoswave;
                    t.isBeam = false;
                    t.shotCost = 20f;
                    // 20 × 50 = 1000. Intervals run from 1/2 s (2/s) toward 1/5.5 s (5.5/s).
                    t.maxEnergy = t.shotCost * 50f;
                    t.fireRateMin = 1f / 2f;
                    t.maxRate = 1f / 2f;
                    t.fireRateMax = 1f / 5.5f;
                    t.fireRateGain = 0.75f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 109;
                    t.inSoundIndex = 109;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-9, -18));
                    t.addBarrel(new Vector2(-2, -18));
                    t.addBarrel(new Vector2(3, -18));
                    t.addBarrel(new Vector2(10, -18));
                    break;
                //l_top_barrel
                case (TurretType.l_e_desintegrator):
                    t.setArt(72);
                    t.type = TurretType.l_e_desintegrator;
                    t.isBeam = true;
                    t.shotCost = 65f;
                    t.maxEnergy = t.shotCost * 5f;
                    t.maxRate = 1f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 0.65f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 23;
                    // Charged turrets also need a charge duration, a colour and a particle spawn
                    // interval. For example, 1/70 spawns about 70 particles per second of charge.
                    t.charged = true;
                    // The charge colour is a Vector3 of three components on a 0 to 255 scale. All
                    // three desintegrators use (255, 80, 80).
                    t.chargeVec3Col = new Vector3(255, 80, 80);
                    t.chargeDuration = 0.6f;
                    t.spawnFreq = 1f / 70f;
                    break;
                //h_desintegrator
                case (TurretType.h_e_desintegrator):
                    t.setArt(73);
                    t.type = TurretType.h_e_desintegrator;
                    t.isBeam = true;
                    t.shotCost = 160f;
                    // 160 × 4 = 640. The 0.8 s charge sits between the large version's 0.6 s and
                    // the superheavy version's 1.0 s.
                    t.maxEnergy = t.shotCost * 4f;
                    t.maxRate = 1.25f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 0.45f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 7;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    t.chargeVec3Col = new Vector3(255, 80, 80);
                    t.chargeDuration = 0.8f;
                    t.spawnFreq = 1f / 70f;
                    break;
                //sh_top_barrel
                case (TurretType.sh_e_desintegrator):
                    t.setArt(74);
                    t.type = TurretType.sh_e_desintegrator;
                    t.isBeam = true;
                    t.shotCost = 360f;
                    // 360 × 3 = 1080.
                    t.maxEnergy = t.shotCost * 3f;
                    t.maxRate = 1.25f;
                    t.inaccuracy = 0.004f;
                    t.rotationSpeed = 0.4f;
                    t.outSoundIndex = 109;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    t.chargeVec3Col = new Vector3(255, 80, 80);
                    t.chargeDuration = 1f;
                    t.spawnFreq = 1f / 70f;
                    break;
                //h_b_quarkrocket
                case (TurretType.h_b_quarkrocket):
                    // Reuses art index 76, the sounds and the four barrel offsets of
                    // sh_e_chaoswave.
                    t.setArt(76);
                    t.type = TurretType.h_b_quarkrocket;
                    t.isBeam = false;
                    t.shotCost = 20f;
                    t.maxEnergy = t.shotCost * 50f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.5f;
                    t.outSoundIndex = 109;
                    t.inSoundIndex = 109;
                    t.barrelLength = 9;
                    t.muzzleFlash = 23;
                    t.addBarrel(new Vector2(-9, -18));
                    t.addBarrel(new Vector2(-2, -18));
                    t.addBarrel(new Vector2(3, -18));
                    t.addBarrel(new Vector2(10, -18));
                    break;
                //l_becker_charged
                case (TurretType.l_b_railgun_charged):
                    // Art index 26 is shared with l_b_railgun. The three charged rails reuse the
                    // plain railgun art indices 26, 25 and 29.
                    t.setArt(26);
                    t.type = TurretType.l_b_railgun_charged;
                    t.isBeam = false;
                    t.shotCost = 160f;
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    // A 1.5 s charge at one particle every 1/40 s spawns about 60 particles.
                    t.chargeDuration = 1.5f;
                    t.chargeVec3Col = new Vector3(45, 240, 245);
                    t.spawnFreq = 1f / 40f;
                    break;
                //h_beefyrailgun_charted
                case (TurretType.h_b_railgun_charged):
                    t.setArt(25);
                    t.type = TurretType.h_b_railgun_charged;
                    t.isBeam = false;
                    t.shotCost = 290f;
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    // A 1.6 s charge at 1/50 s spawns about 80 particles.
                    t.chargeDuration = 1.6f;
                    t.chargeVec3Col = new Vector3(45, 240, 245);
                    t.spawnFreq = 1.0f / 50f;
                    break;
                //x_RAIL
                case (TurretType.sh_b_railgun_charged):
                    t.setArt(29);
                    t.type = TurretType.sh_b_railgun_charged;
                    t.isBeam = false;
                    t.shotCost = 380f;
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 14;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    // A 1.7 s charge at 1/60 s spawns about 102 particles.
                    t.chargeDuration = 1.7f;
                    t.chargeVec3Col = new Vector3(45, 240, 245);
                    t.spawnFreq = 1.0f / 60f;
                    break;
                //s_seismic
                case (TurretType.s_b_seismic):
                    t.setArt(94);
                    t.type = TurretType.s_b_seismic;
                    t.isBeam = false;
                    t.shotCost = 27f;
                    t.maxEnergy = t.shotCost * 12f;
                    t.maxRate = 1.74f;
                    t.inaccuracy = 0.002f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    // oreYieldRate is set only on the mining types: 0.2 for the seismic charges,
                    // the stripminer and the mining lasers, and 0.25 for l_e_striplaser.
                    t.oreYieldRate = 0.2f;
                    // charged is written as false here, so a Turret reused from a charged
                    // configuration is switched back to uncharged by this case.
                    t.charged = false;
                    break;
                //m_seismic
                case (TurretType.m_b_seismic):
                    t.setArt(93);
                    t.type = TurretType.m_b_seismic;
                    t.isBeam = false;
                    t.shotCost = 45f;
                    t.maxEnergy = t.shotCost * 12f;
                    t.maxRate = 1.32f;
                    t.inaccuracy = 0.002f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.oreYieldRate = 0.2f;
                    t.charged = false;
                    break;
                //l_seismic
                case (TurretType.l_b_seismic):
                    t.setArt(92);
                    t.type = TurretType.l_b_seismic;
                    t.isBeam = false;
                    // 241 × 10 = 2410. An interval of 0.85 s shows as 1.18/s.
                    t.shotCost = 241f;
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 0.85f;
                    t.inaccuracy = 0.002f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.oreYieldRate = 0.2f;
                    t.charged = false;
                    break;
                //stripminer
                case (TurretType.l_b_stripminer):
                    t.setArt(91);
                    t.type = TurretType.l_b_stripminer;
                    t.isBeam = false;
                    t.shotCost = 241f;
                    // 241 × 30 = 7230. An interval of 2.04 s shows as 0.49/s.
                    t.maxEnergy = t.shotCost * 30f;
                    t.maxRate = 2.04f;
                    t.inaccuracy = 0.052f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.oreYieldRate = 0.2f;
                    // isSiege turrets show "Requires Siege" in their tooltip.
                    t.isSiege = true;
                    t.charged = false;
                    break;
                //s_mining_laser
                case (TurretType.s_e_mininglaser):
                    t.setArt(90);
                    t.type = TurretType.s_e_mininglaser;
                    t.isBeam = true;
                    t.shotCost = 17f;
                    // A flat 170 gives ten shots at a cost of 17.
                    t.maxEnergy = 170f;
                    t.maxRate = 2.75f;
                    t.inaccuracy = 0.03f;
                    t.rotationSpeed = 1.6f;
                    t.outSoundIndex = 59;
                    t.inSoundIndex = 14;
                    t.barrelLength = -1;
                    t.oreYieldRate = 0.2f;
                    break;
                //m_mining_laser
                case (TurretType.m_e_mininglaser):
                    t.setArt(89);
                    t.type = TurretType.m_e_mininglaser;
                    t.isBeam = true;
                    t.shotCost = 37f;
                    t.maxEnergy = t.shotCost * 10f;
                    t.maxRate = 2.52f;
                    t.inaccuracy = 0.03f;
                    t.rotationSpeed = 1.4f;
                    t.outSoundIndex = 59;
                    t.inSoundIndex = 14;
                    t.barrelLength = -1;
                    t.oreYieldRate = 0.2f;
                    break;
                //l_mining_laser
                case (TurretType.l_e_mininglaser):
                    t.setArt(88);
                    t.type = TurretType.l_e_mininglaser;
                    t.isBeam = true;
                    t.shotCost = 120f;
                    t.maxEnergy = t.shotCost * 8f;
                    t.maxRate = 2.0f;
                    // bulletCount 2 shows as Volley count 2 for this beam too, because getTip
                    // checks bulletCount after both the beam and projectile branches.
                    t.bulletCount = 2;
                    t.addBarrel(new Vector2(-3, -9));
                    t.addBarrel(new Vector2(3, -9));
                    t.inaccuracy = 0.015f;
                    t.rotationSpeed = 1.1f;
                    t.outSoundIndex = 59;
                    t.inSoundIndex = 14;
                    t.barrelLength = -1;
                    t.oreYieldRate = 0.2f;
                    break;
                //l_top_barrel_mining
                case (TurretType.l_e_striplaser):
                    t.setArt(87);
                    t.type = TurretType.l_e_striplaser;
                    t.isBeam = true;
                    t.shotCost = 265f;
                    // 265 × 6 = 1590.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 0.94f;
                    t.inaccuracy = 0.03f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 59;
                    t.inSoundIndex = 14;
                    t.barrelLength = 10;
                    t.isSiege = true;
                    t.oreYieldRate = 0.25f;
                    // A 0.75 s charge at one spawn every 1/50 s gives about 37.5 spawns, the only
                    // charged beam here with the colour (255, 150, 0).
                    t.chargeDuration = 0.75f;
                    t.chargeVec3Col = new Vector3(255, 150, 0);
                    t.charged = true;
                    t.spawnFreq = 1f / 50f;
                    break;
                //h_am_artillery
                case (TurretType.h_b_am_artillery):
                    t.setArt(77);
                    t.type = TurretType.h_b_am_artillery;
                    t.isBeam = false;
                    t.shotCost = 680f;
                    // 680 × 6 = 4080. An interval of 0.666 s shows as 1.5/s.
                    t.maxEnergy = t.shotCost * 6f;
                    t.maxRate = 0.666f;
                    t.inaccuracy = 0.01f;
                    t.rotationSpeed = 0.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    t.isSiege = true;
                    break;
                //h_metalstorm
                case (TurretType.h_b_metalstorm):
                    t.setArt(78);
                    t.type = TurretType.h_b_metalstorm;
                    t.isBeam = false;
                    t.shotCost = 10f;
                    // An interval of 1.25 s shows in the tooltip as 0.8/s.
                    t.maxRate = 1.25f;
                    t.inaccuracy = 0.018f;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.035f;
                    t.spreadLose = 0.04f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 5;
                    t.burstPeriod = 0.15f;
                    // This line must stay after burstCount is set, because storage is counted in
                    // bursts: 10 × 5 × 5 = 250, which is five full bursts.
                    t.maxEnergy = t.shotCost * t.burstCount * 5f;
                    t.rotationSpeed = 0.65f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    t.isSiege = true;
                    t.addBarrel(new Vector2(-4, -14));
                    t.addBarrel(new Vector2(0, -14));
                    t.addBarrel(new Vector2(4, -14));
                    t.addBarrel(new Vector2(-2, -17));
                    t.addBarrel(new Vector2(2, -17));
                    break;
                //h_am_artillery_m
                case (TurretType.h_b_3x_am_canon):
                    t.setArt(79);
                    t.type = TurretType.h_b_3x_am_canon;
                    t.isBeam = false;
                    t.shotCost = 170f;
                    // 170 × 18 = 3060.
                    t.maxEnergy = t.shotCost * 18f;
                    // AmROFmulti is read when the turret is configured. Turrets and tooltips built
                    // before a change keep the old value.
                    t.maxRate = 1.1406844f * AmROFmulti;
                    t.rotationSpeed = 0.7f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.035f;
                    t.spreadLose = 0.04f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 3;
                    t.burstPeriod = 0.15f;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    t.addBarrel(new Vector2(-4, -14));
                    t.addBarrel(new Vector2(0, -14));
                    t.addBarrel(new Vector2(4, -14));
                    break;
                //l_am_artillery_x2
                case (TurretType.l_b_am_canon):
                    t.setArt(81);
                    t.type = TurretType.l_b_am_canon;
                    t.isBeam = false;
                    t.shotCost = 320f;
                    t.maxEnergy = t.shotCost * 8f;
                    // At the default multiplier, 1.3333334 s shows as 0.75/s.
                    t.maxRate = 1.3333334f * AmROFmulti;
                    t.inaccuracy = 0.013f;
                    t.rotationSpeed = 0.8f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    break;
                //l_am_artillery_x1
                case (TurretType.l_b_2x_am_canon):
                    t.setArt(80);
                    t.type = TurretType.l_b_2x_am_canon;
                    t.isBeam = false;
                    t.shotCost = 170f;
                    t.maxEnergy = t.shotCost * 12f;
                    // At the default multiplier, 1.5625 s shows as 0.64/s.
                    t.maxRate = 1.5625f * AmROFmulti;
                    t.rotationSpeed = 0.6f;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.035f;
                    t.spreadLose = 0.04f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 2;
                    t.burstPeriod = 0.15f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    t.addBarrel(new Vector2(-4, -14));
                    t.addBarrel(new Vector2(4, -14));
                    break;
                //m_am_artillery
                case (TurretType.m_b_am_canon):
                    t.setArt(82);
                    t.type = TurretType.m_b_am_canon;
                    t.isBeam = false;
                    t.shotCost = 170f;
                    t.maxEnergy = t.shotCost * 12f;
                    // At the default multiplier, 1.724138 s shows as 0.58/s.
                    t.maxRate = 1.724138f * AmROFmulti;
                    t.inaccuracy = 0.015f;
                    t.rotationSpeed = 0.9f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    break;
                //am_precision_rifle
                case (TurretType.l_b_am_rifle):
                    t.setArt(83);
                    t.type = TurretType.l_b_am_rifle;
                    t.isBeam = false;
                    t.shotCost = 465f;
                    // 465 × 3 = 1395.
                    t.maxEnergy = t.shotCost * 3f;
                    t.maxRate = 0.25f;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.055f;
                    t.spreadLose = 0.05f;
                    t.maxSpread = 0.2f;
                    t.inaccuracy = 0.01f;
                    t.rotationSpeed = 0.55f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.charged = false;
                    break;
                //m_am_burstfire
                case (TurretType.m_b_am_machinegun):
                    t.setArt(84);
                    t.type = TurretType.m_b_am_machinegun;
                    t.isBeam = false;
                    t.shotCost = 5f;
                    // 5 × 40 = 200, the same storage on all three AM carabines.
                    t.maxEnergy = t.shotCost * 40f;
                    // An interval of 2 s shows as 0.5/s. The small and tiny carabines use
                    // 1.4285715 s (0.7/s) and 1.1904762 s (0.84/s).
                    t.maxRate = 2f;
                    t.inaccuracy = 0.035f;
                    t.rotationSpeed = 2.2f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.055f;
                    t.spreadLose = 0.05f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 3;
                    t.burstPeriod = 0.08f;
                    t.charged = false;
                    break;
                //s_am_burstfire
                case (TurretType.s_b_am_machinegun):
                    t.setArt(85);
                    t.type = TurretType.s_b_am_machinegun;
                    t.isBeam = false;
                    t.shotCost = 5f;
                    t.maxEnergy = t.shotCost * 40f;
                    t.maxRate = 1.4285715f;
                    t.inaccuracy = 0.04f;
                    t.rotationSpeed = 2.4f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.055f;
                    t.spreadLose = 0.05f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 3;
                    t.burstPeriod = 0.08f;
                    t.charged = false;
                    break;
                //t_am_burstfire
                case (TurretType.t_b_am_machinegun):
                    t.setArt(86);
                    t.type = TurretType.t_b_am_machinegun;
                    t.isBeam = false;
                    t.shotCost = 5f;
                    t.maxEnergy = t.shotCost * 40f;
                    t.maxRate = 1.1904762f;
                    t.inaccuracy = 0.04f;
                    t.rotationSpeed = 2.6f;
                    t.outSoundIndex = 53;
                    t.inSoundIndex = 13;
                    t.barrelLength = 18;
                    t.muzzleFlash = 23;
                    t.minSpread = 0.018f;
                    t.inaccuracy = 0.018f;
                    t.spreadGain = 0.055f;
                    t.spreadLose = 0.05f;
                    t.maxSpread = 0.2f;
                    t.burstCount = 3;
                    t.burstPeriod = 0.08f;
                    t.charged = false;
                    break;
                //WDR_missile_barrage_heavy
                case (TurretType.h_b_WDrocket):
                    // Reuses art index 75 and the sounds of h_e_chaoswave.
                    t.setArt(75);
                    t.type = TurretType.h_b_WDrocket;
                    t.isBeam = false;
                    t.shotCost = 20f;
                    t.maxEnergy = t.shotCost * 25f;
                    // An interval of 1.5384616 s shows as 0.65/s.
                    t.maxRate = 1.5384616f;
                    t.inaccuracy = 0.012f;
                    t.rotationSpeed = 0.65f;
                    t.outSoundIndex = 57;
                    t.inSoundIndex = 14;
                    t.barrelLength = 9;
                    t.muzzleFlash = 0;
                    t.addBarrel(new Vector2(0, 28));
                    break;
                //h_pointdefense
                case (TurretType.h_b_aegis):
                    t.setArt(95);
                    t.type = TurretType.h_b_aegis;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    // 4 × 500 = 2000. An interval of 0.05 s shows as 20/s, and rotationSpeed 8
                    // becomes 6.4 after the post-pass.
                    t.maxEnergy = t.shotCost * 500f;
                    t.maxRate = 0.05f;
                    t.inaccuracy = 0.85f;
                    t.rotationSpeed = 8f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 0;
                    t.shellCasing = 0;
                    t.isSiege = true;
                    break;
                //sh_quarkArtilary
                case (TurretType.sh_b_quarkArtillery):
                    // Shares art index 95, shot cost and storage with h_b_aegis, but fires every
                    // 6.05 s (0.17/s) and turns at 0.08, which becomes 0.064 after the post-pass.
                    t.setArt(95);
                    t.type = TurretType.sh_b_quarkArtillery;
                    t.isBeam = false;
                    t.shotCost = 4f;
                    t.maxEnergy = t.shotCost * 500f;
                    t.maxRate = 6.05f;
                    t.inaccuracy = 0.0025f;
                    t.rotationSpeed = 0.08f;
                    t.outSoundIndex = 47;
                    t.inSoundIndex = 14;
                    t.barrelLength = 6;
                    t.muzzleFlash = 0;
                    t.shellCasing = 0;
                    t.isSiege = false;
                    t.muzzleFlash = 23;
                    t.charged = true;
                    t.chargeVec3Col = new Vector3(255, 80, 80);
                    // A 3.25 s charge at one spawn every 1/80 s gives about 260 spawns.
                    t.chargeDuration = 3.25f;
                    t.spawnFreq = 1f / 80f;
                    // This charged turret also starts a telegraph set up with the value 35.
                    t.InitTelegraphicCharg(35);
                    break;
            }
            // This post-pass runs after the switch for every type, including types with no case.
            // The range of a projectile turret comes from its bullet, not from the case.
            if(t!=null && !t.isBeam) {
                // The bullet is looked up by t.type. For a type with no case, t.type keeps
                // whatever the Turret already held, so range and speed come from that type's
                // bullet.
                Bullet b = BULLETBAG.makeBullet(t.type);
                if(b.anim !=null) {
                    if (b.anim is ParameterBulletAnim) {
                        ParameterBulletAnim param = b.anim as ParameterBulletAnim;
                        // Range under constant acceleration is s = v·t + ½·a·t². For speed 10,
                        // lifespan 2 and accelRate 3, that is 20 + 6 = 26.
                        t.range = b.speed * b.lifespan + 0.5f * (param.accelRate * b.lifespan * b.lifespan);
                    } else {
                        t.range = b.speed * b.lifespan;
                    }
                } else {
                    t.range = b.speed * b.lifespan;
                }
                // bulletSpeed keeps the raw speed, with no acceleration term, even when range
                // includes one.
                t.bulletSpeed = b.speed;
                //adjustment, since turrets travel at an angle they have a significantly lesser max rotation speed
                t.rotationSpeed = t.rotationSpeed*0.8f;
            }
            // Beam turrets keep the rotation speed from their case unchanged. Their range is only
            // set when a beam can be built for the type.
            if(t!=null && t.isBeam) {
                BulletBeam b = BULLETBAG.makeBulletBeam(t.type);
                if(b!=null) {
                    t.range = b.range;
                }
            }
        }
        /// <summary>
        /// Builds one turret per entry, in the same order as the input. A TurretType.none entry
        /// leaves a null slot, because makeTurret returns null for it. A null array gives null, and
        /// an empty array gives an empty array.
        /// </summary>
        public static Turret[] makeTurrets(params TurretType[] types) {
            // Because of params, a call with no arguments passes an empty array, not null. null
            // arrives only when a caller passes it explicitly.
            if(types!=null) {
                // Count() is the LINQ extension, which for an array gives its Length. The loop
                // condition calls it again on every pass.
                Turret[] ts = new Turret[types.Count()];
                for(int i = 0; i<types.Count(); i++) {
                    // Each slot gets its own fresh Turret, so repeated types give separate
                    // objects: makeTurrets(TurretType.s_b_flak, TurretType.s_b_flak) returns two
                    // distinct turrets.
                    ts[i] = makeTurret(types[i]);
                }
                return ts;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 unless the type has a size, a category and a tier, so none, BLANK and names
        /// without an underscore never drop. Smaller sizes and lower tiers drop more often. Tier 4
        /// is flat at 0.05 except for fixed mounts at 0.1.
        /// </summary>
        public static float GetDropChance(TurretType type) {
            float f = 0;
            if (turSize.ContainsKey(type) && turCategory.ContainsKey(type) && turTiers.ContainsKey(type)) {
                // Worked example: m_b_flak is medium, ballistic and tier 1, so it returns 0.15.
                // h_e_desintegrator is heavy and tier 4, so it returns 0.05.
                uint tier = turTiers[type];
                switch (tier) {
                    case (1):
                        // Tier 1 is the only table where small (0.25) drops more often than fixe
                        // (0.2).
                        switch(turSize[type]) {
                            // tiny has no case in any of the three size switches, so a tiny turret
                            // such as t_b_shotgun1 returns the initial 0 at every tier.
                            case TurretSize.fixe:
                                f = 0.2f;
                                break;
                            case TurretSize.small:
                                f = 0.25f;
                                break;
                            case TurretSize.medium:
                                f = 0.15f;
                                break;
                            case TurretSize.large:
                                f = 0.12f;
                                break;
                            case TurretSize.heavy:
                                f = 0.1f;
                                break;
                            case TurretSize.superHeavy:
                                f = 0.08f;
                                break;
                        }
                        break;
                    // Tiers 2 and 3 share one drop table.
                    case (2):
                    case (3):
                        // For example, l_b_hellbore (large, tier 2) returns 0.1 and sh_b_graviton
                        // (superHeavy, tier 2) returns 0.07.
                        switch (turSize[type]) {
                            case TurretSize.fixe:
                                f = 0.2f;
                                break;
                            case TurretSize.small:
                                f = 0.2f;
                                break;
                            case TurretSize.medium:
                                f = 0.12f;
                                break;
                            case TurretSize.large:
                                f = 0.1f;
                                break;
                            case TurretSize.heavy:
                                f = 0.08f;
                                break;
                            case TurretSize.superHeavy:
                                f = 0.07f;
                                break;
                        }
                        break;
                    // A tier outside 1 to 4 has no case and returns the initial 0.
                    case (4):
                        switch (turSize[type]) {
                            case TurretSize.fixe:
                                f = 0.1f;
                                break;
                            case TurretSize.small:
                                f = 0.05f;
                                break;
                            case TurretSize.medium:
                                f = 0.05f;
                                break;
                            case TurretSize.large:
                                f = 0.05f;
                                break;
                            case TurretSize.heavy:
                                f = 0.05f;
                                break;
                            case TurretSize.superHeavy:
                                f = 0.05f;
                                break;
                        }
                        break;
                }
            }
            // The result is always 0 or one of the listed values, so it lies between 0 and 0.25.
            return f;
        }
        /// <summary>
        /// Every type currently returns a constant 1.
        /// </summary>
        public static float getEPSCoefficient(TurretType type) {
            // The type argument is never read, so the result is 1 even for none or for a value
            // with no table entries.
            return 1f;
        }
    }
}
