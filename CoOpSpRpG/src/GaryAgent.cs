/*
 * Gary agent that saves only its name and opens no dialogue. finishConvo reports done when no
 * dialogue is showing or the current one is marked removeMe.
 */
using System.IO;
namespace CoOpSpRpG
{
	public class GaryAgent : NPCAgent
	{
		public GaryAgent()
		{
			name = "Gary";
			portraitLarge = "GaryL";
		}
		public GaryAgent(BinaryReader r)
		{
			name = "Gary";
			portraitLarge = "GaryL";
		}

		public override void writeData(BinaryWriter w)
		{
			w.Write("Gary");
		}

		public override void startConvo()
		{
		}
		public override bool finishConvo(float elapsed)
		{
			return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe;
		}
	}
}
