/*
 * Holds a selected group of design cells as colours keyed by index offset from the selection's
 * top-left cell, so the group can be stamped at any pivot index in the ship design.
 * CacheFromDesign fills the brush from a design, Mirror builds a mirrored brush, and RecalcExtents
 * recomputes the bounding box from the stored offsets. Lookups take a pivot and a current index
 * and read the entry at their difference. UpdatePlaceability records, for each module cell,
 * whether the design accepts it at a given grid position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class ModuleBrush
	{
		/// <summary>
		/// Maps an offset from the brush origin to a design colour; a colour that TILEBAG maps to a
		/// module marks that module's cell, and other colours are filler such as grey.
		/// </summary>
		public Dictionary<int, Color> ColorCache;
		/// <summary>
		/// Per-offset result of the last UpdatePlaceability; only module cells get entries.
		/// </summary>
		public Dictionary<int, bool> PlacementCache;

		public int DesignStartIndex;
		public int DesignWidth;

		/// <summary>
		/// Bounding box of the cells, in design coordinates after CacheFromDesign and in offset
		/// coordinates after RecalcExtents. Width and Height count cells inclusively, so MinX 3 and
		/// MaxX 5 give Width 3.
		/// </summary>
		public int MinX;
		public int MaxX;
		public int MinY;
		public int MaxY;

		public int Width;
		public int Height;

		public bool CanBePlacedEntirely;

		public ModuleBrush(int designWidth)
		{
			this.ColorCache = new Dictionary<int, Color>();
			this.PlacementCache = new Dictionary<int, bool>();
			this.DesignWidth = designWidth;

			this.CanBePlacedEntirely = true;
		}

		/// <summary>
		/// Copies each dictionary entry by entry into a new one, so later edits to the copy's
		/// caches do not reach the original; a null cache stays null.
		/// </summary>
		public ModuleBrush(ModuleBrush other)
		{
			if (other.ColorCache != null)
			{
				this.ColorCache = new Dictionary<int, Color>();
				foreach (int i in other.ColorCache.Keys)
				{
					this.ColorCache.Add(i, other.ColorCache[i]);
				}
			}
			else
				this.ColorCache = null;

			if (other.PlacementCache != null)
			{
				this.PlacementCache = new Dictionary<int, bool>();
				foreach (int i in other.PlacementCache.Keys)
				{
					this.PlacementCache.Add(i, other.PlacementCache[i]);
				}
			}
			else
				this.PlacementCache = null;

			this.DesignStartIndex = other.DesignStartIndex;
			this.DesignWidth = other.DesignWidth;
			
			this.MinX = other.MinX;
			this.MaxX = other.MaxX;
			this.MinY = other.MinY;
			this.MaxY = other.MaxY;

			this.Width = other.Width;
			this.Height = other.Height;

			this.CanBePlacedEntirely = other.CanBePlacedEntirely;
		}

		/// <summary>
		/// Leaves CanBePlacedEntirely unchanged; only UpdatePlaceability sets it.
		/// </summary>
		public void Reset()
		{
			this.ColorCache.Clear();
			this.PlacementCache.Clear();
			this.DesignWidth = 0;
			this.DesignStartIndex = 0;

			this.MinX = 0;
			this.MaxX = 0;
			this.MinY = 0;
			this.MaxY = 0;

			this.Width = 0;
			this.Height = 0;
		}

		/// <summary>
		/// The brush entry is found at currentIndex minus pivotIndex; cells outside the brush read
		/// as transparent.
		/// </summary>
		public Color GetColorForIndex(int pivotIndex, int currentIndex)
		{
			if (this.ColorCache.ContainsKey(currentIndex - pivotIndex))
			{
				return this.ColorCache[currentIndex - pivotIndex];
			}

			return Color.Transparent;
		}

		public Module GetModuleForIndex(int pivotIndex, int currentIndex)
		{
			if (this.ColorCache.ContainsKey(currentIndex - pivotIndex))
			{
				return TILEBAG.getModule(this.ColorCache[currentIndex - pivotIndex]);
			}

			return null;
		}

		/// <summary>
		/// Offsets with no recorded test count as placeable.
		/// </summary>
		public bool GetPlaceabilityForIndex(int pivotIndex, int currentIndex)
		{
			if (this.PlacementCache.ContainsKey(currentIndex - pivotIndex))
				return this.PlacementCache[currentIndex - pivotIndex];
			
			return true;
		}

		/// <summary>
		/// A null screen returns before Reset and keeps the old contents; an empty selection leaves
		/// an empty brush with only DesignWidth set.
		/// </summary>
		internal void CacheFromDesign(ShipDesignRev4 screen, ref HashSet<int> indices)
		{
			if(screen == null)
				return;

			Reset();
			
			this.DesignWidth = screen.designWidth;

			if (indices.Count == 0)
				return;

			int xx; int yy;

			TILE_HELPERS.getTileXY(indices.First(), screen.designWidth, out xx, out yy);
			MinX = xx; MaxX = xx;
			MinY = yy; MaxY = yy;

			foreach (var i in indices)
			{
				TILE_HELPERS.getTileXY(i, screen.designWidth, out xx, out yy);
				MinX = Math.Min(xx, MinX);
				MaxX = Math.Max(xx, MaxX);
				MinY = Math.Min(yy, MinY);
				MaxY = Math.Max(yy, MaxY);
			}

			Width = (MaxX - MinX) + 1;
			Height = (MaxY - MinY) + 1;

			//Find the offset for the design that will make the Origin of the Module 0 0
			int originOffset = 0;
			// Subtracting the top-left cell's index turns each design index into an offset from
			// the brush origin; the indices are distinct in the set, so Add never meets a
			// duplicate offset.
			TILE_HELPERS.getTileIndex(MinX, MinY, screen.designWidth, out originOffset);

			foreach (var i in indices)
			{
				this.ColorCache.Add(i - originOffset, screen.design[i]);
			}
		}

		internal void RecalcExtents()
		{
			var indices = new HashSet<int>();
			foreach (var i in this.ColorCache.Keys)
				indices.Add(i);

			if(indices.Count <= 0)
				return;

			int xx; int yy;

			TILE_HELPERS.getTileXY(indices.First(), this.DesignWidth, out xx, out yy);
			MinX = xx; MaxX = xx;
			MinY = yy; MaxY = yy;

			foreach (var i in indices)
			{
				TILE_HELPERS.getTileXY(i, this.DesignWidth, out xx, out yy);
				MinX = Math.Min(xx, MinX);
				MaxX = Math.Max(xx, MaxX);
				MinY = Math.Min(yy, MinY);
				MaxY = Math.Max(yy, MaxY);
			}

			Width = (MaxX - MinX) + 1;
			Height = (MaxY - MinY) + 1;
		}

		/// <summary>
		/// Each module cell is replaced by its mirror colour, placed on the same row at the column
		/// findAltPlaceX returns minus Width. The new module's other tiles are filled with grey, an
		/// existing entry is kept so the first write to a cell wins, and non-module entries are
		/// skipped.
		/// </summary>
		internal ModuleBrush Mirror(ShipDesignRev4 screen)
		{
			if (screen == null)
				return null;

			var mirrBrush = new ModuleBrush(this.DesignWidth);

			int x = 0;
			int y = 0;
			int index = 0;

			foreach (var c in ColorCache.Keys)
			{
				TILE_HELPERS.getTileXY(c, this.DesignWidth, out x, out y);

				var module = TILEBAG.getModule(ColorCache[c]);
				if (module != null)
				{
					var newCol = screen.getMirrorRotation(ColorCache[c]);
					var newModule = TILEBAG.getModule(newCol);
					if (newModule != null)
					{
						var newX = screen.findAltPlaceX(module, newModule, x, y, Width);

						// x now holds the mirrored anchor column, which the tile loop below
						// offsets from.
						x = newX - Width;

						TILE_HELPERS.getTileIndex(newX - Width, y, this.DesignWidth, out index);
						
						if (!mirrBrush.ColorCache.ContainsKey(index))
						{
							mirrBrush.ColorCache.Add(index, newCol);
						}

						foreach (var tile in newModule.tiles)
						{
							//tile offsets are in pixels, so divide by tile size to get grid cells
							var xx = x + (tile.X / screen.tileWidth);
							var yy = y + (tile.Y / screen.tileHeight);
							
							TILE_HELPERS.getTileIndex(xx, yy, this.DesignWidth, out index);
							
							if (!mirrBrush.ColorCache.ContainsKey(index))
								mirrBrush.ColorCache.Add(index, TILEBAG.getGreyTileColor());
						}
					}
				}
			}

			// The mirrored offsets no longer match the copied extents, so the box is recomputed
			// from them.
			mirrBrush.RecalcExtents();

			return mirrBrush;
		}

		/// <summary>
		/// Offsets are decoded with the screen's designWidth and shifted by gridX and gridY before
		/// testing; one failing module makes CanBePlacedEntirely false. A null screen leaves
		/// PlacementCache untouched and sets the flag to true.
		/// </summary>
		internal void UpdatePlaceability(ShipDesignRev4 screen, int gridX, int gridY)
		{
			bool cpe = true;

			if (screen != null)
			{
				PlacementCache.Clear();

				int x = 0;
				int y = 0;

				foreach (var c in ColorCache.Keys)
				{
					var module = TILEBAG.getModule(ColorCache[c]);
					if (module != null)
					{
						TILE_HELPERS.getTileXY(c, screen.designWidth, out x, out y);

						var can = screen.testPlacement(module, x + gridX, y + gridY);

						if (!can)
							cpe = false;

						PlacementCache.Add(c, can);
					}
				}
			}

			this.CanBePlacedEntirely = cpe;
		}

		/// <summary>
		/// The max values are one past the last cell: pivotX 4 with Width 3 gives minX 4 and maxX
		/// 7, which covers columns 4 to 6.
		/// </summary>
		internal void GetDesignSpaceExtents(int pivotX, int pivotY, out int minX, out int maxX, out int minY, out int maxY)
		{
			var px = pivotX;
			var py = pivotY;

			minX = px;
			maxX = px + Width;
			minY = py;
			maxY = py + Height;
		}

		/// <summary>
		/// Returns the first module colour in the dictionary's enumeration order, or transparent
		/// when the brush holds no module.
		/// </summary>
		internal Microsoft.Xna.Framework.Color GetFirstValidColor()
		{
			foreach (var entry in ColorCache)
			{
				if (TILEBAG.getModule(entry.Value) != null)
				{
					return entry.Value;
				}
			}

			return Color.Transparent;
		}
	}
}
