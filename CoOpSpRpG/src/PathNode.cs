using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public class PathNode : IComparable
    {
        public PathNode parent;

        public bool passable = true;
        public bool valid;
        public Boolean visited;
        public int index;
        public int cost;
        public int hScore;

        /// <summary>
        /// A* uses the idea of an fscore to see where it should look next
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(Object obj)
        {
            // Any node sorts after null.
            if (obj == null)
            {
                return 1;
            }

            // we need to use "as" here instead of the straight cast since we're sorting objects of different
            //types in wayward
            PathNode otherObj = obj as PathNode;

            // Ordering is by f = cost + hScore, so a node with cost 20 and hScore 30 (f 50) sorts
            // before one with f 60. A non-PathNode argument makes otherObj null and throws here.
            return (cost + hScore).CompareTo(otherObj.cost + otherObj.hScore);
        }

        /// <summary>
        /// seeds the candidate list for dijkstra's with our neighbors
        /// </summary>
        public void addNeighbors(PathNode[] world, List<PathNode> candidates, int height, int width, int length)
        {
            //our seach pattern looks like this, this graph with compass directions
            //           2 1 8
            //           3 x 7
            //           4 5 6

            //that sounds like restless hell to implement, but it's just index + or - 1 or (width * 1 or -1). easy.
            //diagonals obviously cost more, so there are going to be some extra checks to see if we exist yet or if
            //our existing path is more costly
            int index = this.index - width;

            // Vertical and diagonal bounds are checked only against the flat array, so nothing stops row wraparound there.
            // With width 10, the node at index 10 would have index 9, the end of the row above, as its
            // left neighbour, so the same-row checks below also test the column.
            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                // Orthogonal steps cost 10 and diagonal steps cost 14, roughly 10 times the square
                // root of 2.
                if (world[index].cost > this.cost + 10)
                {
                    world[index].cost = this.cost + 10;
                    // Relaxing an already-queued node only updates its cost and parent; it is not
                    // added to candidates again.
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            // Index is now this.index - width - 1, the upper-left diagonal.
            index -= 1;
            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 14)
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            // From upper-left, +2 gives the upper-right diagonal.
            index += 2;
            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 14)
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            // The second group repeats the pattern one row down: below, lower-left, then
            // lower-right.
            index = this.index + width;

            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 10)
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            index -= 1;
            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 14)
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            index += 2;
            if (index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 14)
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 14;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }

            // The last two checks are the same-row left and right neighbours, both at orthogonal
            // cost 10.
            index = this.index - 1;

            if (this.index % width != 0 && index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 10)
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
            index = this.index + 1;

            if (this.index % width != width - 1 && index >= 0 && index < (length) && world[index].passable && !world[index].visited)
            {
                if (world[index].cost > this.cost + 10)
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                }
                else if (world[index].cost == 0)//it's never been an option before
                {
                    world[index].cost = this.cost + 10;
                    world[index].parent = this;
                    candidates.Add(world[index]);
                }
            }
        }
    }
}
