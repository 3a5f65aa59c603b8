/*
 * Powered module used as a power line: both constructors zero its charge and capacity, and animate
 * keeps a glow value.
 */
using System;
using System.Linq;

namespace CoOpSpRpG
{
    public class Conduit : Powered
    {
        public float glow;
        public Conduit(ModTile[] list)
            : base(list)
        {
            type = ModuleType.conduit;
            currentPower = 0;
            capacity = 0;
        }

        public Conduit()
        {
            type = ModuleType.conduit;
            currentPower = 0;
            capacity = 0;
        }
        public override void setTiles(ref ModTile[] list)
        {
            base.setTiles(ref list);
        }

        /// <summary>
        /// Glow fades by the elapsed time and is floored at 0, but it never drops below transferred
        /// / rate: with transferred 5 and rate 10, it stays at least 0.5.
        /// </summary>
        public override void animate(float elapsed)
        {
            glow -= elapsed;
            glow = Math.Max(glow, 0);
            glow = Math.Max(transferred / rate, glow);
        }
    }
}
