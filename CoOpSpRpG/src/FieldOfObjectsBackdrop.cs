using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Linq;

using Color = Microsoft.Xna.Framework.Color;
        
namespace CoOpSpRpG   
{

    public class FieldOfObjectsBackdrop : ScrollingBackdrop
    {
        #region Fields
        private static int numObj = 350;
        /// <summary>
        /// The texture the layer is drawn to
        /// </summary>
        public Texture2D layer0;
        public Texture2D layer0_source;
        /// <summary>
        /// An array containing all of the textures that are available to be placed at random locations
        /// </summary>
        private Texture2D[] junk; 

        /// <summary>
        /// The random object used to determine the locations, rotations, and texture choices of all the layer elements
        /// </summary>
        private Random rand;
        /// <summary>
        /// The algorithm seed used to create this background
        /// </summary>
        public int seed;
        /// <summary>
        /// Location of the individual debris pieces in the world
        /// </summary>
        private Vector3[] layers;
        /// <summary>
        /// The position to draw each of the debris pieces to
        /// </summary>
        private Vector2[] drawPoses;
        /// <summary>
        /// The amount to rotate each of the elements by
        /// </summary>
        private float[] rotations;
        /// <summary>
        /// The index of the texture to place at this position in the layer
        /// </summary>
        private UInt16[] artIndexes;
        
        //display variables
        /// <summary>
        /// The default screenCenter that will be placed at the origin of the layer
        /// </summary>
        private Vector2 screenCenter;
        /// <summary>
        /// A vector to use as a distance check for determining where the elements appear on the screen
        /// </summary>
        private Vector2 distCheck;
        /// <summary>
        /// The origin of the bacground layer, measured in pixels.
        /// </summary>
        private Vector2 layerOrigin;
        /// <summary>
        /// The position of the camera
        /// </summary>
        private Vector3 cameraPos;
        /// <summary>
        /// The point that the camera is aiming towards
        /// </summary>
        private Vector3 cameraTarget;
        /// <summary>
        /// A vector providing a frame of reference for the 3D transformations
        /// </summary>
        private Vector3 cameraUp;
        /// <summary>
        /// Transforms the 3D coordinates of the debris pieces into 2D screen commands
        /// </summary>
        Matrix view;
        /// <summary>
        /// Transforms the 2D cordinates on the screen into 3D positions in space
        /// </summary>
        Matrix project;
        /// <summary>
        /// Depth just beyond the furthest debris piece
        /// </summary>
        private float furthest;

        #endregion
        /// <summary>
        /// Initialize a FieldOfObjects background from a given seed.
        /// </summary>
        /// <param name="seed">The Algorithm's seed</param>
        /// <param name="width">The width of the window the game is being played at</param>
        /// <param name="height">The height of the window the game is being played at</param>
        public FieldOfObjectsBackdrop(int seed, int width, int height, UInt16 type)
        {
            cameraPos = Vector3.Zero;
            cameraTarget = new Vector3(0, 0, 20);
            cameraUp = new Vector3(0, 0, 0);

            distCheck = new Vector2();
            
            // Integer division, so odd sizes round the centre down.
            this.screenCenter = new Vector2(width / 2, height / 2);
            rotations = new float[numObj];
            artIndexes = new UInt16[numObj];
            layers = new Vector3[numObj];
            drawPoses = new Vector2[numObj];

            // The same seed always gives the same starry layer and the same debris field, since
            // every random choice comes from this generator.
            this.rand = new Random(seed);
            this.junk = SCREEN_MANAGER.BackdropArt[type];
            this.creatLayer0(width, height);
            // Without a ship, positions and depths stay at their zero defaults.
            if (PLAYER.currentShip != null)
            {
                this.spawnAsteroids();
            }
            this.createMatrix(width, height);
        }

        /// <summary>
        /// Initialize a FieldOfObjects background with a random seed, for a window of the given size.
        /// </summary>
        /// <param name="width">The width of the window that the background is going to be played in.</param>
        /// <param name="height">The height of the window that the background is going to be played in.</param>
        public FieldOfObjectsBackdrop(int width, int height, UInt16 type)
        {
            cameraPos = new Vector3(0, 0, -5000);
            cameraTarget = new Vector3(0, 0, 0);
            cameraUp = new Vector3(0, 0, 0);
            
            this.screenCenter = new Vector2(width/2, height/2);
            rotations = new float[numObj];
            artIndexes = new UInt16[numObj];
            layers = new Vector3[numObj];
            drawPoses = new Vector2[numObj];

            //Determine an appropriate seed to use...
            this.seed = SOUND.random.Next();
            this.rand = new Random(this.seed);
            this.junk = SCREEN_MANAGER.BackdropArt[type];
            this.creatLayer0(width, height);
            if (PLAYER.currentShip != null)
            {
                this.spawnAsteroids();
            }
            this.createMatrix(width, height);
        }

