using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Warp inhibitor pulse generator; its spell spends the full charge to send a pulse from home.
    /// </summary>
    public class InhibitorPulse : TacticalSystem
    {
        public Vector2 home;
        public InhibitorPulse(ModTile[] list)
            : base(list)
        {
            type = ModuleType.inhibitor_pulse;
        }

        public InhibitorPulse()
        {
            type = ModuleType.inhibitor_pulse;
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
