/*
 * Inventory item that wraps a single Turret. Its price comes from TURRET_BAG's price table for the
 * turret's type, falling back to 2000, and its icon also comes from TURRET_BAG. Only the turret
 * itself is saved, so price and icon are recomputed on load. getTip builds a tooltip once, from
 * the turret type's base tooltip plus one line per affix.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class TurretDrop : InventoryItem
    {
        //data1
        public Turret turret;

        public TurretDrop(Turret t)
        {
            turret = t;
            type = InventoryItemType.turret_drop;
            iconArtSource = TURRET_BAG.getIcon(t.type);
            if (TURRET_BAG.turPrices.ContainsKey(turret.type))
            {
                refineValue = TURRET_BAG.turPrices[turret.type];
            }
            else
            {
                refineValue = 2000;
            }

        }
        public TurretDrop(System.IO.BinaryReader r)
        {
            // The stream holds what turret.writeData wrote, read back by Turret's own reader.
            turret = new Turret(r);
            type = InventoryItemType.turret_drop;
            iconArtSource = TURRET_BAG.getIcon(turret.type);
            if (TURRET_BAG.turPrices.ContainsKey(turret.type))
            {
                refineValue = TURRET_BAG.turPrices[turret.type];
            }
            else
            {
                refineValue = 2000;
            }
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            turret.writeData(w);
        }

        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                ToolTip t = new ToolTip();
                ToolTip baseTooltip = TURRET_BAG.getTip(this.turret.type);
                t.tip = baseTooltip.tip;
                string tipString = baseTooltip.description;
                // When affixes are present, a blank separator line is added first. Each affix then
                // gets its registered description, or its enum name if none is registered, on its
                // own line.
                if (turret.affixes != null)
                {
                    tipString += "\n";
                    foreach (TurretAffix affix in turret.affixes)
                    {
                        if (TURRET_BAG.affixDescriptions.ContainsKey(affix))
                        {
                            tipString += TURRET_BAG.affixDescriptions[affix];
                        }
                        else
                        {
                            tipString += affix.ToString();
                        }
                        tipString += "\n";
                    }
                }
                t.description = tipString;
                if (baseTooltip.elements != null)
                {
                    foreach (TipElement te in baseTooltip.elements)
                    {
                        if (te != null)
                        {
                            // Types are matched exactly with GetType, so only TipStatLarge entries
                            // (shown large) and TipStatSmall entries (shown small) are copied; any
                            // other element, including a subclass of either, is dropped.
                            if (te.GetType() == typeof(TipStatLarge))
                            {
                                TipStatLarge tsl = te as TipStatLarge;
                                t.addStat(tsl.name, tsl.value, true);
                            }
                            if (te.GetType() == typeof(TipStatSmall))
                            {
                                TipStatSmall tsl = te as TipStatSmall;
                                t.addStat(tsl.name, tsl.value, false);
                            }
                        }
                    }
                }
                _toolTip = t;
            }
            return _toolTip;
        }
    }
}
