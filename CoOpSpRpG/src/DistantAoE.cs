using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// System that sends an effect to a distant area (tachyon burst, cloak); its spell spends the charge and starts from home.
    /// </summary>
    public class DistantAoE : TacticalSystem
    {
        public Vector2 home;
        public float useCost;

        public DistantAoE(ModTile[] list)
            : base(list)
        {
            type = ModuleType.distant_AoE;
        }

        public DistantAoE()
        {
            type = ModuleType.distant_AoE;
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
