/*
 * Holds the drill bore's loaded flag, written and read back as a single boolean, and tags this
 * data with spell ID 10.
 */
using System.IO;

namespace CoOpSpRpG
{
    public class DrillBoreSystemData : SystemData
    {
        public bool loaded = false;

        public DrillBoreSystemData()
            : base()
        {
            spellID = 10;
        }

        public override void readData(BinaryReader r)
        {
            loaded = r.ReadBoolean();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(loaded);
        }
    }
}
