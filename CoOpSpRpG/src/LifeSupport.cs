/*
 * Converts stored power into a separate energy store and hands that store out as air. update moves
 * power into storedEnergy, available reports how much air it covers, and use removes the energy
 * for air taken.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class LifeSupport : PowerUser
    {
        public int shielding;
        public float airPerPower;
        public float conversionRate;
        public float storedEnergy = 0;
        public float storageSpace;
        public float shieldCost;

        public LifeSupport(ModTile[] list) : base(list)
        {
            type = ModuleType.Life_Support;
        }

        public LifeSupport() : base()
        {
            type = ModuleType.Life_Support;
        }

        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval)
            {
                if (cosm != null)
                {
                    cosm.announce("-life support", 1);
                }
            }
        }

        /// <summary>
        /// Each update moves the smallest of currentPower, conversionRate and the room left,
        /// regardless of elapsed. For example, power 3, rate 5 and 8 stored out of 10 move 2,
        /// leaving power at 1 and storage full.
        /// </summary>
        public override void update(float elapsed)
        {
            if (functioning)
            {
                if (storedEnergy < storageSpace)
                {
                    if (currentPower > 0)
                    {
                        float use;
                        if (conversionRate > currentPower)
                        {
                            use = currentPower;
                        }
                        else
                        {
                            use = conversionRate;
                        }
                        float toFillStorage = (storageSpace - storedEnergy);
                        if (use <= toFillStorage)
                        {
                            storedEnergy += use;
                            currentPower -= use;
                        }
                        else
                        {
                            storedEnergy += toFillStorage;
                            currentPower -= toFillStorage;
                        }
                    }
                }
            }
        }

        public override ModuleAnimation getAnim(int width)
        {
            GenericIdleModAnim m = (GenericIdleModAnim)(base.getAnim(width));
            if(m != null)
            {
                m.mod = this;
            }
            return m;
        }

        /// <summary>
        /// Truncates toward zero. For example, 2.5 energy at 3 air per power reports 7.
        /// </summary>
        public int available()
        {
            if (functioning)
            {
                return (int)(storedEnergy * airPerPower);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// usedAir is divided as a float, so 7 air at 3 per power removes about 2.33 energy.
        /// functioning is not checked here.
        /// </summary>
        public void use(int usedAir)
        {
            storedEnergy -= (usedAir / airPerPower);
        }

    }
}
