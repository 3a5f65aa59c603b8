/*
 * Removes, places and rebuilds ship modules on a grid editor where `design` holds one Color per
 * cell (index = x + y * designWidth) and `tiles` holds the matching ModTile data. A deletion
 * starts in deleteModuleOn, finds the module's key color, then clears its footprint through
 * removeModuleByTileData or removeModuleByColorData. Both paths end in removeModuleOn, which
 * unregisters the module, and updateTile, which rebuilds a cell from its color. updateTile also
 * writes a power tracker value per cell into powerOverlay, which updatePowerOverlay spreads and
 * resetPowerOverlay rewinds when resetPower is set. saveUndoStep must run before a mutation so its
 * ring-buffer snapshot holds the prior design, and undo copies that snapshot back and calls
 * refreshDesign.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using QuikGraph;
using QuikGraph.Algorithms.MaximumFlow;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;



namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Returns the key color of the module covering grid cell index, or Transparent if none
        /// does. When the tile knows its owner, owner.tiles[0].X is a grid index (updateTile stores
        /// it there), so the color at that cell is returned directly. Otherwise every non-empty
        /// cell is treated as a module origin and its tile pixel offsets are projected onto the
        /// grid, and the first origin in scan order whose footprint hits index wins.
        /// </summary>
        Color findColorKeyOn(int index)
        {
            // first, test the module's ModTiles vector. if null, then look for the position;
            if (tiles[index] != null && tiles[index].owner != null)
                return design[tiles[index].owner.tiles[0].X];
            else
            {
                for (int i = 0; i < design.Length; i++)
                {
                    if (TILEBAG.isEmptyTileColor(ref design[i]))
                        continue;
                    else
                    {
                        Module m = TILEBAG.getModule(design[i]);
                        if (m != null)
                        {
                            for (int j = 0; j < m.tiles.Count(); j++)
                            {
                                // Pixel offsets become cell offsets here. For example, with
                                // tileWidth and tileHeight 16 and designWidth 10, a tile at (16,
                                // 32) lands on i + 1 + 2 * 10 = i + 21.
                                if (i + m.tiles[j].X / tileWidth + m.tiles[j].Y / tileHeight * designWidth == index)
                                {
                                    return design[i];
                                }
                            }
                        }
                    }
                }
                // deleteModuleOn passes this Transparent result to isEmptyTileColor and treats it
                // as "no module here".
                return Color.Transparent;
            }
        }

        /// <summary>
        /// Splits a linear index into column and row. For example, with designWidth 20, index 45
        /// gives x = 5 and y = 2.
        /// </summary>
        bool deleteModuleOn(int index)
        {
            int x = index % designWidth;
            int y = index / designWidth;
            return deleteModuleOn(x, y);
        }

        /// <summary>
        /// Returns true when the cursor hit something deletable or protected inside the grid. It
        /// returns false for off-grid cells, transparent cells and cells with no module key. Shield
        /// cells are cleared one cell at a time, without any module lookup.
        /// </summary>
        bool deleteModuleOn(int gridX, int gridY)
        {
            if (gridX < 0 || gridX >= designWidth)
                return false;
            if (gridY < 0 || gridY >= designHeight)
                return false;
            int index = gridX + gridY * designWidth;
            if (!isInBounds(index))
                return false;
            if (design[index] == Color.Transparent)
                return false;

            // This is raised as soon as the cell is known to be non-transparent, so it is also set
            // when the key lookup below finds no module.
            costCalcRequested = true;
            if (TILEBAG.isShieldTileColor(ref design[index]))
            {
                // The snapshot is taken before the channels are zeroed, so undo restores the
                // shield.
                saveUndoStep();
                // Zeroing all four channels makes the cell equal Transparent, so a second delete
                // on it returns false at the check above.
                design[index].R = 0;
                design[index].G = 0;
                design[index].B = 0;
                design[index].A = 0;
                updateTile(index); // no tile shifting here
                return true;
            }
            Color keyColor = findColorKeyOn(index);
            TILEBAG.getBaseRotationColor(keyColor);
            if (TILEBAG.isEmptyTileColor(ref keyColor))
                return false; // we missed, or targeted no module
            // A refused single-player delete returns true without saving an undo step or changing
            // anything.
            if (ScreenType == ShipDesignScreenType.SinglePlayer && !TILEBAG.canDeleteModule(keyColor))
                return true; // we targeted a module we were not permitted to delete, but the cursor has successfully selected something in bounds

            // The snapshot is saved after the permission check and before any tile is cleared.
            saveUndoStep();

            // Owner data on the tile gives the exact footprint. Without it, the module is found
            // again by scanning colors.
            if (tiles[index] != null && tiles[index].owner != null)
                removeModuleByTileData(index);
            else
                removeModuleByColorData(index);

            return true; // the module was destroyed
        }

        /// <summary>
        /// Clears every cell of the module owning tiles[index]. Each tile.X in owner.tiles is the
        /// grid index written by updateTile. foreach evaluates owner.tiles once, so the loop keeps
        /// going even after removeModuleOn nulls tiles[index].owner on the first pass.
        /// </summary>
        void removeModuleByTileData(int index)
        {
            if (tiles[index].owner == null)
                return;

            // we found a tile vector to work with;
            if (tiles[index].owner.type == ModuleType.reactor || tiles[index].owner.type == ModuleType.conduit || tiles[index].owner.type == ModuleType.capacitor)
                resetPower = true;

            foreach (ModTile tile in tiles[index].owner.tiles)
            {
                // Only the first call finds the owner still in modules and unregisters it. Later
                // cells just get their owner reference cleared.
                removeModuleOn(tile.X); // resets tile owner to null

                TILEBAG.setEmptyTileColor(ref design[tile.X]);

                // Matching nodes are collected first so metaData is not changed while it is being
                // enumerated.
                List<MetaNode> modMeta = new List<MetaNode>();
                foreach (MetaNode node in metaData)
                {
                    if (node.index == tile.X)
                        modMeta.Add(node);
                }
                foreach (MetaNode node in modMeta)
                {
                    metaData.Remove(node); // dereference
                }
                // The color is already empty here, so updateTile clears the tile and resets it to
                // ground.
                updateTile(tile.X); // update the changes we made manually
            }
        }

        /// <summary>
        /// Uses the same origin scan and pixel-to-cell projection as findColorKeyOn. On the first
        /// origin whose footprint covers index, it clears every footprint cell of that module:
        /// empty color, owner removed, meta nodes dropped, tile refreshed.
        /// </summary>
        void removeModuleByColorData(int index)
        {
            bool removedModule = false;
            for (int i = 0; i < design.Length; i++)
            {
                if (removedModule)
                    break;
                if (TILEBAG.isEmptyTileColor(ref design[i]))
                    continue;
                Module m = TILEBAG.getModule(design[i]);
                if (m != null)
                {
                    for (int j = 0; j < m.tiles.Count(); j++)
                    {
                        if (i + m.tiles[j].X / tileWidth + m.tiles[j].Y / tileHeight * designWidth == index)
                        {
                            for (int k = 0; k < m.tiles.Count(); k++)
                            {
                                int endLocation = i + m.tiles[k].X / tileWidth + m.tiles[k].Y / tileHeight * designWidth;

                                // The color is emptied before removeModuleOn and updateTile, so
                                // the refresh finds no module to rebuild at this cell.
                                TILEBAG.setEmptyTileColor(ref design[endLocation]);

                                removeModuleOn(endLocation); // frees up tiles[endLocation].owner

                                List<MetaNode> modMeta = new List<MetaNode>();
                                foreach (MetaNode node in metaData)
                                {
                                    if (node.index == endLocation)
                                        modMeta.Add(node);
                                }
                                foreach (MetaNode node in modMeta)
                                {
                                    metaData.Remove(node);
                                }

                                updateTile(endLocation); // updates the tiles we manually modified
                            }
                            // The flag stops the outer scan and the break leaves the footprint
                            // loop, so at most one module is removed.
                            removedModule = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the origin is off the grid or brushMod is null. A shield only needs
        /// its origin cell to have alpha 0. Any other module needs every tile to land on an in-grid
        /// cell with an empty color. Tiles marked preferOutside count toward reqMet when any of the
        /// four linear-index neighbours has alpha 0 or lies outside the array. For example, with
        /// externalReq 2 and three preferOutside tiles of which two border transparent cells,
        /// reqMet is 2 and placement passes.
        /// </summary>
        public bool testPlacement(Module brushMod, int gridX, int gridY)
        {
            bool canPlace = true;

            if (gridX >= designWidth || gridY >= designHeight || gridY < 0 || gridX < 0)
                canPlace = false;
            else
            {
                if (brushMod != null)
                {
                    // special case for shields
                    if (brushMod.type == ModuleType.shield)
                    {
                        // For shields only the origin cell is checked, not the brush's tile list.
                        int index = gridX + gridY * designWidth;
                        if (design[index].A != 0)
                            canPlace = false;
                    }
                    else
                    {
                        int reqMet = 0;
                        int x, y;
                        for (int i = 0; i < brushMod.tiles.Count(); i++)
                        {
                            bool inside = false;
                            // Tile offsets are in pixels and are divided by the tile size to get
                            // cell offsets from the origin.
                            x = gridX + brushMod.tiles[i].X / tileWidth;
                            y = gridY + brushMod.tiles[i].Y / tileHeight;
                            if (x < designWidth && y < designHeight && y >= 0 && x >= 0)
                            {
                                int index = x + y * designWidth;
                                if (!TILEBAG.isEmptyTileColor(ref design[index]))
                                    canPlace = false;
                                else if (brushMod.tiles[i].preferOutside)
                                {
                                    if (index + 1 < design.Length && design[index + 1].A == 0)
                                        inside = true;
                                    else if (index + 1 >= design.Length)
                                        inside = true;
                                    if (index - 1 >= 0 && design[index - 1].A == 0)
                                        inside = true;
                                    else if (index - 1 < 0)
                                        inside = true;
                                    if (index + designWidth < design.Length && design[index + designWidth].A == 0)
                                        inside = true;
                                    else if (index + designWidth >= design.Length)
                                        inside = true;
                                    if (index - designWidth >= 0 && design[index - designWidth].A == 0)
                                        inside = true;
                                    else if (index - designWidth < 0)
                                        inside = true;
                                }
                            }
                            else
                                canPlace = false;
                            // A tile that fails the emptiness check still runs through the loop,
                            // but canPlace is already false, so the count no longer matters.
                            if (inside)
                                reqMet++;
                        }
                        // reqMet is compared against externalReq once, after the loop, so the
                        // requirement applies to the module as a whole.
                        if (reqMet < brushMod.externalReq)
                            canPlace = false;
                    }
                }
                else
                    canPlace = false;
            }

            return canPlace;
        }

        /// <summary>
        /// Checks a single cell. Unlike testPlacement, a null brush returns true here. Shields need
        /// alpha 0 at the cell, and every other module needs an empty tile color there.
        /// </summary>
        public bool testTilePlacement(Module brushMod, int gridX, int gridY)
        {
            bool canPlace = true;

            if (gridX >= designWidth || gridY >= designHeight || gridY < 0 || gridX < 0)
                return false;
            if (brushMod == null)
                return canPlace;

            int index = gridX + gridY * designWidth;
            // special case for shields
            if (brushMod.type == ModuleType.shield)
            {
                if (design[index].A != 0)
                    return false;
            }
            else
            {
                if (TILEBAG.isEmptyTileColor(ref design[index]))
                    return true;
                return false;
            }

            return canPlace;
        }

        /// <summary>
        /// For a powered_mount, adds one TrackIndicator meta node per track offset at index + Y *
        /// designWidth + X, skipping positions outside the array. The rectangle is in pixels at 16
        /// per cell. For example, with designWidth 10, newpos 23 gives (48, 32, 16, 16). The cast
        /// to PoweredTurretMount relies on every powered_mount module being that class.
        /// </summary>
        void makeTurretTrackIndicators(Color color, int index)
        {
            Module m = TILEBAG.getModule(color);
            if (m.type != ModuleType.powered_mount)
                return;
            PoweredTurretMount pwt = m as PoweredTurretMount;
            for (int i = 0; i < pwt.track.Count(); i++)
            {
                int newpos = index + pwt.track[i].Y * designWidth + pwt.track[i].X;
                if (!isInBounds(newpos))
                    continue;
                TrackIndicator ti = new TrackIndicator(new Rectangle(newpos % designWidth * 16, newpos / designWidth * 16, 16, 16), index);
                metaData.Add(ti);
            }
        }

        /// <summary>
        /// Removes TrackIndicator nodes at index plus one row plus each track offset. Nodes of
        /// other types at the same index are left alone.
        /// </summary>
        void removeTracks(Module mod, int index)
        {
            if (mod.type != ModuleType.powered_mount)
                return;
            PoweredTurretMount pwt = mod as PoweredTurretMount;
            if (pwt.track == null || pwt.track.Length == 0)
                return;
            for (int i = 0; i < pwt.track.Count(); i++)
            {
                int newpos = index + designWidth + pwt.track[i].Y * designWidth + pwt.track[i].X;
                List<MetaNode> toRemove = new List<MetaNode>();
                foreach (MetaNode cull in metaData)
                {
                    if (cull.index == newpos && cull.type == MetaNodeType.TrackIndicator)
                        toRemove.Add(cull);
                }
                foreach (MetaNode nde in toRemove)
                {
                    metaData.Remove(nde);
                }
            }
        }
        /// <summary>
        /// Stores the design in a ring of undoSteps.Length snapshots. undoThisFrame limits this to
        /// one snapshot per frame, so several edits in one frame undo together. undoDepth stops
        /// growing at the ring length. Once undoIndex reaches the end it wraps to 0 and overwrites
        /// the oldest snapshot. For example, with length 3, the fourth save writes slot 0.
        /// </summary>
        void saveUndoStep()
        {
            if (undoThisFrame)
                return;

            undoThisFrame = true;

            if (undoDepth < undoSteps.Length)
                undoDepth++;

            // take note of the array we want to commit our changes to, since we will alter that later
            if (undoIndex >= undoSteps.Length)
                undoIndex = 0;
            // Slots are allocated once with numTiles entries and reused afterwards. The copy below
            // fills design.Length entries, so numTiles must be at least design.Length.
            if (undoSteps[undoIndex] == null)
                undoSteps[undoIndex] = new Color[numTiles];

            Color[] undoStep = undoSteps[undoIndex];

            // commit our chanes to the undo stack
            for (int i = 0; i < design.Length; i++)
            {
                undoStep[i] = design[i];
            }

            // the next undo step will utilize the next step in the list (circular list property)
            undoIndex++;
        }

        /// <summary>
        /// isAudioEnabled is false for the duration of undoInternal and set back afterwards. With
        /// generalDebugging on, exceptions from the undo propagate. Otherwise they are swallowed
        /// and a message goes to debug1. The sound plays in both cases.
        /// </summary>
        void undo()
        {
            isAudioEnabled = false;
            if (CONFIG.generalDebugging)
            {
                undoInternal();
            }
            else
                try
                {
                    undoInternal();
                }
                catch (Exception)
                {
                    SCREEN_MANAGER.debug1 = "Undo action not executed, it would result in a crash.";
                }
            isAudioEnabled = true;
            SCREEN_MANAGER.GameSounds[1].play();
        }

        /// <summary>
        /// saveUndoStep advances undoIndex after writing, so stepping back once lands on the newest
        /// snapshot. For example, with length 5 and undoIndex 0, the index wraps to 4. That
        /// snapshot is copied over design, and refreshDesign rebuilds the tiles and modules from
        /// the restored colors.
        /// </summary>
        void undoInternal()
        {
            if (undoDepth <= 0)
                return;

            undoDepth--; // can undo one less time
            undoIndex--; // the next undo step is the previous one
            if (undoIndex < 0) // if we are at the start, loop around to the end
                undoIndex = undoSteps.Length - 1;

            // get the color array to write back to design
            Color[] undoStep = undoSteps[undoIndex];

            // undo changes
            for (int i = 0; i < design.Length; i++)
            {
                design[i] = undoStep[i];
            }
            costCalcRequested = true;
            refreshDesign();
        }

        /// <summary>
        /// Gives every cell a fresh ground tile through setCleanTile.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void prepareCleanTiles()
        {
            for (int i = 0; i < design.Length; i++)
            {
                setCleanTile(i);
            }
        }

        /// <summary>
        /// Replaces tiles[i] with a new ModTile whose X is its own grid index, so owner.tiles
        /// lookups can map back to design cells. A cell with any nonzero RGB gets the ground art at
        /// (0, 32). A cell with zero RGB is marked not repairable, and alpha is ignored in this
        /// test.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void setCleanTile(int i)
        {
            tiles[i] = new ModTile();
            tiles[i].A = 255;

            // we now set the X property so that the owner can clear tiles from the design
            tiles[i].X = i;

            tiles[i].blocking = true;
            tiles[i].airBlocking = false;
            if (design[i].R != 0 || design[i].G != 0 || design[i].B != 0)
                tiles[i].artSource = new Rectangle(0, 32, 16, 16);
            else
                tiles[i].repairable = false;
        }

        /// <summary>
        /// The module is only unregistered while it is still in modules: it is removed from the
        /// inspection pane, reported through onModuleDeleted at this cell's x and y, disconnected,
        /// and dropped from modules and moduleTypeMap. Later cells of the same module skip this
        /// block. The owner reference is cleared every time.
        /// </summary>
        void removeModuleOn(int index)
        {
            Module owner = tiles[index].owner;
            if (modules.Contains(owner))
            {
                // removes the module from the module inspection pane
                removeModuleFromInspection(index);

                int x = index % designWidth;
                int y = index / designWidth;
                onModuleDeleted(owner, x, y);

                disconnectModule(owner, true);
                modules.Remove(owner);
                if (moduleTypeMap.ContainsKey(owner.GetType()))
                    moduleTypeMap[owner.GetType()].Remove(owner);
            }

            tiles[index].owner = null; // this tile is no longer owned by anybody
        }

        /// <summary>
        /// Maps a module's runtime type to its initial power tracker state. Reactor types are
        /// checked first and become creates_power. Powered types become no_power when they derive
        /// from PowerUser and unprocessed_mover otherwise. Everything else is no_use.
        /// </summary>
        PowerConnectTracker getPowertrackType(Module mod)
        {
            PowerConnectTracker type = PowerConnectTracker.no_use;
            Type typ = mod.GetType();
            if (typ == typeof(Reactor) || typ.IsSubclassOf(typeof(Reactor)))
                type = PowerConnectTracker.creates_power;
            else if (typ == typeof(Powered) || typ.IsSubclassOf(typeof(Powered)))
            {
                if (typ == typeof(PowerUser) || typ.IsSubclassOf(typeof(PowerUser)))
                    type = PowerConnectTracker.no_power;
                else
                    type = PowerConnectTracker.unprocessed_mover;
            }
            return type;
        }

        /// <summary>
        /// Checks only the linear index, not whether a column stays within its row.
        /// </summary>
        bool isInBounds(int tileIndex)
        {
            return tileIndex >= 0 && tileIndex < design.Length;
        }

        /// <summary>
        /// The module on grid cell (x, y), or null for a cell off the design's edge.
        /// </summary>
        Module moduleAt(int x, int y)
        {
            // Column x is checked explicitly, while row y is only checked through the linear
            // bound. For example, y = -1 gives a negative index and returns null.
            return x >= 0 && x < designWidth && isInBounds(x + (y * designWidth)) ? TILEBAG.getModule(design[x + (y * designWidth)]) : null;
        }

        /// <summary>
        /// True only when both tiles face each other: this tile opens in dir and the neighbour
        /// opens back. For example, connectRight at i needs connectLeft at i + 1. Neighbours are
        /// found by linear index, and directions not listed return false.
        /// </summary>
        bool hasConnectPartner(int i, ConnectDirection dir)
        {
            switch (dir)
            {
                case ConnectDirection.up:
                    {
                        int newLoc = i - designWidth;
                        return tiles[i].connectUp && isInBounds(newLoc) && tiles[newLoc].connectDown;
                    }
                case ConnectDirection.left:
                    {
                        int newLoc = i - 1;
                        return tiles[i].connectLeft && isInBounds(newLoc) && tiles[newLoc].connectRight;
                    }
                case ConnectDirection.right:
                    {
                        int newLoc = i + 1;
                        return tiles[i].connectRight && isInBounds(newLoc) && tiles[newLoc].connectLeft;
                    }
                case ConnectDirection.down:
                    {
                        int newLoc = i + designWidth;
                        return tiles[i].connectDown && isInBounds(newLoc) && tiles[newLoc].connectUp;
                    }
                default:
                    return false;
            }
        }
        /// <summary>
        /// True when any mutually connected neighbour is share_power or creates_power. A has_power
        /// neighbour does not count, so only reactors and sharing movers pass power on.
        /// </summary>
        bool isNearPower(int i)
        {
            if (hasConnectPartner(i, ConnectDirection.up))
            {
                int newLoc = i - designWidth;
                if (powerOverlay[newLoc] == PowerConnectTracker.share_power || powerOverlay[newLoc] == PowerConnectTracker.creates_power)
                    return true;
            }
            if (hasConnectPartner(i, ConnectDirection.left))
            {
                int newLoc = i - 1;
                if (powerOverlay[newLoc] == PowerConnectTracker.share_power || powerOverlay[newLoc] == PowerConnectTracker.creates_power)
                    return true;
            }
            if (hasConnectPartner(i, ConnectDirection.right))
            {
                int newLoc = i + 1;
                if (powerOverlay[newLoc] == PowerConnectTracker.share_power || powerOverlay[newLoc] == PowerConnectTracker.creates_power)
                    return true;
            }
            if (hasConnectPartner(i, ConnectDirection.down))
            {
                int newLoc = i + designWidth;
                if (powerOverlay[newLoc] == PowerConnectTracker.share_power || powerOverlay[newLoc] == PowerConnectTracker.creates_power)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When resetPower is set, this call only rewinds the overlay, and power is spread again on
        /// later calls. Otherwise a single forward scan runs. An unprocessed_mover next to power
        /// turns its whole owner footprint into share_power, and a no_power cell next to power
        /// turns its footprint into has_power. Power can spread along a chain within one pass. For
        /// example, with a reactor at 0 and connected movers at 1 and 2, cell 1 becomes share_power
        /// and then cell 2 sees it. Cells earlier in scan order than their source need another
        /// call.
        /// </summary>
        void updatePowerOverlay()
        {
            // if we removed power, recompute
            if (resetPower)
            {
                resetPowerOverlay();
                return;
            }

            // find newly added modules which are powered AND which do not create power on their own
            for (int i = 0; i < powerOverlay.Length; i++)
            {
                // Cells that are no_use, creates_power or already share_power or has_power fall
                // through without change.
                PowerConnectTracker pctHere = powerOverlay[i];
                if (pctHere != PowerConnectTracker.no_power)
                {
                    if (pctHere == PowerConnectTracker.unprocessed_mover)
                    {
                        // if we find a reactor, dye its whole space
                        if (isNearPower(i))
                        {
                            if (tiles[i].owner != null)
                            {
                                for (int j = 0; j < tiles[i].owner.tiles.Length; j++)
                                    powerOverlay[tiles[i].owner.tiles[j].X] = PowerConnectTracker.share_power;
                            }
                            else
                                powerOverlay[i] = PowerConnectTracker.share_power;
                        }
                    }
                }
                else // bottom loop is used in place of a second call; again, dye the space, not just the index
                {
                    if (isNearPower(i))
                    {
                        if (tiles[i].owner != null)
                        {
                            for (int j = 0; j < tiles[i].owner.tiles.Length; j++)
                                powerOverlay[tiles[i].owner.tiles[j].X] = PowerConnectTracker.has_power;
                        }
                        else
                            powerOverlay[i] = PowerConnectTracker.has_power;
                    }
                }
            }
        }
        /// <summary>
        /// Clears the flag and turns share_power back into unprocessed_mover and has_power back
        /// into no_power. creates_power and no_use cells keep their values, so later
        /// updatePowerOverlay calls regrow power from the reactors.
        /// </summary>
        void resetPowerOverlay()
        {
            resetPower = false;
            // reset the whole powerTrack matrix now; find reactors to track for sharing
            for (int i = 0; i < powerOverlay.Length; i++)
            {
                switch (powerOverlay[i])
                {
                    case PowerConnectTracker.share_power:
                        powerOverlay[i] = PowerConnectTracker.unprocessed_mover;
                        break;
                    case PowerConnectTracker.has_power:
                        powerOverlay[i] = PowerConnectTracker.no_power;
                        break;
                    default:
                        break;
                }
            }
        }

        // no multitile check USE WITH EXTREME CAUTION
        void updateTile(int index, bool shouldClearTile = true)
        {
            // When clearing, the old owner is unregistered first, so a module being replaced is
            // removed before its bonuses are reapplied. A cell with zero RGB is then reset to
            // ground. setTiles passes false because it has already cleared all registries.
            if (shouldClearTile)
            {
                // delete module on ship design index BEFORE finding a module to deposit (for bonuses etc)
                if (tiles[index] != null && tiles[index].owner != null)
                    removeModuleOn(index);

                // only draws ground where no ship design pixel is present
                if (design[index].R == 0 && design[index].G == 0 && design[index].B == 0)
                    setCleanTile(index);
            }

            // The color is looked up as a module template. Cells whose color maps to no module
            // only get the flag at the end.
            Module mod = TILEBAG.getModule(design[index]);
            if (mod != null)
            {

                // add the appopriate color to trick the powerOverlay algorithm with the determination of connectivity
                PowerConnectTracker pcs = getPowertrackType(mod);

                // assumes there's a perfect rectangle representation of the module (only a rectangle will allow the system we use in this function)
                // sadly this will cause some pain if I decided not to supply perfect rectangle representations in the future (i.e. modules long sticks with angles on the end
                // THIS CAN PROBABLY BE AVOIDED BY FIRST READING THE TILES CIRCUMSCRIBED BY THE BLUEPRINT'S EDGES AND ONLY LATER WHEN THE MODULE IS CERTAIN USING THEIR POSITIONS FOR SAVING SPACE (STRUCTURAL INTEGRITY MAY BE AN ISSUE IN THAT CASE)
                ModTile[] tilesSave = new ModTile[mod.tiles.Count()];
                for (int i = 0; i < mod.tiles.Count(); i++) // this needs to iterate a whole lot more than once if we have modules which don't fit in a 16 * n square (upright or horizontal); we could run in up to n times
                {
                    // Pixel offsets become cell offsets. For example, with designWidth 10, index 5
                    // and a tile at (32, 16), the tile lands at 2 + 10 + 5 = 17. The column test
                    // rejects tiles that would run past a row edge, and rejected tiles leave a
                    // null in tilesSave.
                    int tx = mod.tiles[i].X / 16;
                    int ty = mod.tiles[i].Y / 16 * designWidth;
                    int newLocation = tx + ty + index;
                    if (newLocation >= 0 && newLocation < design.Length && index % designWidth + tx < designWidth && index % designWidth + tx >= 0)
                    {
                        // we want to make sure we don't eat up the tile data for more than one module, since this should be unaccessible anyway and should just be redundant
                        if (tiles[newLocation] != null && tiles[newLocation].owner != null)
                        {
                            // Any other module still owning a footprint cell is unregistered, so
                            // the new module overwrites it.
                            removeModuleOn(newLocation); // has just been called, might not need to called again to clear a single tile index
                        }
                        tiles[newLocation].artSource = new Rectangle(mod.tiles[i].U, mod.tiles[i].V, 16, 16);
                        // Y keeps the tile's position in the template's list and X keeps the grid
                        // index. findColorKeyOn and removeModuleByTileData read X back from the
                        // owner's tiles.
                        tiles[newLocation].Y = i;
                        tiles[newLocation].X = newLocation;
                        tiles[newLocation].inside = mod.tiles[i].inside;
                        tiles[newLocation].blocking = mod.tiles[i].blocking;
                        tiles[newLocation].airBlocking = mod.tiles[i].airBlocking;
                        tiles[newLocation].connectUp = mod.tiles[i].connectUp;
                        tiles[newLocation].connectDown = mod.tiles[i].connectDown;
                        tiles[newLocation].connectLeft = mod.tiles[i].connectLeft;
                        tiles[newLocation].connectRight = mod.tiles[i].connectRight;
                        tiles[newLocation].repairable = mod.tiles[i].repairable;
                        tiles[newLocation].tileSheet = mod.tileSheet;
                        tiles[newLocation].rotation = mod.rotation;
                        tilesSave[i] = tiles[newLocation];
                        // no_power tiles go into the overlay only if they have a connect side.
                        // Every other tracker value, no_use included, is always written.
                        if (pcs == PowerConnectTracker.no_power) // must be no power and have any connect direction to be used in the powertracker
                        {
                            if (mod.tiles[i].connectUp || mod.tiles[i].connectDown || mod.tiles[i].connectLeft || mod.tiles[i].connectRight)
                            {
                                powerOverlay[newLocation] = pcs;
                            }
                        }
                        else
                        {
                            powerOverlay[newLocation] = pcs;
                        }

                    }
                }

                // createModule builds the concrete module over the saved tiles. When it returns
                // null, a generic Structure takes its place with the template's type, cost, tiles
                // and location, plus integrityAdded when the template is a structure.
                Module newMod = createModule(mod, ref tilesSave, index);

                if (newMod == null)
                {
                    Structure s = new Structure();
                    s.type = mod.type;
                    s.cost = mod.cost;
                    s.setTiles(ref tilesSave);
                    s.location = index;

                    if (mod.type == ModuleType.structure) // structure integrity bonus (for functional code)
                    {
                        Structure str = mod as Structure;
                        s.integrityAdded = str.integrityAdded;
                    }
                    newMod = s;
                }
                // The module is registered in modules and in moduleTypeMap under its runtime type,
                // and that type's set is created the first time it is needed.
                modules.Add(newMod);
                if (moduleTypeMap.ContainsKey(newMod.GetType()))
                    moduleTypeMap[newMod.GetType()].Add(newMod);
                else
                {
                    HashSet<Module> modSet = new HashSet<Module>();
                    modSet.Add(newMod);
                    moduleTypeMap.Add(newMod.GetType(), modSet);
                }

                // The module is connected and reported as placed only after it is registered, at
                // the origin index.
                connectModule(newMod, true);
                onModulePlaced(newMod, index);
            }

            // Set whether or not a module was built, so the design texture is redrawn after any
            // cell update.
            isDesignTextureUpToDate = false;
        }


        /// <summary>
        /// Rebuilds everything from the colors. It clears the module registries, cost and
        /// integrity, zeroes the art size of every tile, and adds the unibody talent integrity in
        /// single player. It then runs updateTile without clearing on each of numTiles cells. Every
        /// tiles entry must already exist, because the art loop touches each one.
        /// </summary>
        void setTiles()
        {
            modules.Clear();
            moduleTypeMap.Clear();
            connectedModules.Clear();
            statManager.CurrentCost = new Dictionary<InventoryItemType, float>();
            statManager.Integrity = 0;
            foreach (ModTile tile in tiles)
            {
                tile.artSource.Height = 0;
                tile.artSource.Width = 0;
            }
            if (ScreenType == ShipDesignScreenType.SinglePlayer && PLAYER.talents.unibody)
                statManager.addTalentedIntegrity();
            // Each origin color rebuilds its whole footprint, and a later origin whose footprint
            // overlaps an earlier one unregisters that earlier module.
            for (int i = 0; i < numTiles; i++)
            {
                updateTile(i, false);
            }
        }
    }
}
