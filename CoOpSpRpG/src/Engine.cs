/*
 * Runs an engine module whose output follows a multiplier that adjusts itself from how stored
 * power is trending. update reads the stored-power ratio and compares it with the ratios from the
 * two previous updates. It then steps outputMultiplier and sets output. used is the separate call
 * that actually spends power, at a rate scaled by the same multiplier. Normal adjustment keeps the
 * multiplier between 0.2 and 1, while onBoosted can lift it toward 2.
 */
using Microsoft.Xna.Framework;
namespace CoOpSpRpG
{
    public class Engine : PowerUser
    {
        public int size;
        public float output = 0;
        public float outputCapacity;
        public float useCost;
        public Vector2 offset;

        public float outputMultiplier = 1.0f;
        /// <summary>
        /// Stored-power ratios from two updates ago and from the previous update. Both start at 0,
        /// so the first updates see a rise equal to half the current ratio.
        /// </summary>
        private float twoAgo;
        private float oneAgo;

        public Engine(ModTile[] list) : base(list)
        {
            type = ModuleType.Engine;
        }

        public Engine() : base()
        {
            type = ModuleType.Engine;
            output = 0;
            functionalPercent = .92f;
        }

        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval)
            {
                if (cosm != null)
                {
                    cosm.announce("-engine", 4);
                }
            }
            if (cosm != null)
            {
                if (cosm.publisher != null)
                {
                    cosm.publisher.animStates[location] = false;
                }
            }
            currentPower = 0;
        }
 

        /// <summary>
        /// Charges only while functioning and while the last update left output above 0. For
        /// example, useCost 5, multiplier 0.5 and elapsed 0.1 remove 0.25 power.
        /// </summary>
        public void used(float elapsed)
        {
            if (functioning)
            {
                if(output > 0)
                {
                    currentPower -= useCost* outputMultiplier * elapsed;
                }
            }
        }

        /// <summary>
        /// Each boost adds 0.1 while the multiplier is below 2, so 1.95 steps to 2.05 and the next
        /// boost sets it back to 2.
        /// </summary>
        public override void onBoosted()
        {
            if (outputMultiplier < 2f)
            {
                outputMultiplier += .1f;
            }
            else
            {
                outputMultiplier = 2f;
            }
        }
        /// <summary>
        /// Any value at or above 0.9 is set to exactly 1, which also pulls a boosted multiplier
        /// such as 1.5 back down to 1.
        /// </summary>
        private void raiseMultiplier()
        {
            if (outputMultiplier < .9)
            {
                outputMultiplier += .1f;
            }
            else
            {
                outputMultiplier = 1f;
            }
        }

        /// <summary>
        /// Steps down by 0.1 and settles at 0.2. For example, 0.35 goes to 0.25 and then to 0.2.
        /// </summary>
        private void lowerMultiplier()
        {
            if (outputMultiplier > .3)
            {
                outputMultiplier -= .1f;
            }
            else
            {
                outputMultiplier =.2f;
            }
        }

        /// <summary>
        /// Fine-grained counterpart of lowerMultiplier, stepping by 0.01 with the same 0.2 floor.
        /// </summary>
        private void lowerMultiplierLittle()
        {
            if (outputMultiplier > .21)
            {
                outputMultiplier -= .01f;
            }
            else
            {
                outputMultiplier = .2f;
            }
        }
        /// <summary>
        /// Fine-grained counterpart of raiseMultiplier, stepping by 0.01 and snapping to 1 from
        /// 0.99 upward.
        /// </summary>
        private void raiseMultiplierLittle()
        {
            if (outputMultiplier < .99)
            {
                outputMultiplier += .01f;
            }
            else
            {
                outputMultiplier = 1f;
            }
        }

        /// <summary>
        /// rateOfChange averages the last two changes in ratio, which equals (powerRatio - twoAgo)
        /// / 2. For example, twoAgo 0.50, oneAgo 0.52 and powerRatio 0.56 give (0.02 + 0.04) / 2 =
        /// 0.03, which is above 0.01, so the multiplier rises by 0.1. A value between 0.001 and
        /// 0.01 gives the 0.01 step instead, and falling power mirrors this downward.
        /// </summary>
        public override void update(float elapsed)
        {
            float powerRatio = currentPower / capacity;
            float rateOfChangeBefore = oneAgo - twoAgo;
            float rateOfChangeAfter = powerRatio - oneAgo;
            float rateOfChange = (rateOfChangeBefore + rateOfChangeAfter) / 2;
            if (rateOfChange > .01)
            {
                raiseMultiplier();
            }
            else if (rateOfChange > .001)
            {
                raiseMultiplierLittle();
            }
            if (rateOfChange < -.01)
            {
                lowerMultiplier();
            }
            else if (rateOfChange < -.001)
            {
                lowerMultiplierLittle();
            }

            twoAgo = oneAgo;
            oneAgo = powerRatio;
            // These level checks run after the trend checks, so one update can move the multiplier
            // twice. For example, a ratio of 0.95 that is still rising gets two raises.
            if(powerRatio > .9)
            {
                raiseMultiplier();
            }
            if(powerRatio < .1)
            {
                lowerMultiplier();
            }
            // All three power branches give outputCapacity times the multiplier. Any positive
            // stored power therefore yields full scaled output, and only zero or negative power
            // yields 0.
            if (functioning)
            {
                float cost = useCost * outputMultiplier;
                if (currentPower > cost)
                {
                    output = outputCapacity * outputMultiplier;
                }
                else if (currentPower == cost)
                {
                    output = outputCapacity * outputMultiplier;
                }
                else if (currentPower < cost && currentPower>0)
                {
                    output = outputCapacity*outputMultiplier;
                }
                else
                {
                    output = 0;
                }
            }
            else
            {
                output = 0;
            }
        }
     
    }
}
