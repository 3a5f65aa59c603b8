/*
 * Buckets objects by the grid cell that contains a point. Insert appends to the cell's list,
 * creating the list on first use, and Query returns that cell's list. Each cell is keyed by a
 * string of its floored origin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WaywardExtensions
{
	public class SpatialHash
	{
		public System.Collections.Hashtable idx = null;
		private int cellSize;

		public SpatialHash(int cellSize)
		{
			this.cellSize = cellSize;
			idx = new System.Collections.Hashtable();
		}

		public int Count
		{
			get { return idx.Count; }
		}

		public System.Collections.ICollection Cells
		{
			get { return idx.Keys; }
		}

		public void Insert(Vector2 v, Object obj)
		{
			string key = this.Key(v);
			System.Collections.ArrayList bin;
			if (idx.Contains(key))
			{
				bin = (System.Collections.ArrayList)idx[key];
			}
			else
			{
				bin = new System.Collections.ArrayList();
				idx.Add(key, bin);
			}
			bin.Add(obj);
		}

		/// <summary>
		/// Returns the stored list itself, so changes to it change the hash; a missing cell yields
		/// a fresh empty list that is not stored.
		/// </summary>
		public System.Collections.ArrayList Query(Vector2 v)
		{
			string key = this.Key(v);
			if (idx.Contains(key))
			{
				return (System.Collections.ArrayList)idx[key];
			}
			else
			{
				return new System.Collections.ArrayList();
			}
		}

		/// <summary>
		/// Example: with cellSize 32, v (-5, 40) floors to cells -1 and 1, giving the key "-32:32".
		/// </summary>
		private string Key(Vector2 v)
		{
			int newX = (int)Math.Floor((double)(v.X / cellSize)) * cellSize;
			int newY = (int)Math.Floor((double)(v.Y / cellSize)) * cellSize;
			return (newX).ToString() + ":" + (newY).ToString();
		}

		/// <summary>
		/// Returns the keys of nine points spaced half a cell around v; several keys can be equal
		/// when those points fall in the same cell.
		/// </summary>
		private System.Collections.ArrayList Keys(Vector2 v)
		{
			int spill = cellSize / 2;
			return new System.Collections.ArrayList()
			{
				this.Key(new Vector2(v.X - spill, v.Y - 0)),
				this.Key(new Vector2(v.X - 0, v.Y - 0)),
				this.Key(new Vector2(v.X + spill, v.Y - 0)),

				this.Key(new Vector2(v.X - spill, v.Y - spill)),
				this.Key(new Vector2(v.X - 0, v.Y - spill)),
				this.Key(new Vector2(v.X + spill, v.Y - spill)),

				this.Key(new Vector2(v.X - spill, v.Y + spill)),
				this.Key(new Vector2(v.X - 0, v.Y + spill)),
				this.Key(new Vector2(v.X + spill, v.Y + spill))
			};
		}
	}
}
