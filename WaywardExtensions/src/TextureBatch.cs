/*
 * Loads and reference-counts the textures of an art batch: named diffuse, specular, bump and
 * emissive textures, plus collision maps built from alpha. load counts one user and builds
 * everything only the first time. release drops one user and clears the arrays when the count
 * reaches zero, so calls must be paired. onFirstLoad supplies the TextureFinder and resets the
 * count; without a finder, only collision maps are built, read directly from PNG files under the
 * Content folder.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Media.Imaging;

namespace WaywardExtensions
{
	public class TextureBatch
	{
		private TextureFinder content;

		public string[] diffNames;
		public string[] specNames;
		public string[] bumpNames;
		public string[] emitNames;
		public string[] collideNames;

		public Texture2D[] assetDifs;
		public Texture2D[] assetSpecs;
		public Texture2D[] assetBumps;
		public Texture2D[] assetEmits;

		int users = 0;
		bool loaded;

		public bool[][] assetCollides;
		public float[] assetRadius;
		public Point[] assetSizes;//for items that have a collide map

		public bool[] assetDiggable;
		public TerrainChunk[][] assetChunks;

		/// <summary>
		/// Reads four bytes per pixel and treats the buffer order as B, G, R, A, so byte 2 becomes
		/// red and byte 0 becomes blue, whatever the local names say. The row stride comes from the
		/// image's bits per pixel.
		/// </summary>
		public static Color[] pngRead(string path, out int width, out int height)
		{
			// Open png as a stream so it can be converted with xna's constructor

			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				// Create a original image from the png stream
				BitmapSource src = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];

				int w = src.PixelWidth;
				width = w;
				int h = src.PixelHeight;
				height = h;
				int size = w * h;
				int pPerRow = w * (src.Format.BitsPerPixel / 8);
				byte[] imgdata = new byte[h * pPerRow];

				// Copy image data to a byte array
				src.CopyPixels(imgdata, pPerRow, 0);
				Color[] pData = new Color[size];

				//need to convert bit endianess first.
				for (int i = 0; i < size; i++)
				{
					// For each 4 bytes create a color by the order RGBA
					byte pR = imgdata[i*4];
					byte pG = imgdata[i*4+1];
					byte pB = imgdata[i*4+2];
					byte pA = imgdata[i*4+3];

					// Add the color to array of colors
					pData[i] = new Color(pB,pG,pR,pA);
				}
				stream.Close();
				return pData;
			}
		}

		/// <summary>
		/// Resets the user count to 0 regardless of any earlier loads.
		/// </summary>
		public void onFirstLoad(TextureFinder finder)
		{
			content = finder;
			users = 0;
		}

		/// <summary>
		/// The count rises on every call, even when already loaded, so each load needs one matching
		/// release.
		/// </summary>
		public void load()
		{
			users++;
			if (!loaded)
			{
				if (content != null)
				{
					if (diffNames != null)
					{
						assetDifs = new Texture2D[diffNames.Length];
						for (int i = 0; i < diffNames.Length; i++)
						{
							assetDifs[i] = content.findTexture(diffNames[i]);
						}
					}
					if (specNames != null)
					{
						assetSpecs = new Texture2D[specNames.Length];
						for (int i = 0; i < specNames.Length; i++)
						{
							assetSpecs[i] = content.findTexture(specNames[i]);
						}
					}
					if (bumpNames != null)
					{
						assetBumps = new Texture2D[bumpNames.Length];
						for (int i = 0; i < bumpNames.Length; i++)
						{
							assetBumps[i] = content.findTexture(bumpNames[i]);
						}
					}
					if (emitNames != null)
					{
						assetEmits = new Texture2D[emitNames.Length];
						for (int i = 0; i < emitNames.Length; i++)
						{
							assetEmits[i] = content.findTexture(emitNames[i]);
						}
					}
				}
				if (collideNames != null)
				{
					assetCollides = new bool[collideNames.Length][];
					assetRadius = new float[collideNames.Length];
					assetSizes = new Point[collideNames.Length];
					assetChunks = new TerrainChunk[collideNames.Length][];
					for (int n = 0; n < collideNames.Length; n++)
					{
						int height;
						int width;
						Color[] data;
						bool[] map;
						if (content != null)
						{
							Texture2D temp = content.findTexture(collideNames[n]);
							height = temp.Height;
							width = temp.Width;
							data = new Color[height * width];
							temp.GetData<Color>(data);
							map = new bool[height * width];
						}
						else//if this is being called from the editor
						{
							data = pngRead(Path.Combine(Directory.GetCurrentDirectory(), "Content", collideNames[n] + ".png"), out width, out height);
							map = new bool[height * width];
						}
						Point texSize = new Point(width, height);
						// A pixel counts as solid when its alpha is above zero.
						for (int i = 0; i < data.Length; i++)
						{
							if (data[i].A > 0)
							{
								map[i] = true;
							}
						}

						//find the maximum radius to speed up circle collides for point containment.
						Vector2 mid = new Vector2(width / 2, height / 2);
						// mid uses integer halves, so a 33-wide map centres at 16. rad ends as the
						// distance from there to the farthest solid pixel, or 0 when no pixel is
						// solid.
						float rad = 0;
						for (int y = 0; y < height; y++)
						{
							for (int x = 0; x < width; x++)
							{
								int index = x + y * width;
								if (map[index])
								{
									float check = Vector2.Distance(new Vector2(x, y), mid);
									if (check > rad)
									{
										rad = check;
									}
								}
							}
						}


						List<TerrainChunk> chunks = new List<TerrainChunk>();

						// first device the map into 32x32 chunks (grid sizes are greater than 32)
						int chunksAcross = width / 32;
						int chunksVert = height / 32;
						TerrainChunk newItem = new TerrainChunk();
						for (int y = 0; y < chunksVert; y++)
						{
							for (int x = 0; x < chunksAcross; x++)
							{
								newItem.startIndex = y * 32 * width + x * 32;
								newItem.bBox = new Rectangle(x * 32, y * 32, 32, 0);
								// A block is kept as soon as one solid pixel is found. Height 32
								// marks the hit, the chunk is added with bounds (x*32, y*32, 32,
								// 32), and the height goes back to 0 before the next block. Blocks
								// with no solid pixel are skipped.
								for (int yy = 0; yy < 32; yy++)
								{
									for (int xx = 0; xx < 32; xx++)
									{
										int index = y * 32 * width + x * 32 + yy * width + xx;
										if (map[index])
										{
											newItem.bBox.Height = 32;
											break;
										}
									}
									if (newItem.bBox.Height == 32)
									{
										chunks.Add(newItem);
										newItem.bBox.Height = 0;
										break;
									}
								}
							}
						}
						assetCollides[n] = map;
						assetRadius[n] = rad;
						assetChunks[n] = chunks.ToArray();
						assetSizes[n] = texSize;
					}
				}
				loaded = true;
			}
		}

		/// <summary>
		/// Clears the loaded arrays and asks the finder to unload, so the next load rebuilds
		/// everything.
		/// </summary>
		private void unload()
		{
			loaded = false;
			assetCollides = null;
			assetRadius = null;
			assetChunks = null;
			assetDifs = null;
			assetSpecs = null;
			assetBumps = null;
			assetEmits = null;
			if (content != null)
			{
				content.Unload();
			}
		}

		/// <summary>
		/// Only the release that brings the count to exactly zero triggers the unload.
		/// </summary>
		public void release()
		{
			users--;
			if (users == 0)
			{
				unload();
			}
		}
	}
}
