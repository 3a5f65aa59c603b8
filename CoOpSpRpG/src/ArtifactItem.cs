/*
 * Builds an artifact inventory item that holds a random list of ItemAffix values and turns that
 * list into one combined stat effect. The quality constructor calls generate. It sizes the list
 * from quality, filters candidates by the static affixDelta tiers, and drops candidates named in
 * affixExclusions after each pick. init must fill both static tables first; otherwise every affix
 * counts as tier 2 and nothing is excluded. Cost, refine value and icon all follow from the affix
 * count, and getEffects folds every affix into additive multipliers on one StatStatus, which
 * getTip reads once and caches.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ArtifactItem : InventoryItem
    {
        public float integrityCost; //currently unused
        /// <summary>
        /// Filled by generate or read back from a stream. Its Count drives cost, refineValue, the
        /// icon and the tooltip lines. Duplicate entries are kept, and their modifiers stack in
        /// getEffects.
        /// </summary>
        public List<ItemAffix> affixes;

        /// <summary>
        /// Tier per affix, filled by init. A missing entry counts as 2 and always enters the pool.
        /// Tiers 3 to 4 are gated by RANDOM.chance(quality/6), and tiers above 4 by
        /// RANDOM.chance(quality/12).
        /// </summary>
        public static Dictionary<ItemAffix, int> affixDelta = new Dictionary<ItemAffix, int>();
        /// <summary>
        /// For each picked affix, lists the affixes removed from the candidate pool afterward. The
        /// lists are not symmetric, so pick order matters. Sturdy picked before kite lets both
        /// appear, but kite picked first removes sturdy.
        /// </summary>
        public static Dictionary<ItemAffix, ItemAffix[]> affixExclusions = new Dictionary<ItemAffix, ItemAffix[]>();

        //used for weapon mods
        private const float rangeRate = 0.1f;
        /// <summary>
        /// Each weapon step is scaled by 1 to 3 per affix and added to a modifier that starts at 1.
        /// For example, reach adds rangeRate times 2 and lifts rangeMod from 1 to 1.2.
        /// </summary>
        private const float bulletDamageRate = 0.1f;
        private const float fireRateRate = 0.1f;
        private const float reloadRateRate = 0.1f;
        private const float beamDamageRate = 0.1f;
        //uesd for engines
        private const float turnRate = 0.1f;
        /// <summary>
        /// Engine steps work the same way on turnMod and maxSpeedMod. Castle, aegis, bunker and
        /// bull each subtract turnRate once.
        /// </summary>
        private const float accelRate = 0.1f;
        //used for armors
        private const float generalMitigationRate = -0.01f;
        /// <summary>
        /// The mitigation rates are negative, so adding one lowers a hardness modifier and
        /// subtracting one raises it. Sturdy takes hardnessMod from 1 to 0.98, while kite lifts it
        /// to 1.01 by subtracting generalMitigationRate.
        /// </summary>
        private const float armorMitigationRate = -0.02f;
        private const float shieldMitigationRate = -0.015f;

        /// <summary>
        /// Both constructors overwrite the default 10 with 5 per affix, so a two-affix artifact
        /// costs 10 and a three-affix one costs 15.
        /// </summary>
        public float cost = 10f;

        /// <summary>
        /// Everything after generate must run after it, because cost, the icon and refineValue all
        /// read affixes.Count. Refine value is 900 plus 3200 per affix, so 2 affixes give 7300.
        /// </summary>
        public ArtifactItem(float quality)
        {
            type = InventoryItemType.artifact;
            generate(quality);
            cost = 5 * affixes.Count;
            AssignIcon();

            refineValue = (uint)(900 + 3200 * affixes.Count);
        }
        /// <summary>
        /// Reads an Int32 count, then one Int16 per affix, mirroring writeData. Only the affix list
        /// is stored, so cost, icon and refineValue are recomputed from the count here.
        /// </summary>
        public ArtifactItem(BinaryReader r)
        {
            type = InventoryItemType.artifact;
            int len = r.ReadInt32();
            affixes = new List<ItemAffix>(len);
            for (int i = 0; i < len; i++)
            {
                affixes.Add((ItemAffix)r.ReadInt16());
            }
            cost = 5 * affixes.Count;
            AssignIcon();
            refineValue = (uint)(900 + 3200 * affixes.Count);
        }
        /// <summary>
        /// Picks the icon cell in row 4 of the sprite grid: column 12, 13 or 14 for one, two or
        /// three affixes. A count of zero or more than three falls to the default and also uses
        /// column 14.
        /// </summary>
        private void AssignIcon()
        {
            switch(affixes.Count)
            {
                case 1: iconArtSource = new Rectangle(12 * SCREEN_MANAGER.gridSize, 4 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize); break;
                case 2: iconArtSource = new Rectangle(13 * SCREEN_MANAGER.gridSize, 4 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize); break;
                case 3: iconArtSource = new Rectangle(14 * SCREEN_MANAGER.gridSize, 4 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize); break;
                default: iconArtSource = new Rectangle(14 * SCREEN_MANAGER.gridSize, 4 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize); break;
            }
        }
        /// <summary>
        /// Writes the count as Int32 and each affix as a 16-bit value. Nothing else is stored,
        /// because the reading constructor rebuilds the other fields from this list.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(affixes.Count);
            foreach (ItemAffix affix in affixes)
            {
                w.Write((UInt16)affix);
            }
        }

        
        /// <summary>
        /// Builds the tooltip on the first call and keeps it in _toolTip. It adds one stat line per
        /// affix name, first letter capitalized, then every element of each effect's tip.
        /// getEffects runs only while _toolTip is null, so later changes to affixes do not show
        /// until it is cleared.
        /// </summary>
        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                ToolTip tempTip = new ToolTip();
                tempTip.tip = "Artifact";
                for (int i = 0; i < affixes.Count; i++)
                    tempTip.addStat(affixes[i].ToString().FirstLetterToUpper(), "", true);

                foreach (StatusEffect e in getEffects())
                    foreach (TipElement t in e.getTip().elements)
                        tempTip.elements.Add(t);

                _toolTip = tempTip;
            }
            return _toolTip;
        }

        /// <summary>
        /// Decides how many affixes to roll, then draws them from a filtered pool. At quality 6,
        /// range = max(3, 1) = 3 and staticAffixes = (int)(1 + 0.5) = 1, leaving 2 extra rolls of
        /// RANDOM.chance(.3), so 1 to 3 affixes. At quality 1, range = (int)max(0.5, 1) = 1 and
        /// staticAffixes = 1, so there are no extra rolls and exactly one affix.
        /// </summary>
        private void generate(float quality) //our quality's range is 1-6
        {
            int numAffixes = 0;
            int range = (int)Math.Max((quality / 2), 1); //1 through 3
            range = Math.Min(range, 6); //up to 6, but since the max quality is 6, this does nothing
            // Integer truncation keeps this at 1 for any quality below 12.
            int staticAffixes = (int)(1 + (quality / 12)); //1-2
            numAffixes = staticAffixes;
            // range now counts the optional rolls. Below quality 4 it drops to zero, because
            // (int)(quality / 2) is then at most 1, and only the static affix remains.
            range -= staticAffixes;
            for (int i = 0; i < range; i++)
            {
                if (RANDOM.chance(.3))
                    numAffixes++;
            }
            affixes = new List<ItemAffix>(numAffixes);
            // The gate values grow linearly with quality. Quality 3 passes 0.5 to RANDOM.chance
            // for tier 3 to 4 affixes and 0.25 for tiers above 4; at quality 6 the mid gate
            // reaches 1.0.
            double requirement = quality/6;
            double rareRequirement = quality/12;

            List<ItemAffix> possibilities = new List<ItemAffix>();

            //first compile a list of currently valid affixes
            foreach (ItemAffix affix in ((ItemAffix[])Enum.GetValues(typeof(ItemAffix))))
            {
                // Each enum value gets one independent gate check, so the pool holds each affix at
                // most once. Two artifacts of equal quality can end up with different pools.
                int delta = 2;
                if (affixDelta.ContainsKey(affix))
                    delta = affixDelta[affix];
                if (delta > 4)
                {
                    if(RANDOM.chance(rareRequirement))
                        possibilities.Add(affix);
                }
                else if (delta > 2)
                {
                    if (RANDOM.chance(requirement))
                        possibilities.Add(affix);
                }
                else
                    possibilities.Add(affix);
            }

            // RANDOM.Next(possibilities.Count) picks an index into the current pool. The picked
            // affix itself is never removed, since no exclusion list names its own affix, so it
            // can be drawn again. Its exclusions shrink the pool for the later draws.
            for (int i = 0; i < numAffixes; i++)
            {
                ItemAffix affix = possibilities[RANDOM.Next(possibilities.Count)];
                updatePool(affix, ref possibilities);
                affixes.Add(affix);
            }
        }

        /// <summary>
        /// Removes every affix listed for the picked one. List.Remove changes nothing for entries
        /// that are not in the pool, so affixes that failed their tier gate need no special
        /// handling.
        /// </summary>
        private void updatePool(ItemAffix picked, ref List<ItemAffix> pool)
        {
            if (affixExclusions.ContainsKey(picked))
            {
                foreach (ItemAffix exclude in affixExclusions[picked])
                    pool.Remove(exclude);
            }
        }
        
        /// <summary>
        /// This function returns the set of all effects for this artifact. Be sure not to call this every update function.
        /// </summary>
        /// <returns></returns>
        public List<StatusEffect> getEffects()
        {
            // Starts every modifier at its neutral value and adds each affix's weighted steps, so
            // affixes stack additively. For example, berserk plus deadly give rangeMod 0.8,
            // bulletDamageMod 1.4, weaponRateMod 1.2 and reloadMod 1.2.
            List<StatusEffect> effects = new List<StatusEffect>();

            //modifier for weapon fire rate
            float weaponRateMod = 1;
            //modifier for turret traverse
            float traverseMod = 1;
            //modifier for turret reload time
            float reloadMod = 1;
            //modifier for bullet range
            float rangeMod = 1;
            //modifier for boost charge time
            float boostChargeMod = 1;
            //modifier for ship turn speed
            float turnMod = 1;
            //modifier for ship straff speed
            float straffMod = 1;
            //modifier for forward/backward acceleration speed
            float maxSpeedMod = 1;
            //modifier for ship deceleration
            float decelMod = 1;
            float doubleShotChance = 0;
            //how likely the ship is to dodge
            float dodgeChance = 0;
            // Traverse, boost charge, straff, decel, double shot, dodge, beam zap and energy shot
            // cost are not touched by any case below. They reach the effect at these starting
            // values.
            float beamZap = 1;
            //the speed at which beams do damage
            float beamDamageRateMod = 1;
            //energy cost of weapons per shot
            float energyShotCostMod = 1;
            //modifier to bullet damage when set off weapons
            float bulletDamageMod = 1;
            //modifier to armor hardness
            float armorHardnessMod = 1;
            //modifier to shield hardness
            float shieldHardnessMod = 1;
            //general mitigation adjustment
            float hardnessMod = 1;
            // Every case below sets this. An empty affix list leaves it false, so getEffects then
            // returns an empty list.
            bool needsMaker = false;

            foreach (ItemAffix affix in affixes)
            {
                switch (affix)
                {
                    case ItemAffix.reach:
                        needsMaker = true;
                        rangeMod += rangeRate * 2f;
                        break;
                    // Kite raises general hardness by 0.01 by subtracting a negative rate, the
                    // opposite direction from sturdy.
                    case ItemAffix.kite:
                        needsMaker = true;
                        rangeMod += rangeRate * 3f;
                        hardnessMod -= generalMitigationRate;
                        break;
                    case ItemAffix.sniper:
                        needsMaker = true;
                        rangeMod += rangeRate * 1f;
                        bulletDamageMod += bulletDamageRate * 1f;
                        break;
                    case ItemAffix.deadly:
                        needsMaker = true;
                        bulletDamageMod += bulletDamageRate*2f;
                        break;
                    case ItemAffix.violent:
                        needsMaker = true;
                        bulletDamageMod += bulletDamageRate*1f;
                        weaponRateMod += fireRateRate*1f;
                        reloadMod += reloadRateRate*1f;
                        break;
                    case ItemAffix.repeater:
                        needsMaker = true;
                        weaponRateMod += fireRateRate * 2f;
                        reloadMod += reloadRateRate * 2f;
                        break;
                    // Berserk lowers rangeMod by 0.2 while adding 0.2 each to damage, fire rate
                    // and reload.
                    case ItemAffix.berserk:
                        needsMaker = true;
                        rangeMod -= rangeRate * 2f;
                        bulletDamageMod += bulletDamageRate * 2f;
                        weaponRateMod += fireRateRate * 2f;
                        reloadMod += reloadRateRate * 2f;
                        break;
                    case ItemAffix.lumen:
                        needsMaker = true;
                        beamDamageRateMod += beamDamageRate * 2f;
                        break;
                    case ItemAffix.sturdy:
                        needsMaker = true;
                        hardnessMod += armorMitigationRate;
                        break;
                    case ItemAffix.shield:
                        needsMaker = true;
                        shieldHardnessMod += shieldMitigationRate * 2f;
                        break;
                    case ItemAffix.ironclad:
                        needsMaker = true;
                        armorHardnessMod += armorMitigationRate * 2f;
                        break;
                    // Naked raises shield hardness by 0.015, lowers armor hardness by 0.04 and
                    // lowers general hardness by 0.01.
                    case ItemAffix.naked:
                        needsMaker = true;
                        shieldHardnessMod -= shieldMitigationRate;
                        armorHardnessMod += armorMitigationRate * 2f;
                        hardnessMod += generalMitigationRate;
                        break;
                    // Bubble lowers shield hardness by 0.06 and raises armor hardness by 0.02 and
                    // general hardness by 0.01.
                    case ItemAffix.bubble:
                        needsMaker = true;
                        shieldHardnessMod += shieldMitigationRate * 4f;
                        armorHardnessMod -= armorMitigationRate;
                        hardnessMod-=generalMitigationRate;
                        break;
                    // Castle, aegis and bunker each cost 0.1 turn and 0.1 speed. Castle lowers
                    // general hardness by 0.04, aegis lowers shield hardness by 0.06, and bunker
                    // lowers armor hardness by 0.08.
                    case ItemAffix.castle:
                        needsMaker = true;
                        hardnessMod += armorMitigationRate*2f;
                        turnMod -= turnRate * 1f;
                        maxSpeedMod -= accelRate * 1f;
                        break;
                    case ItemAffix.aegis:
                        needsMaker = true;
                        shieldHardnessMod += shieldMitigationRate * 4f;
                        turnMod -= turnRate * 1f;
                        maxSpeedMod -= accelRate * 1f;
                        break;
                    case ItemAffix.bunker:
                        needsMaker = true;
                        armorHardnessMod += armorMitigationRate * 4f;
                        turnMod -= turnRate * 1f;
                        maxSpeedMod -= accelRate * 1f;
                        break;
                    case ItemAffix.bull:
                        needsMaker = true;
                        turnMod -= turnRate * 1f;
                        maxSpeedMod += accelRate * 3f;
                        break;
                    case ItemAffix.agile:
                        needsMaker = true;
                        turnMod += turnRate * 2f;
                        break;
                    case ItemAffix.fast:
                        needsMaker = true;
                        maxSpeedMod += accelRate * 2f;
                        break;
                    case ItemAffix.quick:
                        needsMaker = true;
                        maxSpeedMod += accelRate * 1f;
                        turnMod += turnRate * 1f;
                        break;
                    // Feather adds 0.2 to both speed and turn and raises armor hardness by 0.04.
                    case ItemAffix.feather:
                        needsMaker = true;
                        maxSpeedMod += accelRate * 2f;
                        turnMod += turnRate * 2f;
                        armorHardnessMod -= armorMitigationRate * 2f;
                        break;
                    // Sponge lowers bullet damage by 0.2 and general hardness by 0.04.
                    case ItemAffix.sponge:
                        needsMaker = true;
                        bulletDamageMod -= bulletDamageRate * 2f;
                        hardnessMod += armorMitigationRate * 2f;
                        break;

                }
            }
            if (needsMaker)
            {
                // Builds one StatStatus carrying all the summed values. Its constructor argument
                // is always 10.0f, whatever the affixes are.
                StatStatus theEffect = new StatStatus(10.0f);
                theEffect.tempFireRate = weaponRateMod;
                theEffect.tempTurTraverse = traverseMod;
                theEffect.tempTurReload = reloadMod;
                // rangeMod goes into tempBulletDuration; no other range field is set here.
                theEffect.tempBulletDuration = rangeMod;
                theEffect.tempBoostCharge = boostChargeMod;
                theEffect.tempTurn = turnMod;
                theEffect.tempStraff = straffMod;
                theEffect.tempSpeed = maxSpeedMod;
                theEffect.tempDragMult = decelMod;
                theEffect.tempDoubleShot = doubleShotChance;
                theEffect.tempDodge = dodgeChance;
                theEffect.tempBeamZap = beamZap;
                theEffect.tempBeamRate = beamDamageRateMod;
                theEffect.tempEnergyShotCost = energyShotCostMod;
                theEffect.tempBulletDamageMod = bulletDamageMod;
                theEffect.tempArmorHardness = armorHardnessMod;
                theEffect.tempShieldHardness = shieldHardnessMod;
                theEffect.tempHardness = hardnessMod;
                effects.Add(theEffect);
            }   
            return effects;
        }

        /// <summary>
        /// Fills both static tables and must run before any ArtifactItem(float) is built, because
        /// generate only reads them. The indexer assignments overwrite, so calling it again gives
        /// the same result. Berserk, bubble, castle, aegis, bunker, feather and sponge are the tier
        /// 6 affixes. Repeater and lumen get a tier but no exclusion list.
        /// </summary>
        public static void init()
        {
            affixDelta[ItemAffix.reach] = 2;
                affixExclusions[ItemAffix.reach] = new ItemAffix[]{ ItemAffix.berserk };
            // Tier 4 entries (kite, naked, bull) fall under the quality/6 gate rather than the
            // rarer one.
            affixDelta[ItemAffix.kite] = 4;
                affixExclusions[ItemAffix.kite] = new ItemAffix[]{ ItemAffix.berserk, ItemAffix.sturdy, ItemAffix.naked, ItemAffix.castle, ItemAffix.sponge };
            affixDelta[ItemAffix.sniper] = 2;
                affixExclusions[ItemAffix.sniper] = new ItemAffix[]{ ItemAffix.berserk, ItemAffix.sponge };
            affixDelta[ItemAffix.deadly] = 2;
                affixExclusions[ItemAffix.deadly] = new ItemAffix[]{ ItemAffix.sponge };
            affixDelta[ItemAffix.violent] = 2;
                affixExclusions[ItemAffix.violent] = new ItemAffix[]{ ItemAffix.sponge };
            affixDelta[ItemAffix.repeater] = 2;
            affixDelta[ItemAffix.berserk] = 6;
                affixExclusions[ItemAffix.berserk] = new ItemAffix[]{ ItemAffix.sniper, ItemAffix.kite, ItemAffix.reach, ItemAffix.sponge };
            affixDelta[ItemAffix.lumen] = 2;
            affixDelta[ItemAffix.sturdy] = 2;
                affixExclusions[ItemAffix.sturdy] = new ItemAffix[]{ ItemAffix.bubble };
            affixDelta[ItemAffix.shield] = 2;
                affixExclusions[ItemAffix.shield] = new ItemAffix[]{ ItemAffix.naked };
            affixDelta[ItemAffix.ironclad] = 2;
                affixExclusions[ItemAffix.ironclad] = new ItemAffix[]{ ItemAffix.bubble, ItemAffix.feather };
            affixDelta[ItemAffix.naked] = 4;
                affixExclusions[ItemAffix.naked] = new ItemAffix[]{ ItemAffix.aegis, ItemAffix.bubble, ItemAffix.shield, ItemAffix.kite };
            affixDelta[ItemAffix.bubble] = 6;
                affixExclusions[ItemAffix.bubble] = new ItemAffix[]{ ItemAffix.naked, ItemAffix.bunker, ItemAffix.ironclad, ItemAffix.sturdy, ItemAffix.castle, ItemAffix.sponge };
            affixDelta[ItemAffix.castle] = 6;
                affixExclusions[ItemAffix.castle] = new ItemAffix[]{ ItemAffix.bubble, ItemAffix.kite, ItemAffix.bull, ItemAffix.fast, ItemAffix.quick, ItemAffix.agile, ItemAffix.feather };
            affixDelta[ItemAffix.aegis] = 6;
                affixExclusions[ItemAffix.aegis] = new ItemAffix[]{ ItemAffix.naked, ItemAffix.bull, ItemAffix.fast, ItemAffix.quick, ItemAffix.agile, ItemAffix.feather };
            affixDelta[ItemAffix.bunker] = 6;
                affixExclusions[ItemAffix.bunker] = new ItemAffix[]{ ItemAffix.bubble, ItemAffix.bull, ItemAffix.fast, ItemAffix.quick, ItemAffix.agile, ItemAffix.feather };
            affixDelta[ItemAffix.bull] = 4;
                affixExclusions[ItemAffix.bull] = new ItemAffix[]{ ItemAffix.castle, ItemAffix.aegis, ItemAffix.bunker, ItemAffix.agile, ItemAffix.quick, ItemAffix.feather };
            affixDelta[ItemAffix.agile] = 2;
                affixExclusions[ItemAffix.agile] = new ItemAffix[]{ ItemAffix.castle, ItemAffix.aegis, ItemAffix.bunker, ItemAffix.bull };
            affixDelta[ItemAffix.fast] = 2;
                affixExclusions[ItemAffix.fast] = new ItemAffix[]{ ItemAffix.castle, ItemAffix.aegis, ItemAffix.bunker };
            affixDelta[ItemAffix.quick] = 2;
                affixExclusions[ItemAffix.quick] = new ItemAffix[]{ ItemAffix.castle, ItemAffix.aegis, ItemAffix.bunker, ItemAffix.bull };
            affixDelta[ItemAffix.feather] = 6;
                affixExclusions[ItemAffix.feather] = new ItemAffix[]{ ItemAffix.castle, ItemAffix.aegis, ItemAffix.bunker, ItemAffix.bull, ItemAffix.naked, ItemAffix.ironclad };
            affixDelta[ItemAffix.sponge] = 6;
                affixExclusions[ItemAffix.sponge] = new ItemAffix[]{ ItemAffix.sniper, ItemAffix.deadly, ItemAffix.violent, ItemAffix.berserk, ItemAffix.bubble, ItemAffix.kite };
        }
    }
}
