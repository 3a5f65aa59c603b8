/*
 * Generates, stores and serves the cell colors of one square region of the world grid, size cells
 * per side. A region is built from its region coordinate and a seed, and prepare runs generation
 * once: generateKey colors every cell from noise around at most one star per cellSize cell,
 * loadDataMaps overwrites cells with opaque pixels from map images that overlap the region, and
 * findStars caches every yellow cell as a star. The row-major data array is then read through
 * getKey and getGrid, searched by getNearStar, and uploaded as a texture by makeDrawable. Static
 * helpers compute star and gate positions, star presence and noise values for any grid point
 * without loading a region. A separate GPU path renders shader passes with doGPUMagic and reads
 * the result back with transferGPUData, and processPixelData decodes such Vector4 samples into the
 * same color form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using System.Windows.Media.Imaging;

namespace CoOpSpRpG
{
    /// <summary>
    /// Owns one region's color grid, its cached star list and, optionally, a GPU texture; it is
    /// IDisposable so that texture can be released.
    /// </summary>
    public class GridRegion : IDisposable
    {
        /// <summary>
        /// Side length of a region in grid cells. Region bounds, the data length (size*size) and
        /// the row-major index x + y*size all depend on it, e.g. local (3,2) is index 3 + 2*512 =
        /// 1027.
        /// </summary>
        public static int size = 512;

        /// <summary>
        /// Side of the square cell that holds one star position; generateKey, hasStar, starPosition
        /// and gatePosition all snap a grid point to its cell before sampling noise.
        /// </summary>
        public static int cellSize = 40;
        /// <summary>
        /// Kept equal to half of cellSize: it is added to the snapped cell corner to reach the cell
        /// center, and it also sets the star offset distance to sample*20.
        /// </summary>
        public static int halfCellSize = 20;
        /// <summary>
        /// Multiplies the coordinates fed to the v1 and v2 noise in generateKey and getStrangeness;
        /// larger values make those fields vary faster across the grid.
        /// </summary>
        public static float frequency = 1.5f;
        /// <summary>
        /// Scales cellSize into the base radius maxd around a star in generateKey: 0.42*40 = 16.8
        /// cells before the sample-dependent shrink.
        /// </summary>
        public static float systemScaleMult = 0.42f;

        //generating the starting grid for multiplayer
        public static Point MPStartGrid = new Point(4, 64);

        /// <summary>
        /// World-grid bounds of this region. Its origin is location times size, so location (2,-1)
        /// covers x 1024..1535 and y -512..-1.
        /// </summary>
        public Rectangle region;
        /// <summary>
        /// Region coordinate in units of whole regions, the same units getRegionPoint returns.
        /// </summary>
        public Point location;
        /// <summary>
        /// Noise seed passed to every noise call during generation, so identical seeds reproduce
        /// identical regions.
        /// </summary>
        public float seed;
        /// <summary>
        /// Set by prepare after generate returns; getKey returns Color.Black while it is false.
        /// </summary>
        public bool loaded;
        /// <summary>
        /// Reset to zero by poke.
        /// </summary>
        public int neglect;

        public Color transparentBlack = new Color(0,0,0,0);

        //for rendering this grid in INTERIOR_SYSTEM
        public Texture2D segmentRT;
        /// <summary>
        /// Border added on every side of the GPU render targets, so the Gaussian passes have
        /// samples beyond the region edge; transferGPUData crops it off again.
        /// </summary>
        int padding;

        /// <summary>
        /// Draw position set by makeDrawable: the region center in grid units scaled by 256.
        /// </summary>
        public Vector3 drawSpot;

        /// <summary>
        /// One color per grid cell, size*size entries in row-major order from the region's top-left
        /// corner; null until generate or processPixelData assigns it.
        /// </summary>
        Color[] data;
        /// <summary>
        /// World-grid points of every Color.Yellow cell, filled by findStars; null before prepare.
        /// </summary>
        public List<Point> stars;

        /// <summary>
        /// Only records position and seed, so no generation happens until prepare. padding is twice
        /// the length of the first starmap kernel row plus 2, e.g. a 7-entry row gives 16.
        /// </summary>
        public GridRegion(Point p, float generationSeed)
        {
            seed = generationSeed;
            location = p;
            region = new Rectangle(p.X * size, p.Y * size, size, size);

            //prepare padding
            padding = (INTERIOR_RENDER.starmapKernel[0].Length * 2) + 2;
        }

        /// <summary>
        /// Finalizer path; it also releases segmentRT through Dispose(false).
        /// </summary>
        ~GridRegion()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both paths do the same work: dispose segmentRT if present, with any exception from that
        /// call swallowed.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (segmentRT != null)
            {
                try { segmentRT.Dispose(); }
                catch { }
            }
        }

        /// <summary>
        /// Marks the region as recently used by zeroing neglect.
        /// </summary>
        public void poke()
        {
            neglect = 0;
        }

        /// <summary>
        /// generate runs at most once per instance because loaded is set only after it returns; if
        /// generate throws, loaded stays false and the next call tries again.
        /// </summary>
        public void prepare()
        {
            if (!loaded)
            {
                generate();  //a problem could occur here if a map that intersects this region is invalid
                loaded = true;
            }
        }
        
        /// <summary>
        /// Converts a world-grid point to the region that contains it, using floor division. C#
        /// integer division truncates toward zero, so a negative remainder means one must be
        /// subtracted: x = -1 gives 0 then -1, x = -512 has remainder 0 and stays -1, and x = 511
        /// gives 0.
        /// </summary>
        public static Point getRegionPoint(Point p)
        {
            Point r = p;
            r.X /= GridRegion.size;
            if (p.X % GridRegion.size < 0)
                r.X--;

            r.Y /= GridRegion.size;
            if (p.Y % GridRegion.size < 0)
                r.Y--;

            return r;
        }

        /// <summary>
        /// Builds a GridDataRev2 for world point p from this region's cached color and a fresh
        /// noise sample. It reads data directly, so prepare must have run; if the flattened index
        /// falls outside data, gridValue is left as the GridDataRev2 constructor set it.
        /// </summary>
        public GridDataRev2 getGrid(Point p, string savePath, World w)
        {
            GridDataRev2 r = new GridDataRev2(p, savePath, w);
            // Local column, then local row, flattened as column + row*size.
            int v = p.X - (size * location.X);
            int v2 = p.Y - (size * location.Y);
            v += v2 * size;
            if (v >= 0 && v < data.Length) r.gridValue = data[v];

            // Noise at one tenth of the grid coordinates with the region seed; it is computed even
            // when p lies outside the region.
            r.noiseSample = NOISE.GetNoise(p.X * 0.1, p.Y * 0.1, seed);
            return r;
        }

        //turns data into rendertarget for drawing
        public void makeDrawable()
        {
            // Creates the texture only once. If doGPUMagic has already put a render target in
            // segmentRT, that target is kept and data is not uploaded.
            if (segmentRT == null)
            {
                segmentRT = new Texture2D(SCREEN_MANAGER.Device, size, size);
                // data must hold exactly size*size colors here, which generate provides.
                segmentRT.SetData<Color>(data);

                // Region center in world units: location (0,0) gives (0 + 256) * 256 = 65536 on
                // each axis.
                drawSpot = new Vector3((region.X + (size / 2f)) * 256f, (region.Y + (size / 2f)) * 256f, 0);
            }
        }

        /// <summary>
        /// Guarded lookup of a cell's color: it returns Color.Black before prepare and for points
        /// whose flattened index falls outside data.
        /// </summary>
        public Color getKey(Point p)
        {
            if (loaded)
            {
                int v = p.X - (size * location.X);
                int v2 = p.Y - (size * location.Y);
                v += v2 * size;
                if (v >= 0 && v < data.Length) return data[v];
            }
            return Color.Black;
        }

        /// <summary>
        /// Linear scan of stars for the one nearest to p, limited to a distance of 300 cells. It
        /// returns p itself when no star is closer than 300, and a tie keeps the earlier star
        /// because the comparison is strict. Requires prepare, since stars is null until findStars
        /// runs.
        /// </summary>
        public Point getNearStar(Point p)
        {
            Vector2 p2 = new Vector2(p.X, p.Y);
            Vector2 st = new Vector2();
            Point s = p;
            float t = 300;
            foreach (Point i in stars)
            {
                st.X = i.X;
                st.Y = i.Y;
                float v = Vector2.Distance(st, p2);
                if (v < t)
                {
                    t = v;
                    s = i;
                }
            }
            return s;
            
        }

        /// <summary>
        /// Order matters: the procedural pass allocates data, map files then overwrite it where
        /// their pixels are opaque, and findStars runs last so stars placed by maps are also
        /// cached.
        /// </summary>
        void generate()
        {
            procedurallyGenerate();
            loadDataMaps();
            findStars();
        }


        //very general way of generating segment that will apply throughout

        public void doGPUMagic()
        {
            // Convenience overload that creates a temporary SpriteBatch for the passes and
            // disposes it afterwards.
            SpriteBatch b = new SpriteBatch(SCREEN_MANAGER.Device);
            doGPUMagic(b);
            b.Dispose();
        }

        /// <summary>
        /// GPU path with six full-target passes that ping-pong between two Vector4 targets, because
        /// a target cannot be sampled while it is bound. Order: cellular noise into r1, two unsharp
        /// filter passes r1→r2→r1, map noise into r2 with r1 as starMask, then horizontal and
        /// vertical Gaussian blur r2→r1→r2. r2 ends up in segmentRT and r1 is disposed;
        /// transferGPUData reads the result back.
        /// </summary>
        public void doGPUMagic(SpriteBatch batch)
        {
            // Targets are size plus padding on both sides, e.g. 544×544 with padding 16.
            RenderTarget2D r1 = new RenderTarget2D(SCREEN_MANAGER.Device, GridRegion.size + (padding * 2), GridRegion.size + (padding * 2), false, SurfaceFormat.Vector4, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            RenderTarget2D r2 = new RenderTarget2D(SCREEN_MANAGER.Device, GridRegion.size + (padding * 2), GridRegion.size + (padding * 2), false, SurfaceFormat.Vector4, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            // Full-target rectangle, so the permutation texture is stretched over every pixel.
            Rectangle r = new Rectangle(0, 0, r1.Width, r1.Height);

            SCREEN_MANAGER.Device.SetRenderTarget(r1);
            // The cellular noise pass uses Opaque blending and overwrites all of r1, so no Clear
            // is needed first.
            SCREEN_MANAGER.cellularNoise.Parameters["treshold"].SetValue(0f);
            SCREEN_MANAGER.cellularNoise.Parameters["padding"].SetValue((float)padding);
            SCREEN_MANAGER.cellularNoise.Parameters["regionOffset"].SetValue(new Vector2(location.X, location.Y));
            SCREEN_MANAGER.cellularNoise.Parameters["scaleFactor"].SetValue(4.5f);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointWrap, null, null, SCREEN_MANAGER.cellularNoise);
            batch.Draw(SCREEN_MANAGER.permTexture2d, r, Color.Black);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(r2);
            SCREEN_MANAGER.unsharpFilter.CurrentTechnique = SCREEN_MANAGER.unsharpFilter.Techniques["filter1"];
            // 512 equals size, so this is the padded target size the filter samples against.
            SCREEN_MANAGER.unsharpFilter.Parameters["size"].SetValue(new Vector2(512 + (padding * 2), 512 + (padding * 2)));
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointWrap, null, null, SCREEN_MANAGER.unsharpFilter);
            batch.Draw(r1, r, Color.White);
            batch.End();

            // The second filter technique reads r2 and writes back into r1, leaving the filtered
            // mask in r1.
            SCREEN_MANAGER.Device.SetRenderTarget(r1);
            SCREEN_MANAGER.unsharpFilter.CurrentTechnique = SCREEN_MANAGER.unsharpFilter.Techniques["filter2"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointWrap, null, null, SCREEN_MANAGER.unsharpFilter);
            batch.Draw(r2, Vector2.Zero, Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(r2);
            // Cleared because this pass uses AlphaBlend, which would otherwise mix with the filter
            // output still in r2.
            SCREEN_MANAGER.Device.Clear(new Color(0,0,0,0));
            SCREEN_MANAGER.mapnoise.CurrentTechnique = SCREEN_MANAGER.mapnoise.Techniques["mapNoise"];
            // r1 now holds the filtered cellular mask; it is bound as a texture while r2 is the
            // target.
            SCREEN_MANAGER.mapnoise.Parameters["starMask"].SetValue(r1);
            SCREEN_MANAGER.mapnoise.Parameters["padding"].SetValue((float)padding);
            SCREEN_MANAGER.mapnoise.Parameters["regionOffset"].SetValue(new Vector2(location.X, location.Y));
            SCREEN_MANAGER.mapnoise.Parameters["offset"].SetValue(seed);
            SCREEN_MANAGER.mapnoise.Parameters["octaves"].SetValue(new Vector4(6.0f, 10.0f, 12, 1));
            SCREEN_MANAGER.mapnoise.Parameters["lacunarity"].SetValue(new Vector4(2.0f, 1.6f, 1.6f, 1.0f));
            SCREEN_MANAGER.mapnoise.Parameters["gain"].SetValue(new Vector4(0.6f, 0.5f, 0.75f, 1.0f));
            SCREEN_MANAGER.mapnoise.Parameters["scaleFactor"].SetValue(new Vector4(7f, 100.0f, 2.0f, 4.0f));
            SCREEN_MANAGER.mapnoise.Parameters["tresholdRed"].SetValue(0.0f);
            SCREEN_MANAGER.mapnoise.Parameters["amplitude"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 0));

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointWrap, null, null, SCREEN_MANAGER.mapnoise);
            batch.Draw(SCREEN_MANAGER.permTexture2d, r, Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(r1);
            // The blur passes also use AlphaBlend, so each target is cleared first.
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
            // Kernel row 0 holds the weights and row 1 the offsets; the sample count is the weight
            // count, the same length padding was derived from.
            SCREEN_MANAGER.gaussWeights.SetValue(INTERIOR_RENDER.starmapKernel[0]);
            SCREEN_MANAGER.gaussOffsets.SetValue(INTERIOR_RENDER.starmapKernel[1]);
            SCREEN_MANAGER.gaussSampleCount.SetValue(INTERIOR_RENDER.starmapKernel[0].Length);
            SCREEN_MANAGER.gaussViewport.SetValue(new Vector2((512 + (padding * 2)), (512 + (padding * 2))));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.linearGauss.Techniques["HorizontalAlpha"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(r2, Vector2.Zero, Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SetRenderTarget(r2);
            SCREEN_MANAGER.Device.Clear(new Color(0, 0, 0, 0));
            SCREEN_MANAGER.linearGauss.CurrentTechnique = SCREEN_MANAGER.linearGauss.Techniques["VerticalAlpha"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null, SCREEN_MANAGER.linearGauss);
            batch.Draw(r1, Vector2.Zero, Color.White);
            batch.End();

            // Unbinds so r2 can be read as a texture and drawing returns to the back buffer.
            SCREEN_MANAGER.Device.SetRenderTarget(null);
            // segmentRT now holds a SurfaceFormat.Vector4 RenderTarget2D, which transferGPUData
            // relies on.
            segmentRT = r2;

            r1.Dispose();
        }

        /// <summary>
        /// Reads back the central size×size block of segmentRT as Vector4 values, skipping padding
        /// on each side. It then disposes and clears segmentRT so makeDrawable can later build a
        /// Color texture. Must follow doGPUMagic, because GetData&lt;Vector4&gt; needs the Vector4
        /// surface format.
        /// </summary>
        Vector4[] transferGPUData()
        {
            //return data2 that holds current information
            Vector4[] data2 = new Vector4[GridRegion.size * GridRegion.size];
            segmentRT.GetData<Vector4>(0, new Rectangle(padding, padding, GridRegion.size, GridRegion.size), data2, 0, GridRegion.size * GridRegion.size);
            segmentRT.Dispose();
            segmentRT = null;
            return data2;
        }


        //simply runs through the data and caches the stars for easy accessage
        void findStars()
        {
            // Rebuilt from scratch on each call. Index i maps back to world coordinates: with the
            // region at (1024,0), i = 513 gives (1024+1, 0+1) = (1025,1).
            stars = new List<Point>();
            for (int i = 0; i < data.Length; i++)
                if (data[i] == Color.Yellow) 
                {
                    Point p = new Point((i % size) + region.X, (i / size) + region.Y);
                    stars.Add(p);
                }
        }

        /// <summary>
        /// Instance form of the cell-center noise sample used by the static helpers, using this
        /// region's seed.
        /// </summary>
        float starSample(Point grid)
        {
            //dealing with cells
            //get location of the cell
            int xcell = grid.X - (grid.X % cellSize);
            // Snaps to the cell corner by removing the remainder, which truncates toward zero: x =
            // 45 gives 40, x = -45 gives -40, and any x from -39 to -1 gives 0.
            int ycell = grid.Y - (grid.Y % cellSize);

            int workx = halfCellSize;
            int worky = halfCellSize;

            // For negative coordinates the center is taken on the negative side of that corner. x
            // = -45 gets center -60, x = -5 gets -20 and x = 5 gets 20; each axis is handled
            // separately.
            if (grid.X < 0) workx = -halfCellSize;
            if (grid.Y < 0) worky = -halfCellSize;
            Point middleCell = new Point(workx + xcell, worky + ycell);

            // Noise at 0.06 times the center coordinates, so every point in the same cell gets the
            // same sample.
            float sample = NOISE.GetNoise(middleCell.X * 0.06f, middleCell.Y * 0.06f, seed);
            return sample;

        }

        /// <summary>
        /// Offset of a star from its cell center, with both angle and distance derived from one
        /// sample. Distance is sample*halfCellSize (0.5 gives 10), and the angle turns 64 full
        /// circles per unit of sample, so small sample changes swing the direction widely. The
        /// result is rounded to whole cells.
        /// </summary>
        public static Point starOffset(float sample)
        {
            float starAngle = sample * MathHelper.TwoPi * 64;
            float dist = sample * halfCellSize;

            Vector2 offset = SCREEN_MANAGER.AngleToVector(starAngle) * dist;

            return new Point((int)Math.Round(offset.X), (int)Math.Round(offset.Y));
        }

        /// <summary>
        /// The star offset plus a second vector whose angle is a sixteenth and whose distance is a
        /// quarter of the star's; sample 0.5 adds a distance of 2.5. Rounding happens once at the
        /// end, on the summed vector.
        /// </summary>
        public static Point gateOffset(float sample)
        {
            float starAngle = sample * MathHelper.TwoPi * 64;
            float dist = sample * halfCellSize;

            Vector2 offset = SCREEN_MANAGER.AngleToVector(starAngle) * dist;

            starAngle /= 16;
            dist /= 4;
            offset += SCREEN_MANAGER.AngleToVector(starAngle) * dist;

            return new Point((int)Math.Round(offset.X), (int)Math.Round(offset.Y));
        }

        /// <summary>
        /// World position of the gate for the cell that contains grid: the cell center, snapped as
        /// in starSample, plus gateOffset. Static, so it needs no loaded region.
        /// </summary>
        public static Point gatePosition(Point grid, float seed)
        {
            //dealing with cells
            //get location of the cell
            int xcell = grid.X - (grid.X % cellSize);
            int ycell = grid.Y - (grid.Y % cellSize);

            int workx = halfCellSize;
            int worky = halfCellSize;

            if (grid.X < 0) workx = -halfCellSize;
            if (grid.Y < 0) worky = -halfCellSize;
            Point middleCell = new Point(workx + xcell, worky + ycell);

            float sample = NOISE.GetNoise(middleCell.X * 0.06f, middleCell.Y * 0.06f, seed);

            Point offset = gateOffset(sample);

            return middleCell + offset;
        }

        /// <summary>
        /// Computes both offsets from one sample. star equals starOffset and gate equals
        /// gateOffset, because both are rounded from the same accumulated vector.
        /// </summary>
        public static void starOffsets(float sample, out Point star, out Point gate)
        {
            float starAngle = sample * MathHelper.TwoPi * 64;
            float dist = sample * halfCellSize;

            Vector2 offset = SCREEN_MANAGER.AngleToVector(starAngle) * dist;
            star = new Point((int)Math.Round(offset.X), (int)Math.Round(offset.Y));

            starAngle /= 16;
            dist /= 4;
            offset += SCREEN_MANAGER.AngleToVector(starAngle) * dist;
            gate = new Point((int)Math.Round(offset.X), (int)Math.Round(offset.Y));
        }

        /// <summary>
        /// Star-only variant with the same result as starOffset; generateKey uses this form.
        /// </summary>
        public static void starOffsets(float sample, out Point star)
        {
            float starAngle = sample * MathHelper.TwoPi * 64;
            float dist = sample * halfCellSize;

            Vector2 offset = SCREEN_MANAGER.AngleToVector(starAngle) * dist;
            star = new Point((int)Math.Round(offset.X), (int)Math.Round(offset.Y));
        }

        /// <summary>
        /// World position of the star in grid's cell, returned whether or not hasStar reports a
        /// star there.
        /// </summary>
        public static Point starPosition(Point grid, float seed)
        {
            //dealing with cells
            //get location of the cell
            int xcell = grid.X - (grid.X % cellSize);
            int ycell = grid.Y - (grid.Y % cellSize);

            int workx = halfCellSize;
            int worky = halfCellSize;

            if (grid.X < 0) workx = -halfCellSize;
            if (grid.Y < 0) worky = -halfCellSize;
            Point middleCell = new Point(workx + xcell, worky + ycell);

            float sample = NOISE.GetNoise(middleCell.X * 0.06f, middleCell.Y * 0.06f, seed);

            Point offset = starOffset(sample);

            return middleCell + offset;
        }

        /// <summary>
        /// True when the cell's sample reaches 0.4, the same cutoff generateKey applies before it
        /// can return Color.Yellow.
        /// </summary>
        public static bool hasStar(Point grid, float seed)
        {
            //dealing with cells
            //get location of the cell
            int xcell = grid.X - (grid.X % cellSize);
            int ycell = grid.Y - (grid.Y % cellSize);

            int workx = halfCellSize;
            int worky = halfCellSize;

            if (grid.X < 0) workx = -halfCellSize;
            if (grid.Y < 0) worky = -halfCellSize;
            Point middleCell = new Point(workx + xcell, worky + ycell);

            float sample = NOISE.GetNoise(middleCell.X * 0.06f, middleCell.Y * 0.06f, seed);

            if (sample < 0.4) return false;
            return true;
        }

        /// <summary>
        /// True only at the exact star cell of grid's own cell; the 0.4 cutoff is not checked.
        /// </summary>
        bool isStar(Point grid, float seed)
        {
            return grid == starPosition(grid, seed);
        }

        /// <summary>
        /// Fills data row by row in world order, so index i = x + y*size matches the lookup
        /// formula. Each entry depends only on its own world point and the seed, never on its
        /// neighbors.
        /// </summary>
        void procedurallyGenerate()
        {
            data = new Color[size * size];
            Point workP = new Point();
            int i = 0;
            for (int y = 0; y < size; y++ )
            {
                for (int x = 0; x < size; x++ )
                {
                    workP.X = region.X + x;
                    workP.Y = region.Y + y;
                    data[i] = generateKey(workP, seed);
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the same noise field that generateKey calls v2 (seed + 40, scale
        /// 0.03*frequency), so callers can read that value for any point without generating a
        /// region.
        /// </summary>
        public static float getStrangeness(Point grid, float seed)
        {
            Vector2 gridV = new Vector2(grid.X, grid.Y);
            float v2 = NOISE.GetNoise(gridV.X * 0.03 * frequency, gridV.Y * 0.03 * frequency, seed + 40);
            return v2;
        }

        /// <summary>
        /// Pure function of point and seed that gives a cell's color. It finds the cell center and
        /// its sample, places the star there, and computes r, which falls from 1 at the star to 0
        /// at distance maxd and goes negative beyond. It then samples two more noise fields, v1 and
        /// v2, and seeds a Random from them. Cells whose sample is below 0.4 are black; otherwise r
        /// picks a ring band and v1 and v2 pick a color within it.
        /// </summary>
        public static Color generateKey(Point grid, float seed)
        {
            #region STAR SYSTEMS
            //dealing with cells
            //get location of the cell
            int xcell = grid.X - (grid.X % cellSize);
            int ycell = grid.Y - (grid.Y % cellSize);

            int workx = halfCellSize;
            int worky = halfCellSize;

            if (grid.X < 0) workx = -halfCellSize;
            if (grid.Y < 0) worky = -halfCellSize;
            Point middleCell = new Point(workx + xcell, worky + ycell);

            float sample = NOISE.GetNoise(middleCell.X * 0.06f, middleCell.Y * 0.06f, seed);

            Point offset;
            starOffsets(sample, out offset);

            // Star cell for this point's cell; identical to starPosition for the same inputs.
            Point corSpotProw = middleCell + offset;


            Vector2 middleCellV = new Vector2(middleCell.X, middleCell.Y);
            Vector2 corSpotP = new Vector2(corSpotProw.X, corSpotProw.Y);
            Vector2 gridV = new Vector2(grid.X, grid.Y);
            // The system radius shrinks as the sample grows: sample 0.5 gives 16.8 - 0.47*20*0.5 =
            // 12.1 cells.
            float maxd = (systemScaleMult * cellSize) - (0.47f * halfCellSize * sample);

            // With maxd 12.1, a point 6 cells from the star gets r ≈ 1 - 0.496 = 0.504, the r <
            // 0.6 band; a point 13 cells away gets a negative r and takes the else branch.
            float r = 1 - Vector2.Distance(corSpotP, gridV) / maxd;

            float v1 = NOISE.GetNoise(gridV.X * 0.05f * frequency, gridV.Y * 0.05f * frequency, seed + 20);
            float v2 = NOISE.GetNoise(gridV.X * 0.03 * frequency, gridV.Y * 0.03 * frequency, seed + 40);

            // Seeded from the two noise values, so the sequence repeats for the same point. v1 is
            // read here, before the sample-based adjustments below, so those adjustments do not
            // change the seed. Then int(v2*10) values are drawn and discarded; none are drawn when
            // that count is zero or negative.
            Random r2 = new Random((int)(v1 * 1000000) + (int)(v2 * 1000000));
            int s = (int)(v2 * 10); while (s > 0) { s--; r2.Next(); }


            if (sample < 0.4) //not every cell-core needs to be a star system
                return Color.Black;

            if (grid == corSpotProw) //finally generate the star
                return Color.Yellow;

            // These adjustments stack: sample 0.45 passes both of the first two tests and loses
            // 0.06 from v1, 0.55 loses 0.02, 0.85 gains 0.02, and 0.6 to 0.8 leaves v1 unchanged.
            if (sample < 0.5)
                v1 -= 0.04f;
            if (sample < 0.6)
                v1 -= 0.02f;
            if (sample > 0.8)
                v1 += 0.02f;

            // Bands are tested from the outer edge inward: r below 0.1 is the rim, and values near
            // 1 lie next to the star. A band whose inner tests all fail falls through to the 1%
            // draw after the chain.
            if (r > 0)
            {
                if (r < 0.1)
                {
                    if (v1 > 0.85)
                    {
                        // A 1% chance replaces the band color with red 38, green 127 and blue
                        // pickB(n) plus 0..4 from r2. Every draw consumes r2 in order, so adding
                        // or reordering draws changes every later result for that point.
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2)+r2.Next(5)), (byte)(255));

                        return new Color(0, 17, 33);
                    }
                }

                else if (r < 0.15)
                {
                    if (v1 > 0.75)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 34, 65);
                    }

                    if (v1 > 0.6)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 17, 33);
                    }
                }

                else if (r < 0.2)
                {
                    if (v1 > 0.6)
                    { 
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 68, 130);
                    }

                    if (v1 > 0.4)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 34, 65);
                    }
                }

                else if (r < 0.25)
                {
                    if (v1 > 0.75)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 34, 65);
                    }

                    if (v1 > 0.6)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                        return new Color(0, 17, 33);
                    }
                }

                else if (r < 0.3)
                {
                    // v2 splits this band: below 0.8 it gives the same pair as the rim, otherwise
                    // pickB(5) and (130,160,0).
                    if (v1 > 0.75)
                    {
                        if (v2 < 0.8)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(2) + r2.Next(5)), (byte)(255));

                            return new Color(0, 17, 33);
                        }

                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(5) + r2.Next(5)), (byte)(255));

                        return new Color(130, 160, 0);
                    }
                }

                else if (r < 0.4)
                {
                    // This band tests v2 first, so v2 below 0.8 yields black, or the pickB(0)
                    // variant, regardless of v1.
                    if (v2 < 0.8)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(0) + r2.Next(5)), (byte)(255));

                        return Color.Black;
                    }

                    if (v1 > 0.6)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(5) + r2.Next(5)), (byte)(255));

                        return new Color(130, 160, 0);
                    }

                    if (v1 > 0.4)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(5) + r2.Next(5)), (byte)(255));

                        return new Color(130, 160, 0);
                    }
                }

                else if (r < 0.5)
                {
                    if (v1 > 0.75)
                    {
                        if (v2 < 0.5)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(4) + r2.Next(5)), (byte)(255));

                            return new Color(128, 100, 35);
                        }

                        if (v2 < 0.7)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(3) + r2.Next(5)), (byte)(255));

                            return new Color(90, 90, 90);
                        }

                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(5) + r2.Next(5)), (byte)(255));

                        return new Color(130, 160, 0);
                    }

                    if (v1 > 0.5)
                    {
                        if (v2 < 0.5)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(4) + r2.Next(5)), (byte)(255));

                            return new Color(128, 100, 35);
                        }

                        if (v2 < 0.7)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(3) + r2.Next(5)), (byte)(255));

                            return new Color(45, 45, 45);
                        }

                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(5) + r2.Next(5)), (byte)(255));

                        return new Color(130, 160, 0);
                    }
                }

                else if (r < 0.6)
                {
                    // When v1 exceeds 0.6 but v2 is 0.7 or more, no return here matches and
                    // control falls through to the final 1% draw.
                    if (v1 > 0.6)
                    {
                        if (v2 < 0.5)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(4) + r2.Next(5)), (byte)(255));

                            return new Color(255, 200, 70, 255);
                        }
                        if (v2 < 0.7)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(3) + r2.Next(5)), (byte)(255));

                            return new Color(180, 180, 180);
                        }
                    }
                    else if (v1 > 0.3)
                    {
                        if (v2 < 0.5)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(4) + r2.Next(5)), (byte)(255));

                            return new Color(128, 100, 35);
                        }
                        if (v2 < 0.7)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(3) + r2.Next(5)), (byte)(255));

                            return new Color(45, 45, 45);
                        } 
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(0) + r2.Next(5)), (byte)(255));

                        return Color.Black;
                    } 
                }

                else if (r < 0.7)
                {
                    if (v1 > 0.6)
                    { 
                        if (v2 < 0.3)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(4) + r2.Next(5)), (byte)(255));

                            return new Color(128, 100, 35);
                        }
                        if (v2 < 0.6)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(3) + r2.Next(5)), (byte)(255));

                            return new Color(45, 45, 45);
                        }
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                        return new Color(233, 17, 0);
                    }

                    // Needs v1 above 0.3 and v2 above 0.6 together; otherwise control falls
                    // through.
                    if (v1 > 0.3 && v2 > 0.6)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                        return new Color(117, 9, 0);
                    }
                }

                else if (r < 0.75)
                {
                    if (v2 > 0.6)
                    {
                        if (v1 > 0.6)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                            return new Color(233, 17, 0);
                        }

                        if (v1 > 0.3)
                        {
                            if (r2.NextDouble() < 0.01)
                                return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                            return new Color(117, 9, 0);
                        }
                    }
                }

                else if (r < 0.8)
                {
                    if (v2 > 0.6 && v1 > 0.6)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                        return new Color(117, 9, 0);
                    }

                }

                else if (r < 0.9)
                {
                    if (v2 > 0.7 && v1 > 0.8)
                    {
                        if (r2.NextDouble() < 0.01)
                            return new Color((byte)38,(byte)127,(byte)(pickB(1) + r2.Next(5)), (byte)(255));

                        return new Color(117, 9, 0);
                    }

                }

                
                // Fallback for in-radius points whose band gave no color: 1% get the pickB(0)
                // color, and the rest reach Color.Black at the end.
                if (r2.NextDouble() < 0.01)
                    return new Color((byte)38,(byte)127,(byte)(pickB(0) + r2.Next(5)), (byte)(255));

            }
            else
            {
                // Outside the radius only a very high v1 produces color: above 0.96, v2 above 0.9
                // gives (130,160,0), otherwise (45,45,45).
                if (v1 > 0.96)
                {
                    if (v2 > 0.9)
                    {
                        return new Color(130, 160, 0);
                    }

                    return new Color(45, 45, 45);
                }
            }



            return Color.Black;
            #endregion
        }

        /// <summary>
        /// Converts read-back GPU samples into colors, one per element, in the same order as d. X
        /// &gt; 0 makes the cell a star; otherwise a series of independent tests runs in sequence,
        /// each overwriting data[i] and type, so the last matching test wins. type records which
        /// group set the color and selects the blue base through pickB for the contour pass at the
        /// end.
        /// </summary>
        void processPixelData(Vector4[] d)
        {
            //uses pixel channels to decode locations of spacial entities. 
            //StarLocations quadrant 1 - nonzero channel
            //Nebula - quadrant2 (channel B) is fill (from -1 to +1) of a certain shape while radius (channel A) determines fade. Channel B + A * k == 0 is where the map region fades.
            //higher channel a, innermost nebula.
            //channel G holds channel data as well.

            data = new Color[d.Length];
            for (int i = 0; i < d.Length; i++)
            {
                Vector4 sample = d[i];

                data[i] = Color.Black;

                if (sample.X > 0)
                {
                    data[i] = Color.Yellow;
                }
                else
                {
                    int type = 0;

                    //red areas
                    if ((sample.Z > 0.5 || (sample.Z > 0.16 && sample.W > 0.1)))  //dark red
                    {
                        // Three thresholds on Y, each overwriting the last: Y = 0.33 ends with
                        // (117,8,0) and Y = 0.36 with (233,16,0).
                        if (sample.Y > 0.3)
                        {
                            data[i] = new Color(58, 4, 0);
                            type = 1;
                        }
                        if (sample.Y > 0.32)
                        {
                            data[i] = new Color(117, 8, 0);
                            type = 1;
                        }
                        if (sample.Y > 0.35)
                        {
                            data[i] = new Color(233, 16, 0);
                            type = 1;
                        }
                    }

                    // W + 0.08*Z selects three thin slices. For example, W = 0.032 and Z = 0.25
                    // give 0.052, inside 0.05–0.055, and Z > 0.2 also passes, so the color becomes
                    // (0,68,130) with type 2.
                    float thingie = sample.W;
                    thingie += sample.Z * 0.08f;
                    if (thingie > 0f)
                    {
                        if (sample.Z > 0.2 && thingie > 0.05 && thingie < 0.055)
                        {
                            data[i] = new Color(0, 68, 130);
                            type = 2;
                        }
                        if (sample.Z > 0.15 && thingie > 0.045 && thingie < 0.05)
                        {
                            data[i] = new Color(0, 34, 65);
                            type = 2;
                        }
                        if (sample.Z > 0.1 && thingie > 0.04 && thingie < 0.045)
                        {
                            data[i] = new Color(0, 17, 33);
                            type = 2;
                        }
                    }

                    //earth colors
                    if (sample.W < 0.01)
                    {
                        // As in the red group, deeper Z overwrites: Z = -0.65 ends with
                        // (90,90,90).
                        if (sample.Z < -0.5)
                        {
                            data[i] = new Color(45, 45, 45);
                            type = 3;
                        }
                        if (sample.Z < -0.6)
                        {
                            data[i] = new Color(90, 90, 90);
                            type = 3;
                        }
                        if (sample.Z < -0.7)
                        {
                            data[i] = new Color(180, 180, 180);
                            type = 3;
                        }
                    }

                    if (sample.W > 0f)
                    {
                        thingie = sample.W;
                        // The type 5 test; later slice tests can still overwrite it.
                        if (sample.Z < -0.14 && thingie > 0.16 && sample.Y < -0.2)
                        {
                            data[i] = new Color(130, 160, 0);
                            type = 5;
                        }
                        bool retainingWall = false;
                        // When Z < -0.1, the next five slices are read at W - 0.06 and the two
                        // after them at W + 0.06, and each slice swaps which color it writes. For
                        // example, W = 0.2, Z = -0.2 and Y = 0.05 give thingie 0.14, which lies in
                        // 0.135–0.145, so the color is (255,200,70) with type 4.
                        if (sample.Z < -0.1) retainingWall = true;

                        thingie = sample.W;
                        if (retainingWall) thingie -= 0.06f;
                        if (sample.Y < 0.14 && thingie > 0.15 && thingie < 0.155)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(128, 100, 35);
                                type = 4;
                            } else
                            {
                                data[i] = new Color(45, 45, 45);
                                type = 3;
                            }
                        }

                        if (sample.Y < 0.12 && thingie > 0.145 && thingie < 0.15)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(128, 100, 35);
                                type = 4;
                            }
                            else
                            {
                                data[i] = new Color(90, 90, 90);
                                type = 3;
                            }
                        }

                        if (sample.Y < 0.10 && thingie > 0.135 && thingie < 0.145)
                        {

                            if (retainingWall)
                            {
                                data[i] = new Color(255, 200, 70, 255);
                                type = 4;
                            }
                            else
                            {
                                data[i] = new Color(180, 180, 180);
                                type = 3;
                            }
                        }

                        if (sample.Y < 0.12 && thingie > 0.13 && thingie < 0.135)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(128, 100, 35);
                                type = 4;
                            }
                            else
                            {
                                data[i] = new Color(90, 90, 90);
                                type = 3;
                            }
                        }

                        if (sample.Y < 0.14 && thingie > 0.125 && thingie < 0.13)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(128, 100, 35);
                                type = 4;
                            }
                            else
                            {
                                data[i] = new Color(45, 45, 45);
                                type = 3;
                            }
                        }

                        // Re-derived from W so the earlier -0.06 shift does not carry into these
                        // two tests.
                        thingie = sample.W;
                        if (retainingWall) thingie += 0.06f;
                        if (sample.Y < 0.08 && thingie > 0.29 && thingie < 0.3)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(90, 90, 90);
                                type = 3;
                            }
                            else
                            {
                                data[i] = new Color(255, 200, 70, 255);
                                type = 4;
                            }
                        }

                        if (sample.Y < 0.1 && thingie > 0.28 && thingie < 0.29)
                        {
                            if (retainingWall)
                            {
                                data[i] = new Color(45, 45, 45);
                                type = 3;
                            }
                            else
                            {
                                data[i] = new Color(128, 100, 35);
                                type = 4;
                            }
                        }

                        // Contour pass: where W > 0.02 and Y lies within 0.0002 of 0, 0.02, 0.04,
                        // -0.02 or -0.04, the cell becomes red 38, green 127 and blue pickB(type)
                        // plus 0, 1, 2, 3 or 4 for those levels in that order. For example, type 3
                        // with Y = 0.0201 gives blue 41.
                        if (sample.W > 0.02)
                        {
                            float tolr = 0.0002f;
                            float h = 0;
                            if (sample.Y < h + tolr && sample.Y > h - tolr)
                                data[i] = new Color((byte)38,(byte)127,pickB(type), (byte)(255));
                            h = 0.02f;
                            if (sample.Y < h + tolr && sample.Y > h - tolr)
                                data[i] = new Color((byte)38,(byte)127,(byte)(pickB(type)+1), (byte)(255));
                            h = 0.04f;
                            if (sample.Y < h + tolr && sample.Y > h - tolr)
                                data[i] = new Color((byte)38,(byte)127,(byte)(pickB(type)+2), (byte)(255));
                            h = -0.02f;
                            if (sample.Y < h + tolr && sample.Y > h - tolr)
                                data[i] = new Color((byte)38,(byte)127,(byte)(pickB(type)+3), (byte)(255));
                            h = -0.04f;
                            if (sample.Y < h + tolr && sample.Y > h - tolr)
                                data[i] = new Color((byte)38,(byte)127,(byte)(pickB(type)+4), (byte)(255));
                        }

                        
                    }
                }
            }

        }

        /// <summary>
        /// Maps a type code to a blue base; unknown codes map to 0, like type 0. Callers add 0..4
        /// on top, and the bases are 10 apart, so results from different types never overlap.
        /// </summary>
        static byte pickB(int type)
        {
            switch (type)
            {
                case 0:
                    return 0;
                case 1:
                    return 20;
                case 2:
                    return 50;
                case 3:
                    return 40;
                case 4:
                    return 30;
                case 5:
                    return 60;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For every rectangle in BACKDROP.mapData that intersects region, decodes the mapped file
        /// as a PNG and lets each opaque pixel in the overlap replace the procedural color. Pixels
        /// with alpha 0 keep the generated color. The stored color always has alpha 255, so a map
        /// pixel of red 255, green 255 and blue 0 equals Color.Yellow and is picked up by
        /// findStars.
        /// </summary>
        void loadDataMaps()
        {
            foreach (Rectangle r in BACKDROP.mapData.Keys)
            {
                if (r.Intersects(region))
                {
                    // FileShare.Read lets other readers open the same map file while it is being
                    // decoded.
                    using (var stream = new System.IO.FileStream(BACKDROP.mapData[r], System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        var frame = decoder.Frames[0];
                        int pixelWidth = frame.PixelWidth;
                        int pixelHeight = frame.PixelHeight;
                        int rawStride = pixelWidth * (frame.Format.BitsPerPixel / 8);
                        byte[] rawImage = new byte[pixelHeight * rawStride];

                        // Copies the whole first frame into rawImage, using the stride computed
                        // from its pixel format.
                        frame.CopyPixels(rawImage, rawStride, 0);

                        // Only the shared area is walked; a and b are row and column offsets
                        // inside it.
                        Rectangle overlap = Rectangle.Intersect(r, region);
                        for (int a = 0; a < overlap.Height; a++)
                            for (int b = 0; b < overlap.Width; b++)
                            {
                                // Index into the image, whose origin is r's top-left corner: with
                                // r at (1000,0) and the region at (1024,0), a = 0 and b = 0 give v
                                // = 24.
                                int v = b + overlap.X - r.X + (a + overlap.Y - r.Y) * pixelWidth;
                                {

                                    // Bytes are read as blue, green, red and alpha, four bytes per
                                    // pixel.
                                    byte blue = rawImage[v * 4];
                                    byte green = rawImage[v * 4 + 1];
                                    byte red = rawImage[v * 4 + 2];
                                    byte alpha = rawImage[v * 4 + 3];
                                    if (alpha != 0)
                                    {
                                        // The same overlap point, now relative to region and
                                        // flattened with size as in data.
                                        int c = b + overlap.X - region.X;
                                        int c2 = a + overlap.Y - region.Y;
                                        c += c2 * size;
                                        data[c] = new Color(red, green, blue);
                                    }
                                }
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Test fill on the CPU: marks a cell Color.Yellow where noise at one tenth of its world
        /// coordinates exceeds 0.98, using a fixed seed of 50 rather than the seed field, and
        /// Color.Black elsewhere. i advances in the same row-major order as data.
        /// </summary>
        void testcpuNoiseGeneration()
        {
            int endx = size + (size * location.X);
            int endy = size + (size * location.Y);
            data = new Color[size * size];
            Point workPoint;
            int i = 0;
            for (int a = size * location.Y; a < endy; a++)
            {
                workPoint.Y = a;
                for (int b = size * location.X; b < endx; b++)
                {
                    workPoint.X = b;
                    if (NOISE.GetNoise(workPoint.X * 0.1, workPoint.Y * 0.1, 50)>0.98)
                    {
                        data[i] = Color.Yellow;
                    }
                    else
                    {
                        data[i] = Color.Black;
                    }
                    i++;
                }
            }
        }

    }
}
