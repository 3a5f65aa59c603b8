/*
 * Module through which crew take over a console. setActiveTiles picks the node crew stand on and
 * makes open tiles trigger this module. While the module is functioning, activate calls tryUse,
 * which seats the crew on the linked console and records them here. checkHealth releases the
 * seated crew when the module breaks, and getTip describes the current state.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ConsoleAccess : Module, Activateable
    {
        public Console console;
        public Crew crew;
        public SmartNode node;
        public int viewRange;
        public int systemSlots=1;

        public ConsoleAccess(ModTile[] list)
            : base(list)
        {
            type = ModuleType.Console_Access;
            active = true;
        }
        public ConsoleAccess()
        {
            type = ModuleType.Console_Access;
            active = true;
        }

        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval && cosm != null)
            {
                cosm.announce("-bridge", CONFIG.granularity * 5);
            }
        }

        /// <summary>
        /// Seating is attempted only with a linked console and cosm.selfDestructTimer below -1, and
        /// viewRange is pushed to the console on each attempt. Returns whether c is now the
        /// console's crew, which can be true from an earlier seating even when no attempt was made.
        /// </summary>
        public bool tryUse(Crew c)
        {
            if (console != null && cosm.selfDestructTimer < -1)
            {
                console.tryUse(c);
                if (console.crew == c)
                {
                    crew = c;
                }
                console.viewRange = viewRange;
            }
            return console != null && console.crew == c;
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            if (functioning)
            {
                tryUse(crew);
            }
        }

        public void trip(ShipActor crew, MicroCosm cosm)
        {
        }

        /// <summary>
        /// Tip priority: a positive selfDestructTimer shows the countdown to two decimals, then
        /// comes the need for repair, then console group 0 as navigation and any other group as
        /// gunnery.
        /// </summary>
        public string getTip()
        {
            if (console != null)
            {
                if (cosm.selfDestructTimer > 0)
                {
                    return "SELF DESTRUCT: " + Math.Round(cosm.selfDestructTimer, 2);
                }
                else if (!functioning)
                {
                    return "Needs repair";
                }
                else if (console.group == 0)
                {
                    return "Use navigation console";
                }
                else return "Use gunnery console";
            }
            return "This console is connected to nothing";
        }

        /// <summary>
        /// Node choice: the bottom-right node of the first non-blocking tile whose node is
        /// passable. Failing that, each tile in turn overwrites node with its first non-null corner
        /// node, so the last tile with any corner wins.
        /// </summary>
        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile tile in tiles)
            {
                if (!tile.blocking)
                {
                    if (tile.botRight != null && tile.botRight.passable)
                    {
                        node = tile.botRight;
                        break;
                    }
                }
            }
            if (node == null)
            {
                foreach (ModTile tile in tiles)
                {
                    if (tile.botRight != null)
                    {
                        node = tile.botRight;
                    }
                    else if (tile.botLeft != null)
                    {
                        node = tile.botLeft;
                    }
                    else if (tile.topRight != null)
                    {
                        node = tile.topRight;
                    }
                    else if (tile.topLeft != null)
                    {
                        node = tile.topLeft;
                    }
                }
            }
            foreach (ModTile tile in tiles)
            {
                if (!tile.blocking)
                {
                    tile.setTrigger(this);
                }
            }
        }

        /// <summary>
        /// After the base health check, a broken console releases its user by completing the crew's
        /// goal and clearing both crew references, but only when both the console and this module
        /// hold a crew.
        /// </summary>
        public override void checkHealth(bool shardRemoval)
        {
            base.checkHealth(shardRemoval);
            if (!functioning)
            {
                if (console != null && console.crew != null && this.crew != null)
                {
                    console.crew.goalCompleted();
                    console.crew = null;
                    this.crew = null;
                }
            }
        }


    }
}
