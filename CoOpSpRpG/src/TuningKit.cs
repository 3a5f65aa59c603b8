/*
 * Inventory tuning kit defined by a single category byte from 0 to 19, each category naming one
 * ship stat bonus. New kits roll the category from three pools according to quality, setting
 * refineValue to 2500, 5000 or 10000 for the low, medium and high pools. Loaded kits read only the
 * byte and rebuild the price from the category's parts tier. getPartsRequirement maps each
 * category to one of three shared parts lists, and setTip turns category, price and parts into the
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class TuningKit : InventoryItem
    {
        public const int MaxApplicationsByPlayer = 20;

        /// <summary>
        /// Parts lists are multisets, where a type repeated n times means n units of it, so
        /// commonParts asks for one assorted_parts and two lead_ore.
        /// </summary>
        public static List<InventoryItemType> commonParts = new List<InventoryItemType>(){
            InventoryItemType.assorted_parts,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore};

        /// <summary>
        /// Medium tier: two assorted_parts, one electronic_components and six lead_ore.
        /// </summary>
        public static List<InventoryItemType> uncommonParts = new List<InventoryItemType>(){
            InventoryItemType.assorted_parts,
            InventoryItemType.assorted_parts,
            InventoryItemType.electronic_components,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore};

        /// <summary>
        /// Rare tier: four assorted_parts, two electronic_components, one carbon_nanotubes, one
        /// field_coils, and lead_ore for the remaining 22 entries.
        /// </summary>
        public static List<InventoryItemType> rareParts = new List<InventoryItemType>(){
            InventoryItemType.assorted_parts,
            InventoryItemType.assorted_parts,
            InventoryItemType.assorted_parts,
            InventoryItemType.assorted_parts,
            InventoryItemType.electronic_components,
            InventoryItemType.electronic_components,
            InventoryItemType.carbon_nanotubes,
            InventoryItemType.field_coils,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore,
            InventoryItemType.lead_ore};

        //data1
        public byte category;
        /// <summary>
        /// refineValue is set to 2500 before chooseType, which overwrites it only when the medium
        /// or high pool is rolled. setTip must run last because it reads both category and
        /// refineValue.
        /// </summary>
        public TuningKit(float quality, Random random)
        {
            skillID = 12;
            refineValue = 2500;
            category = chooseType(quality, random);
            type = InventoryItemType.tuning_kit;
            iconArtSource = new Rectangle(1984, 128, 64, 64);
            setTip();
        }

        public TuningKit(float quality)
        {
            skillID = 12;
            refineValue = 2500;
            // Works like the constructor above, but draws from the shared RANDOM.random.Value
            // source instead of a Random passed in by the caller.
            category = chooseType(quality, RANDOM.random.Value);
            type = InventoryItemType.tuning_kit;
            iconArtSource = new Rectangle(1984, 128, 64, 64);
            setTip();
        }

        public TuningKit(System.IO.BinaryReader r)
        {
            skillID = 12;
            refineValue = 2500;
            // The saved form is one byte with no version tag. A rolled 5000 or 10000 refineValue is
            // restored from the category, whose parts tier matches the bracket it was rolled in.
            category = r.ReadByte();
            // These are reference comparisons against the static lists, which hold because
            // getPartsRequirement returns the shared list instances themselves. Example: a saved
            // category 12 maps to rareParts, so refineValue becomes 10000.
            if (getPartsRequirement(category) == uncommonParts) refineValue = 5000;
            else if (getPartsRequirement(category) == rareParts) refineValue = 10000;
            type = InventoryItemType.tuning_kit;
            iconArtSource = new Rectangle(1984, 128, 64, 64);
            setTip();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            // Only the category byte is saved; price, icon and tooltip are rebuilt on load.
            w.Write(category);
        }

        /// <summary>
        /// Quality picks one of three odds tables. The high pool is tested first, and the medium
        /// pool only if that roll fails. Below 4 the odds are high 1%, medium 0.99 * 10% = 9.9%,
        /// and low 89.1%.
        /// </summary>
        private byte chooseType(float quality, Random random)
        {
            if (quality < 4)
            {
                if (random.NextDouble() < 0.01)
                {
                    refineValue = 10000;
                    return randHighQuality(random);
                }
                if (random.NextDouble() < 0.1)
                {
                    refineValue = 5000;
                    return randMedQuality(random);
                }
                return randLowQuality(random);


            }
            else if (quality < 8)
            {
                // From 4 up to 8 the odds are high 5%, medium 0.95 * 50% = 47.5%, and low 47.5%.
                if (random.NextDouble() < 0.05)
                {
                    refineValue = 10000;
                    return randHighQuality(random);
                }
                if (random.NextDouble() < 0.5)
                {
                    refineValue = 5000;
                    return randMedQuality(random);
                }
                return randLowQuality(random);
            }
            else
            {
                // At 8 and above, and also for a NaN quality since both comparisons fail, the odds
                // are high 15%, medium 0.85 * 60% = 51%, and low 34%.
                if (random.NextDouble() < 0.15)
                {
                    refineValue = 10000;
                    return randHighQuality(random);
                }
                if (random.NextDouble() < 0.6)
                {
                    refineValue = 5000;
                    return randMedQuality(random);
                }
                return randLowQuality(random);
            }
        }

        /// <summary>
        /// Each category has a fixed tier, and any byte above 19 falls through to commonParts. The
        /// returned list is the shared static instance, so a change to it affects every kit.
        /// </summary>
        public static List<InventoryItemType> getPartsRequirement(byte category)
        {
            switch (category)
            {
                case 0://"forward acceleeration",
                    return commonParts;
                case 1://"lateral acceleration",
                    return uncommonParts;
                case 2://"rotational acceleration",
                    return commonParts;
                case 3://"turret fire rate",
                    return commonParts;
                case 4://"sensor strength",
                    return commonParts;
                case 5://"turret traverse speed",
                    return commonParts;
                case 6://"turret reload rate",
                    return commonParts;
                case 7://"travel drive charge rate",
                    return commonParts;
                case 8://"turret range",
                    return uncommonParts;
                case 9://"armor hardness",
                    return uncommonParts;
                case 10://"shield hardness",
                    return uncommonParts;
                case 11://"general hardness",
                    return rareParts;
                case 12://"projectile damage",
                    return rareParts;
                case 13://"beam damage",
                    return rareParts;
                case 14://"bullet evasion",
                    return rareParts;
                case 15://"double shot chance",
                    return rareParts;
                case 16://"missile damage",
                    return uncommonParts;
                case 17://"beam damage taken",
                    return uncommonParts;
                case 18://"turret ammo capacity",
                    return commonParts;
                case 19://"energy shot cost"
                    return rareParts;
            }
            return commonParts;
        }

        private byte randLowQuality(Random random)
        {
            // Next(8) yields 0 to 7, one case each, so each of these eight common-tier categories
            // has an equal 1-in-8 chance.
            switch (random.Next(8))
            {
                case 0:
                    return 0;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 4;
                case 4:
                    return 5;
                case 5:
                    return 6;
                case 6:
                    return 7;
                case 7:
                    return 18;
            }
            return 0;
        }

        private byte randMedQuality(Random random)
        {
            // Next(6) picks one of six categories with equal odds; all of them map to
            // uncommonParts, matching the 5000 price set alongside this pool.
            switch (random.Next(6))
            {
                case 0:
                    return 1;
                case 1:
                    return 8;
                case 2:
                    return 9;
                case 3:
                    return 10;
                case 4:
                    return 16;
                case 5:
                    return 17;
            }
            return 1;
        }

        private byte randHighQuality(Random random)
        {
            // The high pool uses the same scheme: six categories, each mapped to rareParts,
            // matching the 10000 price.
            switch (random.Next(6))
            {
                case 0:
                    return 11;
                case 1:
                    return 12;
                case 2:
                    return 13;
                case 3:
                    return 14;
                case 4:
                    return 15;
                case 5:
                    return 19;
            }
            return 11;
        }

        private void setTip()
        {
            toolTip = new ToolTip();
            // The cost shown is refineValue at the moment setTip runs, which is why every
            // constructor sets the price first.
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            string des = "";
            switch(category)
            {
                case 0:
                    des = "engines";
                    break;
                case 1:
                    des = "lateral thrusters";
                    break;
                case 2:
                    des = "rotational thrusters";
                    break;
                case 3:
                    des = "firing mechanism";
                    break;
                case 4:
                    des = "sensors";
                    break;
                case 5:
                    des = "mount bearings";
                    break;
                case 6:
                    des = "ammunition logistics";
                    break;
                case 7:
                    des = "travel drive";
                    break;
                case 8:
                    des = "targeting optics";
                    break;
                case 9:
                    des = "armor";
                    break;
                case 10:
                    des = "shields";
                    break;
                case 11:
                    des = "hull";
                    break;
                case 12:
                    des = "turrets";
                    break;
                case 13:
                    des = "beams";
                    break;
                case 14:
                    des = "bullet evasion";
                    break;
                case 15:
                    des = "double shot";
                    break;
                case 16:
                    des = "missile protection";
                    break;
                case 17:
                    des = "beam protection";
                    break;
                case 18:
                    des = "magazine size";
                    break;
                case 19:
                    des = "shot cost";
                    break;
            }
            // The short name is the category's part plus " kit", such as "sensors kit" for
            // category 4; a category outside 0 to 19 gives just " kit".
            des += " kit";
            toolTip.tip = des;
            // The long description is a fixed intro followed by the category's bonus sentence; an
            // unknown category leaves only the intro.
            des = "A tuning kit can be used while inside a ship to provide a small perminant bonus to that ship's performance attributes. Using multiple kits of the same type will provide a stacking additive bonus up to a certain limit.\n\nThis kit provides the following bonus: ";
            // Bonus sizes differ by category: most give 1%, reload rate, travel drive charge and
            // magazine size give 5%, evasion and double shot give 0.1%, missile protection gives
            // 3% and beam protection gives 2%.
            switch (category)
            {
                case 0://"forward acceleeration",
                    des += "Forward acceleration is increased by 1%";
                    break;
                case 1://"lateral acceleration",
                    des += "Lateral acceleration is increased by 1%";
                    break;
                case 2://"rotational acceleration",
                    des += "Rotational acceleration is increased by 1%";
                    break;
                case 3://"turret fire rate",
                    des += "Turret rate of fire is increased by 1%";
                    break;
                case 4://"sensor strength",
                    des += "Sensor strength is increased by 1%";
                    break;
                case 5://"turret traverse speed",
                    des += "Turret traverse speed is increased by 1%";
                    break;
                case 6://"turret reload rate",
                    des += "Turret reload rate is increased by 5%";
                    break;
                case 7://"travel drive charge rate",
                    des += "Travel drive charge rate is increased by 5%";
                    break;
                case 8://"turret range",
                    des += "Turret range is increased by 1%";
                    break;
                case 9://"armor hardness",
                    des += "Armor tile damage reduction is increased by 1%";
                    break;
                case 10://"shield hardness",
                    des += "Shield tile damage reduction is increased by 1%";
                    break;
                case 11://"general hardness",
                    des += "All incoming damage is reduced by 1%";
                    break;
                case 12://"projectile damage",
                    des += "Damage with projectile weapons is increased by 1%";
                    break;
                    case 13://"beam damage",
                    des += "Damage with beam weapons is increased by 1%";
                    break;
                case 14://"bullet evasion",
                    des += "Chance to evade shots is increased by 0.1%";
                    break;
                case 15://"double shot chance",
                    des += "Double shot chance is increased by 0.1%";
                    break;
                case 16://"missile damage",
                    des += "Damage from missiles is reduced by 3%";
                    break;
                case 17://"beam damage taken",
                    des += "Damage from beams is reduced by 2%";
                    break;
                case 18://"turret ammo capacity",
                    des += "Turret magazines hold 5% more ammo";
                    break;
                case 19://"energy shot cost"
                    des += "Turrets use 1% less energy when firing";
                    break;
            }
            toolTip.description = des;
            List<InventoryItemType> required = getPartsRequirement(category);
            // The loop below consumes a copy instead of the shared list, so the static parts lists
            // stay intact.
            List<InventoryItemType> tempReq = new List<InventoryItemType>();
            foreach (InventoryItemType part in required)
            {
                tempReq.Add(part);
            }
            // Each pass takes the first remaining type, counts its entries in the full list and
            // removes every copy, so each type gets one stat line, in order of first appearance.
            // For uncommonParts this yields Requires assorted_parts 2, Requires
            // electronic_components 1 and Requires lead_ore 6.
            while(tempReq.Count > 0)
            {
                InventoryItemType item = tempReq.First();
                // The label uses the enum member name from ToString, and the count is passed as
                // text to a small stat.
                toolTip.addStat("Requires " + item.ToString(), required.Count((x) => { return x == item; }).ToString(), false);
                tempReq.RemoveAll(new Predicate<InventoryItemType>((x) => { return x == item; }));
            }
        }
    }
}
