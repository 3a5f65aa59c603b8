/*
 * Fixed crew agent Liam with a SturdyAura crew template. Saving writes the "Liam" tag, adopted and
 * exp; loading reads adopted and exp back in that order, sets canJoin from adopted and rebuilds
 * the template.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class LiamAgent : NPCAgent
    {

        bool adopted;

        public LiamAgent() : base() {
            name = "Liam";
            portraitLarge = "Liam";
            stayDuration = 300;
            makeTemplate();
        }

        public LiamAgent(BinaryReader r) : base() 
        {
            name = "Liam";
            portraitLarge = "Liam";
            stayDuration = 300;
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            canJoin = adopted;
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // The aura level grows with agent level and stops at 5, e.g. level 9 still gives 5.
            int aura = Math.Min((int)level + 1, 5);
            crewTemplate.heldUtility = new SturdyAura(5.0f,aura);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Liam");
            w.Write(adopted);
            w.Write(exp);
        }
    }
}
