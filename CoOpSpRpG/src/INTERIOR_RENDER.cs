/*
 * Queues ship interior render jobs and steps them one at a time through a small state machine.
 * getInterior registers each ship once and returns a texture only when the inventory holds one.
 * update maps the next queued ship's per-tile color data into a tile grid, builds it on a later
 * call, and then waits until draw clears the rendering flag. Because building and rendering are
 * static flags, mapping and building happen on separate update calls, with a draw call between
 * jobs. init precomputes Gaussian blur kernels, each reduced to merged weights and sampling
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public static class INTERIOR_RENDER
    {
        static InteriorRenderJob currentJob;
        static Texture2D uvLUTmap;
        static Texture2D uvSheetmap;
        static RenderTarget2D topRT;
        static RenderTarget2D tempRT;
        static RenderTarget2D occlusionRT;
        static RenderTarget2D occlusionRTa;
        static RenderTarget2D occlusionRTb;
        static RenderTarget2D damageRTa;
        static RenderTarget2D damageRTb;
        static RenderTarget2D underRT;
        /// <summary>
        /// Pipeline flags: building means the current job is mapped and waiting for build;
        /// rendering means it is built and update stalls until draw clears it.
        /// </summary>
        static bool building = false;
        static bool rendering = false;
        /// <summary>
        /// Jobs waiting for update, in request order.
        /// </summary>
        static Queue<InteriorRenderJob> toRender = new Queue<InteriorRenderJob>();
        /// <summary>
        /// Every job ever requested, searched by ship so a ship is queued at most once.
        /// </summary>
        static List<InteriorRenderJob> toKeep = new List<InteriorRenderJob>();
        /// <summary>
        /// Finished textures keyed by ship; getInterior reports success only from here.
        /// </summary>
        static Dictionary<Ship, InteriorRenderJob> inventory = new Dictionary<Ship, InteriorRenderJob>();

        static int damageRTupscale = 2;
        static Color transparentBlue = new Color(0, 0, 255, 0);
        /// <summary>
        /// Each kernel is a two-row array from createGauss1DKernel: row 0 holds weights, row 1
        /// holds texel offsets.
        /// </summary>
        public static float[][] prepassKernel;
        public static float[][] prepassKernelB;
        public static float[][] occlusionKernel;
        public static float[][] lightKernel;
        public static float[][] lightKernelHigh;
        public static float[][] lightKernel_zoom;
        public static float[][] lightKernelHigh_zoom;
        public static float[][] caveKernel;
        public static float[][] starmapKernel;
        #region INIT
        public static void init()
        {
            prepassKernel = createGauss1DKernel(5, 0.8);
            prepassKernelB = createGauss1DKernel(11, 2.0000000476837156);
            occlusionKernel = createGauss1DKernel(17, 2.9000001430511473);

            starmapKernel = createGauss1DKernel(71, 11.000000762939454);

            // Both light kernels are assigned again just below, so lightKernelHigh ends with a
            // sigma of 14 rather than 15.
            lightKernel = createGauss1DKernel(21, 3.8);
            lightKernelHigh = createGauss1DKernel(91, 15d);
            lightKernel = createGauss1DKernel(21, 3.8);
            lightKernelHigh = createGauss1DKernel(91, 14.000000762939454);
            lightKernel_zoom = createGauss1DKernel(41, 3.8);
            lightKernelHigh_zoom = createGauss1DKernel(181, 27.500000762939454);
            caveKernel = createGauss1DKernel(5, 1.100000011920929);
        }
        #endregion

        /// <summary>
        /// Returns true with the texture when one is stored; otherwise it queues a job for a ship
        /// not yet requested and returns false, so callers poll each frame until it succeeds.
        /// </summary>
        public static bool getInterior(Ship ship, out Texture2D texture)
        {
            texture = null;

            InteriorRenderJob job;
            if (inventory.TryGetValue(ship, out job)) 
            {
                texture = job.texture;
                return true;
            }

            foreach (InteriorRenderJob j in toKeep)
            {
                // The object casts force a reference comparison, so only the same Ship instance
                // counts as already requested.
                if ((object)j.ship == (object)ship)
                {
                    return false;
                }
            }

            job = new InteriorRenderJob();
            job.ship = ship;
            job.lifespan = 10f;

            toRender.Enqueue(job);
            toKeep.Add(job);

            return false;
        }
        /// <summary>
        /// Does at most one step per call: it waits while rendering, builds if a job is mapped, or
        /// else dequeues and maps the next job.
        /// </summary>
        public static void update()
        {
            if (rendering)
            {
                return;
            }
            if (building)
            {
                build();
                building = false;
                rendering = true;
                return;
            }

            if (toRender.Count() > 0)
            {
                InteriorRenderJob job = toRender.Dequeue();
                map(ref job);
                currentJob = job;
                building = true;
            }
        }
        /// <summary>
        /// Turns the ship's per-tile colors, row-major with bot.Width tiles per row, into a ModTile
        /// array of the same length.
        /// </summary>
        static void map(ref InteriorRenderJob job)
        {
            int length = job.ship.botD.Length;
            Color[] colors = job.ship.botD;
            int tilesByWidth = job.ship.bot.Width;
            ModTile[] tiles = new ModTile[length];
            ModTile empty = new ModTile();
            empty.blocking = false;
            empty.repairable = false;
            for (int i = 0; i < length; i++)
            {
                // Any pixel with a non-black RGB gets a placeholder shield-sheet tile keeping its
                // alpha; black pixels reuse the single empty tile.
                if (colors[i].R != 0 || colors[i].G != 0 || colors[i].B != 0)
                {
                    tiles[i] = new ModTile();
                    tiles[i].A = colors[i].A;
                    tiles[i].X = i;
                    tiles[i].blocking = false;
                    tiles[i].repairable = false;
                    tiles[i].artSource = new Rectangle(0, 32, 16,16);
                    tiles[i].tileSheet = (short)ModTile.TILESHEET.shields;
                }
                else
                {
                    tiles[i] = empty;
                }
            }
            // A pixel whose color names a module stamps that module's tiles onto the grid, with
            // the pixel as the module's origin.
            for (int i = 0; i < length; i++)
            {
                Module mod = TILEBAG.getModule(colors[i]);
                if (mod != null)
                {
                    for (int j = 0; j < mod.tiles.Count(); j ++ )
                    {
                        // Module tile positions are in pixels; dividing by 16 gives tile offsets,
                        // e.g. X 32 and Y 16 on a 10-wide grid at i = 23 give index 23 + 2 + 10 =
                        // 35.
                        int X = mod.tiles[j].X / 16;
                        int Y = (mod.tiles[j].Y / 16) * tilesByWidth;
                        int index = X + Y + i;
                        // The column test stops tiles from wrapping into the next row; in the
                        // example, column 3 + 2 = 5 is under 10, so the tile is kept.
                        if(index > 0 && index < length && i%tilesByWidth + X < tilesByWidth && i%tilesByWidth + X >= 0)
                        {
                            tiles[index].artSource = new Rectangle(mod.tiles[j].U, mod.tiles[j].V, 16, 16);
                            // Y stores the module tile's list index, not a row.
                            tiles[index].Y = j;
                            tiles[index].inside = mod.tiles[j].inside;
                            tiles[index].blocking = mod.tiles[j].blocking;
                            tiles[index].airBlocking = mod.tiles[j].airBlocking;
                            tiles[index].connectUp = mod.tiles[j].connectUp;
                            tiles[index].connectDown = mod.tiles[j].connectDown;
                            tiles[index].connectLeft = mod.tiles[j].connectLeft;
                            tiles[index].connectRight = mod.tiles[j].connectRight;
                            tiles[index].repairable = mod.tiles[j].repairable;
                            tiles[index].preferOutside = mod.tiles[j].preferOutside;
                            tiles[index].rotation = mod.rotation;
                            tiles[index].tileSheet = mod.tileSheet;
                            tiles[index].A = colors[index].A;
                        }
                    }
                }
            }
            job.tiles = tiles;
        }
        static void build()
        {
            
        }
        #region RENDERING SLAVES
        /// <summary>
        /// Radius is the full tap count and should be odd; it samples a Gaussian with sigma weight
        /// and keeps the normalized center-and-right half.
        /// </summary>
        static float[][] createGauss1DKernel(int radius, double weight)
        {
            double[] numbers = new double[radius];
            int center = radius / 2 + 1;
            double[] scale = new double[center];
            double sum = 0.0;
            int halfWidth = radius / 2;
            double exp = 0.0;
            // This is 1 / (2π sigma²); it cancels when the samples are divided by their sum below.
            double norm = 1.0 / (6.283185307179586 * Math.Pow(weight, 2.0));
            for (int i = -halfWidth; i <= halfWidth; i++)
            {
                exp = (double)(i * i) / (2.0 * (weight * weight));
                numbers[i + halfWidth] = norm * Math.Exp(-exp);
                sum += numbers[i + halfWidth];
            }
            // For radius 5, halfWidth is 2 and center is 3, so scale gets samples 2, 3 and 4; the
            // center plus twice each side sums to 1.
            for (int i = 0; i <= radius / 2; i++)
            {
                scale[i] = numbers[i + center - 1] * (1.0 / sum);
            }
            return CalculateLinearGaussV2(scale);
        }
        /// <summary>
        /// Merges neighboring taps into one bilinear fetch each: entry 0 is the center, and entry i
        /// combines taps 2i-1 and 2i.
        /// </summary>
        static float[][] CalculateLinearGaussV2(double[] weightsN)
        {
            float[] offsetsF = new float[weightsN.Length];
            float[] offsetsO = new float[(weightsN.Length + 1) / 2];
            // The allocated rows are replaced by weightsL and offsetsO at the end.
            float[][] gaussParameter = CreateJaggedArray<float[][]>(new int[]
            {
                2,
                (weightsN.Length+1)/2
            });
            for (int i = 0; i < weightsN.Length; i++)
            {
                offsetsF[i] = i;
            }
            float[] weightsL = new float[(weightsN.Length + 1) / 2];
            weightsL[0] = (float)weightsN[0];
            offsetsO[0] = 0f;
            for (int i = 1; i < weightsL.Length; i++)
            {
                // For taps w0, w1 and w2, weightsL is {w0, w1 + w2} and offset 1 is (w1 + 2·w2) /
                // (w1 + w2), which lies between 1 and 2.
                weightsL[i] = (float)(weightsN[i * 2 - 1] + weightsN[i * 2]);
            }
            for (int i = 1; i < offsetsO.Length; i++)
            {
                offsetsO[i] = (float)((offsetsF[i * 2 - 1] * weightsN[i * 2 - 1] + offsetsF[i * 2] * weightsN[i * 2]) / weightsL[i]);
            }
            gaussParameter[0] = weightsL;
            gaussParameter[1] = offsetsO;
            return gaussParameter;
        }
        static T CreateJaggedArray<T>(params int[] lengths)
        {
            return (T)InitializeJaggedArray(typeof(T).GetElementType(), 0, lengths);
        }
        /// <summary>
        /// Creates an array of the given element type and recurses into element types that are
        /// arrays themselves; for float[][] with lengths {2, n} this yields two float arrays of
        /// length n.
        /// </summary>
        static object InitializeJaggedArray(Type type, int index, int[] lengths)
        {
            Array array = Array.CreateInstance(type, lengths[index]);
            Type elementType = type.GetElementType();
            if (elementType != null)
            {
                for (int i = 0; i < lengths[index]; i++)
                {
                    array.SetValue(INTERIOR_RENDER.InitializeJaggedArray(elementType, index + 1, lengths), i);
                }
            }
            return array;
        }
        /// <summary>
        /// Clearing rendering lets the next update call start another queued job.
        /// </summary>
        public static void draw(SpriteBatch batch)
        {
            if (rendering)
            {
                rendering = false;
            }
        }

        #endregion
    }
}
