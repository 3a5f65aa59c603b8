/*
 * Forwards this skill's use to a BattleSessionSC. A network activation passes the target to
 * session.itemActivation. Using it from an inventory slot hands that slot to the session and plays
 * sound 1, but only when slot is not -1. Any other session falls back to the base skill.
 */
using Microsoft.Xna.Framework;
using Lidgren.Network;

namespace CoOpSpRpG
{
    public class SimpleMPServerLogicTrigger : Skill
    {
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            session.itemActivation(target, null);
        }
        
        public override bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (slot == -1)
                return false;
            if (session != null && session.GetType() == typeof(BattleSessionSC))
            {
                ((BattleSessionSC)session).itemActivation(slot);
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
    }
}
