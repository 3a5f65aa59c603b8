/*
 * Node of a grid graph used for pathfinding, with up to eight neighbours. A search expands nodes
 * through addNeighbors, which sets cost and parent on neighbours and collects newly reached ones
 * as candidates; CompareTo orders candidates by cost. checkAir and checkBlocked derive hasAir and
 * passable from the four corner tiles, and reset clears the search state between searches.
 */
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public class SmartNode : IComparable
    {
        public SmartNode[] neighbors = new SmartNode[8];
        public SmartNode parent = null;
        public bool passable = false;
        public bool hasAir = false;
        public bool hasTask = false;
        public bool visited = false; //used in the expanding candidates loop
        public int index;
        /// <summary>
        /// Path cost from the search start; 0 also means not yet reached, which is why reset must
        /// set it back to zero.
        /// </summary>
        public int cost;
        public ModTile topLeft;
        public ModTile topRight;
        public ModTile botLeft;
        public ModTile botRight;

        public SmartNode()
        {
            cost = 0;
        }
        public void reset()
        {
            parent = null;
            visited = false;
            cost = 0;
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            SmartNode otherNode = obj as SmartNode;
            return cost.CompareTo(otherNode.cost);
        }

        public void addNeighbors(List<SmartNode> candidates)
        {
            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i] != null)
                {
                    // Indexes 0, 2, 5 and 7 cost 14 and the others cost 10; 14 to 10 is close to
                    // the square-root-of-two ratio of a grid diagonal to a straight step.
                    int movecost = 10;

                    switch (i)
                    {
                        case 0:
                            movecost = 14;
                            break;
                        case 1:
                            movecost = 10;
                            break;
                        case 2:
                            movecost = 14;
                            break;
                        case 3:
                            movecost = 10;
                            break;
                        case 4:
                            movecost = 10;
                            break;
                        case 5:
                            movecost = 14;
                            break;
                        case 6:
                            movecost = 10;
                            break;
                        case 7:
                            movecost = 14;
                            break;
                    }

                    if (neighbors[i].passable && !neighbors[i].visited)
                    {
                        // A cheaper route to an already reached neighbour only updates its cost
                        // and parent, since it is already a candidate. For example, a node at cost
                        // 20 lowers a neighbour at 40 through a 14-cost step to 34.
                        if (neighbors[i].cost > cost + movecost)
                        {
                            neighbors[i].cost = cost + movecost;
                            neighbors[i].parent = this;
                        }
                        else if (neighbors[i].cost == 0)
                        {
                            neighbors[i].cost = cost + movecost;
                            neighbors[i].parent = this;
                            candidates.Add(neighbors[i]);
                        }
                    }
                }
            }
        }

        public void checkAir()
        {
            // Air requires all four corner tiles to be present with air of at least 100; a missing
            // corner means no air.
            if (topLeft != null && topLeft.air >= 100 && topRight != null &&
                topRight.air >= 100 && botLeft != null && botLeft.air >= 100 &&
                botRight != null && botRight.air >= 100)
                hasAir = true;

            else
                hasAir = false;
        }

        public void checkBlocked()
        {
            if (topLeft != null && topLeft.blocking == false && topRight != null &&
                topRight.blocking == false && botLeft != null && botLeft.blocking == false &&
                botRight != null && botRight.blocking == false)
            {
                int closedPaths = 0;

                if (topLeft.A >= 100)
                    closedPaths++;
                if (topRight.A >= 100)
                    closedPaths++;
                if (botLeft.A >= 100)
                    closedPaths++;
                if (botRight.A >= 100)
                    closedPaths++;

                // Passable needs all four corners present and non-blocking, then at least two of
                // them with A of 100 or more; three such corners pass, one fails.
                passable = (closedPaths >= 2);
            }
            else
                passable = false;
        }
    }
}
