using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Mag rail station. Activating it opens the station map, from which crew travel to another
    /// rail station; spot is where travellers arrive, exitSpot offset from the module's centre.
    /// </summary>
    public class MagrailModule : Module, Activateable
    {
        public string announcement = "";
        public Vector2 exitSpot;
        public Vector2 spot;

        public MagrailModule(ModTile[] list)
            : base(list)
        {
            type = ModuleType.magrail;
            active = true;
        }

        public MagrailModule()
        {
            type = ModuleType.magrail;
            active = true;
        }

        /// <summary>
        /// Needs cosm set; run from connectMods once the module is placed.
        /// </summary>
        public void configure()
        {
            spot = getCenter(cosm.width) + exitSpot;
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (functioning)
            {
                ShipNavigationRev3.RequestStationWidget(this);
            }
        }

        public string getTip()
        {
            return announcement;
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile t in tiles)
            {
                if (!t.blocking)
                {
                    t.setTrigger(this);
                }
            }
        }
    }
}
