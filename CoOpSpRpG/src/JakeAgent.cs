/*
 * Fixed crew agent Jake whose crew template carries an ObservantAura scaled by level, plus a red
 * shirt. Saving writes the "Jake" tag, the adopted flag and exp; loading reads the flag and exp
 * back, lets the agent join only when adopted, then builds the template.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class JakeAgent : NPCAgent
    {

        bool adopted;

        public JakeAgent() : base() {
            name = "Jake";
            portraitLarge = "Jake";
            stayDuration = 300;
            makeTemplate();
        }

        /// <summary>
        /// Reads the adopted flag and exp in the order writeData writes them.
        /// </summary>
        public JakeAgent(BinaryReader r) : base() 
        {
            name = "Jake";
            portraitLarge = "Jake";
            stayDuration = 300;
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            canJoin = adopted;
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // Aura strength is level + 1 capped at 5: level 0 gives 1 and level 6 gives 5.
            int aura = Math.Min((int)level + 1, 5);
            crewTemplate.heldUtility = new ObservantAura(5.0f, aura);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Jake");
            w.Write(adopted);
            w.Write(exp);
        }
    }
}
