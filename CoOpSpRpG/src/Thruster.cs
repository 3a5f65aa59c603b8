/*
 * A powered thruster module that turns its four jet flags into ThrusterJet objects on the ship and
 * manages two energy pools. configure checks the ship's tile grid and registers jets into the
 * ship's movement and rotation lists. update sets main and strafe output from currentPower and
 * strafeCharge, moves power into the strafe pool and decays any boost. used and usedStrafe charge
 * for actual firing. onBoosted raises the shared boost multiplier, which scales output and every
 * cost.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Thruster : PowerUser
    {
        public float output;

        public float outputStrafe;

        public float outputCapacity;

        public float useCost;

        public Vector2 offset;

        public Vector2 upJet;

        public Vector2 downJet;

        public Vector2 leftJet;

        public Vector2 rightJet;

        public bool up;

        public bool down;

        public bool left;

        public bool right;

        public int artIndex;

        public float strafeCharge;

        /// <summary>
        /// Multiplier on output and costs: 1.0 normally, set to 1.5 by onBoosted and decayed back
        /// by update.
        /// </summary>
        private float boost = 1.0f;

        public Thruster(ModTile[] list) : base(list)
        {
            this.type = ModuleType.thruster;
        }

        public Thruster()
        {
            this.type = ModuleType.thruster;

            this.output = 0.0f;
        }

        #region io methods

        public override void whenBroken(bool shardRemoval)
        {
            // No announcement for shard removal or when the module is not in a cosm.
            if (!shardRemoval && this.cosm != null)
                this.cosm.announce("-thruster", 1);
        }

        #endregion

        public void configure(ModTile[] allTiles, int width, Ship ship, Vector2 centerOfMass)
        {
            int[] indeces = new int[8];
            bool[] validIndeces = new bool[8];

            // Flat row-major index x + y*width; e.g. width 10 and upJet (3,4) give 33, the cell
            // just above the jet, and 32 to its left.
            indeces[1] = (int)upJet.X + ((int)upJet.Y * width) - width;
            indeces[0] = indeces[1] - 1;

            // Each jet checks two cells. Up checks the cells above and above-left, right checks
            // its right neighbour and the cell above that, down checks the jet's own cell and its
            // left neighbour, and left checks its left neighbour and the cell above that.
            indeces[3] = (int)rightJet.X + ((int)rightJet.Y * width) + 1;
            indeces[2] = indeces[3] - width;

            indeces[4] = (int)downJet.X + ((int)downJet.Y * width);
            indeces[5] = indeces[4] - 1;

            indeces[6] = (int)leftJet.X + ((int)leftJet.Y * width) - 1;
            indeces[7] = indeces[6] - width;

            for (int i = 0; i < 8; i++)
                validIndeces[i] = indeces[i] >= 0 && indeces[i] < allTiles.Length && (allTiles[indeces[i]] == null || (allTiles[indeces[i]] != null && allTiles[indeces[i]].A == 0));

            bool horizLeft = this.offset.X <= centerOfMass.X;
            bool vertLeft = this.offset.Y <= centerOfMass.Y;

            // A jet is built only when its flag is set and at least one of its two cells is open.
            if (validIndeces[0] || validIndeces[1])
            {
                if (this.up)
                {
                    float angle = 0.0f;

                    ThrusterJet thrust = new ThrusterJet(this.location, ship, this.upJet, angle, this.artIndex);
                    // The up jet (angle 0) goes to reverse and the side jets to the strafe lists,
                    // while the down jet joins only a rotation list and allJets.
                    ship.reverse.Add(thrust);

                    if (horizLeft)
                        ship.rotLeft.Add(thrust);
                    else
                        ship.rotRight.Add(thrust);

                    ship.allJets.Add(thrust);
                }
            }

            if (validIndeces[2] || validIndeces[3])
            {
                if (this.right)
                {
                    float angle = (float)Math.PI / 2.0f;

                    ThrusterJet thrust = new ThrusterJet(this.location, ship, this.rightJet, angle, this.artIndex);
                    ship.strafeLeft.Add(thrust);
                    ship.allJets.Add(thrust);

                    if (vertLeft)
                        ship.rotLeft.Add(thrust);
                    else
                        ship.rotRight.Add(thrust);
                }
            }

            if (validIndeces[4] || validIndeces[5])
            {
                if (this.down)
                {
                    float angle = (float)Math.PI;

                    ThrusterJet thrust = new ThrusterJet(this.location, ship, this.downJet, angle, this.artIndex);

                    if (horizLeft)
                        ship.rotRight.Add(thrust);
                    else
                        ship.rotLeft.Add(thrust);

                    ship.allJets.Add(thrust);
                }
            }

            if (validIndeces[6] || validIndeces[7])
            {
                if (this.left)
                {
                    float angle = -((float)Math.PI) / 2.0f;

                    ThrusterJet thrust = new ThrusterJet(this.location, ship, this.leftJet, angle, this.artIndex);
                    ship.strafeRight.Add(thrust);
                    ship.allJets.Add(thrust);

                    if (vertLeft)
                        ship.rotRight.Add(thrust);
                    else
                        ship.rotLeft.Add(thrust);
                }
            }
        }

        public void used(float elapsed)
        {
            // Drains useCost per second, scaled by boost; nothing is drawn while output is 0.
            if (this.functioning && this.output > 0.0f)
                this.currentPower -= this.useCost * elapsed * boost;
        }

        public void usedStrafe(float elapsed)
        {
            if (this.functioning && this.outputStrafe > 0.0f)
                this.strafeCharge -= this.useCost * elapsed * boost * 4.0f;
        }

        public override void onBoosted()
        {
            this.boost = 1.5f;
        }

        #region Animatable implementations

        public override void update(float elapsed)
        {
            // Output is on only while currentPower exceeds useCost, and likewise for strafe with
            // strafeCharge.
            if (this.functioning && this.currentPower > this.useCost)
                this.output = this.outputCapacity * this.boost;
            else
                this.output = 0.0f;

            if (this.functioning && this.strafeCharge > this.useCost)
                this.outputStrafe = this.outputCapacity * this.boost;
            else
                this.outputStrafe = 0.0f;

            if (this.strafeCharge < this.capacity)
            {
                // Above 90% power the strafe pool refills at the full useCost rate; below that it
                // refills at 20% of that rate, and only if power covers the increment. E.g.
                // useCost 10, elapsed 0.1 and boost 1 move 1.0 or 0.2.
                if (this.currentPower > this.capacity * 0.9)
                {
                    float inc = this.useCost * elapsed * this.boost;
                    this.currentPower -= inc;
                    this.strafeCharge += inc;
                }
                else
                {
                    float inc = this.useCost * elapsed * this.boost * 0.2f;
                    if (this.currentPower >= inc)
                    {
                        this.currentPower -= inc;
                        this.strafeCharge += inc;
                    }
                }
            }

            if (this.boost > 1.0f)
            {
                // Boost falls by one per second, so a 1.5 boost is back to 1.0 after 0.5 s.
                this.boost -= elapsed;
                if (this.boost < 1.0f)
                    this.boost = 1.0f;
            }
        }

        #endregion
    }
}