        public override void resize(int width, int height)
        {
            this.screenCenter = new Vector2(width / 2, height / 2);
            this.creatLayer0(width, height);
        }

        private void createMatrix(int width, int height)
        {
            //Should help me get an effective 2.5D background.
            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), (float)width / height, 1.0f, 1000000.0f);
        }

        /// <summary>
        /// Create the back most background layer, at least 1920x1200 and at least the size of the window.
        /// </summary>
        /// <param name="width">The width of the window</param>
        /// <param name="height">The height of the window</param>
        private void creatLayer0(int width, int height)
        {
            float st, end, ratio;
            int count, j;
            
            int layerWidth = 1920, layerHeight = 1200;
            if (width > layerWidth)
            {
                layerWidth = width;
            }
            if (height > layerHeight)
            {
                layerHeight = height;
            }

            // The layer texture is only rebuilt when it must grow, so shrinking the window keeps
            // the larger texture and its origin, and it stays centred on screenCenter.
            if (this.layer0 == null || layerWidth > this.layer0.Width || layerHeight > this.layer0.Height)
            {
                this.layerOrigin = new Vector2(layerWidth / 2, layerHeight / 2);

                SpriteBatch s = new SpriteBatch(SCREEN_MANAGER.Device);
                // The render target is copied into a plain Texture2D below, so the baked layer
                // keeps its content after the target is released.
                RenderTarget2D rt = new RenderTarget2D(SCREEN_MANAGER.Device, layerWidth, layerHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

                SCREEN_MANAGER.Device.SetRenderTarget(rt);
                SCREEN_MANAGER.Device.Clear(Color.Black);

                s.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

                count = junk.Count();

                st = (float)(layerHeight / 2);
                end = .02f;
                float min = .00004f;
                Color a = Color.White;
                Vector2 pos = Vector2.Zero;
                // Tiles the base art in 1024-pixel steps, one tile past each edge. The inner loop
                // draws at y = 0 before the loop, then at every later step.
                while (pos.X < (layerWidth + 1024))
                {
                    s.Draw(SCREEN_MANAGER.GameArt[45], pos, a);
                    while (pos.Y < (layerHeight +1024))
                    {
                        pos.Y += 1024;
                        s.Draw(SCREEN_MANAGER.GameArt[45], pos, a);
                    }
                    pos.Y = 0;
                    pos.X += 1024;
                }

                float myX, total = 0;
                int ind;
                // Runs about 500 passes, with min going from .00004 up to .02 in steps of .00004.
                // Each pass draws (end / min)^2 sprites, so the first pass draws 250000 tiny ones,
                // a pass at min .01 draws 4, and the last draws about 1. Small debris is far more
                // common than large.
                while (min < end)
                {
                    ratio = end / min;
                    ratio = (float)Math.Pow(ratio, 2);
                    for (j = 0; j < ratio; j++)
                    {
                        // The sprite scale is random in [0, min). Rotation uses the running sum of
                        // the scales, not a fresh random angle.
                        myX = (float)(rand.NextDouble() * min);
                        total += myX;
                        // X runs from -5 to layerWidth + 4, so sprites can overlap the edges
                        // slightly.
                        pos.X = rand.Next(layerWidth + 10) - 5;
                        // Dividing by ratio pulls the scatter toward the vertical middle. With
                        // height 1200 (st 600) and ratio 4, Y falls between 450 and 600. With
                        // ratio 250000, Y stays within a fraction of a pixel of 600, giving a
                        // dense horizontal band.
                        pos.Y = st + (float)((rand.NextDouble() * layerHeight - st) / ratio);
                        ind = rand.Next(count);
                        s.Draw(junk[ind], pos, null, a, total, Vector2.Zero, myX, SpriteEffects.None, 0);
                    }

                    min += 0.00004f;
                }
                
                s.End();

                Color[] temp = new Color[layerWidth * layerHeight];
                SCREEN_MANAGER.Device.SetRenderTarget(null);
                rt.GetData<Color>(temp);
                rt.Dispose();
                s.Dispose();

                if (this.layer0 != null)
                {
                    this.layer0.Dispose();
                }
                this.layer0 = new Texture2D(SCREEN_MANAGER.Device, layerWidth, layerHeight);
                this.layer0.SetData<Color>(temp);
            }
        }


        private void spawnAsteroids()
        {
            this.distCheck.X = PLAYER.currentShip.position.X;
            this.distCheck.Y = PLAYER.currentShip.position.Y;

            float depth = 20f;
            float depthStep = 1600.0f;

            for (int i = 0; i < FieldOfObjectsBackdrop.numObj; i++)
            {
                this.drawPoses[i] = new Vector2(10f, 10f);
                int nTextures = junk.Count();

                this.rotations[i] = (float)(rand.NextDouble() * MathHelper.TwoPi);
                this.artIndexes[i] = (UInt16)rand.Next(nTextures);

                // Depth only grows, so index 0 is nearest and the last index is furthest. The step
                // shrinks by 4 each piece, from 1600 to 204. The average gap is about 450, so the
                // last depth is about 158000.
                depth += (float)rand.NextDouble() * depthStep;
                depthStep -= 4.0f;

                this.layers[i] = new Vector3(
                    PLAYER.currentShip.position.X + rand.Next(-100000, 100000),
                    PLAYER.currentShip.position.Y + rand.Next(-100000, 100000),
                    depth);
            }
            // Keeps furthest above every Z, so the draw scale in drawUnder stays positive.
            this.furthest = depth + 10.0f;
            
        }

        public override void Update(Vector2 scrollTracker, Vector2 gameCameraPos, float scale, float elapsed, bool lookMode)
        {
            this.cameraPos.X = scrollTracker.X;
            this.cameraPos.Y = scrollTracker.Y;

            cameraTarget.X = scrollTracker.X;
            cameraTarget.Y = scrollTracker.Y;

            // The camera and its target move together in X and Y, so the view always looks
            // straight along Z. An up vector of -UnitY makes screen Y grow with world Y.
            view = Matrix.CreateLookAt(this.cameraPos, cameraTarget, -Vector3.UnitY);

            Vector3 theResult;

            for (int i = 0; i < numObj; i++)
            {
                theResult = SCREEN_MANAGER.Device.Viewport.Project(layers[i], this.project, view, Matrix.Identity);
                
                this.drawPoses[i].X = theResult.X;
                this.distCheck.X = theResult.X;

                this.drawPoses[i].Y = theResult.Y;
                this.distCheck.Y = theResult.Y;

                // A piece is recycled once its projected point is more than twice the
                // half-diagonal from the centre, which is the full window diagonal.
                if (Vector2.Distance(this.distCheck, this.screenCenter) > (2 * this.screenCenter.Length()))
                {
                    double angle = this.rand.NextDouble() * MathHelper.TwoPi;
                    

                    // Picks a point on an ellipse with radii 2 × screenCenter. Every such point is
                    // within the recycle distance, so the piece is not recycled again at once.
                    theResult.X = this.screenCenter.X + (float)Math.Cos(angle) * 2f * this.screenCenter.X;
                    theResult.Y = this.screenCenter.Y + (float)Math.Sin(angle) * 2f * this.screenCenter.Y;

                    // Unprojecting keeps the projected depth, and only X and Y are written back,
                    // so the piece keeps its Z, draw order and scale.
                    theResult = SCREEN_MANAGER.Device.Viewport.Unproject(theResult, project, view, Matrix.Identity);

                    this.layers[i].X = theResult.X;
                    this.layers[i].Y = theResult.Y;
                }
            }
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                batch.Draw(this.layer0, this.screenCenter, null, Microsoft.Xna.Framework.Color.White, 0, layerOrigin, 1.0f, SpriteEffects.None, 0.0f);

                // Drawn back to front, from the furthest index to the nearest, so closer pieces
                // cover farther ones.
                for (int i = numObj -1; i >= 0; i--)
                {
                    // Nearer pieces are drawn larger. At depth 20 with furthest about 158000, the
                    // scale is about 0.1, and it falls toward 0 at the back.
                    batch.Draw(junk[artIndexes[i]], drawPoses[i], null, Microsoft.Xna.Framework.Color.White, rotations[i],
                        Vector2.Zero, ((furthest - layers[i].Z) / 1600000), SpriteEffects.None, 1.0f);
                }

                batch.End();
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, Vector2 screenCenter, float scale, Rectangle view)
        {
        }

    }
}
