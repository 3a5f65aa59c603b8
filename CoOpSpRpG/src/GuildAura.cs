/*
 * Crew command items that give the crew member's current ship timed stat buffs while the item is
 * held in slot 33. Each class rolls its stats in a constructor from quality and tier, then builds
 * a tooltip from those stats. Saving writes a tag uint followed by the fields, and loading reads
 * them back in the same order. Four of the five classes override update. Their update adds up
 * elapsed time and, each time the total reaches frequency, queues an effect on the ship. It reuses
 * an instance from that effect type's static pool when one is available. setTip always runs last
 * in every constructor because it reads the finished stats.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Crew command item. While it sits in slot 33 aboard a ship that is not a Station, it queues a
    /// gunnery buff on that ship every frequency seconds.
    /// </summary>
    public class GunnerySpecialistAura : InventoryItem
    {
        /// <summary>
        /// Counts up toward the next buff. It is reset to 0 at each firing and is part of the saved
        /// record.
        /// </summary>
        float timer;
        /// <summary>
        /// Used both as the interval between firings and as the duration handed to the effect. The
        /// rolling constructor sets it to 30, and after that it only changes when a saved record is
        /// loaded.
        /// </summary>
        float frequency;

        /// <summary>
        /// reload and rate are multipliers where 1 means no change. setTip lists them only when
        /// they are above 1.
        /// </summary>
        float reload;
        float rate;
        /// <summary>
        /// doubleshot is an additive chance where 0 means none. setTip lists it only when it is
        /// above 0.
        /// </summary>
        float doubleshot;

        /// <summary>
        /// Quality scales each stat linearly, and tier picks the formula and decides which stats
        /// are non-neutral.
        /// </summary>
        public GunnerySpecialistAura(float quality, int tier)
        {
            this.type = InventoryItemType.marv_aura;

            // A quality of 1 or below gives the 900 floor. Quality 2 gives 900 + 3200 = 4100.
            this.refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            this.timer = 0;
            this.frequency = 30;

            // A tier outside 1 to 5 leaves every multiplier at 0. setTip then shows no stats, and
            // the buff is sent with zero values. Tiers 2 and 3 currently roll the same stats.
            switch(tier)
            {
                case 1:
                    // At quality 5 this gives reload 1.10, shown as *110%.
                    this.reload = 1.05f + 0.01f * quality;
                    this.rate = 1.00f;
                    this.doubleshot = 0.00f;
                    break;
                case 2:
                    // At quality 5 this tier gives reload 1.20 and rate 1.10.
                    this.reload = 1.10f + 0.02f * quality;
                    this.rate = 1.05f + 0.01f * quality;
                    this.doubleshot = 0.00f;
                    break;
                case 3:
                    this.reload = 1.10f + 0.02f * quality;
                    this.rate = 1.05f + 0.01f * quality;
                    this.doubleshot = 0.00f;
                    break;
                case 4:
                    this.reload = 1.10f + 0.02f * quality;
                    this.rate = 1.05f + 0.01f * quality;
                    // Tier 4 is the first tier to add double shot. At quality 5 it is 0.01 + 0.002
                    // * 5 = 0.02, shown as +2%.
                    this.doubleshot = 0.01f + 0.002f * quality;
                    break;
                case 5:
                    this.reload = 1.10f + 0.02f * quality;
                    this.rate = 1.05f + 0.01f * quality;
                    // Tier 5 doubles both the base and the per-quality step of tier 4, so quality
                    // 5 gives 0.04.
                    this.doubleshot = 0.02f + 0.004f * quality;
                    break;
            }
            
            // Must come after the switch, because the tooltip only lists stats that differ from
            // neutral.
            this.setTip();
        }

        /// <summary>
        /// Loading keeps the type marv_aura. If the leading tag is
        /// not 81, the rest of the record is not read and every stat stays zero.
        /// </summary>
        public GunnerySpecialistAura(System.IO.BinaryReader r)
        {
            this.type = InventoryItemType.marv_aura;
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            // The tag is read, and its four bytes consumed, whether or not it matches.
            if(r.ReadUInt32() == 81)
            {
                this.readData1(r);
            }
            
            this.setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            // The fields are read in the exact order writeData writes them. refineValue comes last
            // and is only set on this path.
            this.timer = r.ReadSingle();
            this.frequency = r.ReadSingle();

            this.reload = r.ReadSingle();
            this.rate = r.ReadSingle();
            this.doubleshot = r.ReadSingle();

            this.refineValue = r.ReadUInt32();
        }

        /// <summary>
        /// The tag and field order here must match the reading constructor exactly: tag, timer,
        /// frequency, the three stats, then refineValue.
        /// </summary>
        public void writeData(System.IO.BinaryWriter w)
        {
            // The tag goes first so the reading constructor can check it before reading any field.
            w.Write((UInt32)81);

            w.Write(this.timer);
            w.Write(this.frequency);

            w.Write(this.reload);
            w.Write(this.rate);
            w.Write(this.doubleshot);

            w.Write(this.refineValue);
        }

        /// <summary>
        /// Builds a new ToolTip each call, so calling it again replaces the old stats instead of
        /// adding to them.
        /// </summary>
        private void setTip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.tip = "Gunnery command";
            this.toolTip.setDescription("Improved gunnery performance");
            if (this.reload > 1)
            {
                // The "*" prefix marks a multiplier, so a reload of 1.10 reads "*110%". The
                // additive double shot uses "+" instead.
                this.toolTip.addStat("Reload rate", "*" + (this.reload * 100).ToString() + "%", false);
            }
            if (this.rate > 1)
            {
                this.toolTip.addStat("Fire rate", "*" + (this.rate * 100).ToString() + "%", false);
            }
            if (this.doubleshot > 0)
            {
                this.toolTip.addStat("double shot", "+" + (this.doubleshot * 100).ToString() + "%", false);
            }
        }

        /// <summary>
        /// The timer only advances while the crew member is in slot 33 aboard a non-station ship,
        /// so a partly filled timer pauses while those conditions fail. Its saved value carries
        /// across loads.
        /// </summary>
        public override void update(float elapsed, Crew source, int slot)
        {
            // The null checks run first, and && short-circuits, so the ship is never touched when
            // there is no cosm or no ship. GetType compares the exact runtime type, so only an
            // exact Station is excluded and a subclass of Station would pass.
            if(slot == 33 && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                this.timer += elapsed;
                // The buff lasts frequency seconds and is reissued every frequency seconds, so it
                // can be refreshed without a gap.
                if(this.timer >= this.frequency)
                {
                    // Resetting to 0 instead of subtracting frequency drops any overshoot. At 29.9
                    // plus a 0.2 step the timer reaches 30.1, fires, and starts again from 0, so
                    // the next firing needs another full 30.
                    this.timer = 0;
                    // Reuses a pooled effect from the shared static buffer when one is available,
                    // and only allocates when the pool is empty.
                    if(GunneryAuraEffect.buffer.Count > 0)
                    {
                        // The pool is static, so it is shared by every item that queues this
                        // effect type.
                        GunneryAuraEffect buff = GunneryAuraEffect.buffer.Dequeue();
                        // reset overwrites every value on the reused instance, so nothing from its
                        // earlier use carries over.
                        buff.reset(this.frequency, this.reload, this.rate, this.doubleshot);
                        source.currentCosm.ship.newEffects.Enqueue(buff);
                    }
                    else
                    {
                        source.currentCosm.ship.newEffects.Enqueue(new GunneryAuraEffect(this.frequency, this.reload, this.rate, this.doubleshot));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Has no update override, so it never pushes an effect onto the ship. Its stats only affect
    /// the tooltip and the saved data.
    /// </summary>
    public class LogisticsAura : InventoryItem
    {
        /// <summary>
        /// These are saved and loaded like the other items' timing fields, but nothing in this
        /// class advances them.
        /// </summary>
        float timer;
        float frequency;

        /// <summary>
        /// ammoCostMult is a multiplier. finder and scavenger keep their default of false in tiers
        /// 1 to 3.
        /// </summary>
        float ammoCostMult;
        bool finder;
        bool scavenger;

        /// <summary>
        /// Not set, read or saved anywhere in this class.
        /// </summary>
        public bool specialTonyTip;

        /// <summary>
        /// Follows the same pattern as the other items. Only the ammo cost multiplier scales with
        /// quality, and the higher tiers add a flag.
        /// </summary>
        public LogisticsAura(float quality, int tier)
        {
            this.type = InventoryItemType.tony_aura;

            this.refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            this.timer = 0;
            this.frequency = 30;

            // The finder and scavenger flags are each set only by their own tier, so no single
            // item carries both.
            switch (tier)
            {
                case 1:
                    // At quality 5 this gives 1.10.
                    this.ammoCostMult = 1.05f + 0.01f * quality;
                    break;
                case 2:
                    this.ammoCostMult = 1.10f + 0.02f * quality;
                    break;
                case 3:
                    // Tiers 3 to 5 share a base of 1.15 and a step of 0.03, so quality 5 gives
                    // 1.30.
                    this.ammoCostMult = 1.15f + 0.03f * quality;
                    break;
                case 4:
                    this.ammoCostMult = 1.15f + 0.03f * quality;
                    this.finder = true;
                    break;
                case 5:
                    this.ammoCostMult = 1.15f + 0.03f * quality;
                    this.scavenger = true;
                    break;
            }

            this.setTip();
        }

        /// <summary>
        /// Shares tag 81 with the gunnery and pilot items, so the tag alone cannot tell these
        /// records apart. Which constructor reads a record must be decided from outside.
        /// </summary>
        public LogisticsAura(System.IO.BinaryReader r)
        {
            this.type = InventoryItemType.tony_aura;
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            // The tag is read and consumed even when it does not match.
            if(r.ReadUInt32() == 81)
            {
                this.readData1(r);
            }
            
            this.setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            this.timer = r.ReadSingle();
            this.frequency = r.ReadSingle();

            this.ammoCostMult = r.ReadSingle();
            // Each bool takes one byte, matching the writes in writeData.
            this.finder = r.ReadBoolean();
            this.scavenger = r.ReadBoolean();

            this.refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            w.Write((UInt32)81);

            w.Write(this.timer);
            w.Write(this.frequency);

            w.Write(this.ammoCostMult);
            // BinaryWriter writes each bool as a single byte.
            w.Write(this.finder);
            w.Write(this.scavenger);

            w.Write(this.refineValue);
        }

        /// <summary>
        /// Only the ammo cost multiplier appears on the tooltip. Neither flag is listed, and the
        /// description is set to an empty string.
        /// </summary>
        private void setTip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.tip = "Logistics pro";
            this.toolTip.setDescription("");

            if (this.ammoCostMult > 1)
            {
                // No "*" prefix is used here, so 1.10 shows as "110%".
                this.toolTip.addStat("Ammo cost", (this.ammoCostMult * 100).ToString() + "%", false);
            }
        }
    }

    /// <summary>
    /// Sensor, scan range, bullet duration and dodge buff. It follows the gunnery item's update and
    /// save pattern, using tag 82.
    /// </summary>
    public class ObservantAura : InventoryItem
    {
        float timer;
        float frequency;

        /// <summary>
        /// senseMult and bulletDurMult are multipliers with neutral value 1. viewAdd is a flat
        /// amount added to scan range. dodgeChance is an additive fraction.
        /// </summary>
        float senseMult;
        float viewAdd;
        float bulletDurMult;
        float dodgeChance;

        public ObservantAura(float quality, int tier)
        {
            this.type = InventoryItemType.bard_aura;

            this.refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            this.timer = 0;
            this.frequency = 30;

            switch (tier)
            {
                case 1:
                    // At quality 5 this gives 1.2, and tier 2's formula gives 1.4.
                    this.senseMult = 1.1f + 0.02f * quality;
                    this.viewAdd = 0;
                    this.bulletDurMult = 1;
                    this.dodgeChance = 0;
                    break;
                case 2:
                    this.senseMult = 1.2f + 0.04f * quality;
                    this.viewAdd = 0;
                    this.bulletDurMult = 1;
                    this.dodgeChance = 0;
                    break;
                case 3:
                    this.senseMult = 1.2f + 0.04f * quality;
                    // Quality 4 gives 2500 + 2000 = 4500 extra scan range.
                    this.viewAdd = 2500 + 500 * quality;
                    this.bulletDurMult = 1;
                    this.dodgeChance = 0;
                    break;
                case 4:
                    this.senseMult = 1.2f + 0.04f * quality;
                    this.viewAdd = 2500 + 500 * quality;
                    // At quality 5 this gives 1.10.
                    this.bulletDurMult = 1.05f + 0.01f * quality;
                    this.dodgeChance = 0;
                    break;
                case 5:
                    this.senseMult = 1.2f + 0.04f * quality;
                    this.viewAdd = 2500 + 500 * quality;
                    this.bulletDurMult = 1.05f + 0.01f * quality;
                    // At quality 5 this gives 0.025 + 0.025 = 0.05, shown as +5%.
                    this.dodgeChance = 0.025f + 0.005f * quality;
                    break;
            }

            this.setTip();
        }

        /// <summary>
        /// If the tag is not 82, no fields are read. senseMult and bulletDurMult then stay at 0
        /// instead of the neutral value 1, and the buff would carry those zeros.
        /// </summary>
        public ObservantAura(System.IO.BinaryReader r)
        {
            this.type = InventoryItemType.bard_aura;
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            // This class uses tag 82, unlike the 81 written by the gunnery, pilot and logistics
            // items.
            if(r.ReadUInt32() == 82)
            {
                this.readData1(r);
            }
            
            this.setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            this.timer = r.ReadSingle();
            this.frequency = r.ReadSingle();

            this.senseMult = r.ReadSingle();
            this.viewAdd = r.ReadSingle();
            this.bulletDurMult = r.ReadSingle();
            this.dodgeChance = r.ReadSingle();

            this.refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            w.Write((UInt32)82);

            w.Write(this.timer);
            w.Write(this.frequency);

            w.Write(this.senseMult);
            w.Write(this.viewAdd);
            w.Write(this.bulletDurMult);
            w.Write(this.dodgeChance);

            w.Write(this.refineValue);
        }

        private void setTip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.tip = "Keen pilot";
            this.toolTip.setDescription("Improved ship handling");
            if (this.senseMult > 1)
            {
                this.toolTip.addStat("Sensor strength", (this.senseMult * 100).ToString() + "%", false);
            }
            if (this.viewAdd > 0)
            {
                // Shown as a plain "+" number with no percent sign, because viewAdd is a flat
                // amount and not a fraction.
                this.toolTip.addStat("Scan range", "+" + this.viewAdd.ToString(), false);
            }
            if (this.bulletDurMult > 1)
            {
                this.toolTip.addStat("Bullet duration", (this.bulletDurMult * 100).ToString() + "%", false);
            }
            if (this.dodgeChance > 0)
            {
                this.toolTip.addStat("Dodge", "+" + (this.dodgeChance * 100).ToString() + "%", false);
            }
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            // Uses the same gating and timing as the gunnery item. Only the effect type and the
            // values passed to it differ.
            if(slot == 33 && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                this.timer += elapsed;
                if(this.timer >= this.frequency)
                {
                    this.timer = 0;
                    if(ObservantAuraEffect.buffer.Count > 0)
                    {
                        ObservantAuraEffect buff = ObservantAuraEffect.buffer.Dequeue();
                        // All four values are floats passed by position, so swapping two arguments
                        // would still compile and would silently swap those stats on the effect.
                        buff.reset(this.frequency, this.senseMult, this.viewAdd, this.bulletDurMult, this.dodgeChance);
                        source.currentCosm.ship.newEffects.Enqueue(buff);
                    }
                    else
                    {
                        source.currentCosm.ship.newEffects.Enqueue(new ObservantAuraEffect(this.frequency, this.senseMult, this.viewAdd, this.bulletDurMult, this.dodgeChance));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Created with the same type as the gunnery item, marv_aura, and its loader keeps that type.
    /// </summary>
    public class PilotSpecialistAura : InventoryItem
    {
        float timer;
        float frequency;

        /// <summary>
        /// All three are multipliers where 1 means no change. setTip lists each one only when it is
        /// above 1.
        /// </summary>
        float turnMult;
        float accelMult;
        float lateralMult;
        float dodgeChance;

        public PilotSpecialistAura(float quality, int tier)
        {
            this.type = InventoryItemType.marv_aura;

            this.refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            this.timer = 0;
            this.frequency = 30;

            switch (tier)
            {
                case 1:
                    // At quality 5 this gives 1.10. The other two multipliers stay at 1 and are
                    // left off the tooltip.
                    this.turnMult = 1.05f + 0.01f * quality;
                    this.accelMult = 1;
                    this.lateralMult = 1;
                    this.dodgeChance = 0;
                    break;
                case 2:
                    this.turnMult = 1.05f + 0.01f * quality;
                    this.accelMult = 1.05f + 0.01f * quality;
                    this.lateralMult = 1;
                    this.dodgeChance = 0;
                    break;
                case 3:
                    this.turnMult = 1.05f + 0.01f * quality;
                    this.accelMult = 1.05f + 0.01f * quality;
                    this.lateralMult = 1.05f + 0.01f * quality;
                    this.dodgeChance = 0;
                    break;
                case 4:
                    // Tier 4 raises only the base from 1.05 to 1.10, and the per-quality step
                    // stays 0.01.
                    this.turnMult = 1.10f + 0.01f * quality;
                    this.accelMult = 1.10f + 0.01f * quality;
                    this.lateralMult = 1.10f + 0.01f * quality;
                    this.dodgeChance = 0;
                    break;
                case 5:
                    this.turnMult = 1.10f + 0.01f * quality;
                    this.accelMult = 1.10f + 0.01f * quality;
                    this.lateralMult = 1.10f + 0.01f * quality;
                    // Uses the same dodge formula as the observant item's tier 5, so quality 5
                    // gives 0.05.
                    this.dodgeChance = 0.025f + 0.005f * quality;
                    break;
            }

            this.setTip();
        }

        public PilotSpecialistAura(System.IO.BinaryReader r)
        {
            this.type = InventoryItemType.marv_aura;
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            // Tag 81 is checked here as it is by the gunnery and logistics loaders.
            if(r.ReadUInt32() == 81)
            {
                this.readData1(r);
            }

            this.setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            this.timer = r.ReadSingle();
            this.frequency = r.ReadSingle();

            this.turnMult = r.ReadSingle();
            this.accelMult = r.ReadSingle();
            this.lateralMult = r.ReadSingle();
            this.dodgeChance = r.ReadSingle();

            this.refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            w.Write((UInt32)81);

            w.Write(this.timer);
            w.Write(this.frequency);

            w.Write(this.turnMult);
            w.Write(this.accelMult);
            w.Write(this.lateralMult);
            w.Write(this.dodgeChance);

            w.Write(this.refineValue);
        }

        private void setTip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.tip = "Keen pilot";
            this.toolTip.setDescription("Improved ship handling");
            // Percent stats here have no "*" prefix, so a turnMult of 1.10 shows as "110%".
            if (this.turnMult > 1)
            {
                this.toolTip.addStat("Turning", (this.turnMult * 100).ToString() + "%", false);
            }
            if (this.accelMult > 1)
            {
                this.toolTip.addStat("Acceleration", (this.accelMult * 100).ToString() + "%", false);
            }
            if (this.lateralMult > 1)
            {
                this.toolTip.addStat("Lateral accel", (this.lateralMult * 100).ToString() + "%", false);
            }
            if (this.dodgeChance > 0)
            {
                this.toolTip.addStat("Dodge", "+" + (this.dodgeChance * 100).ToString() + "%", false);
            }
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            // The slot, ship and non-station conditions match the other auras.
            if(slot == 33 && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                this.timer += elapsed;
                if(this.timer >= this.frequency)
                {
                    this.timer = 0;
                    if(PilotAuraEffect.buffer.Count > 0)
                    {
                        PilotAuraEffect buff = PilotAuraEffect.buffer.Dequeue();
                        // The values go in the same order as the constructor's arguments.
                        buff.reset(this.frequency, this.turnMult, this.accelMult, this.lateralMult, this.dodgeChance);
                        source.currentCosm.ship.newEffects.Enqueue(buff);
                    }
                    else
                    {
                        source.currentCosm.ship.newEffects.Enqueue(new PilotAuraEffect(this.frequency, this.turnMult, this.accelMult, this.lateralMult, this.dodgeChance));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shield buff. Each firing is queued on both the ship and its cosm, so the same effect
    /// instance sits in two queues.
    /// </summary>
    public class PlasmaScienceAura : InventoryItem
    {
        float timer;
        float frequency;

        /// <summary>
        /// storeMult and hardMult are multipliers with neutral value 1. rChance is the chance, when
        /// taking damage, of a regeneration burst. rAmt and rDur set that burst's per-second share
        /// and its length in seconds.
        /// </summary>
        float storeMult;
        float hardMult;
        float costPP;
        float rChance;
        float rAmt;
        float rDur;

        public PlasmaScienceAura(float quality, int tier)
        {
            this.type = InventoryItemType.marv_aura;

            this.refineValue = (uint)Math.Max(900, 900 + 3200 * (quality - 1));
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            this.timer = 0;
            this.frequency = 30;

            switch (tier)
            {
                case 1:
                    this.storeMult = 1.05f + 0.01f * quality;
                    this.hardMult = 1;
                    // costPP is a multiplier on energy per shield pixel, where 1 means no change.
                    // The tooltip lists it only when it is below 1.
                    this.costPP = 1;
                    this.rChance = 0;
                    this.rAmt = 0;
                    this.rDur = 0;
                    break;
                case 2:
                    this.storeMult = 1.05f + 0.01f * quality;
                    // At quality 5 hardness is 1.10.
                    this.hardMult = 1.05f + 0.01f * quality;
                    this.costPP = 1;
                    this.rChance = 0;
                    this.rAmt = 0;
                    this.rDur = 0;
                    break;
                case 3:
                    this.storeMult = 1.05f + 0.01f * quality;
                    this.hardMult = 1.05f + 0.01f * quality;
                    // Quality 5 gives 0.90, a 10% cheaper regeneration cost. Quality 95 or above
                    // would make it zero or negative.
                    this.costPP = 0.95f - 0.01f * quality;
                    this.rChance = 0;
                    this.rAmt = 0;
                    this.rDur = 0;
                    break;
                case 4:
                    this.storeMult = 1.05f + 0.01f * quality;
                    // Tier 4 doubles hardness's base and step over tier 3, so quality 5 gives
                    // 1.20.
                    this.hardMult = 1.10f + 0.02f * quality;
                    this.costPP = 0.95f - 0.01f * quality;
                    this.rChance = 0;
                    this.rAmt = 0;
                    this.rDur = 0;
                    break;
                case 5:
                    this.storeMult = 1.05f + 0.01f * quality;
                    this.hardMult = 1.10f + 0.02f * quality;
                    this.costPP = 0.95f - 0.01f * quality;
                    // The burst chance is fixed at 1% and does not scale with quality.
                    this.rChance = 0.01f;
                    this.rAmt = 0.005f + 0.001f * quality;
                    // The tooltip shows the total regeneration as rAmt * rDur, so rAmt is treated
                    // as a per-second share. At quality 5 that is 0.01 * 10 = 10% over 10 seconds.
                    this.rDur = 10;
                    break;
            }

            this.setTip();
        }

        public PlasmaScienceAura(System.IO.BinaryReader r)
        {
            this.type = InventoryItemType.marv_aura;
            this.isUtility = true;
            this.iconArtSource = new Rectangle(1536, 64, 64, 64);

            // This class uses tag 84.
            if(r.ReadUInt32() == 84)
            {
                this.readData1(r);
            } 
            
            this.setTip();
        }

        private void readData1(System.IO.BinaryReader r)
        {
            this.timer = r.ReadSingle();
            this.frequency = r.ReadSingle();

            this.storeMult = r.ReadSingle();
            this.hardMult = r.ReadSingle();
            this.costPP = r.ReadSingle();
            this.rChance = r.ReadSingle();
            this.rAmt = r.ReadSingle();
            this.rDur = r.ReadSingle();

            this.refineValue = r.ReadUInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            w.Write((UInt32)84);

            w.Write(this.timer);
            w.Write(this.frequency);

            w.Write(this.storeMult);
            w.Write(this.hardMult);
            w.Write(this.costPP);
            w.Write(this.rChance);
            w.Write(this.rAmt);
            w.Write(this.rDur);

            w.Write(this.refineValue);
        }

        private void setTip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.tip = "Shield specialist";
            // The description is built up in s and handed to setDescription only at the end, so
            // the regeneration sentence can be appended first.
            string s = "Depending on individual quality, this nano aura will improve various shield attributes such as reserve capacity, hardness, and the energy cost of regenerating each pixel (which also increasses maximum regeneration rate).";
            if (this.storeMult > 1)
            {
                this.toolTip.addStat("Shield reserve", (this.storeMult * 100).ToString() + "%", false);
            }
            if (this.hardMult > 1)
            {
                this.toolTip.addStat("Shield hardness", (this.hardMult * 100).ToString() + "%", false);
            }
            // Listed only when the cost is below 1, the opposite test from the other stats. For
            // example, 0.90 shows as "90%".
            if (this.costPP < 1)
            {
                this.toolTip.addStat("Shield regen cost", (this.costPP * 100).ToString() + "%", false);
            }
            if (this.rChance > 0)
            {
                // At tier 5 quality 5 this reads a 1% chance to regenerate 10% over 10 seconds,
                // from 0.01 * 10 * 100 and rDur.
                s += "\nAlso provides a " + (this.rChance * 100).ToString() + "% chance when taking damage that you will regenerate " + (this.rAmt * this.rDur * 100).ToString() + "% of your total shield reserve energy over " + this.rDur.ToString() + " seconds.";
            }
            this.toolTip.setDescription(s);
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            // The gate matches the other auras, but each firing goes to two queues.
            if(slot == 33 && source.currentCosm != null && source.currentCosm.ship != null && source.currentCosm.ship.GetType() != typeof(Station))
            {
                this.timer += elapsed;
                if(this.timer >= this.frequency)
                {
                    this.timer = 0;
                    if(PlasmaScienceEffect.buffer.Count > 0)
                    {
                        PlasmaScienceEffect buff = PlasmaScienceEffect.buffer.Dequeue();
                        // Seven values are passed by position, and all are floats, so a reordering
                        // would not be caught at compile time.
                        buff.reset(this.frequency, this.storeMult, this.hardMult, this.costPP, this.rChance, this.rAmt, this.rDur);
                        source.currentCosm.ship.newEffects.Enqueue(buff);
                        // The pooled instance is enqueued twice. Whatever later returns it to the
                        // pool has to account for both holders.
                        source.currentCosm.newEffects.Enqueue(buff);
                    }
                    else
                    {
                        // A newly created instance is shared the same way, with the one object
                        // placed in both queues.
                        PlasmaScienceEffect buff2 = new PlasmaScienceEffect(this.frequency, this.storeMult, this.hardMult, this.costPP, this.rChance, this.rAmt, this.rDur);
                        source.currentCosm.ship.newEffects.Enqueue(buff2);
                        source.currentCosm.newEffects.Enqueue(buff2);
                    }
                }
            }
        }
    }
}
