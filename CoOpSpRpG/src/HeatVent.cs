using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Heat disposal system: like a radiator it draws heat from the reactors it reaches through
    /// conduits and capacitors, but it stores that heat (up to heatCapacity) instead of
    /// radiating it, until its spell vents it from home.
    /// </summary>
    public class HeatVent : TacticalSystem, HeatRemover
    {
        public Vector2 home;
        public float heat;
        public float heatCapacity;
        public float dissopationRate;
        List<Reactor> heaters = new List<Reactor>();

        public HeatVent(ModTile[] list)
            : base(list)
        {
            type = ModuleType.heat_vent;
        }

        public HeatVent()
        {
            type = ModuleType.heat_vent;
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

        /// <summary>
        /// Takes up to dissopationRate from the linked reactors while there is room left. The heat
        /// is held, not radiated, so nothing is returned toward the signature.
        /// </summary>
        public float removeHeat()
        {
            if (functioning)
            {
                float rate = System.Math.Min(dissopationRate, heatCapacity - heat);
                foreach (Reactor react in heaters)
                {
                    if (rate <= 0)
                    {
                        break;
                    }
                    float take = System.Math.Min(rate, react.heat);
                    react.heat -= take;
                    heat += take;
                    rate -= take;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Finds the functioning reactors reached through functioning conduits and capacitors.
        /// </summary>
        public void linkReactors()
        {
            heaters.Clear();
            if (!functioning)
            {
                return;
            }
            Queue<Powered> pool = new Queue<Powered>();
            HashSet<Powered> touched = new HashSet<Powered>();
            touched.Add(this);
            foreach (Powered p in attached)
            {
                if (p.functioning && touched.Add(p))
                {
                    pool.Enqueue(p);
                }
            }
            while (pool.Count > 0)
            {
                Powered walker = pool.Dequeue();
                if (walker.type == ModuleType.reactor)
                {
                    heaters.Add(walker as Reactor);
                }
                else if (walker.type == ModuleType.conduit || walker.type == ModuleType.capacitor)
                {
                    foreach (Powered next in walker.attached)
                    {
                        if (next.functioning && touched.Add(next))
                        {
                            pool.Enqueue(next);
                        }
                    }
                }
            }
        }
    }
}
