/*
 * Keeps a sensor module running while it has charge. Each update spends energyCost times elapsed
 * from currentPower and sets working, or clears working without spending when the module is broken
 * or short of charge.
 */
namespace CoOpSpRpG
{
    /** Glimpse at the local universe. */
    public class Scanner : PowerUser
    {
        public int sizeCategory;
        public int radius;
        public float energyCost;
        public bool working;

        public Scanner(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.scanner;
        }

        public Scanner() 
        {
            this.type = ModuleType.scanner;
        }

        /// <summary>
        /// Announces the loss unless the break comes from shard removal.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            if (shardRemoval == false && this.cosm != null)
            {
                this.cosm.announce("-sensor", 1);
            }
        }

        public override void update(float elapsed)
        {
            float use = this.energyCost * elapsed;
            if (this.functioning && this.currentPower >= use)
            {
                this.working = true;
                this.currentPower -= use;
            }
            else
            {
                this.working = false;
            }
        }
    }
}
