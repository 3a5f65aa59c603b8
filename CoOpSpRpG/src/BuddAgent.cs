/*
 * Budd agent with a fixed name and large portrait; its saved data is the name plus one false flag
 * that loading reads and discards.
 */
using System.IO;
namespace CoOpSpRpG
{
	public class BuddAgent : NPCAgent
	{
		public BuddAgent()
		{
			name = "Budd";
			portraitLarge = "BuddL";
		}
		public BuddAgent(BinaryReader r)
		{
			name = "Budd";
			portraitLarge = "BuddL";
			r.ReadBoolean();//no longer used adopted flag
		}

		public override void writeData(BinaryWriter w)
		{
			w.Write("Budd");
			w.Write(false);
		}
	}
}
