using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Torpedo launcher system; its spell spends useCost to launch a torpedo from home along rotation.
    /// </summary>
    public class FissionTorpedos : TacticalSystem
    {
        public Vector2 home;
        public float useCost;

        public FissionTorpedos(ModTile[] list)
            : base(list)
        {
            type = ModuleType.fission_torpedoes;
        }

        public FissionTorpedos()
        {
            type = ModuleType.fission_torpedoes;
        }

        public void configure(int width, int height)
        {
            // Same row-major to centre-relative conversion as ChanneledDebuff.configure.
            int x = location % width;
            int y = location / width;
            x -= width / 2;
            y -= height / 2;
            home = new Vector2(x + 6.5f, y + 2);
        }
    }
}
