/*
 * Builds, once per name, a list of obstacle points outlining a solid shape, from either a raw
 * boolean mask or a texture's alpha, and stores it in SpaceTerrain.ObstaclesData. Both
 * constructors run Generate at once. The shape is sampled on a 32-pixel grid. A solid sample
 * becomes a point, stored relative to the shape's centre, when any in-range sample 32 pixels away
 * in the eight directions is empty. When the texture is missing or disposed, Generate stores
 * nothing and MakeNew keeps the request in SpaceTerrain.ObstacleDataGenerationRequests under its
 * name; a later Generate that succeeds removes that entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoOpSpRpG.Structs;

namespace CoOpSpRpG
{
    public class ObstacleDataGenerationRequest
    {
        private string Name;
        /// <summary>
        /// Source art for the alpha path; null when built from a raw mask, and read only while it
        /// is not disposed.
        /// </summary>
        private Texture2D Tex;
        /// <summary>
        /// Row-major mask, one entry per pixel at index x + y*Width; a non-null value selects the
        /// mask path in Generate.
        /// </summary>
        private bool[] CollisionData;
        /// <summary>
        /// Width and Height are set only by the mask constructor; the texture path uses Tex's own
        /// size instead.
        /// </summary>
        private int Width;
        private int Height;
        public ObstacleDataGenerationRequest(string name, Texture2D tex)
        {
            Name = name;
            Tex = tex;
            // Leaving the mask null makes Generate take the texture path.
            CollisionData = null;
            Generate();
        }
        /// <summary>
        /// Generate runs before this constructor returns, so the mask is sampled at once and must
        /// hold width*height entries.
        /// </summary>
        public ObstacleDataGenerationRequest(string name, bool[] collData, int width, int height)
        {
            Name = name;
            Tex = null;
            CollisionData = collData;
            Width = width;
            Height = height;
            Generate();
        }

        /// <summary>
        /// Checks only that a flat index lies in 0..width*height-1, not its row and column
        /// separately; for width 100 and height 50, index 4999 passes and 5000 fails.
        /// </summary>
        private bool IsVadidIndex(int index, int width, int height)
        {
            if (index<0)
            {
                return false;
            }
            if (index>=(width*height))
            {
                return false;
            }
            return true;
        }

        public void Generate()
        {
            // A name already generated is left untouched, which also keeps the Add calls below
            // from throwing on a duplicate key.
            if (SpaceTerrain.ObstaclesData.ContainsKey(Name))
            {
                return;
            }

            if (CollisionData!=null)//If we were passed raw collision data
            {
                List<ObstaclePoint> pts = new List<ObstaclePoint>();
                // Integer halves: a 96x64 mask gives origin (48,32), so the sample at (64,32) is
                // stored as (16,0).
                Vector2 Origin = new Vector2(Width / 2, Height / 2);
                int ind = 0;
                // Steps of 32 take one pixel per 32x32 cell; with Width 96 and Height 64 the
                // samples are x 0, 32, 64 by y 0, 32, six in all.
                for (int y = 0; y < Height; y += 32)
                {
                    for (int x = 0; x < Width; x += 32)
                    {
                        // Row-major flat index of the current sample.
                        ind = (y * (Width)) + x;
                        if (CollisionData[ind])
                        {
                            // Set when any of the eight neighbouring samples, 32 pixels across,
                            // down or diagonal, is in range and empty; neighbours that fail
                            // IsVadidIndex are skipped and never mark a point.
                            bool valid = false;
                            if (IsVadidIndex(ind + 32, Width, Height))
                            {
                                if (!CollisionData[ind + 32])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex(ind - 32, Width, Height))
                            {
                                if (!CollisionData[ind - 32])
                                {
                                    valid = true;
                                }
                            }
                            // Offsets of 32*Width move one sample row down or up.
                            if (IsVadidIndex(ind + (32 * (Width)), Width, Height))
                            {
                                if (!CollisionData[ind + (32 * (Width))])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex(ind - (32 * (Width)), Width, Height))
                            {
                                if (!CollisionData[ind - (32 * (Width))])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((ind + (32 * (Width))) + 32, Width, Height))
                            {
                                if (!CollisionData[(ind + (32 * (Width))) + 32])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((ind + (32 * (Width))) - 32, Width, Height))
                            {
                                if (!CollisionData[(ind + (32 * (Width))) - 32])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((ind - (32 * (Width))) + 32, Width, Height))
                            {
                                if (!CollisionData[(ind - (32 * (Width))) + 32])
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((ind - (32 * (Width))) - 32, Width, Height))
                            {
                                if (!CollisionData[(ind - (32 * (Width))) - 32])
                                {
                                    valid = true;
                                }
                            }
                            if (valid)
                            {
                                // The position is stored relative to Origin rather than to the
                                // mask's top-left corner.
                                pts.Add(new ObstaclePoint(new Vector2(x,y)-Origin, 16f));
                            }
                        }
                    }
                }
                // Drops spare list capacity before the list is stored.
                pts.TrimExcess();
                SpaceTerrain.ObstaclesData.Add(Name, pts);
                // Clears any queued request for this name; Remove does nothing when no entry
                // exists, as on the first call from a constructor.
                SpaceTerrain.ObstacleDataGenerationRequests.Remove(Name);
            }
            else //We were passed a texture
            {
                // Without readable art nothing is stored and the name stays absent from
                // ObstaclesData, which is what makes MakeNew queue this request.
                if (Tex == null || Tex.IsDisposed)
                {
                    return;
                }
                // One Color per pixel of the whole texture, read afresh on every Generate.
                Color[] pixels = new Color[Tex.Width * Tex.Height];
                Tex.GetData<Color>(pixels);
                //PRECONDITION: pixels.Length == Tex.Width*Tex.Height
                List<ObstaclePoint> obstaclePoints = new List<ObstaclePoint>();
                Vector2 ArtOrigin = new Vector2(Tex.Width / 2, Tex.Height / 2);
                int index = 0;
                for (int y = 0; y < Tex.Height; y += 32)
                {
                    for (int x = 0; x < Tex.Width; x += 32)
                    {
                        index = (y * (Tex.Width)) + x;
                        // Any alpha above zero counts as solid and alpha 0 as empty, here and in
                        // the neighbour checks below.
                        if (pixels[index].A>0)
                        {
                            bool valid = false;
                            if (IsVadidIndex(index + 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[index + 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex(index - 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[index - 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex(index + (32 * (Tex.Width)), Tex.Width, Tex.Height))
                            {
                                if (pixels[index + (32 * (Tex.Width))].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex(index - (32 * (Tex.Width)), Tex.Width, Tex.Height))
                            {
                                if (pixels[index - (32 * (Tex.Width))].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((index + (32 * (Tex.Width))) + 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[(index + (32 * (Tex.Width))) + 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((index + (32 * (Tex.Width))) - 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[(index + (32 * (Tex.Width))) - 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((index - (32 * (Tex.Width))) + 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[(index - (32 * (Tex.Width))) + 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (IsVadidIndex((index - (32 * (Tex.Width))) - 32, Tex.Width, Tex.Height))
                            {
                                if (pixels[(index - (32 * (Tex.Width))) - 32].A == 0)
                                {
                                    valid = true;
                                }
                            }
                            if (valid)
                            {
                                obstaclePoints.Add(new ObstaclePoint(new Vector2(x,y)-ArtOrigin, 16f));
                            }
                        }
                    }
                }
                obstaclePoints.TrimExcess();
                // Same storage step as the mask path, so a queued request is cleared once its
                // points exist.
                SpaceTerrain.ObstaclesData.Add(Name, obstaclePoints);
                SpaceTerrain.ObstacleDataGenerationRequests.Remove(Name);
            }
            
        }

        //Static functions
        public static bool MakeNew(string name, Texture2D tex) //Returns false when fails.
        {
            // An empty name is refused; a null name passes this check and reaches ContainsKey,
            // which throws for a null key.
            if (name == "")
            {
                return false;
            }
            // Refuses a name already generated; a name that is only queued passes, and its request
            // is rebuilt and retried.
            if (SpaceTerrain.ObstaclesData.ContainsKey(name))
            {
                return false;
            }
            // The constructor runs Generate first. Only a request that produced no data stays
            // queued, replacing any earlier request with this name.
            ObstacleDataGenerationRequest request = new ObstacleDataGenerationRequest(name, tex);
            if (!SpaceTerrain.ObstaclesData.ContainsKey(name))
            {
                SpaceTerrain.ObstacleDataGenerationRequests[name] = request;
            }
            return true;
        }
        /// <summary>
        /// Generates from an asteroid's own mask and size, returning true once the request is
        /// built.
        /// </summary>
        public static bool MakeNew(SpaceTerrain asteroid) //Returns false when fails.
        {
            if (asteroid == null)
            {
                return false;
            }
            if (asteroid.name == "")
            {
                return false;
            }
            if (SpaceTerrain.ObstaclesData.ContainsKey(asteroid.name))
            {
                return false;
            }
            // The asteroid's collision mask and size are passed as they are, so collisionData must
            // hold Width*Height entries. The mask is generated at once, so nothing stays queued.
            new ObstacleDataGenerationRequest(asteroid.name, asteroid.collisionData, asteroid.Width, asteroid.Height);
            return true;
        }
    }
}
