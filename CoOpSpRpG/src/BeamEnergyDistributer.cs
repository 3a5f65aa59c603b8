using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Utility item for slot 33. Every frequency seconds aboard a ship that isn't a Station it
    /// lowers the energy cost of the ship's energy turrets for that long (a StatStatus).
    /// </summary>
    public class BeamEnergyDistributer : InventoryItem
    {
        float timer;
        float frequency;
        float mod;

        public BeamEnergyDistributer(BinaryReader r)
        {
            type = InventoryItemType.beam_dist_aura;
            isUtility = true;
            iconArtSource = new Rectangle(1600, 64, 64, 64);
            // Only the bdauradata_first_draft layout is read; another tag leaves all values at 0.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.bdauradata_first_draft)
            {
                timer = r.ReadSingle();
                frequency = r.ReadSingle();
                mod = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Beam energy distributer";
            toolTip.description = "Spreads the load of energy turrets across the ship's power grid, making each shot cheaper.";
            toolTip.addStat("Energy shot cost", ((int)(mod * 100)).ToString() + "%", true);
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.bdauradata_first_draft);
            w.Write(timer);
            w.Write(frequency);
            w.Write(mod);
            w.Write(refineValue);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                timer += elapsed;
                if (timer >= frequency)
                {
                    timer = 0;
                    StatStatus status = new StatStatus(frequency);
                    status.tempEnergyShotCost = mod;
                    source.currentCosm.ship.newEffects.Enqueue(status);
                }
            }
        }
    }
}
