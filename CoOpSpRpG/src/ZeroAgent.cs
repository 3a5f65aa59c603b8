/*
 * An NPC with a fixed name and portrait whose saved data is its name plus one bool, which the
 * reader constructor reads past and ignores.
 */
using System.IO;

namespace CoOpSpRpG
{
    public class ZeroAgent : NPCAgent
    {
        public ZeroAgent() : base()
        {
            name = "Zero";
            portraitLarge = "ZeroL";
        }

        public ZeroAgent(BinaryReader r) : base()
        {
            name = "Zero";
            portraitLarge = "ZeroL";
            r.ReadBoolean(); // Do I even care?
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Zero");
            w.Write(false);
        }
    }
}
