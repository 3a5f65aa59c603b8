/*
 * Crystal gene that holds a square grid of further genes, which may themselves be branches, so a
 * crystal forms a tree. The grid is filled and emptied through placeInSlot, lookSlot and takeSlot,
 * and value sums the resource totals of every child gene when the branch is active. Serialization
 * writes a header, the grid size, and then a presence flag plus an item for each cell through
 * ITEMBAG. The BinaryReader constructor reads the same layout back and skips the placeholder
 * values. makeCopy duplicates the tree by calling makeCopy on each child.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CrystalBranch : CrystalGene
    {
        /// <summary>
        /// Indexed as tiles[x][y]; every row is size long, and the loops that use tiles.Length for
        /// both dimensions rely on that square shape.
        /// </summary>
        public CrystalGene[][] tiles;
        public CrystalBranch(int size)
        {
            iconArtSource = new Rectangle(768, 192, 64, 64);
            cost = 64;
            type = InventoryItemType.crystal_branch;
            crystalType = CrystalType.branch;
            tiles = new CrystalGene[size][];
            for (int i = 0; i < tiles.Length; i++)
            {
                tiles[i] = new CrystalGene[size];
            }
        }
        public CrystalBranch(BinaryReader r)
        {
            iconArtSource = new Rectangle(768, 192, 64, 64);
            cost = 64;
            type = InventoryItemType.crystal_branch;
            crystalType = CrystalType.branch;
            built = r.ReadInt32();
            active = r.ReadBoolean();
            // A bool and an int, which writeData always writes as false and 0, are read and
            // discarded to keep the reader aligned.
            r.ReadBoolean();
            r.ReadInt32();
            int size = r.ReadInt32();
            tiles = new CrystalGene[size][];
            for(int i = 0; i < size; i++)
            {
                tiles[i] = new CrystalGene[size];
                for(int a = 0; a < size; a++)
                {
                    bool filled = r.ReadBoolean();
                    if (filled)
                    {
                        // A cell whose item is not a CrystalGene ends up null, since the cast uses
                        // as.
                        tiles[i][a] = ITEMBAG.readItem(r) as CrystalGene;
                    }
                }
            }
            // This trailing bool matches the final false in writeData and is also discarded.
            r.ReadBoolean();
        }
        public override void writeData(BinaryWriter w)
        {
            w.Write(built);
            w.Write(active);
            w.Write(false);
            w.Write(0);
            w.Write(tiles.Length);
            for(int i = 0; i < tiles.Length; i++)
            {
                for(int a = 0; a < tiles.Length; a++)
                {
                    // Cells get a presence flag row by row, so the reader knows whether an item
                    // follows.
                    w.Write(tiles[i][a] != null);
                    if (tiles[i][a] != null)
                    {
                        ITEMBAG.writeItem(tiles[i][a], w);
                    }
                }
            }
            w.Write(false);
        }
        protected override ToolTip getTip()
        {
            // The tooltip is built on first request and cached in _toolTip for later calls.
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.botLeftText = "Crystal Gene";
                _toolTip.tip = "Branch";
                _toolTip.description = "Causes the crystal to branch in a new direction and start growing from a new set of genes.";
            }
            return _toolTip;
        }
        public override Dictionary<InventoryItemType, int> value()
        {
            // An inactive branch returns null rather than an empty dictionary, and the merge below
            // treats a null child value as contributing nothing.
            if (!active)
                return null;
            Dictionary<InventoryItemType, int> ret = new Dictionary<InventoryItemType, int>();
            for (int i = 0; i < tiles.Length; i++)
            {
                for (int a = 0; a < tiles.Length; a++)
                {
                    if (tiles[i][a] != null)
                    {
                        Dictionary<InventoryItemType, int> val = tiles[i][a].value();
                        if (val != null)
                        {
                            // Values merge per type by addition, so children {A:2} and {A:3, B:1}
                            // give {A:5, B:1}; nested branches recurse through their own value.
                            foreach (InventoryItemType k in val.Keys)
                            {
                                int next = val[k];
                                int final = 0;
                                if (ret.ContainsKey(k))
                                    final = ret[k];
                                final += next;
                                ret[k] = final;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        public override CrystalGene makeCopy()
        {
            // Only the grid is rebuilt on the copy; each non-null child is duplicated through its
            // own makeCopy, so no gene object is shared with the source.
            CrystalBranch ret = new CrystalBranch(tiles.Length);
            ret.tiles = new CrystalGene[tiles.Length][];
            for(int i = 0; i < tiles.Length; i++)
            {
                ret.tiles[i] = new CrystalGene[tiles[i].Length];
                for (int a = 0; a < tiles.Length; a++)
                {
                    if (tiles[i][a] != null)
                        ret.tiles[i][a] = tiles[i][a].makeCopy();
                }
            }
            return ret;
        }
        public int count()
        {
            int count = 0;
            for(int i = 0; i < tiles.Length; i++)
            {
                for(int a = 0; a < tiles.Length; a++)
                {
                    if (tiles[i][a] != null)
                        count++;
                }
            }
            return count;
        }
        public CrystalGene lookSlot(Point spot)
        {
            // X indexes the row and Y the cell within it; a point out of range gives null instead
            // of throwing.
            if (spot.X >= 0 && spot.X < tiles.Length && spot.Y >= 0 && spot.Y < tiles[spot.X].Length)
            {
                if (tiles[spot.X][spot.Y] != null)
                    return tiles[spot.X][spot.Y];
            }
            return null;
        }
        /// <summary>
        /// Removes and returns the gene at spot, or returns null when the point is outside the grid
        /// or the cell is empty.
        /// </summary>
        public CrystalGene takeSlot(Point spot)
        {
            if (spot.X >= 0 && spot.X < tiles.Length && spot.Y >= 0 && spot.Y < tiles[spot.X].Length)
            {
                if (tiles[spot.X][spot.Y] != null)
                {
                    CrystalGene ret = tiles[spot.X][spot.Y];
                    tiles[spot.X][spot.Y] = null;
                    return ret;
                }
            }
            return null;
        }
        public bool placeInSlot(InventoryItem item, Point spot)
        {
            // The exact type checks admit only CrystalBranch and CrystalGene themselves, not other
            // subclasses.
            if (item.GetType() == typeof(CrystalBranch) || item.GetType() == typeof(CrystalGene))
            {
                if (spot.X >= 0 && spot.X < tiles.Length && spot.Y >= 0 && spot.Y < tiles[spot.X].Length)
                {
                    // An occupied cell is never overwritten; the caller gets false and keeps the
                    // item.
                    if (tiles[spot.X][spot.Y] == null)
                    {
                        tiles[spot.X][spot.Y] = item as CrystalGene;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
