/*
 * Keeps 150 tinted sprites at three-dimensional world positions and projects them to the screen on
 * each Update, through a look-at camera that follows the scroll tracker and game camera. A sprite
 * projected too far from the screen centre is moved onto an off-screen ring around the view, so
 * the field stays filled as the camera travels. Sprite size shrinks with depth relative to
 * furthest, and drawUnder also lays a cropped full-screen image underneath.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Cloud sprites at different depths, projected through a perspective camera to give parallax.
    /// Sprites deeper than Z 90000 would be drawn in drawUnder, the rest in draw; the depths made
    /// here stay below about 58825, so every cloud is drawn in draw, over the scene.
    /// </summary>
    public class CloudsOver : ScrollingBackdrop
    {
        /// <summary>
        /// Sets the length of every per-sprite array; index i in layers, drawPoses, rotations and
        /// artIndexes describes the same sprite.
        /// </summary>
        static int numObj = 150;

        int w, h;
        Texture2D backdrop;
        Texture2D[] junk;
        Random rand;
        /// <summary>
        /// Taken from SOUND.random and used to seed rand, so the spawn layout and every recycle
        /// angle follow from this one value.
        /// </summary>
        public int seed;

        Vector3[] layers;
        Vector2[] drawPoses;
        float[] rotations;
        ushort[] artIndexes;

        Vector2 screenCenter;
        Vector2 distCheck;

        Vector3 cameraPos;
        Vector3 cameraTarget;
        Vector3 cameraUp;
        Vector3 scaler;

        Matrix view;
        Matrix project;

        /// <summary>
        /// Reference depth for sprite scale, (furthest - Z) / 40000, so sprites with a smaller Z
        /// draw larger. Example: furthest 50000 and Z 10000 give a scale of 1.
        /// </summary>
        float furthest;
        Color drawColor;
        Rectangle rect;
        Rectangle source;
        float sourceRatio;
        float ratio;

        public CloudsOver(int width, int height)
            : base()
        {
            // A pale tint with alpha 217, drawn with non-premultiplied blending, so the clouds are
            // partly see-through.
            drawColor = new Color(212, 239, 245, 217);
            backdrop = SCREEN_MANAGER.GameArt[45];

            w = width;
            h = height;
            distCheck = new Vector2();
            cameraPos = new Vector3(0, 0, 0);
            cameraTarget = new Vector3(0, 0, 20);
            cameraUp = new Vector3(0, 0, 0);

            screenCenter = new Vector2(width / 2, height / 2);

            rotations = new float[numObj];
            artIndexes = new ushort[numObj];

            layers = new Vector3[numObj];
            drawPoses = new Vector2[numObj];

            seed = SOUND.random.Next();
            rand = new Random(seed);
            junk = SCREEN_MANAGER.BackdropArt[CoOpSpRpG.BackdropArtSet.Asteroids];

            // With no ship, nothing is spawned: every layer stays zero and furthest is 0, so each
            // sprite is drawn at the origin with a scale of 0.
            if (PLAYER.currentShip != null)
            {
                spawnAsteroidsInit();
            }
           

            // The projection takes its aspect ratio from the width and height arguments, while
            // rect below comes from the viewport.
            createMatrix(width, height);

            sourceRatio = (float)backdrop.Width / (float)backdrop.Height;

            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;

            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }

            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;
        }

        public override void resize(int width, int height)
        {
            w = width;
            h = height;
            screenCenter = new Vector2(width / 2, height / 2);
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;

            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }

            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;

           
            createMatrix(width, height);
        }

        private void createMatrix(int width, int height)
        {
            // The very far plane keeps even the deepest layers, Z up to about 58825, inside the
            // view volume.
            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), (float)width / (float)height, 1.0f, 1000000.0f);
        }

        private void spawnAsteroidsInit()
        {
            distCheck.X = PLAYER.currentShip.position.X;
            distCheck.Y = PLAYER.currentShip.position.Y;
            // For each sprite, depth grows by a random amount up to dif, and dif then drops by 2,
            // from 800 to 500 after 150 sprites. Each sprite is therefore deeper than the one
            // before it.
            float depth = 20000;
            float dif = 800;

            for (int i = 0; i < numObj; i++)
            {
                drawPoses[i] = new Vector2(10, 10);
                int selection = junk.Count();

                rotations[i] = (float)(rand.NextDouble() * 2.0 * Math.PI);
                artIndexes[i] = (ushort)rand.Next(selection);

                depth += (float)rand.NextDouble() * dif;

                if (dif > 8)
                {
                    dif -= 2;
                }

                // Over 150 sprites dif stays at 500 or more, so this branch places every one. The
                // spread factor 200 / dif grows with depth: the first sprite (dif 798) lands
                // within about ±25000 of the ship and the last (dif 500) within ±40000.
                if (dif >= 200)
                {
                    layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000) * (200.0f / dif),
                        PLAYER.currentShip.position.Y + rand.Next(-100000, 100000) * (200.0f / dif),
                        depth / 2);
                }
                else
                {
                    layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000),
                        PLAYER.currentShip.position.Y + rand.Next(-100000, 100000),
                        depth / 4);
                }
            }

            // The deepest Z is depth / 2, so the farthest sprite still draws at a scale of 180 /
            // 40000 = 0.0045 rather than zero.
            furthest = depth / 2 + 180.0f;
        }

        /// <summary>
        /// Uses the same depth schedule as spawnAsteroidsInit, but every sprite gets the full
        /// ±100000 spread and a quarter of the running depth, and furthest is set to match.
        /// </summary>
        private void spawnAsteroids()
        {
            distCheck.X = PLAYER.currentShip.position.X;
            distCheck.Y = PLAYER.currentShip.position.Y;
            float depth = 20000;
            float dif = 800;

            for (int i = 0; i < numObj; i++)
            {
                drawPoses[i] = new Vector2(10, 10);
                int selection = junk.Count();

                rotations[i] = (float)(rand.NextDouble() * 2.0 * Math.PI);
                artIndexes[i] = (ushort)rand.Next(selection);

                depth += (float)rand.NextDouble() * dif;

                if (dif > 8)
                {
                    dif -= 2;
                }

                layers[i] = new Vector3(PLAYER.currentShip.position.X + rand.Next(-100000, 100000),
                    PLAYER.currentShip.position.Y + rand.Next(-100000, 100000),
                    depth / 4);
            }

            furthest = depth / 4 + 180.0f;
        }

        public override void Update(Vector2 scrollTracker, Vector2 gameCameraPos, float scale, float elapsed, bool lookMode)
        {
            // The camera sits over the scroll tracker plus the game camera offset divided by
            // scale, with its target at the same X and Y, so it looks straight along the Z axis.
            cameraPos.X = scrollTracker.X + (gameCameraPos.X / scale);
            cameraPos.Y = scrollTracker.Y + (gameCameraPos.Y / scale);
            cameraTarget.X = cameraPos.X;
            cameraTarget.Y = cameraPos.Y;

            cameraPos.Z = -1.0f / scale;
            // Using -UnitY as the up vector makes world Y grow downward on screen, as in sprite
            // coordinates.
            view = Matrix.CreateLookAt(cameraPos, cameraTarget, -Vector3.UnitY);

            // Only Z of scaler is ever set. With the camera at Z -1/scale and each sprite shifted
            // by +1/scale, a sprite's distance from the camera is its Z plus 2/scale; at scale 0.5
            // that adds 4 units.
            scaler.Z = 1.0f / scale;

            Vector3 relScreen;

            for (int i = 0; i < numObj; i++)
            {
                relScreen = SCREEN_MANAGER.Device.Viewport.Project(layers[i] + scaler, project, view, Matrix.Identity);
                drawPoses[i].X = relScreen.X;
                distCheck.X = relScreen.X;
                drawPoses[i].Y = relScreen.Y;
                distCheck.Y = relScreen.Y;

                // Recycles a sprite once its projection lies farther from the centre than twice
                // the centre vector's length, which is the full screen diagonal; at 1920x1080 that
                // is about 2203 pixels.
                if (Vector2.Distance(distCheck, screenCenter) > 2.0f * screenCenter.Length())
                {
                    double angle = rand.NextDouble() * 2.0 * Math.PI;
                    // Picks a point on an ellipse whose radii are twice the half-screen width and
                    // height. That ellipse lies outside the screen yet within the recycle
                    // distance: at 1920x1080 its farthest point is 1920 pixels away. The sprite
                    // therefore waits off-screen and can drift back in.
                    relScreen.X = screenCenter.X + System.Convert.ToSingle(Math.Cos(angle)) * 2 * screenCenter.X;
                    relScreen.Y = screenCenter.Y + System.Convert.ToSingle(Math.Sin(angle)) * 2 * screenCenter.Y;
                    // relScreen.Z still holds the projected depth, so unprojecting returns a point
                    // at that same depth; only X and Y are copied back, and the sprite's Z is left
                    // unchanged.
                    relScreen = SCREEN_MANAGER.Device.Viewport.Unproject(relScreen, project, view, Matrix.Identity);

                    layers[i].X = relScreen.X;
                    layers[i].Y = relScreen.Y;
                }
            }
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            batch.Draw(backdrop, rect, source, Color.White);
            // Indices run from shallow to deep, so walking backwards draws deeper sprites first,
            // with nearer ones over them in deferred mode.
            for (int i = numObj - 1; i >= 0; i--)
            {
                if (layers[i].Z > 90000)
                {
                    // Each sprite rotates about its top-left corner, the zero origin; the layer
                    // depth argument has no effect under deferred sorting.
                    batch.Draw(junk[artIndexes[i]], drawPoses[i], null, drawColor, rotations[i], Vector2.Zero, (furthest - layers[i].Z) / 40000, SpriteEffects.None, 1.0f);
                }
            }
            batch.End();
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            for (int i = numObj - 1; i >= 0; i--)
            {
                if (layers[i].Z <= 90000)
                {
                    batch.Draw(junk[artIndexes[i]], drawPoses[i], null, drawColor, rotations[i], Vector2.Zero, (furthest - layers[i].Z) / 40000, SpriteEffects.None, 1.0f);
                }
            }
            batch.End();
        }

        public override void drawOver(SpriteBatch batch, Rectangle view, float scale)
        {

        }
    }
}
