using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Long range delivery subsystem: the tactical module that launches a spell's payload
    /// (fusion charges, remote mines) from home, its launch point relative to the cosm centre.
    /// </summary>
    public class LRDSystem : TacticalSystem
    {
        public Vector2 home;
        public float useCost;

        public LRDSystem(ModTile[] list)
            : base(list)
        {
            type = ModuleType.LRD_system;
        }

        public LRDSystem()
        {
            type = ModuleType.LRD_system;
        }

        /// <summary>
        /// location is a row-major index into a width-wide grid; home is that position relative to
        /// the centre, shifted by (6.5, 2) like the other launching systems.
        /// </summary>
        public void configure(int width, int height)
        {
            int x = location % width;
            int y = location / width;
            x -= width / 2;
            y -= height / 2;
            home = new Vector2(x + 6.5f, y + 2);
        }
    }
}
