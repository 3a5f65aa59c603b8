/*
 * Represents a PvP tuning kit inventory item whose only varying state is a category byte from 0 to
 * 13. The random constructor picks that byte from a pool set by the tier, and the reader
 * constructor restores it from a save stream. Both constructors then fix the same refine value,
 * skill ID, item type and icon region, and call setTip last, because the tooltip text and cost are
 * built from category and refineValue. writeData and the reader constructor must stay in step: one
 * byte, then one boolean.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PVPTuneKit : InventoryItem
    {
        /// <summary>
        /// Selects both the tooltip name and the bonus line; the tier pools together cover values 0
        /// to 13, each once.
        /// </summary>
        public byte category;

        public PVPTuneKit(int tier, Random random)
        {
            // A tier other than 0, 1 or 2 matches no case, so category keeps its default of 0 and
            // the tooltip reads as engines.
            switch (tier)
            {
                case 0:
                    this.category = this.randLowQuality(random);
                    break;
                case 1:
                    this.category = this.randMedQuality(random);
                    break;
                case 2:
                    this.category = this.randHighQuality(random);
                    break;
            }

            this.refineValue = 1000;
            this.skillID = 13;

            this.type = InventoryItemType.pvp_tuning_kit;
            // XNA Rectangle is x, y, width, height, so this is a 64 by 64 region at (1984, 128) in
            // the icon art.
            this.iconArtSource = new Rectangle(1984, 128, 64, 64);

            this.setTip();
        }

        public PVPTuneKit(System.IO.BinaryReader r)
        {
            this.skillID = 13;

            this.type = InventoryItemType.pvp_tuning_kit;
            this.category = r.ReadByte();
            this.refineValue = 1000;
            // Reads and discards the boolean that writeData stores after the category, so the
            // stream stays aligned for whatever is read next.
            r.ReadBoolean();

            this.iconArtSource = new Rectangle(1984, 128, 64, 64);
            this.setTip();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            // Record layout is one byte for the category followed by one boolean, matching the
            // reads in the stream constructor.
            w.Write(this.category);
            w.Write(false);
        }

        /// <summary>
        /// Maps a roll of 0 to 6 onto categories 0 and 2 to 7, leaving 1 for the medium pool; for
        /// example, a roll of 3 returns 4, which is sensors.
        /// </summary>
        private byte randLowQuality(Random random)
        {
            switch(random.Next(7))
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
            }
            return 0;
        }

        /// <summary>
        /// Each of the four categories 1, 8, 9 and 10 has a one in four chance; a roll of 2 returns
        /// 9, armor.
        /// </summary>
        private byte randMedQuality(Random random)
        {
            switch(random.Next(4))
            {
                case 0:
                    return 1;                   
                case 1:
                    return 8;                    
                case 2:
                    return 9;                    
                case 3:
                    return 10;
            }
            return 1;
        }

        /// <summary>
        /// Draws from the last three categories, so a high-tier kit gives hull, turret or beam
        /// bonuses only.
        /// </summary>
        private byte randHighQuality(Random random)
        {
            switch(random.Next(3))
            {
                case 0:
                    return 11;                    
                case 1:
                    return 12;                    
                case 2:
                    return 13;
            }
            return 11;
        }

        private void setTip()
        {
            // A new ToolTip replaces any earlier one, so this must run after category and
            // refineValue are final.
            this.toolTip = new ToolTip();
            this.toolTip.cost = SCREEN_MANAGER.formatCreditString(this.refineValue);

            string s = "";
            // Builds the short title from the category, so category 9 gives "armor kit PVP"; a
            // value outside 0 to 13 leaves the name empty and the title is just " kit PVP".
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
                    s = "shields";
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
            }
            s += " kit PVP";
            this.toolTip.tip = s;
            s = "A tuning kit can be used while inside a ship to provide a small perminant bonus to that ship's performance attributes. This special tuning kit is a pvp reward that requires a pvp rating to activate and can be used without any reagents. It applies a number of stacks that depends on your pvp rank but it will only work on a ship which has had zero tuning kits applied to it. You must also own the ship that it is applied to. The kit will not be consumed on application.\n\nThis kit provides the following bonus: ";
            // Appends the bonus line for the same category; categories 6 and 7 state a 5% gain,
            // while every other listed category states 1%.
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
            }
            this.toolTip.description = s;
        }
    }
}
