/*
 * Feeds a reactor module. Each update while functioning adds output to the attached reactor's
 * cycleCapacity, and attaching adds output once to its capacity and rate.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class Injector : Module
    {
        public float output = 0;
        public Reactor attached;

        public Injector(ModTile[] list) : base(list)
        {
            type = ModuleType.injector;
        }

        public Injector() : base()
        {
            type = ModuleType.injector;
        }
        public override void update(float elapsed)
        {
            if (attached != null)
            {
                if (functioning)
                {
                    attached.cycleCapacity += output;
                }
            }
        }
        /// <summary>
        /// Each call with a Reactor adds output again, so attaching twice raises capacity and rate
        /// twice.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if (mod.GetType() == typeof(Reactor))
            {
                attached = mod as Reactor;
                attached.capacity += output;
                attached.rate += output;
            }
        }

    }
}
