using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Utility item for slot 33. Keeps a DoubleShotStatus on the ship, renewed every frequency
    /// seconds, while aboard a ship that isn't a Station.
    /// </summary>
    public class DoubleShotCapacitor : InventoryItem
    {
        float timer;
        float frequency;
        float chance;
        DoubleShotStatus currentEffect;

        public DoubleShotCapacitor(float quality)
        {
            setup();
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            frequency = 10;
            // Quality 5 gives a 7% chance.
            chance = 0.02f + 0.01f * quality;
            setTip();
        }

        public DoubleShotCapacitor(BinaryReader r)
        {
            setup();
            // Only the doubleshot_first_draft layout is read; another tag leaves all values at 0.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.doubleshot_first_draft)
            {
                frequency = r.ReadSingle();
                chance = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            setTip();
        }

        void setup()
        {
            type = InventoryItemType.doubleshot_capacitor;
            isUtility = true;
            iconArtSource = new Rectangle(1600, 0, 64, 64);
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.doubleshot_first_draft);
            w.Write(frequency);
            w.Write(chance);
            w.Write(refineValue);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Double shot capacitor";
            toolTip.description = "Stores spare turret energy so that every bullet fired has a chance to fire again for free.";
            toolTip.addStat("Double shot chance", ((int)(chance * 100)).ToString() + "%", true);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.utility && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                // Refreshed every frame while equipped, so the status only lapses once the item
                // stops updating.
                if (currentEffect != null)
                    currentEffect.refresh = true;
                timer += elapsed;
                if (timer >= frequency)
                {
                    timer = 0;
                    if (currentEffect != null)
                    {
                        currentEffect.kill = true;
                    }
                    currentEffect = new DoubleShotStatus(frequency * 2, chance);
                    source.currentCosm.ship.newEffects.Enqueue(currentEffect);
                }
            }
        }
    }
}
