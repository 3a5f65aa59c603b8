/*
 * Applies tuning kits held or stored by a crew member to the ship of their current MicroCosm,
 * raising one byte of that ship's tuning array. A TuningKit raises its category by one, up to 20,
 * and spends the parts from TuningKit.getPartsRequirement through hasParts. A GauntletTuningKit
 * adds its stacksAdded with no parts needed, pinned at 255. Stations are excluded in every path
 * that applies a kit. netActivate only runs the checks and forwards the target to the session.
 * replay changes tuning alone, while activate, useFromInventory and useFromInventoryServer also
 * remove the kit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace CoOpSpRpG
{
    public class Tinker : Skill
    {
        /// <summary>
        /// An all-or-nothing parts check that also spends the parts. The first pass counts how
        /// often each distinct type occurs and asks containsItemOfType for that many, returning
        /// false at the first shortfall with nothing consumed. Only if every type passes does the
        /// second pass consume the same counts. For example, [A, A, B] needs two A and one B and
        /// removes exactly those. An empty list returns true and consumes nothing.
        /// </summary>
        private bool hasParts(List<InventoryItemType> parts, Crew source)
        {
            // Tracks the types already counted, so a type listed twice is checked once with its
            // full count rather than once per entry.
            List<InventoryItemType> checkedAlready = new List<InventoryItemType>();
            foreach (InventoryItemType i in parts)
            {
                if (!checkedAlready.Contains(i))
                {
                    checkedAlready.Add(i);
                    int cnt = 0;
                    foreach (InventoryItemType j in parts)
                    {
                        if (j == i)
                        {
                            cnt++;
                        }
                    }
                    if (!source.containsItemOfType(i, cnt))
                    {
                        return false;
                    }
                }
            }
            // Cleared so that the consume pass again visits each distinct type once, with the same
            // counts as the check pass.
            checkedAlready.Clear();
            foreach (InventoryItemType i in parts)
            {
                if (!checkedAlready.Contains(i))
                {
                    checkedAlready.Add(i);
                    int cnt = 0;
                    foreach (InventoryItemType j in parts)
                    {
                        if (j == i)
                        {
                            cnt++;
                        }
                    }
                    source.consumeItemByType(i, cnt);
                }
            }
            return true;
        }
        /// <summary>
        /// Applies the effect of whatever kit source is holding to the ship but never removes the
        /// kit; target and payload play no part. A TuningKit still spends its parts through
        /// hasParts. Any exception inside the try block is swallowed, keeping whatever changes were
        /// made before it.
        /// </summary>
        public override void replay(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {          
            if (cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    if (source.heldItem.GetType() == typeof(TuningKit))
                    {
                        byte category = ((TuningKit)source.heldItem).category;
                        List<InventoryItemType> parts = TuningKit.getPartsRequirement(category);
                        // The cap is tested before hasParts, so parts are spent only when the
                        // level can still rise. A null tuning array counts as level 0.
                        if ((cosm.ship.tuning == null || cosm.ship.tuning[category] < 20) && hasParts(parts, source))
                        {
                            Ship s = cosm.ship;
                            if (s.tuning == null)
                            {
                                // The tuning array is created with Ship.tuningLength entries the
                                // first time any kit touches this ship.
                                s.tuning = new byte[Ship.tuningLength];
                                for (int i = 0; i < s.tuning.Length; i++)
                                {
                                    s.tuning[i] = 0;
                                }
                            }
                            // TuningKit levels stop at 20. Once a category is at 20, no parts are
                            // consumed and the level does not rise.
                            if (s.tuning[category] < 20)
                            {
                                s.tuning[category]++;
                            }
                        }
                    }
                    else if (source.heldItem.GetType() == typeof(GauntletTuningKit))
                    {
                        GauntletTuningKit tempItem = ((GauntletTuningKit)source.heldItem);
                        byte category = tempItem.category;
                        Ship s = cosm.ship;
                        if (s.tuning == null)
                        {
                            s.tuning = new byte[Ship.tuningLength];
                            for (int i = 0; i < s.tuning.Length; i++)
                            {
                                s.tuning[i] = 0;
                            }
                        }
                        // The sum is compared as an int before narrowing, so an overflow is pinned
                        // instead of wrapping: 250 + 10 = 260 stores 255, while 250 + 5 = 255 is
                        // stored as is.
                        if (s.tuning[category] + tempItem.stacksAdded < 256)
                        {
                            s.tuning[category] = (byte)(s.tuning[category] + tempItem.stacksAdded);
                        }
                        else
                        {
                            s.tuning[category] = 255;
                        }
                    }


                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Checks eligibility on this side and forwards the target through session.itemActivation,
        /// leaving tuning unchanged here. A TuningKit is forwarded only when its category is below
        /// 20 and hasParts succeeds, which spends the parts at this point. A GauntletTuningKit is
        /// forwarded with no check beyond the ship type.
        /// </summary>
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            if (source.heldItem.GetType() == typeof(TuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    List<InventoryItemType> parts = TuningKit.getPartsRequirement(((TuningKit)source.heldItem).category);
                    if ((cosm.ship.tuning == null || cosm.ship.tuning[((TuningKit)source.heldItem).category] < 20) && hasParts(parts, source))
                    {
                        session.itemActivation(target, null);
                    }
                }
                catch
                {

                }
            }
            else if (source.heldItem.GetType() == typeof(GauntletTuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                session.itemActivation(target, null);
            }
        }
        
        /// <summary>
        /// Applies the held kit locally and then clears it from the inventory, using the same cap,
        /// pinning and array-creation rules as replay.
        /// </summary>
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem.GetType() == typeof(TuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    TuningKit tempItem = ((TuningKit)source.heldItem);
                    List<InventoryItemType> parts = TuningKit.getPartsRequirement(tempItem.category);
                    if ((cosm.ship.tuning == null || cosm.ship.tuning[tempItem.category] < 20) && hasParts(parts, source))
                    {
                        Ship s = cosm.ship;
                        if (s.tuning == null)
                        {
                            s.tuning = new byte[Ship.tuningLength];
                            for (int i = 0; i < s.tuning.Length; i++)
                            {
                                s.tuning[i] = 0;
                            }
                        }
                        // The kit is removed only if the level actually rose. At the cap of 20,
                        // no parts are spent and the kit remains.
                        if (s.tuning[tempItem.category] < 20)
                        {
                            s.tuning[tempItem.category]++;
                            if (source.inventory != null)
                            {
                                for (int i = 0; i < source.inventory.Length; i++)
                                {
                                    // The slots are compared by reference, so only slots holding
                                    // this very kit object are emptied, and every matching slot is
                                    // cleared, not just the first.
                                    if ((object)source.inventory[i] == (object)tempItem)
                                    {
                                        source.inventory[i] = null;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            else if (source.heldItem.GetType() == typeof(GauntletTuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    GauntletTuningKit tempItem = ((GauntletTuningKit)source.heldItem);
                    byte category = tempItem.category;
                    Ship s = cosm.ship;
                    if (s.tuning == null)
                    {
                        s.tuning = new byte[Ship.tuningLength];
                        for (int i = 0; i < s.tuning.Length; i++)
                        {
                            s.tuning[i] = 0;
                        }
                    }
                    if (s.tuning[category] + tempItem.stacksAdded < 256)
                    {
                        s.tuning[category] = (byte)(s.tuning[category] + tempItem.stacksAdded);
                    }
                    else
                    {
                        s.tuning[category] = 255;
                    }
                    // A GauntletTuningKit is removed once the tuning write completes, even when
                    // its category was already at 255.
                    if (source.inventory != null)
                    {
                        for (int i = 0; i < source.inventory.Length; i++)
                        {
                            if ((object)source.inventory[i] == (object)tempItem)
                            {
                                source.inventory[i] = null;
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Uses a kit from the given inventory slot. In a BattleSessionSC session it only asks the
        /// session to activate the slot and plays sound 1, returning true before the slot value is
        /// checked. Otherwise the kit is applied locally as in activate but removed with
        /// removeItemAtSlot. Both kit branches return true and play the sound even when the cap or
        /// missing parts left the ship unchanged. Other items go to the base skill.
        /// </summary>
        public override bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (session != null && session.GetType() == typeof(BattleSessionSC))
            {
                ((BattleSessionSC)session).itemActivation(slot);
                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                }
                return true;
            }
            // Slot -1 is turned away here, before any local use.
            if (slot == -1)
                return false;
            if (item.GetType() == typeof(TuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    TuningKit tempItem = ((TuningKit)item);
                    List<InventoryItemType> parts = TuningKit.getPartsRequirement(tempItem.category);
                    if ((cosm.ship.tuning == null || cosm.ship.tuning[tempItem.category] < 20) && hasParts(parts, source))
                    {
                        Ship s = cosm.ship;
                        if (s.tuning == null)
                        {
                            s.tuning = new byte[Ship.tuningLength];
                            for (int i = 0; i < s.tuning.Length; i++)
                            {
                                s.tuning[i] = 0;
                            }
                        }
                        // Here the kit leaves its slot only after the level has risen; at 20 the
                        // condition above stops hasParts from running, so neither parts nor the
                        // kit are spent.
                        if (s.tuning[tempItem.category] < 20)
                        {
                            s.tuning[tempItem.category]++;
                            source.removeItemAtSlot(slot);
                        }
                    }
                }
                catch
                {

                }
                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                }
                return true;
            }
            else if (item.GetType() == typeof(GauntletTuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    GauntletTuningKit tempItem = ((GauntletTuningKit)item);
                    byte category = tempItem.category;
                    Ship s = cosm.ship;
                    if (s.tuning == null)
                    {
                        s.tuning = new byte[Ship.tuningLength];
                        for (int i = 0; i < s.tuning.Length; i++)
                        {
                            s.tuning[i] = 0;
                        }
                    }
                    if (s.tuning[category] + tempItem.stacksAdded < 256)
                    {
                        s.tuning[category] = (byte)(s.tuning[category] + tempItem.stacksAdded);
                    }
                    else
                    {
                        s.tuning[category] = 255;
                    }
                    // The slot is cleared only after the tuning write; if anything before it
                    // throws, the kit stays in place.
                    source.removeItemAtSlot(slot);
                }
                catch
                {

                }
                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                }
                return true;
            }
            else
            {
                return base.useFromInventory(source, cosm, slot, item, session);
            }
        }

        /// <summary>
        /// Applies a slot's kit like the local branch of useFromInventory but with no session
        /// hand-off and no sound, changing tuning and removing the kit directly. Both kit branches
        /// return true whether or not anything changed; other items fall through to
        /// base.useFromInventory.
        /// </summary>
        public override bool useFromInventoryServer(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (slot == -1)
                return false;
            if (item.GetType() == typeof(TuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    TuningKit tempItem = ((TuningKit)item);
                    List<InventoryItemType> parts = TuningKit.getPartsRequirement(tempItem.category);
                    if ((cosm.ship.tuning == null || cosm.ship.tuning[tempItem.category] < 20) && hasParts(parts, source))
                    {
                        Ship s = cosm.ship;
                        if (s.tuning == null)
                        {
                            s.tuning = new byte[Ship.tuningLength];
                            for (int i = 0; i < s.tuning.Length; i++)
                            {
                                s.tuning[i] = 0;
                            }
                        }
                        if (s.tuning[tempItem.category] < 20)
                        {
                            s.tuning[tempItem.category]++;
                            source.removeItemAtSlot(slot);
                        }
                    }
                }
                catch
                {

                }
                return true;
            }
            else if (item.GetType() == typeof(GauntletTuningKit) && cosm.ship != null && cosm.ship.GetType() != typeof(Station))
            {
                try
                {
                    GauntletTuningKit tempItem = ((GauntletTuningKit)item);
                    byte category = tempItem.category;
                    Ship s = cosm.ship;
                    if (s.tuning == null)
                    {
                        s.tuning = new byte[Ship.tuningLength];
                        for (int i = 0; i < s.tuning.Length; i++)
                        {
                            s.tuning[i] = 0;
                        }
                    }
                    if (s.tuning[category] + tempItem.stacksAdded < 256)
                    {
                        s.tuning[category] = (byte)(s.tuning[category] + tempItem.stacksAdded);
                    }
                    else
                    {
                        s.tuning[category] = 255;
                    }
                    source.removeItemAtSlot(slot);
                }
                catch
                {

                }
                return true;
            }
            else
            {
                return base.useFromInventory(source, cosm, slot, item, session);
            }
        }
    }
}
