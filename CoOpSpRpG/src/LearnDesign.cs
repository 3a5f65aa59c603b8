/*
 * Lets a crew member use research items and data cores from inventory. A ResearchLoot item of
 * exactly that type queues new research unless its id is excluded, and marks exclusive ids as
 * excluded. When research was added it also raises an unlock event, tells a BattleSessionSC about
 * the slot and removes the item. A data core is removed and, outside a BattleSessionSC, replaced
 * by the loot it converts to. The server path removes the item first and always converts data
 * cores.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class LearnDesign : Skill
    {
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            // Passes the target vector to the session's itemActivation and has no local effect.
            session.itemActivation(target);
        }

        public override bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            // A slot of -1 is rejected with false before any type check, so nothing is consumed
            // and no sound plays.
            if (slot == -1) return false;
            // This is an exact type check, so a subclass of ResearchLoot falls through to the
            // later branches.
            if (item.GetType() == typeof(ResearchLoot))
            {
                // Set only when research is added. Only then is the item consumed and the unlock
                // event raised, so an excluded item stays in inventory.
                bool triedToModify = false;
                try
                {
                    ResearchLoot cast = item as ResearchLoot;
                    if (!CHARACTER_DATA.hasResearchExclusion(cast.lootId))
                    {
                        triedToModify = true;
                        CHARACTER_DATA.addResearch(new ResearchProgress(cast.lootId));
                    }
                    else
                    {
                        SCREEN_MANAGER.alerts.Enqueue("You already have that research in your queue");
                    }
                    // This runs whether or not research was added. It marks an exclusive id as
                    // excluded, so a second copy of that item reaches the alert branch.
                    if (LOOTBAG.exclusive[cast.lootId])
                    {
                        CHARACTER_DATA.excludeResearch(cast.lootId);
                    }
                    if (triedToModify)
                    {
                        EVENTS.unlockResearch(cast.lootId);

                        // Only a session of exactly BattleSessionSC type is told about the slot. A
                        // null session or any other type skips this step.
                        if (session != null && session.GetType() == typeof(BattleSessionSC))
                        {
                            (session as BattleSessionSC).itemActivation(slot);

                        }
                        source.removeItemAtSlot(slot);
                    }
                }
                catch { }
                // Reached even after a swallowed exception or an excluded id, so the caller always
                // sees the item as handled.
                SCREEN_MANAGER.GameSounds[1].play();
                return true;
            }
            else if (item.type == InventoryItemType.data_core)
            {
                // The core is removed before conversion. Inside a BattleSessionSC it is consumed
                // with nothing placed in its slot.
                source.removeItemAtSlot(slot);

                if (session == null || session.GetType() != typeof(BattleSessionSC))
                {
                    // concert the data core to it's loot abstract item standin.
                    InventoryItem converted = (item as DataCore).getLoot(source);

                    // When getLoot returns null, the inventory simply loses the core.
                    if (converted != null) source.placeInFirstSlot(converted);
                }
                SCREEN_MANAGER.GameSounds[1].play();
                return true;
            }

            // Any other item type falls back to the base, which returns false.
            return base.useFromInventory(source, cosm, slot, item, session);
        }
        public override bool useFromInventoryServer(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            // The item is removed for every type, including types that are then passed on to the
            // base.
            source.removeItemAtSlot(slot);
            if (item.type == InventoryItemType.data_core)
            {
                InventoryItem converted = (item as DataCore).getLoot(source);
                if (converted != null) source.placeInFirstSlot(converted);
                return true;
            }
            return base.useFromInventoryServer(source, cosm, slot, item, session);
        }
    }
}
