/*
 * Lets an item, worn in the utility slot aboard a ship whose exact type is not Station, count
 * elapsed time and, every frequency seconds, queue one timed effect on that ship, chosen by pref
 * and scaled by quality. One constructor builds a fresh item with a 20 second period, and the
 * other restores an item from save data. Both end with setup and setTip, which derive the icon and
 * the tooltip from the fields. writeData writes the fields in the same order that the reading
 * constructor reads them.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Nano aura implant for slot 33. Its preference picks what it does every frequency seconds
    /// aboard a ship that isn't a Station: 0 repairs the hull, 1 to 5 raise one ship stat, 6
    /// regenerates shields. Quality sets how strongly.
    /// </summary>
    public class NanoAura : InventoryItem
    {
        /// <summary>
        /// Seconds counted toward the next pulse; it is saved and read back, so a reloaded item
        /// picks up mid-cycle.
        /// </summary>
        float timer;
        /// <summary>
        /// Both the gap between pulses and the duration given to each queued effect, so each effect
        /// lasts as long as the wait for the next one.
        /// </summary>
        float frequency;
        int pref;
        float quality;

        public NanoAura(int pref, int quality)
        {
            this.pref = pref;
            this.quality = quality;
            frequency = 20;
            setup();
            // Quality 1 gives 900 and each further level adds 3200 (quality 3: 900 + 6400 = 7300);
            // Math.Max holds quality 0 or below at 900, so the uint cast never sees a negative
            // value. This must run before setTip, which prints it as the cost.
            refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            setTip();
        }

        public NanoAura(BinaryReader r)
        {
            // Only the nanoauradata_first_draft layout is read; another tag leaves all values at 0.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.nanoauradata_first_draft)
            {
                timer = r.ReadSingle();
                frequency = r.ReadSingle();
                pref = r.ReadInt32();
                quality = r.ReadSingle();
                refineValue = r.ReadUInt32();
            }
            // setup and setTip run after the reads because the icon column depends on pref and the
            // tooltip depends on quality and refineValue.
            setup();
            setTip();
        }

        void setup()
        {
            type = InventoryItemType.nano_aura;
            isUtility = true;
            // Four icon columns 64 pixels wide, starting at x 1536, picked by pref % 4: pref 6
            // lands on column 2 (x 1664), and pref 4 shares the column of pref 0.
            iconArtSource = new Rectangle(1536 + 64 * (pref % 4), 256, 64, 64);
        }

        public void writeData(BinaryWriter w)
        {
            // Field order here must match the reading constructor exactly; quality is written as a
            // float even though the first constructor takes an int.
            w.Write((uint)BinarySaveDataType.nanoauradata_first_draft);
            w.Write(timer);
            w.Write(frequency);
            w.Write(pref);
            w.Write(quality);
            w.Write(refineValue);
        }

        /// <summary>
        /// The stat multiplier of preferences 1 to 5: quality 12 gives 1.17.
        /// </summary>
        float statMult()
        {
            return 1.05f + 0.01f * quality;
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            // Math.Round before the int cast keeps a float product such as 107.99999 from
            // truncating to 107; quality 3 shows 108%.
            string percent = ((int)Math.Round(statMult() * 100)).ToString() + "%";
            switch (pref)
            {
                case 0:
                    toolTip.tip = "Nano repair aura";
                    toolTip.description = "Nanites from this implant periodically repair your ship's hull and armor.";
                    // Quality 3 reads 5, the same 2 + quality that update passes to
                    // RepairingEffect.
                    toolTip.addStat("Repair per second", (2 + quality).ToString(), true);
                    break;
                case 1:
                    toolTip.tip = "Nano fire control aura";
                    toolTip.description = "Nanites from this implant periodically tune your turrets' firing mechanisms.";
                    toolTip.addStat("Turret fire rate", percent, true);
                    break;
                case 2:
                    toolTip.tip = "Nano loader aura";
                    toolTip.description = "Nanites from this implant periodically speed up your turrets' ammunition logistics.";
                    toolTip.addStat("Turret reload rate", percent, true);
                    break;
                case 3:
                    toolTip.tip = "Nano engine aura";
                    toolTip.description = "Nanites from this implant periodically boost your ship's engines.";
                    toolTip.addStat("Forward acceleration", percent, true);
                    break;
                case 4:
                    toolTip.tip = "Nano thruster aura";
                    toolTip.description = "Nanites from this implant periodically boost your ship's rotational thrusters.";
                    toolTip.addStat("Rotational acceleration", percent, true);
                    break;
                case 5:
                    toolTip.tip = "Nano traverse aura";
                    toolTip.description = "Nanites from this implant periodically lubricate your turrets' mount bearings.";
                    toolTip.addStat("Turret traverse speed", percent, true);
                    break;
                default:
                    toolTip.tip = "Nano shield aura";
                    toolTip.description = "Nanites from this implant periodically reinforce your ship's shields.";
                    // The shown percent is 100 times the fraction update passes to
                    // ShieldReserveRegenEffect: quality 3 shows 0.8 here while the effect gets
                    // 0.008.
                    toolTip.addStat("Shield regeneration", (0.5f + 0.1f * quality).ToString() + "% per second", true);
                    break;
            }
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            // Compares the exact runtime type, so a subclass of Station would still pass. When any
            // condition fails the timer is left as it stands, so the cycle pauses rather than
            // restarts.
            if (slot == (int)EquipMap.utility && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                timer += elapsed;
                if (timer >= frequency)
                {
                    // Reset to zero rather than reduced by frequency, so the overshoot of the last
                    // frame is dropped: a timer of 19.9 plus 0.3 elapsed fires, and the next cycle
                    // starts from 0, not 0.2.
                    timer = 0;
                    Ship ship = source.currentCosm.ship;
                    if (pref == 0)
                    {
                        ship.newEffects.Enqueue(new RepairingEffect(frequency, 2 + quality));
                    }
                    else if (pref >= 1 && pref <= 5)
                    {
                        // Only the stat that matches pref is set on this status.
                        StatStatus status = new StatStatus(frequency);
                        switch (pref)
                        {
                            case 1:
                                status.tempFireRate = statMult();
                                break;
                            case 2:
                                status.tempTurReload = statMult();
                                break;
                            case 3:
                                status.tempSpeed = statMult();
                                break;
                            case 4:
                                status.tempTurn = statMult();
                                break;
                            case 5:
                                status.tempTurTraverse = statMult();
                                break;
                        }
                        ship.newEffects.Enqueue(status);
                    }
                    else
                    {
                        // Queued on the cosm as well, where the shield emitters' reserves are kept.
                        ShieldReserveRegenEffect regen = new ShieldReserveRegenEffect(frequency, 0.005f + 0.001f * quality);
                        ship.newEffects.Enqueue(regen);
                        source.currentCosm.newEffects.Enqueue(regen);
                    }
                }
            }
        }
    }
}
