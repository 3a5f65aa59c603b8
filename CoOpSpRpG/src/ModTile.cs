using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class ModTile
    {
        //parent module we belong to. usually null unless we're dynamic
        public Module owner;


        /// <summary>
        /// an array of neighbors so you don't have to check for each
        /// out of bound and do individual comparison
        /// you can index into this array with the Direction enum values
        /// </summary>
        public ModTile[] neighbors = new ModTile[8];

        /// <summary>
        /// top left node, useful for pathfinding
        /// </summary>
        public SmartNode topLeft;
        public SmartNode topRight;
        public SmartNode botLeft;
        public SmartNode botRight;

        /// <summary>
        /// if something should happen when the tile is opened and closed
        /// </summary>
        public List<Activateable> triggers;

        /// <summary>
        /// true if it counts as on the inside. important for lighting, mostly
        /// could be useful for stuff like weather exposure, etc
        /// </summary>
        public bool inside;
        /// <summary>
        /// true if this tile should try to grab things from outside instead of inside
        /// for plants
        /// </summary>
        public bool preferOutside;

        //connectivity and rotation, useful for machinery
        /// <summary>
        /// true if there should be a machine-type neighbor above this
        /// </summary>
        public bool connectUp;
        /// <summary>
        /// true if there should be a machine-type neighbor below this
        /// </summary>
        public bool connectDown;
        /// <summary>
        /// true if there should be a machine-type neighbor to the left of this
        /// </summary>
        public bool connectLeft;
        /// <summary>
        /// true if there should be a machine-type neighbor to the right of this
        /// </summary>
        public bool connectRight;
        /// <summary>
        /// which way is this tile facing, if applicable?
        /// this sort of goes against non-directionality above, but the other stuff is for grid ship layouts
        /// </summary>
        public Byte rotation;

        //additional art stuff
        /// <summary>
        /// if we have a custom tilesheet, reference it here
        /// </summary>
        public Int32 tileSheet;

        /// <summary>
        /// Sheets of SCREEN_MANAGER.TileArt that tileSheet can name; shield tiles are cut from the
        /// main sheet.
        /// </summary>
        public enum TILESHEET
        {
            shields = 0,
        }


        /// <summary>
        /// this tile's connections cannot be passed-through
        /// </summary>
        public Boolean blocking = true;
        /// <summary>
        /// this tile's connections cannot have breathable air pass through them (but may be passable)
        /// </summary>
        public Boolean airBlocking = true;
        /// <summary>
        /// this tile is supposed to be repairable
        /// </summary>
        public Boolean repairable = true;

        /// <summary>
        /// 0 not burning, otherwise how much fuel it has left
        /// </summary>
        public Byte burning = 0;
        /// <summary>
        /// air amount
        /// </summary>
        public Byte air = 255;
        /// <summary>
        /// location on layout
        /// </summary>
        public Int32 X;
        /// <summary>
        /// location on layout
        /// </summary>
        public Int32 Y;
        /// <summary>
        /// location on tile (if multiples) texture sheet coords, uses an int for 32-bit alignment
        /// </summary>
        public Int32 U;
        /// <summary>
        /// location on tilesheet (if multiples) texture sheet coords, uses an int for 32-bit alignment
        /// </summary>
        public Int32 V;

        /// <summary>
        /// hp amount
        /// </summary>
        public Byte A;

        /// <summary>
        /// art location on the idle animation. Might want a reference to the "dictionary" sheet file and animation name.
        /// </summary>
        public Rectangle artSource;

        // To access neighbors you can index into an array with the enum values
        public ModTile getNeighbor(Direction dir)
        {
            // Direction.none has no slot in the array, so it maps to no neighbour instead of an
            // index.
            if (dir == Direction.none)
                return null;
            // The Direction value is used directly as the array index, so every other value has to
            // fall in 0..7.
            return neighbors[(Byte)dir];
        }
        public void setNeighbor(ModTile tile, Direction dir)
        {
            // Setting with Direction.none is silently ignored.
            if (dir == Direction.none)
                return;

            neighbors[(Byte)dir] = tile;
        }

        public Boolean hasNeighbors()
        {
            // Only the four orthogonal neighbours count; a tile touching something only diagonally
            // reports none.
            ModTile temp = neighbors[(Byte)Direction.up];
            // A neighbour counts only when it is repairable and still has hp above zero.
            if (temp != null && temp.repairable && temp.A > 0)
            { return true; }
            temp = neighbors[(Byte)Direction.left];
            if (temp != null && temp.repairable && temp.A > 0)
            { return true; }
            temp = neighbors[(Byte)Direction.right];
            if (temp != null && temp.repairable && temp.A > 0)
            { return true; }
            temp = neighbors[(Byte)Direction.down];
            if (temp != null && temp.repairable && temp.A > 0)
            { return true; }

            return false;
        }

        //used with our breath first search stuff to set all the disconnected neighbor tiles on a map to a single number
        //lower than that number is disconnected.
        //in order to avoid filling multiple structures, the incoming value has to be greater than what we already are
        //(but these could be equal with non-contiguous structures)
        public void recurseBreakFlag(int val)
        {
            // V doubles as the flood mark here, so this overwrites the tilesheet coordinate for
            // every tile it reaches.
            V = val;
            // The strict less-than check stops the recursion, since a tile already set to val is
            // never entered again. For example, with val 5, tiles already at 5 or more stop the
            // spread.
            if (neighbors[(Byte)Direction.up] != null && neighbors[(Byte)Direction.up].V < val)
            {
                // Each step recurses, so a very large connected structure means a deep call stack.
                neighbors[(Byte)Direction.up].recurseBreakFlag(val);
            }
            if (neighbors[(Byte)Direction.left] != null && neighbors[(Byte)Direction.left].V < val)
            {
                neighbors[(Byte)Direction.left].recurseBreakFlag(val);
            }
            if (neighbors[(Byte)Direction.right] != null && neighbors[(Byte)Direction.right].V < val)
            {
                neighbors[(Byte)Direction.right].recurseBreakFlag(val);
            }
            if (neighbors[(Byte)Direction.down] != null && neighbors[(Byte)Direction.down].V < val)
            {
                neighbors[(Byte)Direction.down].recurseBreakFlag(val);
            }
        }


        public void setTrigger(Activateable active)
        {
            // The list is created lazily, so tiles without triggers keep it null.
            if (triggers == null)
                triggers = new List<Activateable>();

            triggers.Add(active);
        }
        /// <summary>
        /// tell all of our trigger objects that we've been tripped, if any
        /// </summary>
        public void trip(ShipActor crew, MicroCosm cosm)
        {
            // A null list means no triggers, so tripping such a tile does nothing.
            if (triggers != null)
            {
                foreach (Activateable a in triggers)
                {
                    a.trip(crew, cosm);
                }
            }
        }

        public void checkAir()
        {
            // Below 100 air, the tile forces its corner nodes to be airless and skips
            // re-evaluating them.
            if (air < 100)
            {
                airblock();
                return;
            }

            // At 100 air or more, each corner node decides for itself, since a shared corner may
            // still be blocked by another tile.
            checkAirBlock();
        }
        public void checkHealth()
        {
            // The owning module is told before this tile's own blocking is updated.
            if (owner != null)
            {
                owner.checkHealth(false);
            }

            // Below 100 hp the tile forces its corners to be impassable, whatever the blocking
            // flag says.
            if (A < 100)
            {
                block();
                return;
            }

            checkBlock();
        }

        //block surrounding smartnodes from having air
        public void airblock()
        {
            // Any corner node can be null, for example at the layout edge, so each one is checked
            // separately.
            if (this.topLeft != null)
            {
                this.topLeft.hasAir = false;
            }
            if (this.topRight != null)
            {
                this.topRight.hasAir = false;
            }
            if (this.botLeft != null)
            {
                this.botLeft.hasAir = false;
            }
            if (this.botRight != null)
            {
                this.botRight.hasAir = false;
            }
        }

        public void checkAirBlock()
        {
            if (this.topLeft != null)
            {
                this.topLeft.checkAir();
            }
            if (this.topRight != null)
            {
                this.topRight.checkAir();
            }
            if (this.botLeft != null)
            {
                this.botLeft.checkAir();
            }
            if (this.botRight != null)
            {
                this.botRight.checkAir();
            }
        }

        //block surrounding smartnodes from being passable
        public void block()
        {
            // This only ever clears passability; making a node passable again is left to
            // checkBlock.
            if (this.topLeft != null)
            {
                this.topLeft.passable = false;
            }
            if (this.topRight != null)
            {
                this.topRight.passable = false;
            }
            if (this.botLeft != null)
            {
                this.botLeft.passable = false;
            }
            if (this.botRight != null)
            {
                this.botRight.passable = false;
            }
        }

        public void checkBlock()
        {
            if (this.topLeft != null)
            {
                this.topLeft.checkBlocked();
            }
            if (this.topRight != null)
            {
                this.topRight.checkBlocked();
            }
            if (this.botLeft != null)
            {
                this.botLeft.checkBlocked();
            }
            if (this.botRight != null)
            {
                this.botRight.checkBlocked();
            }
        }

    }
}
