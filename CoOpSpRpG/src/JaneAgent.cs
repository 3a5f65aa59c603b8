using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Has no dialogue of its own; the saved flag is kept only for file layout.
    /// </summary>
    public class JaneAgent : NPCAgent
    {
        public JaneAgent() : base() {
            name = "Jane";
            portraitLarge = "JaneL";
        }

        public JaneAgent(BinaryReader r) : base() 
        {
            name = "Jane";
            portraitLarge = "JaneL";
            r.ReadBoolean(); //read for saves that were made when this was in use.
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Jane");
            // Placeholder value so older readers still find the boolean they expect.
            w.Write(false);
        }
    }
}
