/*
 * Emma agent whose saved state is an adopted flag and exp. Loading sets canJoin from adopted, and
 * both constructors end by building a crew template whose utility level follows level, capped at
 * 5.
 */
using System.IO;
namespace CoOpSpRpG
{
	public class EmmaAgent : NPCAgent
	{
		bool adopted = false;

		public EmmaAgent()
		{
			name = "Emma";
			portraitLarge = "Emma";
			stayDuration = 300;
			makeTemplate();
		}

		public EmmaAgent(BinaryReader r)
		{
			name = "Emma";
			portraitLarge = "Emma";
			stayDuration = 300;
			// Read in writeData's order: adopted, then exp as UInt64.
			adopted = r.ReadBoolean();
			exp = r.ReadUInt64();
			canJoin = adopted;
			makeTemplate();
		}

		protected override void makeTemplate()
		{
			crewTemplate = new Crew();
			// level 0 gives 1, level 3 gives 4, and level 4 or higher gives 5.
			int effectiveLevel = System.Math.Min((int)level + 1, 5);
			crewTemplate.heldUtility = new PlasmaScienceAura(5, effectiveLevel);
			crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
		}

		public override void writeData(BinaryWriter w)
		{
			w.Write("Emma");
			w.Write(adopted);
			w.Write(exp);
		}

		public override bool finishConvo(float elapsed)
		{
			return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe;
		}
	}
}
