/*
 * Restores damaged wall tiles by spending stored shield energy. applyField turns a list of tile
 * indices into shields, sorted by ShieldSorter entries built from each index and its distance to
 * home. findTile starts at a random index biased toward the front of shields and scans both ways
 * for a tile with alpha below 255. update converts power into shieldEnergy, then repairs tiles to
 * full alpha while energy lasts and collects the changes, leaving changes null when nothing was
 * repaired. width, home and allTiles must be set before these are used.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /** Heals adjacent walls. */
    public class ShieldEmitter : PowerUser
    {
        public SpriteUpdate changes;
        public int[] shields;
        public float tempStore;
        public float tempCost;
        public int width;
        public float conversionRate;
        private double highRoll;
        public ModTile[] allTiles;
        public Vector2 homeOffset;  // 0 is assumed top tile, then use this.
        public Vector2 home;
        public float costPerAlpha;
        public float shieldEnergy;  // internal storage
        public float shieldStorage;  // max storage per emitter
        private Random rand;

        public ShieldEmitter(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.shield_emitter;
            this.rand = new Random();
        }

        public ShieldEmitter() 
        {
            this.type = ModuleType.shield_emitter;
            this.rand = new Random();
            this.shieldEnergy = 0;
        }

        public void setHome(Vector2 h)
        {
            this.home = h + this.homeOffset;
        }

        public override void whenBroken(bool shardRemoval)
        {
            if (shardRemoval == false && this.cosm != null)
            {
                this.cosm.announce("-shield emitter", 1);
            }
        }

        /** Apply ordering of shields given list. */
        public void applyField(List<int> locations)
        {
            this.shields = new int[locations.Count];
            List<ShieldSorter> sorter = new List<ShieldSorter>();

            foreach (int loc in locations)
            {
                sorter.Add(new ShieldSorter(loc, this.calculateDistance(loc)));
            }
            sorter.Sort();

            // store into shield array.
            int counter = 0;
            foreach (ShieldSorter sort in sorter)
            {
                this.shields[counter] = sort.index;
                counter++;
            }

            // highRoll is the square root of the count, so a uniform draw times highRoll, squared,
            // gives a start index from 0 up to count - 1 that is weighted toward the front.
            // Example: 100 tiles give highRoll 10, and half of all draws land below 25.
            this.highRoll = Math.Sqrt(locations.Count);  // used to bias chances.
        }

        public float calculateDistance(int location)
        {
            // Turns the flat index into grid x and y with width: width 20 and location 45 give
            // (5,2).
            Vector2 localLocation = new Vector2(location % this.width, location / this.width);
            return Vector2.Distance(this.home, localLocation);
        }

        /** Locate a tile to shield. -1 if total failure. */
        public int findTile()
        {
            // An empty field has nothing to pick.
            if (this.shields.Length == 0)
            {
                return -1;
            }
            int first = (int)Math.Pow(this.rand.NextDouble() * this.highRoll, 2);

            // explore outwards until nothing is found.
            bool lowSide = true;
            bool highSide = true;
            int counter = 0;
            // Checks first + counter, then first - counter, for a growing counter. The nearest
            // damaged entry on either side of the start wins, with the higher side checked first.
            // -1 comes back only after both sides have run past the array ends.
            while (lowSide || highSide)
            {
                if (highSide)
                {
                    if (first + counter >= this.shields.Count())
                    {
                        highSide = false;
                    }
                    else if (this.allTiles[this.shields[first + counter]].A < 255)
                    {
                        return this.shields[first + counter];
                    }
                }
                if (lowSide)
                {
                    if (first - counter < 0)
                    {
                        lowSide = false;
                    }
                    else if (this.allTiles[this.shields[first - counter]].A < 255)
                    {
                        return this.shields[first - counter];
                    }
                }
                counter++;
            }

            return -1;
        }

        public override void update(float elapsed)
        {
            if (this.functioning)
            {
                // Storage and cost per point of alpha are scaled by tempStore and tempCost.
                float localStore = this.shieldStorage * this.tempStore;
                float localCost = this.costPerAlpha * this.tempCost;
                bool finish = false;

                // draw in power.
                if (this.shieldEnergy < localStore && this.currentPower > 0)
                {
                    // determine max number that can be fed over.
                    float converted;
                    // Moves the smallest of conversionRate, currentPower and free storage.
                    // Example: store 50, energy 45, rate 10 and power 30: 10 is more than the 5 of
                    // room, so only 5 moves.
                    if (this.conversionRate > this.currentPower)
                    {
                        converted = this.currentPower;
                    }
                    else
                    {
                        converted = this.conversionRate;
                    }

                    // determine max number to reach cap.
                    float max = localStore - this.shieldEnergy;
                    if (converted <= max)
                    {
                        this.shieldEnergy += converted;
                        this.currentPower -= converted;
                    }
                    else
                    {
                        this.shieldEnergy += max;
                        this.currentPower -= max;
                    } 
                }

                // attempt to fix shields.
                this.changes = SpriteUpdate.newPooled();
                // Each pass repairs one tile fully, at a cost of missing alpha times localCost:
                // alpha 200 at cost 0.5 needs 27.5. If the chosen tile costs more than is stored,
                // repairs stop for this update instead of trying a cheaper tile.
                while (finish == false && this.shieldEnergy >= localCost)
                {
                    // get a random position in the walls.
                    int location = this.findTile();
                    if (location == -1)  // everything out of field of view, give up.
                    {
                        finish = true;
                    }
                    else
                    {
                        float needed = (255 - this.allTiles[location].A) * localCost;
                        if (needed <= this.shieldEnergy)
                        {
                            // Records the amount of alpha restored before the tile is set to 255.
                            this.changes.add(location, false, false, (byte)(255 - this.allTiles[location].A));
                            this.allTiles[location].A = 255;
                            this.shieldEnergy -= needed;
                        }
                        else
                        {
                            finish = true;  // not enough to cover all of the differences.
                        }
                    }
                }

                // clear if there nothing.
                if (this.changes.isEmpty)
                {
                    // Callers see null rather than an empty update when nothing was repaired.
                    this.changes = null;
                }
            }
        }
    }
}
