/*
 * Utility inventory item whose stat multiplier fields feed a cached tooltip. getTip builds the
 * tooltip once, adding one line per checked multiplier that differs from 1 and showing refineValue
 * as the cost. Later calls return the cached copy, so fields changed afterwards do not show up
 * while _toolTip stays set.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class StatAura : InventoryItem
    {
        /// <summary>
        /// The tooltip treats a value of exactly 1 as neutral and lists only the fields it checks
        /// that differ from it.
        /// </summary>
        public float tempSpeed;
        public float tempFireRate;
        public float tempTurTraverse;
        public float tempTurReload;
        public float tempBulletDuration;
        public float tempBoostCharge;
        public float tempTurn;
        public float tempStraff;
        public float tempDragMult;
        public float tempDoubleShot;
        public float tempDodge;
        public float tempBeamZap;
        public float tempBeamRate;
        public float tempEnergyShotCost;
        public float tempBulletDamageMod;
        public float tempArmorHardness;
        public float tempShieldHardness;
        public float tempHardness;
        public StatAura(int pref, int quality)
        {
            isUtility = true;
        }

        protected override ToolTip getTip()
        {
            // A tooltip is built only when none is cached; otherwise the stored one is returned
            // unchanged.
            if (_toolTip == null)
            {
                ToolTip t = new ToolTip();
                // The cost is formatted from refineValue at build time, so it reflects the value
                // when the tip is first requested.
                t.cost = SCREEN_MANAGER.formatCreditString(refineValue);
                // The lines built here go into partial, which becomes the description.
                string partial = "";
                // Lines are appended in this fixed order, not field order; tempFireRate set to 1.2
                // adds "Turret fire rate multiplier 1.2" followed by a newline.
                if (tempFireRate != 1f)
                {
                    partial += "Turret fire rate multiplier " + tempFireRate.ToString() + "\n";
                }
                if (tempTurTraverse != 1f)
                {
                    partial += "Turret traverse rate multiplier " + tempTurTraverse.ToString() + "\n";
                }
                if (tempTurReload != 1f)
                {
                    partial += "Turret reload rate multiplier " + tempTurReload.ToString() + "\n";
                }
                if (tempBulletDuration != 1f)
                {
                    partial += "Bullet range multiplier " + tempBulletDuration.ToString() + "\n";
                }
                if (tempBoostCharge != 1f)
                {
                    partial += "Travel drive charge rate multiplier " + tempBoostCharge.ToString() + "\n";
                }
                if (tempTurn != 1f)
                {
                    partial += "Rotational acceleration multiplier " + tempTurn.ToString() + "\n";
                }
                if (tempStraff != 1f)
                {
                    partial += "Lateral acceleration multiplier " + tempStraff.ToString() + "\n";
                }
                if (tempSpeed != 1f)
                {
                    partial += "Forward acceleration multiplier " + tempSpeed.ToString() + "\n";
                }
                if (tempDragMult != 1f)
                {
                    partial += "Ship drag multiplier " + tempDragMult.ToString() + "\n";
                }
                if (tempDoubleShot != 1f)
                {
                    partial += "Double shot chance added " + tempDoubleShot.ToString() + "\n";
                }
                if (tempDodge != 1f)
                {
                    partial += "Dodge chance added " + tempDodge.ToString() + "\n";
                }
                if (tempBulletDamageMod != 1f)
                {
                    partial += "Bullet damage multiplier " + tempBulletDamageMod.ToString() + "\n";
                }
                if (tempEnergyShotCost != 1f)
                {
                    partial += "Energy turret cost multiplier " + tempEnergyShotCost.ToString() + "\n";
                }
                if (tempArmorHardness != 1f)
                {
                    partial += "Armor damage taken multiplier " + tempArmorHardness.ToString() + "\n";
                }
                if (tempShieldHardness != 1f)
                {
                    partial += "Shield damage taken multiplier " + tempShieldHardness.ToString() + "\n";
                }
                if (tempHardness != 1f)
                {
                    partial += "General damage taken multiplier " + tempHardness.ToString() + "\n";
                }
                // The joined lines become the description; if every checked field is 1, the
                // description is empty.
                t.setDescription(partial);
                _toolTip = t;
            }
            return _toolTip;
        }
    }
}
