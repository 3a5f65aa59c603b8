/*
 * Tracks one research project by id, taking its cost, duration, tier and kind from LOOTBAG tables;
 * update is called each frame until it reports completion. The first successful update charges the
 * whole cost at once from the battle session's or the character's credits. After that, paid acts
 * as a progress counter that grows by cost/time units per second until it reaches cost. finish
 * then applies every reward the id maps to across the LOOTBAG tables.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ResearchProgress
    {
        public int guid;
        public uint id;
        public uint paid;
        public uint cost;
        public float costpersec;
        public int tier;
        public ResearchType researchType;
        /// <summary>
        /// The five hash strings are used only when id is 1, and they must be set before finish
        /// runs.
        /// </summary>
        public string topHash;
        public string botHash;
        public string emitHash;
        public string specHash;
        public string bumpHash;
        public bool complete;
        /// <summary>
        /// Holds fractional progress between frames, so slow rates still add up to whole units.
        /// </summary>
        float cashBuffer;
        public ResearchProgress(uint uid)
        {
            id = uid;
            paid = 0;
            // When the id is missing from the tables, the defaults are 2 seconds, cost 2 and tier
            // 0.
            float time = 2f;
            if(LOOTBAG.researchTimes.ContainsKey(id))
                time = LOOTBAG.researchTimes[id];
            if(LOOTBAG.researchCosts.ContainsKey(id))
                cost = LOOTBAG.researchCosts[id];
            else
                cost = 2;
            if (LOOTBAG.tier.ContainsKey(id))
                tier = LOOTBAG.tier[id];
            else
                tier = 0;
            // Id 1 is always ship-hash research whatever the tables hold; ids missing from
            // researchType default to station.
            if (uid == 1)
                researchType = ResearchType.ship_hash;
            else if (LOOTBAG.researchType.ContainsKey(id))
                researchType = LOOTBAG.researchType[id];
            else
                researchType = ResearchType.station;
            // A cost of 100 over 20 seconds gives 5 units per second.
            costpersec = (float)cost / time;
        }

        /// <summary>
        /// Works like the other constructor, except that the caller gives the cost instead of it
        /// being looked up.
        /// </summary>
        public ResearchProgress(uint uid, uint price)
        {
            id = uid;
            paid = 0;
            float time = 2f;
            if (LOOTBAG.researchTimes.ContainsKey(id))
                time = LOOTBAG.researchTimes[id];
            cost = price;
            if (LOOTBAG.tier.ContainsKey(id))
                tier = LOOTBAG.tier[id];
            else
                tier = 0;
            if (uid == 1)
                researchType = ResearchType.ship_hash;
            else if (LOOTBAG.researchType.ContainsKey(id))
                researchType = LOOTBAG.researchType[id];
            else
                researchType = ResearchType.station;
            costpersec = (float)cost / time;
        }

        public bool update(float elapsed)
        {
            // A paid of 0 means nothing has been charged yet; if credits fall short, nothing
            // happens and the charge is tried again on the next call.
            if (paid == 0)
            {
                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                {
                    BattleSessionSC bs = PLAYER.currentSession as BattleSessionSC;
                    if (bs.credits >= cost)
                    {
                        bs.spendCredits(cost);
                        // Marks the charge as done, which also counts as one unit of progress.
                        paid = 1;
                    }
                }
                else
                {
                    if (CHARACTER_DATA.credits >= cost)
                    {
                        CHARACTER_DATA.credits -= cost;
                        paid = 1;
                    }
                }
            }
            else
            {
                // At 5 units per second and 0.1 s frames, the buffer reaches 1.0 every second
                // frame; the whole part moves into paid and the fraction stays behind.
                cashBuffer += elapsed * costpersec;
                if (cashBuffer >= 1f)
                {
                    uint gainedCash = (uint)cashBuffer;
                    paid += gainedCash;
                    cashBuffer -= (float)gainedCash;
                }
                if (paid >= cost)
                {
                    finish();
                    return true;
                }
            }
            return false;
        }
        public void finish()
        {
            complete = true;
            // Id 1 unlocks the hull described by the hashes; every other id is checked against
            // each table separately, so one id can grant several rewards.
            if (id == 1)
            {
                CHARACTER_DATA.completeShipHashResearch(topHash, botHash, emitHash, specHash, bumpHash);
                SCREEN_MANAGER.alerts.Enqueue("Hull unlocked");
            }
            else
            {
                if (LOOTBAG.modules.ContainsKey(id))
                {
                    Color col = LOOTBAG.modules[id];
                    // When the color belongs to a rotation group, every color in that group except
                    // Transparent is unlocked.
                    if (TILEBAG.rotationGroups.ContainsKey(col))
                    {
                        foreach (Color c in TILEBAG.rotationGroups[col])
                        {
                            if (c != Color.Transparent)
                                CHARACTER_DATA.unlockModule(c);
                        }
                    }
                    else
                        CHARACTER_DATA.unlockModule(col);
                    SCREEN_MANAGER.alerts.Enqueue("Module unlocked");
                }
                if (LOOTBAG.turrets.ContainsKey(id))
                {
                    CHARACTER_DATA.unlockTurret(LOOTBAG.turrets[id]);
                    SCREEN_MANAGER.alerts.Enqueue("Turret unlocked");
                }
                if (LOOTBAG.ships.ContainsKey(id))
                {
                    CHARACTER_DATA.unlockHull(LOOTBAG.ships[id]);
                    SCREEN_MANAGER.alerts.Enqueue("Ship unlocked");
                }
                if (LOOTBAG.capMods.ContainsKey(id))
                {
                    CHARACTER_DATA.capacity += LOOTBAG.capMods[id];
                    SCREEN_MANAGER.alerts.Enqueue("Capacity upgraded");
                }
                if (LOOTBAG.refineMods.ContainsKey(id))
                {
                    // This adds furnaces without queuing an alert.
                    PLAYER.currentGame.furnaceCount += LOOTBAG.refineMods[id];
                }
                if (LOOTBAG.crewUnlocks.Contains(id))
                {
                    CHARACTER_DATA.maxCrew++;
                    SCREEN_MANAGER.alerts.Enqueue("Crew capacity increased");
                }
            }
        }
    }
}
