/*
 * Tactical module that records only its type and computes a home point from its tile index,
 * centred on the grid and offset by (6.5, 2) in configure.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    class ChanneledDebuff : TacticalSystem
    {
        public Vector2 home;
        public float useCost;

        public ChanneledDebuff(ModTile[] list)
            : base(list)
        {
            type = ModuleType.channeled_debuff;
        }

        public ChanneledDebuff()
        {
            type = ModuleType.channeled_debuff;
        }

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
