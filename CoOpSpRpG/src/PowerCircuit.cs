using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Encapsulates ConduitMap and CapacitorMap, PowerUsers, and attach points for disconnected neighbor tiles.
    /// </summary>
    public class PowerCircuit
    {
        //Dictionaries accept a tile index, return Conduit/Capacitor
        internal Dictionary<int, Conduit> ConduitMap;
        internal Dictionary<int, Capacitor> CapacitorMap;
        /// <summary>
        /// Maps an empty tile next to the circuit to the sides of that tile where a circuit part
        /// wants to connect. A part at index i with connectUp adds the down flag to the entry for
        /// the tile above i, meaning "the circuit lies below this tile". Tiles held by the circuit
        /// are never kept as keys.
        /// </summary>
        public Dictionary<int, DirectionFlags> AttachPoints;

        public HashSet<PowerUser> PowerUsers;

        /// <summary>
        /// Design width in tiles, passed to every neighbor index lookup so that up, down, left and
        /// right resolve on the same grid.
        /// </summary>
        private int width;

        #region Constructors
        public PowerCircuit(int designWidth)
        {
            ConduitMap = new Dictionary<int, Conduit>();
            CapacitorMap = new Dictionary<int, Capacitor>();
            AttachPoints = new Dictionary<int, DirectionFlags>();
            PowerUsers = new HashSet<PowerUser>();
            width = designWidth;
        }
        #endregion Constructors

        #region Tests
        /// <summary>
        /// Seeks the map for this conduit to verify if it is in this circuit.
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public bool contains(Conduit conduit)
        {
            if (conduit != null)
            {
                // A part with several tiles is found by any one of them. The reference check makes
                // sure the tile is still mapped to this exact part and not to one that replaced
                // it.
                for (int i = 0; i < conduit.tiles.Length; i++)
                {
                    if (ConduitMap.ContainsKey(conduit.tiles[i].X) && ConduitMap[conduit.tiles[i].X] == conduit)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Seeks the map for this capacitor to verify if it is in this circuit.
        /// </summary>
        /// <param name="capacitor"></param>
        /// <returns></returns>
        public bool contains(Capacitor capacitor)
        {
            if (capacitor != null)
            {
                // Same rule as the conduit check: one tile that is still mapped to this exact
                // capacitor is enough.
                for (int i = 0; i < capacitor.tiles.Length; i++)
                {
                    if (CapacitorMap.ContainsKey(capacitor.tiles[i].X) && CapacitorMap[capacitor.tiles[i].X] == capacitor)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion Tests

        #region Add/Remove
        /// <summary>
        /// Adds this conduit to this power circuit. Returns false if adding the conduit fails.
        /// <para>Adding a conduit over a capacitor will override the capacitor.</para>
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public bool addConduit(Conduit conduit, bool force)
        {
            //handle bad params
            if (conduit == null)
            {
                return false;
            }

            //force is typically only used when reclaiming attach points on adjacants
            if (!force)
            {
                //fail fast if any tiles are already in the circuit
                for (int i = 0; i < conduit.tiles.Length; i++)
                {
                    if (CapacitorMap.ContainsKey(conduit.tiles[i].X) || ConduitMap.ContainsKey(conduit.tiles[i].X))
                    {
                        return false;
                    }
                }
            }

            // With force, a conduit replaces any capacitor or conduit on its tiles, so the last
            // conduit added to a tile owns it.
            foreach (ModTile tile in conduit.tiles)
            {
                //remove capacitors (conduit overrides everything else)
                if (CapacitorMap.ContainsKey(tile.X))
                {
                    CapacitorMap.Remove(tile.X);
                }

                //remove existing conduit
                if (ConduitMap.ContainsKey(tile.X))
                {
                    ConduitMap.Remove(tile.X);
                }
                ConduitMap.Add(tile.X, conduit);

                //remove atach point, if any
                if (AttachPoints.ContainsKey(tile.X))
                {
                    AttachPoints.Remove(tile.X);
                }

                //update/add attach points up
                int upTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 0, -1, width);
                // An attach point is only recorded when the neighbor is empty in this circuit.
                // Entries for a neighbor that is added later are removed when that neighbor's own
                // tile is added.
                if (tile.connectUp && !isOnTile(upTile))
                {
                    // The flag names the side of the empty tile that faces back toward this part,
                    // which is the opposite of connectUp.
                    DirectionFlags d = DirectionFlags.down;
                    if (AttachPoints.ContainsKey(upTile))
                    {
                        // Flags are ORed because one empty tile can be reached from several sides.
                        // A tile with circuit parts below and to its left ends up as down | right.
                        AttachPoints[upTile] = AttachPoints[upTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(upTile, d);
                    }
                }
                //update/add attach points down
                int downTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 0, 1, width);
                if (tile.connectDown && !isOnTile(downTile))
                {
                    DirectionFlags d = DirectionFlags.up;
                    if (AttachPoints.ContainsKey(downTile))
                    {
                        AttachPoints[downTile] = AttachPoints[downTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(downTile, d);
                    }
                }
                //update/add attach points left
                int leftTile = ShipDesignRev4.getTileIndexInDirection(tile.X, -1, 0, width);
                if (tile.connectLeft && !isOnTile(leftTile))
                {
                    DirectionFlags d = DirectionFlags.right;
                    if (AttachPoints.ContainsKey(leftTile))
                    {
                        AttachPoints[leftTile] = AttachPoints[leftTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(leftTile, d);
                    }
                }
                //update/add attach points right
                int rightTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 1, 0, width);
                if (tile.connectRight && !isOnTile(rightTile))
                {
                    DirectionFlags d = DirectionFlags.left;
                    if (AttachPoints.ContainsKey(rightTile))
                    {
                        AttachPoints[rightTile] = AttachPoints[rightTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(rightTile, d);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Adds this capacitor to this power circuit. Returns false if adding the capacitor fails.
        /// <para>Param 'force' should be false.</para>
        /// </summary>
        /// <param name="capacitor"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public bool addCapacitor(Capacitor capacitor, bool force)
        {
            //handle bad params
            if (capacitor == null)
            {
                return false;
            }

            //force is typically only used when reclaiming attach points on adjacants
            if (!force)
            {
                //fail fast if any tiles are already in the circuit
                for (int i = 0; i < capacitor.tiles.Length; i++)
                {
                    if (CapacitorMap.ContainsKey(capacitor.tiles[i].X) || ConduitMap.ContainsKey(capacitor.tiles[i].X))
                    {
                        return false;
                    }
                }
            }

            // Unlike conduits, an existing capacitor on a tile is kept. A conduit on the tile is
            // removed first, so the capacitor takes its place.
            foreach (ModTile tile in capacitor.tiles)
            {
                //remove existing conduit
                if (ConduitMap.ContainsKey(tile.X))
                {
                    ConduitMap.Remove(tile.X);
                }

                //ignore adding duplicate capacitor
                if (!CapacitorMap.ContainsKey(tile.X))
                {
                    CapacitorMap.Add(tile.X, capacitor);
                }

                //remove atach point, if any
                if (AttachPoints.ContainsKey(tile.X))
                {
                    AttachPoints.Remove(tile.X);
                }

                //update/add attach points up
                int upTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 0, -1, width);
                if (tile.connectUp && !isOnTile(upTile))
                {
                    DirectionFlags d = DirectionFlags.down;
                    if (AttachPoints.ContainsKey(upTile))
                    {
                        AttachPoints[upTile] = AttachPoints[upTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(upTile, d);
                    }
                }
                //update/add attach points down
                int downTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 0, 1, width);
                if (tile.connectDown && !isOnTile(downTile))
                {
                    DirectionFlags d = DirectionFlags.up;
                    if (AttachPoints.ContainsKey(downTile))
                    {
                        AttachPoints[downTile] = AttachPoints[downTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(downTile, d);
                    }
                }
                //update/add attach points left
                int leftTile = ShipDesignRev4.getTileIndexInDirection(tile.X, -1, 0, width);
                if (tile.connectLeft && !isOnTile(leftTile))
                {
                    DirectionFlags d = DirectionFlags.right;
                    if (AttachPoints.ContainsKey(leftTile))
                    {
                        AttachPoints[leftTile] = AttachPoints[leftTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(leftTile, d);
                    }
                }
                //update/add attach points right
                int rightTile = ShipDesignRev4.getTileIndexInDirection(tile.X, 1, 0, width);
                if (tile.connectRight && !isOnTile(rightTile))
                {
                    DirectionFlags d = DirectionFlags.left;
                    if (AttachPoints.ContainsKey(rightTile))
                    {
                        AttachPoints[rightTile] = AttachPoints[rightTile] | d;
                    }
                    else
                    {
                        AttachPoints.Add(rightTile, d);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the map entry for which this conduit rests on. Returns false if removing the conduit fails.
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public bool removeConduit(Conduit conduit)
        {
            if (conduit == null)
            {
                return false;
            }
            // Fails when no tile still maps to this conduit, so a stale or foreign conduit leaves
            // the circuit unchanged.
            if (!contains(conduit))
            {
                return false;
            }

            // Each tile key is removed whether or not it is still mapped to this conduit.
            foreach (ModTile tile in conduit.tiles)
            {
                //remove conduit
                ConduitMap.Remove(tile.X);
            }

            // Removing tiles can open new connection points next to the remaining parts and leave
            // old ones pointing at nothing. Updating them one by one is hard, so they are
            // recomputed from the remaining maps.
            rebuildAttachPoints();

            return true;
        }
        /// <summary>
        /// Removes the map entry for which this capacitor rests on. Returns false if removing the capacitor fails.
        /// </summary>
        /// <param name="capacitor"></param>
        /// <returns></returns>
        public bool removeCapacitor(Capacitor capacitor)
        {
            if (capacitor == null)
            {
                return false;
            }
            if (!contains(capacitor))
            {
                return false;
            }

            foreach (ModTile tile in capacitor.tiles)
            {
                CapacitorMap.Remove(tile.X);
            }

            // The capacitor's tiles are gone, so attach points are recomputed from what is left,
            // the same as after removing a conduit.
            rebuildAttachPoints();

            return true;
        }
        #endregion Add/Remove

        #region Merge
        /// <summary>
        /// Two circuits can merge only when one of this circuit's open attach points is covered by
        /// a tile of the other circuit, and both tiles point at each other across that edge.
        /// Refuses null and the circuit itself.
        /// </summary>
        public bool canMergeWith(PowerCircuit other)
        {
            if (other == null || other == this)
            {
                return false;
            }

            foreach (int attA in AttachPoints.Keys)
            {
                // Only attach points that the other circuit actually occupies can form a join.
                if (other.isOnTile(attA))
                {
                    ModTile tile = other.getTileOn(attA);
                    // A tile with no connections at all cannot join anything, so it is skipped
                    // before the direction checks.
                    if (tile.connectUp || tile.connectDown || tile.connectLeft || tile.connectRight)
                    {
                        ModTile target = null;
                        // Each flag says which side of the attach point holds a tile of this
                        // circuit. So the up flag means the neighbor above belongs to this
                        // circuit.
                        DirectionFlags d = AttachPoints[attA];

                        //the join spot is located up from iterated tile in other circuit
                        if ((d & DirectionFlags.up) == DirectionFlags.up)
                        {
                            int upTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, -1, width);
                            // The neighbor is read from this circuit, not from the other one.
                            target = getTileOn(upTile);
                            //determine connectivity - the other tile needs to reference the tile we are hovering over
                            if (tile.connectUp && target != null && target.connectDown)
                            {
                                return true;
                            }
                        }
                        //the join spot is located down from iterated tile in other circuit
                        if ((d & DirectionFlags.down) == DirectionFlags.down)
                        {
                            int downTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, 1, width);
                            target = getTileOn(downTile);
                            //determine connectivity - the other tile needs to reference the tile we are hovering over
                            if (tile.connectDown && target != null && target.connectUp)
                            {
                                return true;
                            }
                        }
                        //the join spot is located left from iterated tile in other circuit
                        if ((d & DirectionFlags.left) == DirectionFlags.left)
                        {
                            int leftTile = ShipDesignRev4.getTileIndexInDirection(attA, -1, 0, width);
                            target = getTileOn(leftTile);
                            //determine connectivity - the other tile needs to reference the tile we are hovering over
                            if (tile.connectLeft && target != null && target.connectRight)
                            {
                                return true;
                            }
                        }
                        //the join spot is located right from iterated tile in other circuit
                        if ((d & DirectionFlags.right) == DirectionFlags.right)
                        {
                            int rightTile = ShipDesignRev4.getTileIndexInDirection(attA, 1, 0, width);
                            target = getTileOn(rightTile);
                            //determine connectivity - the other tile needs to reference the tile we are hovering over
                            if (tile.connectRight && target != null && target.connectLeft)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Merges the other circuit into this one and returns this instance, or null when the merge
        /// is refused. Force skips the connectivity check. The other circuit's maps and users are
        /// read but not cleared.
        /// </summary>
        public PowerCircuit mergeWith(PowerCircuit other, bool force)
        {
            //validate merge first
            if ((force || canMergeWith(other)) == false)
            {
                return null;
            }

            //brute force merge maps
            foreach (int conduitIndex in other.ConduitMap.Keys)
            {
                addConduit(other.ConduitMap[conduitIndex], true);
            }
            foreach (int capacitorIndex in other.CapacitorMap.Keys)
            {
                addCapacitor(other.CapacitorMap[capacitorIndex], true);
            }

            //fix attachpoints
            rebuildAttachPoints();

            //brute force merge power users
            foreach (PowerUser user in other.PowerUsers)
            {
                PowerUsers.Add(user);
            }

            return this;
        }
        #endregion Merge

        #region Get Neighbors
        /// <summary>
        /// Tests if a conduit can run into this circuit. Returns false if any testing fails or parameters are bad.
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public bool canAttach(Conduit conduit)
        {

            // Any real direction means the conduit can attach. Direction.none, and any other
            // value, means it cannot.
            switch (getFirstAttachDirectionFrom(conduit))
            {
                case Direction.up:
                    return true;
                case Direction.down:
                    return true;
                case Direction.left:
                    return true;
                case Direction.right:
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Tests if a capacitor can run into this circuit. Returns false if any testing fails or parameters are bad.
        /// </summary>
        /// <param name="capacitor"></param>
        /// <returns></returns>
        public bool canAttach(Capacitor capacitor)
        {

            // Same rule as for conduits: any of the four directions allows attaching.
            switch (getFirstAttachDirectionFrom(capacitor))
            {
                case Direction.up:
                    return true;
                case Direction.down:
                    return true;
                case Direction.left:
                    return true;
                case Direction.right:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first direction found for an AttachPoint such that the input conduit references and power circuit tiles referenced.
        /// <para>Will return Direction.none if search fails or bad param.</para>
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public Direction getFirstAttachDirectionFrom(Conduit conduit)
        {
            if (conduit == null)
            {
                return Direction.none;
            }

            for (int i = 0; i < conduit.tiles.Length; i++)
            {
                ModTile tile = conduit.tiles[i];
                if (AttachPoints.ContainsKey(tile.X))
                {
                    int attA = tile.X;
                    ModTile target = null;

                    //the join spot is located up from submitted tile
                    int upTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, -1, width);

                    target = getTileOn(upTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectUp && target != null && target.connectDown)
                    {
                        return Direction.up;
                    }
                    //the join spot is located down from submitted tile
                    int downTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, 1, width);
                    target = getTileOn(downTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectDown && target != null && target.connectUp)
                    {
                        return Direction.down;
                    }
                    //the join spot is located left from submitted tile
                    int leftTile = ShipDesignRev4.getTileIndexInDirection(attA, -1, 0, width);
                    target = getTileOn(leftTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectLeft && target != null && target.connectRight)
                    {
                        return Direction.left;
                    }
                    //the join spot is located right from submitted tile
                    int rightTile = ShipDesignRev4.getTileIndexInDirection(attA, 1, 0, width);
                    target = getTileOn(rightTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectRight && target != null && target.connectLeft)
                    {
                        return Direction.right;
                    }
                }
            }

            return Direction.none;
        }
        /// <summary>
        /// Returns the first direction found for an AttachPoint such that the input capacitor references and power circuit tiles referenced.
        /// <para>Will return Direction.none if search fails or bad param.</para>
        /// </summary>
        /// <param name="capacitor"></param>
        /// <returns></returns>
        public Direction getFirstAttachDirectionFrom(Capacitor capacitor)
        {
            if (capacitor == null)
            {
                return Direction.none;
            }

            for (int i = 0; i < capacitor.tiles.Length; i++)
            {
                ModTile tile = capacitor.tiles[i];
                if (AttachPoints.ContainsKey(tile.X) && (tile.connectUp || tile.connectDown || tile.connectLeft || tile.connectRight))
                {
                    int attA = tile.X;
                    ModTile target = null;

                    //the join spot is located up from submitted tile
                    int upTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, -1, width);

                    target = getTileOn(upTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectUp && target != null && target.connectDown)
                    {
                        return Direction.up;
                    }
                    //the join spot is located down from submitted tile
                    int downTile = ShipDesignRev4.getTileIndexInDirection(attA, 0, 1, width);
                    target = getTileOn(downTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectDown && target != null && target.connectUp)
                    {
                        return Direction.down;
                    }
                    //the join spot is located left from submitted tile
                    int leftTile = ShipDesignRev4.getTileIndexInDirection(attA, -1, 0, width);
                    target = getTileOn(leftTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectLeft && target != null && target.connectRight)
                    {
                        return Direction.left;
                    }
                    //the join spot is located right from submitted tile
                    int rightTile = ShipDesignRev4.getTileIndexInDirection(attA, 1, 0, width);
                    target = getTileOn(rightTile);
                    //determine connectivity - the other tile needs to reference the tile we are hovering over
                    if (tile.connectRight && target != null && target.connectLeft)
                    {
                        return Direction.right;
                    }
                }
            }

            return Direction.none;
        }

        /// <summary>
        /// Returns any module this index references.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public HashSet<Module> getNeighborsFor(int index)
        {
            HashSet<Module> modules = new HashSet<Module>();

            if (index > 0)
            {
                ModTile tile = null;
                ModTile target = null;

                // When a tile is found in both maps, the conduit is checked first and is the one
                // used.
                if (ConduitMap.ContainsKey(index))
                {
                    foreach (ModTile test in ConduitMap[index].tiles)
                    {
                        if (test.X == index)
                        {
                            //found this tile
                            tile = test;
                            break;
                        }
                    }
                }
                else if (CapacitorMap.ContainsKey(index))
                {
                    foreach (ModTile test in CapacitorMap[index].tiles)
                    {
                        if (test.X == index)
                        {
                            //found this tile
                            tile = test;
                            break;
                        }
                    }
                }

                // The index is mapped, but none of the owning part's tiles carries this index, so
                // there is nothing to test.
                if (tile == null)
                {
                    return modules;
                }

                int upTile = ShipDesignRev4.getTileIndexInDirection(index, 0, -1, width);
                target = getTileOn(upTile);
                if (tile.connectUp && target != null && target.connectDown)
                {
                    // For a part with several tiles, the neighbor can be a tile of the same part,
                    // so the part can list itself.
                    modules.Add(target.owner);
                }
                int downTile = ShipDesignRev4.getTileIndexInDirection(index, 0, 1, width);
                target = getTileOn(downTile);
                if (tile.connectDown && target != null && target.connectUp)
                {
                    modules.Add(target.owner);
                }
                int leftTile = ShipDesignRev4.getTileIndexInDirection(index, -1, 0, width);
                target = getTileOn(leftTile);
                if (tile.connectLeft && target != null && target.connectRight)
                {
                    modules.Add(target.owner);
                }
                int rightTile = ShipDesignRev4.getTileIndexInDirection(index, 1, 0, width);
                target = getTileOn(rightTile);
                if (tile.connectRight && target != null && target.connectLeft)
                {
                    modules.Add(target.owner);
                }

                return modules;
            }

            return modules;
        }
        /// <summary>
        /// Returns any module that the input conduit references.
        /// </summary>
        /// <param name="conduit"></param>
        /// <returns></returns>
        public HashSet<Module> getNeighborsFor(Conduit conduit)
        {
            HashSet<Module> modules = new HashSet<Module>();
            if (contains(conduit))
            {
                HashSet<Module> subset = null;
                for (int i = 0; i < conduit.tiles.Length; i++)
                {
                    subset = getNeighborsFor(conduit.tiles[i].X);
                    if (subset != null)
                    {
                        modules.UnionWith(subset);
                    }
                }
            }
            return modules;
        }
        /// <summary>
        /// Returns any module that the input capacitor references.
        /// </summary>
        /// <param name="capacitor"></param>
        /// <returns></returns>
        public HashSet<Module> getNeighborsFor(Capacitor capacitor)
        {
            HashSet<Module> modules = new HashSet<Module>();
            if (contains(capacitor))
            {
                HashSet<Module> subset = null;
                for (int i = 0; i < capacitor.tiles.Length; i++)
                {
                    subset = getNeighborsFor(capacitor.tiles[i].X);
                    if (subset != null)
                    {
                        modules.UnionWith(subset);
                    }
                }
            }
            return modules;
        }
        #endregion Get Neighbors

        #region util
        /// <summary>
        /// Returns true if the index is on a conduit or capacitor in this circuit.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool isOnTile(int index)
        {
            if (ConduitMap.ContainsKey(index) || CapacitorMap.ContainsKey(index))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the tile on top of this tile based on conduit or capacitor references. Returns null if tile is unknown.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private ModTile getTileOn(int index)
        {
            if (ConduitMap.ContainsKey(index))
            {
                for (int i = 0; i < ConduitMap[index].tiles.Length; i++)
                {
                    if (ConduitMap[index].tiles[i].X == index)
                    {
                        return ConduitMap[index].tiles[i];
                    }
                }
            }
            if (CapacitorMap.ContainsKey(index))
            {
                for (int i = 0; i < CapacitorMap[index].tiles.Length; i++)
                {
                    if (CapacitorMap[index].tiles[i].X == index)
                    {
                        return CapacitorMap[index].tiles[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Rebuilds attach points from scratch. This is ALWAYS preferred over manipulating attach points directly based on assumptions.
        /// </summary>
        private void rebuildAttachPoints()
        {
            AttachPoints.Clear();

            foreach (int conduitIndex in ConduitMap.Keys)
            {
                ModTile tile = null;
                foreach (ModTile test in ConduitMap[conduitIndex].tiles)
                {
                    if (test.X == conduitIndex)
                    {
                        tile = test;
                        break;
                    }
                }
                if (tile != null)
                {
                    int attA;
                    if (tile.connectUp)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(conduitIndex, 0, -1, width);
                        // A neighbor held by any part of this circuit is not an attach point. Only
                        // empty tiles are recorded.
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.down;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectDown)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(conduitIndex, 0, 1, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.up;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectLeft)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(conduitIndex, -1, 0, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.right;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectRight)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(conduitIndex, 1, 0, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.left;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                }
            }

            foreach (int capacitorIndex in CapacitorMap.Keys)
            {
                ModTile tile = null;
                // Without a break, the last tile with this index is used. For conduits above, it
                // is the first one.
                foreach (ModTile test in CapacitorMap[capacitorIndex].tiles)
                {
                    if (test.X == capacitorIndex)
                    {
                        tile = test;
                    }
                }
                if (tile != null)
                {
                    int attA;
                    if (tile.connectUp)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(capacitorIndex, 0, -1, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.down;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectDown)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(capacitorIndex, 0, 1, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.up;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectLeft)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(capacitorIndex, -1, 0, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.right;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                    if (tile.connectRight)
                    {
                        attA = ShipDesignRev4.getTileIndexInDirection(capacitorIndex, 1, 0, width);
                        if (getTileOn(attA) == null)
                        {
                            DirectionFlags d = DirectionFlags.left;
                            if (AttachPoints.ContainsKey(attA))
                            {
                                AttachPoints[attA] = AttachPoints[attA] | d;
                            }
                            else
                            {
                                AttachPoints.Add(attA, d);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an array of all Conduit modules in this circuit.
        /// </summary>
        /// <returns></returns>
        internal Conduit[] getAllConduits()
        {
            HashSet<Conduit> conduits = new HashSet<Conduit>();
            foreach (int index in ConduitMap.Keys)
            {
                conduits.Add(ConduitMap[index]);
            }
            return conduits.ToArray<Conduit>();
        }

        /// <summary>
        /// Returns an array of all Capacitor modules in this circuit.
        /// </summary>
        /// <returns></returns>
        internal Capacitor[] getAllCapacitors()
        {
            HashSet<Capacitor> capacitors = new HashSet<Capacitor>();
            foreach (int index in CapacitorMap.Keys)
            {
                capacitors.Add(CapacitorMap[index]);
            }
            return capacitors.ToArray<Capacitor>();
        }

        /// <summary>
        /// Each conduit and capacitor in the circuit is returned once. PowerUsers are not included.
        /// </summary>
        internal HashSet<Module> getAllModules()
        {
            HashSet<Module> modules = new HashSet<Module>();
            foreach (int index in ConduitMap.Keys)
            {
                modules.Add(ConduitMap[index]);
            }
            foreach (int index in CapacitorMap.Keys)
            {
                modules.Add(CapacitorMap[index]);
            }
            return modules;
        }
        #endregion util
    }
}
