/*
 * Holds one sector's terrain placements grouped into categories. Category i pairs a texture source
 * name and an index within that source with the list of positions and rotations placed for it. A
 * sector may also carry named points of interest. Data arrives either from the sized constructor
 * followed by setCategory and addItem, or from the BinaryReader constructor, which reads the same
 * layout that writeData produces. getUniqueSources collects the distinct non-null source names and
 * is rerun after reading and after each setCategory.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WaywardExtensions
{
	public struct TerrainItemTeplate
	{
		public Vector2 position;
		public float rotation;

		public TerrainItemTeplate(float x, float y, float r)
		{
			position = new Vector2(x, y);
			rotation = r;
		}
	}

	public class SectorTerrainList
	{
		public Point grid;//denotes sector and world map offset

		public List<string> uniqueSources;//texture sources
		public string[] textureSources;//artsource names (ref "assets")
		public int[] textureIndex;//index of art source (grab rect)
		public List<TerrainItemTeplate>[] items;//list of locations per unique item type

		//points of interest, all optional.
		public Vector2[] interestPoints;
		public string[] interestValues;

		/// <summary>
		/// Leaves grid at (0, 0) and uniqueSources null; every category starts with an empty item
		/// list and a null source until setCategory fills it.
		/// </summary>
		public SectorTerrainList(int uniqueItemTypeCount)
		{
			textureSources = new string[uniqueItemTypeCount];
			textureIndex = new int[uniqueItemTypeCount];
			items = new List<TerrainItemTeplate>[uniqueItemTypeCount];
			for (int i = 0; i < uniqueItemTypeCount; i++)
			{
				items[i] = new List<TerrainItemTeplate>();
			}
		}

		/// <summary>
		/// Matches by exact float equality on X, Y and rotation, and removes at most the first
		/// match in each category; a spot stored twice in one category loses only one copy per
		/// call.
		/// </summary>
		public void removeItemAt(Vector2 spot, float rotation)
		{
			if (items != null)
			{
				for (int i = 0; i < items.Length; i++)
				{
					if (items[i] != null)
					{
						for (int j = 0; j < items[i].Count; j++)
						{
							if (items[i][j].position.X == spot.X && items[i][j].position.Y == spot.Y && items[i][j].rotation == rotation)
							{
								items[i].RemoveAt(j);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This method only adds names, so a name replaced through setCategory stays in the list.
		/// </summary>
		private void getUniqueSources()
		{
			if (uniqueSources == null)
			{
				uniqueSources = new List<string>();
			}

			//find all unique source files used in this data.
			foreach (string source in textureSources)
			{
				if ((source != null) && !uniqueSources.Contains(source))
				{
					uniqueSources.Add(source);
				}
			}
		}

		public void replacePointValues(string oldValue, string newValue)
		{
			if (interestValues == null)
			{
				return;
			}

			for (int i = 0; i < interestValues.Length; i++)
			{
				if (interestValues[i] == oldValue)
				{
					interestValues[i] = newValue;
				}
			}
		}

		/// <summary>
		/// The first call keeps the passed arrays themselves, not copies; later calls build new
		/// arrays with the old entries first. values must be at least as long as points. Example: 2
		/// existing entries plus 3 new ones give arrays of 5, with the new entries at indices 2 to
		/// 4.
		/// </summary>
		public void addPointsOInterest(Vector2[] points, string[] values)
		{
			if (interestPoints == null)
			{
				interestPoints = points;
				interestValues = values;
			}
			else
			{
				int total = interestPoints.Length + points.Length;
				Vector2[] pointsNew = new Vector2[total];
				string[] valuesNew = new string[total];
				for (int i = 0; i < interestPoints.Length; i++)
				{
					pointsNew[i] = interestPoints[i];
					valuesNew[i] = interestValues[i];
				}
				int j = 0;
				for (int i = interestPoints.Length; i < total; i++)
				{
					pointsNew[i] = points[j];
					valuesNew[i] = values[j];
					j++;
				}
				interestPoints = pointsNew;
				interestValues = valuesNew;
			}
		}

		/// <summary>
		/// Reads in this order: grid X and Y, the category count, that many strings, that many
		/// ints, then for each category an item count followed by X, Y and rotation floats, then a
		/// point-of-interest count with X, Y and a string for each point.
		/// </summary>
		public SectorTerrainList(System.IO.BinaryReader r)
		{
			//set up ranges and counts
			grid = new Point(r.ReadInt32(), r.ReadInt32());

			int count = r.ReadInt32();
			textureSources = new string[count];
			textureIndex = new int[count];
			items = new List<TerrainItemTeplate>[count];
			for (int i = 0; i < count; i++)
			{
				items[i] = new List<TerrainItemTeplate>();
			}

			//read texture names, batch indecies and item locations
			//(this is done in the same order that files are written)
			for (int i = 0; i < count; i++)
			{
				textureSources[i] = r.ReadString();
			}
			for (int i = 0; i < count; i++)
			{
				textureIndex[i] = r.ReadInt32();
			}
			for (int i = 0; i < count; i++)
			{
				int length = r.ReadInt32();
				for (int j = 0; j < length; j++)
				{
					TerrainItemTeplate item = new TerrainItemTeplate();
					item.position = new Vector2(r.ReadSingle(), r.ReadSingle());
					item.rotation = r.ReadSingle();
					items[i].Add(item);
				}
			}

			// Any exception in the point-of-interest block is swallowed, so a stream that ends
			// after the items still loads; a failure partway leaves the arrays partly filled.
			try
			{
				int poi = r.ReadInt32();
				if (poi > 0)
				{
					interestPoints = new Vector2[poi];
					interestValues = new string[poi];
					for (int j = 0; j < poi; j++)
					{
						interestPoints[j] = new Vector2(r.ReadSingle(), r.ReadSingle());
						interestValues[j] = r.ReadString();
					}
				}
			}
			catch { }

			getUniqueSources();
		}

		public void writeData(System.IO.BinaryWriter w)
		{
			//write ranges and texture counts
			w.Write(grid.X);
			w.Write(grid.Y);

			w.Write(textureSources.Length);
			for (int i = 0; i < textureSources.Length; i++)
			{
				w.Write(textureSources[i]);
			}
			for (int i = 0; i < textureSources.Length; i++)
			{
				w.Write(textureIndex[i]);
			}

			for (int i = 0; i < textureSources.Length; i++)
			{
				w.Write(items[i].Count);
				foreach (TerrainItemTeplate item in items[i])
				{
					w.Write(item.position.X);
					w.Write(item.position.Y);
					w.Write(item.rotation);
				}
			}

			// A null interestPoints is written as a count of 0, which the reader turns back into
			// null arrays.
			if (interestPoints != null)
			{
				w.Write(interestPoints.Length);
				for (int i = 0; i < interestPoints.Length; i++)
				{
					w.Write(interestPoints[i].X);
					w.Write(interestPoints[i].Y);
					w.Write(interestValues[i]);
				}
			}
			else
			{
				w.Write(0);
			}
		}

		/// <summary>
		/// Adds the item to every category that matches both name and index, so duplicate
		/// categories each receive a copy; if none match, nothing is added.
		/// </summary>
		public void addItemBySourceIndex(TerrainItemTeplate item, string sourceBatch, int batchIndex)
		{
			for (int i = 0; i < textureSources.Length; i++)
			{
				if (textureSources[i] == sourceBatch && textureIndex[i] == batchIndex)
				{
					items[i].Add(item);
				}
			}
		}

		/// <summary>
		/// Returns the first matching category, or -1 when none matches.
		/// </summary>
		public int getCategory(string sourceBatch, int batchIndex)
		{
			for (int i = 0; i < textureSources.Length; i++)
			{
				if (textureSources[i] == sourceBatch && textureIndex[i] == batchIndex)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// category must lie within the array sizes set at construction; these arrays never grow.
		/// </summary>
		public void setCategory(int category, string artSourceName, int itemIndex)
		{
			textureSources[category] = artSourceName;
			textureIndex[category] = itemIndex;
			getUniqueSources();
		}

		public void addItem(int category, TerrainItemTeplate item)
		{
			items[category].Add(item);
		}
	}
}
