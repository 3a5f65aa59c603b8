/*
 * A tuning kit item whose single category byte decides its title, bonus text and value. The
 * rolling constructors choose a rarity bracket from quality, which sets refineValue and picks a
 * category from that bracket's list. The loading constructor reads the byte and derives
 * refineValue again from which bracket lists it. setTip turns category and refineValue into the
 * tooltip, so every constructor calls it last. The saved form is just the category byte.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GauntletTuningKit : InventoryItem
    {
        /// <summary>
        /// Rolls only ever produce 0 to 32, but a loaded byte can hold any value from 0 to 255.
        /// </summary>
        public byte category;
        /// <summary>
        /// Never written by writeData, so a loaded kit always comes back with the default of 10.
        /// </summary>
        public int stacksAdded = 10;

        /// <summary>
        /// Rolls with the Random the caller passes in, whereas the other rolling constructor uses
        /// RANDOM.random.Value.
        /// </summary>
        public GauntletTuningKit(float quality, Random random)
        {
            this.skillID = 12;
            // 250 is the low-bracket value. It has to be set before chooseType, which overwrites
            // it only for the medium and high brackets.
            this.refineValue = 250;
            this.category = chooseType(quality, random);
            this.type = InventoryItemType.gauntlet_tuning_kit;
            this.iconArtSource = new Rectangle(1984, 128, 64, 64);
            this.setTip();
        }

        public GauntletTuningKit(float quality)
        {
            this.skillID = 12;
            this.refineValue = 250;
            // Identical to the other rolling constructor except for where the Random comes from.
            this.category = chooseType(quality, RANDOM.random.Value);
            this.type = InventoryItemType.gauntlet_tuning_kit;
            this.iconArtSource = new Rectangle(1984, 128, 64, 64);
            this.setTip();
        }

        /// <summary>
        /// Loading sets the same fixed fields as the rolling constructors but reads only the
        /// category byte, so refineValue is recovered from the bracket that category belongs to.
        /// </summary>
        public GauntletTuningKit(System.IO.BinaryReader r)
        {
            this.skillID = 12;
            this.refineValue = 250;
            // Reads exactly one byte, the only thing writeData writes.
            this.category = r.ReadByte();
            // Depends on the 250 set above, because this method leaves refineValue unchanged for
            // any category it does not list.
            this.setRefineValueFromCategory();
            this.type = InventoryItemType.gauntlet_tuning_kit;
            this.iconArtSource = new Rectangle(1984, 128, 64, 64);
            this.setTip();
        }

        /// <summary>
        /// The first case list holds randMedQuality's categories and sets 5000. The second holds
        /// randHighQuality's and sets 10000. For example, category 19 loads at 10000 and category
        /// 18 keeps 250. A category added to either roll list has to be added here too, or loaded
        /// kits get the wrong value.
        /// </summary>
        private void setRefineValueFromCategory()
        {
            switch (this.category)
            {
                case 1: case 8: case 9: case 10: case 16: case 17: case 20: case 21: case 25: case 30:
                    this.refineValue = 5000;
                    break;
                case 11: case 12: case 13: case 14: case 15: case 19: case 22: case 23: case 26: case 27: case 31:
                    this.refineValue = 10000;
                    break;
            }
        }

        /// <summary>
        /// Writes exactly one byte, the category; the reading constructor consumes exactly that one
        /// byte, so the two must change together.
        /// </summary>
        public void writeData(System.IO.BinaryWriter w)
        {
            // BinaryWriter.Write(byte) writes a single byte.
            w.Write(this.category);
        }

        /// <summary>
        /// Rolls the rarity bracket and sets refineValue as a side effect, which is why the
        /// constructors assign refineValue before calling this and call setTip after it. The
        /// default of 250 stays only when the low bracket is picked.
        /// </summary>
        private byte chooseType(float quality, Random random)
        {
            // The second roll only happens after the first fails, so the overall odds are not the
            // commented figures. Below quality 4: high 5%, medium 0.95 * 0.2 = 19%, low 76%.
            if (quality < 4)
            {
                // NextDouble returns values from 0 up to but not including 1, so this branch is
                // taken with probability 0.05.
                if (random.NextDouble() < 0.05)//5% chance of influence
                {
                    this.refineValue = 10000;
                    return this.randHighQuality(random);
                }
                else if (random.NextDouble() < 0.2)//20% chance of empowered
                {
                    this.refineValue = 5000;
                    return this.randMedQuality(random);
                }
                else
                {
                    // The low bracket leaves refineValue at the 250 the constructor already set.
                    return this.randLowQuality(random);
                }
            }
            else if (quality < 8)
            {
                // From quality 4 up to below 8: high 15%, medium 0.85 * 0.5 = 42.5%, low 42.5%.
                if (random.NextDouble() < 0.15)
                {
                    this.refineValue = 10000;
                    return this.randHighQuality(random);
                }
                else if (random.NextDouble() < 0.5)//50% chance of empowered
                {
                    this.refineValue = 5000;
                    return this.randMedQuality(random);
                }
                else
                {
                    return this.randLowQuality(random);
                }
            }
            else
            {
                // At quality 8 and above: high 30%, medium 0.7 * 0.7 = 49%, low 21%.
                if (random.NextDouble() < 0.3)//30% chance of empowered
                {
                    this.refineValue = 10000;
                    return this.randHighQuality(random);
                }
                else if (random.NextDouble() < 0.7)
                {
                    this.refineValue = 5000;
                    return this.randMedQuality(random);
                }
                else
                {
                    return this.randLowQuality(random);
                }
            }
        }

        /// <summary>
        /// Each bracket draws from its own set of categories, and the three sets together cover 0
        /// to 32 once each. A category added to setTip has to be placed in exactly one of these
        /// lists, or it can never drop.
        /// </summary>
        private byte randLowQuality(Random random)
        {
            // random.Next(12) returns 0 to 11, so every case is hit with equal odds and the
            // trailing return is never reached.
            switch (random.Next(12))
            {
                // Every category in this list has a 1 in 12 share. Below quality 4 a given low
                // category, such as 18, therefore drops about 0.76 / 12 ≈ 6.3% of the time.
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
                case 8:
                    return 24;
                case 9:
                    return 28;
                case 10:
                    return 29;
                case 11:
                    return 32;
            }
            return 0;
        }

        private byte randMedQuality(Random random)
        {
            // random.Next(10) returns 0 to 9, and every value has a case.
            switch (random.Next(10))
            {
                // Each medium category has a 1 in 10 share. At quality 8 or above one of them
                // drops 0.49 / 10 = 4.9% of the time.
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
                case 6:
                    return 20;
                case 7:
                    return 21;
                case 8:
                    return 25;
                case 9:
                    return 30;
            }
            return 1;
        }

        private byte randHighQuality(Random random)
        {
            // random.Next(11) returns 0 to 10, and every value has a case.
            switch (random.Next(11))
            {
                // Each high category has a 1 in 11 share. Below quality 4 one of them drops only
                // 0.05 / 11 ≈ 0.45% of the time.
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
                case 6:
                    return 22;
                case 7:
                    return 23;
                case 8:
                    return 26;
                case 9:
                    return 27;
                case 10:
                    return 31;
            }
            return 11;
        }

        /// <summary>
        /// The category numbers here are the saved byte values, so renumbering them changes what
        /// existing saves load as. An unlisted category gives a bare " kit" title and a description
        /// with no bonus text.
        /// </summary>
        private void setTip()
        {
            this.toolTip = new ToolTip();
            // Formats the price from refineValue, which is why every constructor settles
            // refineValue before calling setTip.
            this.toolTip.cost = SCREEN_MANAGER.formatCreditString(this.refineValue);

            string s = "";
            // The first switch builds only the title noun, and " kit" is appended after it.
            switch (this.category)
            {
                case 0:
                    s = "engines";
                    break;
                case 1:
                    s = "lateral thrusters";
                    break;
                case 2:
                    s = "rotational thrusters";
                    break;
                case 3:
                    s = "firing mechanism";
                    break;
                case 4:
                    s = "sensors";
                    break;
                case 5:
                    s = "mount bearings";
                    break;
                case 6:
                    s = "ammunition logistics";
                    break;
                case 7:
                    s = "travel drive";
                    break;
                case 8:
                    s = "targeting optics";
                    break;
                case 9:
                    s = "armor";
                    break;
                case 10:
                    s = "shield hardness";
                    break;
                case 11:
                    s = "hull";
                    break;
                case 12:
                    s = "turrets";
                    break;
                case 13:
                    s = "beams";
                    break;
                case 14:
                    s = "bullet evasion";
                    break;
                case 15:
                    s = "double shot";
                    break;
                case 16:
                    s = "missile protection";
                    break;
                case 17:
                    s = "beam protection";
                    break;
                case 18:
                    s = "magazine size";
                    break;
                case 19:
                    s = "shot cost";
                    break;
                case 20:
                    s = "gyroscopic destabilize";
                    break;
                case 21:
                    s = "shield capacity";
                    break;

                case 22:
                    s = "shield generation";
                    break;
                case 23:
                    s = "missile disruption";
                    break;
                case 24:
                    s = "turret enrage";
                    break;
                case 25:
                    s = "arresting shots";
                    break;
                case 26:
                    s = "missile tracking";
                    break;
                case 27:
                    s = "missile range";
                    break;
                case 28:
                    s = "shield damage";
                    break;
                case 29:
                    s = "armor damage";
                    break;
                case 30:
                    s = "ionic discharge";
                    break;
                case 31:
                    s = "impact absorb";
                    break;
                case 32:
                    s = "impact harden";
                    break;
            }
            // Appended whether or not a case matched.
            s += " kit";
            this.toolTip.tip = s;
            // Reuses s for the description, so the title text has already been stored in tip
            // before this overwrites it.
            s = "A tuning kit can be used while inside a ship to provide a small perminant bonus to that ship's performance attributes. Using multiple kits of the same type will provide a stacking additive bonus up to a certain limit.\n\nThis kit provides the following bonus: ";
            // The second switch adds the bonus wording for the same category, so each category has
            // to appear in both switches.
            switch (this.category)
            {
                case 0:
                    s += "Forward acceleration is increased by 1%";
                    break;
                case 1:
                    s += "Lateral acceleration is increased by 1%";
                    break;
                case 2:
                    s += "Rotational acceleration is increased by 1%";
                    break;
                case 3:
                    s += "Turret rate of fire is increased by 1%";
                    break;
                case 4:
                    s += "Sensor strength is increased by 1%";
                    break;
                case 5:
                    s += "Turret traverse speed is increased by 1%";
                    break;
                case 6:
                    s += "Turret reload rate is increased by 5%";
                    break;
                case 7:
                    s += "Travel drive charge rate is increased by 5%";
                    break;
                case 8:
                    s += "Turret range is increased by 1%";
                    break;
                case 9:
                    s += "Armor tile damage reduction is increased by 1%";
                    break;
                case 10:
                    s += "Shield tile damage reduction is increased by 1%";
                    break;
                case 11:
                    s += "All incoming damage is reduced by 1%";
                    break;
                case 12:
                    s += "Damage with projectile weapons is increased by 1%";
                    break;
                case 13:
                    s += "Damage with beam weapons is increased by 1%";
                    break;
                case 14:
                    s += "Chance to evade shots is increased by 0.1%";
                    break;
                case 15:
                    s += "Double shot chance is increased by 0.1%";
                    break;
                case 16:
                    s += "Damage from missiles is reduced by 3%";
                    break;
                case 17:
                    s += "Damage from beams is reduced by 2%";
                    break;
                case 18:
                    s += "Turret magazines hold 5% more ammo";
                    break;
                case 19:
                    s += "Turrets use 1% less energy when firing";
                    break;
                case 20:
                    s += "Bullets and missiles slow enemy turn rate by 1% for 5 seconds";
                    break;
                case 21:
                    s += "Shield generators store 1% more shield energy";
                    break;
                case 22:
                    s += "Reduces the amount of shield energy needed to create 1 pixel of shield by 1%";
                    break;
                case 23:
                    s += "Lightning arcs from your ship periodically destroying an incoming missile";
                    break;
                case 24:
                    s += "After not firing for 45 seconds, your first shot triggers a 10 second buff for 1% bullet damage and 1.5% fire rate";
                    break;
                case 25:
                    s += "Your bullets arrest 0.05% of the target's momentum";
                    break;
                case 26:
                    s += "Missile tracking rate increased by 1%";
                    break;
                case 27:
                    s += "Missile travel duration increased by 1%";
                    break;
                case 28:
                    s += "Bullets deal 1% more damage to shields";
                    break;
                case 29:
                    s += "Bullets deal 1% more damage to armor";
                    break;
                case 30:
                    s += "Your attacks have a chance to trigger a lightning discharge on the enemy";
                    break;
                case 31:
                    s += "You sometimes fully absorb an incoming bullet";
                    break;
                case 32:
                    s += "After not taking damage for 45 seconds, the first time you are damaged your hull hardens, reducing incoming damage by 1% for 10 seconds";
                    break;
            }
            // Closes every description, including one for an unlisted category that has no bonus
            // text.
            s += " per stack.";
            // Assigned straight to the description field, after both switches have finished
            // building s.
            this.toolTip.description = s;
            // The stack count shown is the field value, which defaults to 10 and is never changed
            // inside this class.
            this.toolTip.addStat("Stacks", this.stacksAdded.ToString(), true);
        }
    }
}
