/*
 * A lift module that moves crew who activate it to the standing spot of a paired lift in the same
 * cosm. configure computes this lift's spot and finds its pair, so it must run on every lift
 * before any is used. An unpaired lift shows "Out of order" and does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TurboLift : Module, Activateable
    {
        public int source;

        public int destIndex;

        public Vector2 spot;

        public Vector2 offset;

        private TurboLift destination;

        public string destinationText = "Use lift";

        public TurboLift(ModTile[] list) : base(list)
        {
            this.type = ModuleType.lift;

            this.active = true;
        }

        public TurboLift()
        {
            this.type = ModuleType.lift;

            this.active = true;
        }

        #region Activateable implementations

        public string getTip()
        {
            return this.destination != null ? this.destinationText : "Out of order";
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (this.destination != null)
                crew.position = this.destination.spot;
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        #endregion

        public void configure()
        {
            // Converts the tile index to pixels at 16 per tile; e.g. width 20 and location 45 give
            // column 5, row 2, so (80, 32), and offset (0.5, 1) moves it to (88, 48).
            this.spot = new Vector2((float)(16 * (this.location % this.cosm.width)), (float)(16 * (this.location / this.cosm.width)));
            this.spot += this.offset * 16.0f;

            foreach (Module mod in this.cosm.modules)
            {
                if (mod.type == ModuleType.lift)
                {
                    TurboLift lift = mod as TurboLift;

                    // Pairing matches another lift's source to this destIndex; with several
                    // matches the last one in module order wins.
                    if (lift.source == this.destIndex)
                        this.destination = lift;
                }
            }
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile tile in this.tiles)
            {
                if (!tile.blocking)
                    tile.setTrigger(this);
            }
        }
    }
}
