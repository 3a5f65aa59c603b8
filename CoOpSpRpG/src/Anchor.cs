/*
 * Ship module that marks its non-blocking tiles as triggers for itself and, when tripped, starts
 * its tripped-module animation. Activating it does nothing, and it offers no tip text.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Anchor : TacticalSystem, Activateable
    {
        public float useCost;
        public float globalCooldown;

        AnchorMiningAnim anim;

        Vector2 home;

        public Anchor(ModTile[] list)
            : base(list)
        {
            type = ModuleType.anchor;
            active = true;
        }

        public Anchor()
        {
            type = ModuleType.anchor;
            active = true;
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
            if (animation != null)
            {
                (this.animation as TrippedModuleAnim).running = true;
            }
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {

        }

        public string getTip()
        {
            return null;
        }

        /// <summary>
        /// Turns the flat tile index into a grid position centred on the ship, then offsets it.
        /// Example: width 20, height 10 and location 45 give x 5 and y 2, centred to -5 and -3, so
        /// home is (1.5, -1).
        /// </summary>
        public void configure(int width, int height)
        {
            int x = location % width;
            int y = location / width;
            x -= width / 2;
            y -= height / 2;
            home = new Vector2(x + 6.5f, y + 2);
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile c in this.tiles)
            {
                if (!c.blocking)
                {
                    c.setTrigger(this);
                }
            }
        }
    }
}
