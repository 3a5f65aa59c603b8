/*
 * Base class of empty virtual hooks for aiming, activating, animating, network activation, replay,
 * inventory use and drawing. Subclasses override only what they need. The inventory hooks return
 * false by default, and subclasses fall back on that result for items they don't handle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input; 

namespace CoOpSpRpG
{
    public class Skill
    {
        public virtual void aim(Crew source, MicroCosm cosm, Vector2 target, Vector2 screenSpot) { }
        public virtual void activate(Crew source, MicroCosm cosm, Vector2 target) { }
        public virtual void animate(Crew source, MicroCosm cosm, Vector2 target, byte[] payload) { }
        public virtual void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session) { }
        public virtual void replay(Crew source, MicroCosm cosm, Vector2 target, byte[] payload) { }
        /// <summary>
        /// LearnDesign returns to this base result for item types it does not handle, so false
        /// stands for an unhandled use.
        /// </summary>
        public virtual bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session) { return false; }
        public virtual bool useFromInventoryServer(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session) { return false; }
        public virtual void draw(SpriteBatch batch, Crew source, MicroCosm cosm, Vector2 target) {}

    }
}
