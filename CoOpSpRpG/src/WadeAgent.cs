/*
 * A recruitable NPC whose crew template carries a field specialist aura scaled by level, with its
 * adopted flag and experience saved and restored in a fixed order.
 */
using System;
using System.IO;

namespace CoOpSpRpG
{
    public class WadeAgent : NPCAgent
    {
        bool adopted = false;

        public WadeAgent()
            : base()
        {
            name = "Wade";
            portraitLarge = "Wade";
            stayDuration = 5 * 60;
            makeTemplate();
        }

        public WadeAgent(BinaryReader r) : base()
        {
            name = "Wade";
            portraitLarge = "Wade";
            stayDuration = 5 * 60;

            // Reads from just past the name that writeData puts first; canJoin follows the saved
            // flag here, while the default constructor leaves it as the base sets it.
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            canJoin = adopted;
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // Tier is level plus one, capped at five: level 0 gives tier 1, and level 4 or above
            // gives tier 5.
            int tl = Math.Min((int)level + 1, 5);
            crewTemplate.heldUtility = new FieldSpecialistAura(5.0f, tl);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        /// <summary>
        /// The reader constructor expects adopted then exp after the name, in this order.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write("Wade");
            w.Write(adopted);
            w.Write(exp);
        }
    }
}
